using System;
using System.Collections.Generic;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
/// One displayed row of the load-case picker: a grouping's section header or one
/// leaf load case. The picker is a flat list of these rows, and which rows show is
/// the joint fold state of every grouping that holds them.
/// </summary>
/// <remarks>
/// <para>A leaf's <see cref="Containers"/> are the section headers it sits under, the
/// nearest one last. Hiding a row is decided from <b>every</b> one of them, which is why
/// that list is kept at all rather than just the nearest header: a leaf sits several
/// groupings deep, and any collapsed grouping above it hides it. A header's own
/// <see cref="Containers"/> are the groupings <b>above</b> its own, so collapsing an
/// enclosing grouping still hides the nested one's header beneath it, and nothing under
/// <em>its</em> fold decides the nested one's visibility.</para>
/// <para>This view model only holds the answer in <see cref="IsRowVisible"/>; it is
/// computed elsewhere.</para>
/// </remarks>
public abstract class LoadGroupingPickerRowViewModel : ReactiveObject
{
    /// <summary>
    /// Being private protected, only classes in this assembly can derive a row kind.
    /// </summary>
    private protected LoadGroupingPickerRowViewModel(
        int depth,
        IReadOnlyList<LoadGroupingSelection> containers)
    {
        Depth = depth;
        // The list is kept as passed, enclosing-most first. ParentGrouping reads the last entry,
        // so reversed order would point a leaf at its outermost grouping.
        Containers = containers;
    }

    /// <summary>How many groupings deep this row sits (0 = top level), for indentation.</summary>
    public int Depth { get; }

    /// <summary>
    /// The section headers this row sits under, the enclosing-most first, so the last
    /// entry is the row's immediate parent and the first its outermost grouping.
    /// Empty for a top-level row.
    /// </summary>
    public IReadOnlyList<LoadGroupingSelection> Containers { get; }

    /// <summary>The grouping a row belongs to: the nearest header its row sits under.</summary>
    /// <remarks>A leaf's parent, and where selecting it lands the picker. <c>null</c> for a
    /// top-level row.</remarks>
    public LoadGroupingSelection? ParentGrouping =>
        Containers.Count == 0 ? null : Containers[^1];

    /// <summary>Whether this row is drawn.</summary>
    public bool IsRowVisible
    {
        get => _isRowVisible;
        // Only code in this assembly sets visibility, and setting an unchanged value raises no
        // notification.
        internal set => this.RaiseAndSetIfChanged(ref _isRowVisible, value);
    }

    /// <summary>
    /// A row starts visible, so it shows until the fold state is first applied to it.
    /// </summary>
    private bool _isRowVisible = true;

    /// <summary>The case this row names, for matching against the selection; null on a header row.</summary>
    public abstract Guid? NamedCaseId { get; }

    /// <summary>
    /// Shows <paramref name="exact"/> wherever this row names
    /// <paramref name="selectedCaseId"/>, and the scan's reading everywhere else
    /// (a header always shows the scan's own reading of its case), clearing the
    /// exact check off every row the moment the selection moves on.
    /// </summary>
    internal abstract void ShowExact(Guid? selectedCaseId, double? exact);
}
