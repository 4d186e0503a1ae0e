using System.Collections.Immutable;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// One outstanding checkable thing on the Not-checked panel: which clause it belongs under,
/// what is outstanding, and — when there is one — what to do about it.
/// </summary>
public sealed record NotCheckedRow
{
    /// <summary>
    /// Record equality compares every property. BlockedChecks is an ImmutableList, which compares
    /// by reference, so two rows built from separate lists differ even when they hold the same
    /// checks.
    /// </summary>
    public required NotCheckedRowId Id { get; init; }

    /// <summary>
    /// The clause heading the row sits under.
    /// </summary>
    public required string Heading { get; init; }

    /// <summary>
    /// "cl 6.2" and the like; null where there is no clause number.
    /// </summary>
    public string? Clause { get; init; }

    /// <summary>
    /// What is outstanding.
    /// </summary>
    public required string Detail { get; init; }

    /// <summary>
    /// How many checks the row stands for.
    /// </summary>
    public required int BlockedCheckCount { get; init; }

    /// <summary>
    /// Display text for BlockedCheckCount. Nothing here keeps the two in step, so whoever builds
    /// the row sets both together.
    /// </summary>
    public required string CountLabel { get; init; }

    /// <summary>
    /// What the row offers, when it offers something; null otherwise.
    /// </summary>
    public required NotCheckedAction? Action { get; init; }

    /// <summary>
    /// What the row's action button is captioned — the action's own label, so the display
    /// string cannot drift away from the action it belongs to. Null exactly when <see cref="Action"/>
    /// is.
    /// </summary>
    public string? ActionLabel => Action?.Label;

    /// <summary>
    /// The checks the row stands for.
    /// </summary>
    public required ImmutableList<string> BlockedChecks { get; init; }

    /// <summary>
    /// The row is not shown on the panel.
    /// </summary>
    public required bool IsHidden { get; init; }

    /// <summary>
    /// The row's check can be set aside instead of being resolved.
    /// </summary>
    public required bool CanBeSetAside { get; init; }

    /// <summary>
    /// The row has been settled.
    /// </summary>
    public required bool IsSettled { get; init; }
}
