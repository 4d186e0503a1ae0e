using System.Diagnostics.CodeAnalysis;

namespace ZalroNo.Section.Core.Projections;

using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The projection's picker: the displayed groupings and the picker tree built from them.
/// </summary>
public sealed record LoadGroupingPicker
{
    /// <summary>The empty picker — shared immutable singleton.</summary>
    public static LoadGroupingPicker Empty { get; } = new()
    {
        Groupings = [],
        Rows = [],
    };

    /// <summary>All distinct displayed groupings.</summary>
    public required IReadOnlyList<LoadGrouping> Groupings { get; init; }

    /// <summary>
    /// The picker tree in display order.
    /// </summary>
    public required IReadOnlyList<LoadGroupingNode> Rows { get; init; }

    /// <summary>
    /// Every row's subtree, depth-first in picker order — pre-order: a <see cref="LoadGroupingNode.GroupingRow"/>
    /// precedes its own <see cref="LoadGroupingNode.GroupingRow.Children"/>, which precede the
    /// next sibling. Section headers included.
    /// </summary>
    public IEnumerable<LoadGroupingNode> AllRows() => Rows.SelectMany(row => row.SelfAndDescendants());

    /// <summary>Every checkable member row, in picker order (section headers skipped).</summary>
    public IEnumerable<LoadGroupingMember> ListedCases() => AllRows().Select(row => row.NamedCase).OfType<LoadGroupingMember>();

    /// <summary>True when the picker lists a ULS design-envelope row (<see cref="LoadGrouping.UlsDesignEnvelope"/>).</summary>
    public bool ShowsUlsDesignEnvelopeRow => ShowsRowFor<LoadGrouping.UlsDesignEnvelope>();

    /// <summary>True when the picker lists an all-combinations row (<see cref="LoadGrouping.AllCombinations"/>).</summary>
    public bool ShowsAllCombinationsRow => ShowsRowFor<LoadGrouping.AllCombinations>();

    /// <summary>True when the picker lists an SLS combinations row (<see cref="LoadGrouping.SlsCombinations"/>).</summary>
    public bool ShowsSlsCombinationsRow => ShowsRowFor<LoadGrouping.SlsCombinations>();

    /// <summary>
    /// Searches the whole tree, including nested grouping rows, not just top-level Rows, and walks
    /// it again on every property read since nothing is cached. Any stops at the first match. The
    /// Empty picker, or one with only section headers and member rows, gives false. The type test
    /// also matches groupings derived from TGrouping.
    /// </summary>
    private bool ShowsRowFor<TGrouping>() where TGrouping : LoadGrouping =>
        AllRows().OfType<LoadGroupingNode.GroupingRow>().Any(row => row.Grouping is TGrouping);
}
