using System;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>What a grid cell reads.</summary>
public sealed record Reading(string Text, string? Note = null, string? Tooltip = null, string? Delta = null)
{
    /// <summary>A row that has not been run. The reason, if any, is the tooltip.</summary>
    public static Reading NotRun(string? reason = null) => new("not run", Tooltip: reason);

    /// <summary>A row the current inputs switch off. The reason is the tooltip.</summary>
    public static Reading NotApplicable(string reason) => new("n/a", Tooltip: reason) { Applies = false };

    /// <summary>A row that was not computed. The reason is the tooltip.</summary>
    public static Reading NotComputed(string reason) => new("not computed", Tooltip: reason) { Applies = false };

    /// <summary>
    /// A reaction read at both ends. The cell text joins the two ends, and Pair keeps each end's
    /// text apart. Unlike the other factories, this one requires a tooltip.
    /// </summary>
    public static Reading Paired(double left_kN, double right_kN, string Tooltip) =>
        new(StageGridCopy.ReactionPair(left_kN, right_kN), Tooltip: Tooltip)
        {
            Pair = new ReadingPair(StageGridCopy.Reaction(left_kN), StageGridCopy.Reaction(right_kN)),
        };

    /// <summary>The reaction's two ends, or <see langword="null"/> for a reading that is
    /// not a pair.</summary>
    public ReadingPair? Pair { get; init; }

    /// <summary>Off for a reading that does not apply or was not computed.</summary>
    public bool Applies { get; init; } = true;

    public bool IsBeyondReach { get; init; }

    /// <summary>Build-check side-channel: marks a reading without changing its text.</summary>
    public string? Tag { get; init; }

    /// <summary>Note and tooltip, joined. <see langword="null"/> when neither is set.</summary>
    public string? Hover => Note is null ? Tooltip : Tooltip is null ? Note : Note + Environment.NewLine + Tooltip;
}
