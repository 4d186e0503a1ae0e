using System.Collections.Immutable;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// A heading on the Not-checked panel: either one clause whose rows each name their own count, or
/// a run of checks none of which is any one clause's to answer. <see cref="Kind"/> says
/// which.
/// </summary>
public sealed record NotCheckedGroup
{
    /// <summary>
    /// RowsCarryTheirOwnCount is set on its own and is not derived from this, so the two must agree
    /// when the group is built.
    /// </summary>
    public required NotCheckedGroupKind Kind { get; init; }

    /// <summary>
    /// The clause's heading, or for other kinds, what the group gathers.
    /// </summary>
    public required string Heading { get; init; }

    /// <summary>
    /// How many checks the group gathers; each of <see cref="Rows"/> is one of them or carries
    /// its own count.
    /// </summary>
    public required int CheckCount { get; init; }

    /// <summary>
    /// Display text for CheckCount, set separately from it.
    /// </summary>
    public required string CountLabel { get; init; }

    /// <summary>
    /// True when the group's rows carry their own counts, so displays can pick the face
    /// without looking at the group kind.
    /// </summary>
    public required bool RowsCarryTheirOwnCount { get; init; }

    /// <summary>
    /// Kept in the order given. Equality on this list is by reference.
    /// </summary>
    public required ImmutableList<NotCheckedRow> Rows { get; init; }

    /// <summary>
    /// The row block can be folded to a summary.
    /// </summary>
    public required bool CanBeFolded { get; init; }
}
