using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// One node of the <see cref="LoadGroupingPicker"/> tree — discriminated by runtime shape rather
/// than declared type:
/// <list type="bullet">
/// <item><description><see cref="SectionHeader"/> — a non-selectable design-section header.</description></item>
/// <item><description><see cref="GroupingRow"/> — a grouping's header row; when its grouping
/// holds exactly one member, the row can stand for that member.</description></item>
/// <item><description><see cref="MemberRow"/> — a multi-member grouping's indented member row.</description></item>
/// </list>
/// </summary>
public abstract record LoadGroupingNode
{
    /// <summary>
    /// The private constructor lets only the three nested records derive, so the switch in
    /// NamedCase covers every kind; a new node kind needs its own arm there, or that switch throws
    /// at runtime for it.
    /// </summary>
    private LoadGroupingNode()
    {

    }

    /// <summary>
    /// The member to step a toggle to: for a <see cref="MemberRow"/> itself; for a
    /// <see cref="GroupingRow"/> whose bare combination holds a lone member, that member (an
    /// envelope stands for its single member only when the row has no children) — otherwise <c>null</c>.
    /// </summary>
    public LoadGroupingMember? NamedCase => this switch
    {
        MemberRow row => row.Member,
        GroupingRow { Grouping: LoadGrouping.BareCombination { Members: [var member] } } => member,
        GroupingRow { Grouping: LoadGrouping.EnvelopeCombination { Members: [var member] }, Children.Count: 0 } => member,
        GroupingRow or SectionHeader => null,
    };

    /// <summary>
    /// This node and every descendant, depth-first (a row's
    /// <see cref="GroupingRow.Children"/> come before its siblings).
    /// </summary>
    public IEnumerable<LoadGroupingNode> SelfAndDescendants()
    {
        // Yielding the node before its children makes the walk pre-order, the picker order that
        // AllRows and ListedCases expose.
        yield return this;
        // Section headers and member rows are leaves; only grouping rows carry children.
        if (this is not GroupingRow grouping)
            yield break;

        // Children may themselves be grouping rows, so this recurses to any depth; the sequence is
        // lazy and walks the tree again on every enumeration.
        foreach (var descendant in grouping.Children.SelectMany(child => child.SelfAndDescendants()))
            yield return descendant;
    }

    /// <summary>A non-selectable design-section header.</summary>
    public sealed record SectionHeader(string Title) : LoadGroupingNode;

    /// <summary>
    /// A grouping's header row. <see cref="Children"/> empty means the row itself may be the
    /// selectable member (a lone-member grouping).
    /// </summary>
    public sealed record GroupingRow : LoadGroupingNode
    {
        /// <summary>The grouping kind this row's subtree came from.</summary>
        public required LoadGrouping Grouping { get; init; }

        /// <summary>Required display name.</summary>
        public required string Name { get; init; }

        /// <summary>Optional description text.</summary>
        public required string Caption { get; init; }

        /// <summary>
        /// The row's governing member utilization ratio, or <c>null</c> when the grouping has no
        /// ranking members.
        /// </summary>
        public required double? RankingUtilization { get; init; }

        /// <summary>True when this grouping carries the model's governing member.</summary>
        public required bool IsGoverningMember { get; init; }

        /// <summary>The expandable member rows; empty by default.</summary>
        public IReadOnlyList<LoadGroupingNode> Children { get; init; } = [];
    }

    /// <summary>A multi-member grouping's indented member row.</summary>
    public sealed record MemberRow(LoadGroupingMember Member, bool IsGoverningMember) : LoadGroupingNode;
}
