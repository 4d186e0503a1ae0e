using ZalroNo.Section.Core.Models.DesignChecks;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Wording shared by the view of a code-check result and the Deficits tab, so the two cannot drift
/// apart and the deficit tab can never present a code-governing failure as a pass.
///
/// Pure functions over the check's data and nothing else. No UI framework may be referenced here.
/// </summary>
public static class DesignCheckNarrativeCopy
{
    /// <summary>
    /// Used as a sentence. The heading counterpart is NotCalculatedHeading.
    /// </summary>
    public const string NotCalculated = "This check has not been calculated.";

    /// <summary>
    /// One-line wording for a row in a list of checks.
    /// </summary>
    public const string NotApplicableRow = "This check is not applicable for the current configuration.";
    public const string NotRequiredRow = "This check is not required for the current configuration.";
    public const string NotImplementedRow = "This check is not implemented.";

    /// <summary>
    /// Short status titles. Each one sits above the matching row or panel sentence.
    /// </summary>
    public const string NotApplicableHeading = "Not applicable";
    public const string NotRequiredHeading = "Not required";
    public const string NotImplementedHeading = "Not implemented";
    public const string NotCalculatedHeading = "Not calculated";
    public const string NotEvaluatedHeading = "Not evaluated";
    public const string CouldNotBeCheckedHeading = "Could not be checked";

    /// <summary>
    /// Fuller wording for the detail panel. It names the section and loads where the row wording
    /// only says configuration.
    /// </summary>
    public const string NotApplicablePanel = "This check does not apply to the current section and loads.";
    public const string NotRequiredPanel = "This check is not required for the current section.";
    public const string NotImplementedPanel = "This check is not implemented.";
    public const string NotEvaluatedPanel = "This check could not be completed for the current section and loads.";

    /// <summary>Added to the explanation when a truss chord is in tension.</summary>
    public const string CompressionChordInTension = "The chord is in tension under this load case, which adds to its steel demand.";

    /// <summary>Used when the section has no bending capacity along the applied moment's own axis.</summary>
    public const string NoBendingCapacityAlongTheMomentAtTheAppliedAxial = "At the applied axial force, the section has no bending capacity in the direction of the applied moment.";

    /// <summary>Caption the view puts on the control that dismisses a note.</summary>
    public const string DismissNote = "Dismiss";

    /// <param name="utilizationRatio">The governing result's utilisation, above 1.</param>
    public static string Deficit(DeficitShape shape, double utilizationRatio)
    {
        // Gives the excess over full utilisation, so a ratio of 1.25 reads "25 %". The figure is
        // computed before the shape is known, even for shapes whose sentence omits it.
        var percentOver = Percent((utilizationRatio - 1.0) * 100.0);
        // Only the five shapes below get a sentence. The listed resistance, limit and bound shapes
        // yield null.
        return shape switch
        {
            DeficitShape.ResistanceShortfall
                or DeficitShape.AxialResistanceShortfall
                or DeficitShape.ChordResistanceShortfall
                or DeficitShape.CompressionChordSteelShortfall
                or DeficitShape.LimitExceeded
                or DeficitShape.CrackWidthExceeded
                or DeficitShape.AbovePermittedMaximum
                or DeficitShape.BoundMissed => null,
            DeficitShape.DecompressionLost =>
                $"The concrete carries tension where the code requires compression, at {percentOver} of its mean tensile strength.",
            DeficitShape.BelowRequiredMinimum =>
                $"The code minimum is {percentOver} more than the section provides.",
            DeficitShape.CrackingForceOverTendons =>
                $"The cracking force is {percentOver} more than the bonded tendons take up.",
            DeficitShape.CrackingForceOverBarsAndTendons =>
                $"The cracking force is {percentOver} more than the bars and bonded tendons take up.",
            DeficitShape.MandrelBelowMinimum =>
                $"The code minimum mandrel is {percentOver} larger than the one the link is bent on.",
        };
    }

    /// <summary>
    /// The sentence for a row that has no finite utilisation. Written per shape rather than able to
    /// state a figure, because there is no figure to give.
    /// </summary>
    public static string UnboundedDeficit(DeficitShape shape, string displayName) => shape switch
    {
        DeficitShape.ResistanceShortfall => $"The section has no {displayName.ToLower()} capacity.",
        DeficitShape.AxialResistanceShortfall => "The section has no axial capacity.",
        DeficitShape.ChordResistanceShortfall => "The chord cannot be shown to carry the design action.",
        DeficitShape.CompressionChordSteelShortfall => "The chord cannot be shown to carry the design action.",
        DeficitShape.LimitExceeded => "The code limit is zero, so no computed value can satisfy it.",
        DeficitShape.CrackWidthExceeded => "No crack width can be shown within the code limit.",
        DeficitShape.DecompressionLost => "The concrete carries tension where the code requires compression.",
        DeficitShape.BelowRequiredMinimum => "The section provides none of the code minimum.",
        DeficitShape.CrackingForceOverTendons => "The bonded tendons take up none of the cracking force.",
        DeficitShape.CrackingForceOverBarsAndTendons => "The bars and bonded tendons take up none of the cracking force.",
        DeficitShape.MandrelBelowMinimum => "The link is bent on no mandrel.",
        DeficitShape.AbovePermittedMaximum => "The code maximum is zero, so nothing provided can satisfy it.",
        DeficitShape.BoundMissed => "The section does not meet a code requirement at all.",
    };

    /// <summary>
    /// Unlike Deficit, this states the whole ratio rather than the excess, so 0.8 reads "80 %".
    /// Only the two cracking-force shapes get a sentence; every other shape yields null.
    /// </summary>
    public static string Margin(DeficitShape shape, double utilizationRatio) => shape switch
    {
        DeficitShape.CrackingForceOverTendons =>
            $"The cracking force is {Percent(utilizationRatio * 100.0)} of what the bonded tendons take up.",
        DeficitShape.CrackingForceOverBarsAndTendons =>
            $"The cracking force is {Percent(utilizationRatio * 100.0)} of what the bars and bonded tendons take up.",
        _ => null,
    };

    /// <summary>
    /// Values below 0.5 would format as "0 %", so they read "less than 1 %" instead. This also
    /// covers zero and negative values, such as a utilisation at or below 1 passed to Deficit. For
    /// example, 0.4 gives "less than 1 %" and 23.7 gives "24 %".
    /// </summary>
    static string Percent(double value) => value < 0.5
        ? $"less than 1{Thin}%"
        : $"{value:F0}{Thin}%";

    // A thin space ahead of the percent sign.
    const string Thin = "\u202F";
}
