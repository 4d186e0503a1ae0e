namespace ZalroNo.Section.Core.Services.CoverFix;

/// <summary>
/// Which way, if either, a re-computed cover requirement has gone against the previous one, for
/// asking the user whether to follow it.
///
/// Two steps:
/// <list type="bullet">
/// <item>
/// <see cref="SmallestChangeWorthAskingAboutMm"/> decides whether to ask at all, on the unrounded
/// values.
/// </item>
/// <item>
/// <see cref="Classify"/> names the direction on whole millimetres as printed.
/// </item>
/// </list>
/// </summary>
public static class CoverRequirementChangeDetector
{
    /// <summary>
    /// Below this, no question is asked at all.
    /// </summary>
    public const double SmallestChangeWorthAskingAboutMm = 1.0;

    /// <summary>Whole millimetres, as the drawing prints them (away from zero on a tie).</summary>
    public static double WholeMillimetresAsPrinted(double coverMm)
        => Math.Round(coverMm, MidpointRounding.AwayFromZero);

    public static CoverRequirementChange Classify(double previousRequiredMm, double newRequiredMm)
    {
        // This test uses the raw values. 30.4 to 31.3 differs by 0.9 and gives None, even though
        // it prints as 30 and 31.
        if (Math.Abs(newRequiredMm - previousRequiredMm) < SmallestChangeWorthAskingAboutMm)
            return CoverRequirementChange.None;

        // 30.4 to 31.6 passes the threshold and compares as 30 against 32, which is an Increase.
        return WholeMillimetresAsPrinted(newRequiredMm).CompareTo(WholeMillimetresAsPrinted(previousRequiredMm)) switch
        {
            > 0 => CoverRequirementChange.Increase,
            < 0 => CoverRequirementChange.Decrease,
            _ => CoverRequirementChange.None,
        };
    }
}
