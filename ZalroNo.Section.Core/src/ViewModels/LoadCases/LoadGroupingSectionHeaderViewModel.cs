using System;
using System.Collections.Generic;
using ZalroNo.Section.Core.State;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
/// One grouping's section header. Collapsing a header folds its whole subtree to one
/// clickable row; the header itself is not selectable, since the picker's selection is
/// always a case, never a grouping.
/// </summary>
/// <remarks>
/// Its <see cref="LoadGroupingPickerRowViewModel.Containers"/> are the groupings <b>above</b> its own, never its own
/// fold: a header is hidden by an enclosing collapse exactly the same way a leaf is, so
/// collapsing the parent grouping still hides a nested grouping's header beneath it, and
/// nothing inside the nested grouping's own fold state decides whether its header shows.
/// </remarks>
public sealed class LoadGroupingSectionHeaderViewModel
    : LoadGroupingPickerRowViewModel
{
    /// <summary>
    /// The containers stop at the grouping above this one. Including its own would let its own
    /// collapse hide the header, leaving no row to click to expand it.
    /// </summary>
    public LoadGroupingSectionHeaderViewModel(
        string title,
        int depth,
        IReadOnlyList<LoadGroupingSelection> containers)
        : base(depth, containers)
    {
        Title = title;
    }

    public string Title { get; }

    /// <summary>
    /// This is null so no selection ever matches a header, since the picker only selects cases.
    /// </summary>
    public override Guid? NamedCaseId => null;

    internal override void ShowExact(Guid? selectedCaseId, double? exact)
    {
        // A header always holds the scan's own reading of its case; an exact
        // check belongs to the one case it was run on (a member row).
    }
}
