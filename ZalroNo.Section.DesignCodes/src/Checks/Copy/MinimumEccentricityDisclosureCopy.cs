namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>
/// The wording the minimum-eccentricity rows are built from, kept in one place.
/// </summary>
public static class MinimumEccentricityDisclosureCopy
{
    /// <summary>
    /// Labels the sense opposite to the combination's moment, of the two senses checked.
    /// </summary>
    public const string ReversedSense = "Acts opposite to this combination's moment.";
    /// <summary>
    /// The leading space lets this clause be appended straight after a full sentence.
    /// </summary>
    public const string AxialGovernsClause = " The utilisation is measured against the axial resistance.";

    /// <summary>
    /// Shown when the project turns minimum eccentricity off, so the combinations are used as
    /// entered.
    /// </summary>
    public const string NotApplied =
        "Minimum eccentricity was not applied: your load combinations are taken to already include " +
        "geometric imperfections.";

    /// <summary>Format string; pass the axis letter, the minimum moment and $e_0$, both as rows print them.</summary>
    public static string GovernsConcentric(string axisLetter, string designMoment, string e0) =>
        $"Minimum eccentricity governs: this combination applies no moment, so the check uses " +
        $"$M_{{Ed,{axisLetter}}}$ = {designMoment}, from $e_0$ = {e0}.";

    /// <summary>Format string; pass the minimum moment, $e_0$, and the moment as entered, both as rows print them.</summary>
    public static string GovernsAsEntered(string minimumMoment, string e0, string appliedMoment) =>
        Governs(minimumMoment, e0, appliedMoment) +
        " Of the two senses checked, the one this combination's moment acts in governs.";

    /// <summary>Format string; pass the minimum moment, $e_0$, and the moment as entered, both as rows print them.</summary>
    public static string GovernsReversed(string minimumMoment, string e0, string appliedMoment) =>
        Governs(minimumMoment, e0, appliedMoment) +
        " Of the two senses checked, the one opposite to this combination's moment governs.";

    /// <summary>
    /// Shared lead for GovernsAsEntered and GovernsReversed, whose suffixes start with a space. The
    /// moments come in already formatted as the rows print them, so no number formatting or culture
    /// applies here.
    /// </summary>
    private static string Governs(string minimumMoment, string e0, string appliedMoment) =>
        $"Minimum eccentricity governs: the check uses $M_{{Ed}}$ = {minimumMoment}, from " +
        $"$e_0$ = {e0}, rather than the {appliedMoment} in this combination.";
}
