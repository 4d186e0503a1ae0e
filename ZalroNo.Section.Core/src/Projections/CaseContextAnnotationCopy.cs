namespace ZalroNo.Section.Core.Projections;

using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>The text of an annotation's rationale, composed in one place so the chart's hover means
/// the same thing wherever it appears.</summary>
public static class CaseContextAnnotationCopy
{
    public const string EccentricityFloorLabel = "Minimum moment";

    /// <summary>
    /// Starts with a space because it follows the explanation's closing full stop directly.
    /// </summary>
    private const string SettingAffordance =
        " If your load combinations already cover unintended eccentricity, say so under " +
        "Minimum eccentricity in Settings.";

    /// <summary>
    /// Doubled braces print literal ones, so the text reads $N_{Ed}$. A null clause drops the
    /// parenthesis, and the sentence ends at the depth.
    /// </summary>
    public static string FloorExplanation(double e0_mm, double sectionDepth_mm, string? clause) =>
        $"The design moment is at least $N_{{Ed}}$ × $e_0$, with $e_0$ = max(h/30, 20 mm) = " +
        $"{DisclosureNumbers.FineMillimetres(e0_mm)} and h = {DisclosureNumbers.FineMillimetres(sectionDepth_mm)}, " +
        $"the depth in the direction this minimum acts" +
        (clause == null ? "" : $" ({clause})") + "." +
        SettingAffordance;
}
