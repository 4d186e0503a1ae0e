using System.Collections.Immutable;
using ZalroNo.Section.Core.Projections;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Panel-level UI state for the Not-Checked Bars group: the user's keep-collapsed
/// preference, which logical groups are collapsed, and which individual rows are
/// hidden beyond that group collapse.
/// </summary>
/// <seealso cref="NotCheckedGroupKind"/>
public sealed record NotCheckedPanelUiState
{
    /// <summary>The Not-Checked panel's long-standing default collapsed set.</summary>
    private static readonly ImmutableHashSet<NotCheckedGroupKind> DefaultCollapsedGroups =
        [NotCheckedGroupKind.AtTransfer, NotCheckedGroupKind.Exact];

    /// <summary>
    /// The user's preference that the whole panel keeps its groups collapsed.
    /// </summary>
    public bool IsPanelCollapsed { get; init; }

    /// <summary>
    /// The logical Not-Checked groups that are collapsed. A new state starts with the
    /// default collapsed set.
    /// </summary>
    public ImmutableHashSet<NotCheckedGroupKind> CollapsedGroups { get; init; } = DefaultCollapsedGroups;

    /// <summary>
    /// Rows hidden individually beyond their logical group's collapse. A new state
    /// starts with none hidden.
    /// </summary>
    public ImmutableHashSet<NotCheckedRowId> HiddenRows { get; init; } = ImmutableHashSet<NotCheckedRowId>.Empty;

    /// <summary>
    /// Whether the rows in <see cref="HiddenRows"/> are currently shown.
    /// </summary>
    public bool AreHiddenRowsRevealed { get; init; }

    /// <summary>The default state.</summary>
    public static NotCheckedPanelUiState Default { get; } = new();
}
