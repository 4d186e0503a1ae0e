using ZalroNo.Section.DesignCodes.Checks.Engine;

namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>
/// Prose for the crack-control verdicts.
/// </summary>
/// <remarks>
/// Pure strings: every value the copy builders interpolate is computed
/// at the call site.
/// </remarks>
public static class CrackControlCopy
{
    /// <summary>
    /// The check copy for prestressed slab strips.
    /// </summary>
    public const string NotImplementedForPrestressedSlabStrips =
        "This check is not implemented for prestressed slab strips.";

    /// <summary>
    /// The check copy for prestressed sections.
    /// </summary>
    public const string NotImplementedForPrestressed =
        "This check is not implemented for prestressed sections.";

    /// <summary>
    /// The check copy for a restrained prestressed section.
    /// </summary>
    public const string NotImplementedForRestrainedPrestressed =
        "This check is not implemented for a restrained prestressed section.";

    /// <summary>
    /// The value every no-verdict arm shares.
    /// </summary>
    public const string NoCrackWidthRequirementValue = "No requirement";

    /// <summary>
    /// The value shown under bonded tendons, where EC2 7.3.1 gives
    /// decompression rather than a crack width as the crack control
    /// criterion.
    /// </summary>
    public const string DecompressionGovernsValue = "Decompression";

    public const string NoManualMaxCrackWidth =
        "No max crack width is set in Exposure Class settings.";

    /// <summary>
    /// The $ prefix makes braces interpolation holes, so "f_{{yk}}" renders as "f_{yk}"; "\\sigma"
    /// gives one backslash.
    /// </summary>
    public const string NoManualMaxCrackWidthSigmaSFallback =
        "No max crack width is set in Exposure Class settings; "
        + $"using $\\sigma_s = f_{{yk}}$ without the crack-width-limited reduction.";

    /// <summary>
    /// The exposure class is written with its own ToString.
    /// </summary>
    public static string NoPublishedCrackWidth(object exposureClass) =>
        $"The active National Annex publishes no maximum crack width for exposure class {exposureClass}; "
        + $"set a manual max crack width in Exposure Class settings to enable this check.";

    /// <summary>
    /// setIn chooses the place the sentence names, through Where, which throws for a control it
    /// does not list.
    /// </summary>
    public static string NoCrackWidthRequirement(string maxCrackWidthReference, object exposureClass, ManualMaxCrackWidthControl setIn) =>
        $"{maxCrackWidthReference} sets no crack-width requirement for {exposureClass}; set a "
        + $"manual $w_{{max}}$ {Where(setIn)} for a verdict.";

    /// <summary>
    /// The switch has no default arm, so any NoCrackWidthLimit other than these two throws
    /// SwitchExpressionException. The second arm is not interpolated and keeps single braces.
    /// </summary>
    public static string InformationOnly(NoCrackWidthLimit noLimit) =>
        noLimit switch
        {
            NoCrackWidthLimit.SetByTheAnnex set => $"no $w_{{max}}$ for {set.ExposureClass}: information only",
            NoCrackWidthLimit.LeftEmpty        => "no $w_{max}$ set: information only",
        };

    /// <summary>
    /// Where the manual max crack width is set.
    /// </summary>
    private static string Where(ManualMaxCrackWidthControl control) => control switch
    {
        ManualMaxCrackWidthControl.ExposureClassSettings => "in Exposure Class settings",
        ManualMaxCrackWidthControl.MemberHeader          => "under Exposure in the header",
    };

    /// <summary>
    /// Same opening as NoPublishedCrackWidth, followed by the σs fallback that takes the place of
    /// the check.
    /// </summary>
    public static string NoPublishedCrackWidthSigmaSFallback(object exposureClass) =>
        $"The active National Annex publishes no maximum crack width for exposure class {exposureClass}; using "
        + $"$\\sigma_s = f_{{yk}}$ without the crack-width-limited reduction. Set a manual max crack width "
        + $"in Exposure Class settings to enable it.";
}
