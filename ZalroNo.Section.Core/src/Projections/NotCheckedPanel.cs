using System.Collections.Immutable;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The Results page's "Not checked" panel: every outstanding checkable thing, grouped under the
/// clause it belongs to, or empty.
/// </summary>
public sealed record NotCheckedPanel
{
    public required string Heading { get; init; }

    /// <summary>
    /// How many checks are outstanding across the panel.
    /// </summary>
    public required int TotalCheckCount { get; init; }

    /// <summary>
    /// Display text for TotalCheckCount. IsEmpty reads only the count, never Groups or
    /// HiddenRowCount, so a count of 0 with one group still present would read as empty.
    /// </summary>
    public required string TotalCountLabel { get; init; }

    /// <summary>
    /// Every group the panel shows, in the order the rows are produced.
    ///
    /// Empty when nothing the panel gathers is outstanding.
    /// </summary>
    public required ImmutableList<NotCheckedGroup> Groups { get; init; }

    /// <summary>
    /// The line shown while the panel is collapsed.
    /// </summary>
    public required string CollapsedSummary { get; init; }

    /// <summary>
    /// How many rows sit hidden.
    /// </summary>
    public required int HiddenRowCount { get; init; }

    /// <summary>
    /// Nothing checkable is outstanding at all.
    /// </summary>
    public bool IsEmpty => TotalCheckCount == 0;
}
