using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>One leaf load-case row: a member, worked in at its own grouping.</summary>
public sealed partial class LoadGroupingMemberRowViewModel
    : LoadGroupingPickerRowViewModel
{
    private readonly StateStore _stateStore;
    private readonly LoadGroupingSelection _ownGrouping;
    private readonly Action _onPicked;

    [Reactive] private bool _isSelected;
    [Reactive] private bool _isGoverning;

    /// <summary>
    /// How hard this case works the section right now: the scan's own reading of
    /// every case, and the exact check's once it has run one on this section.
    /// </summary>
    [Reactive] private string _utilization;

    private double? _scan;

    public LoadGroupingMemberRowViewModel(
        StateStore stateStore,
        LoadGroupingNode.MemberRow node,
        int depth,
        IReadOnlyList<LoadGroupingSelection> containers,
        Action onPicked)
        : base(depth, containers)
    {
        _stateStore = stateStore;
        _onPicked = onPicked;
        // A member row needs at least one container. The nearest one is the grouping Select writes
        // back, so an empty list fails here instead of at pick time.
        _ownGrouping = ParentGrouping ?? throw new ArgumentException(
            "A member row always sits inside its grouping's row.",
            nameof(containers));
        CaseId = node.Member.Id;
        Name = node.Member.DisplayName;
        Apply(node);
    }

    public Guid CaseId { get; }

    public string Name { get; }

    public override Guid? NamedCaseId => CaseId;

    internal void Apply(LoadGroupingNode.MemberRow node)
    {
        // The scan reading is kept so ShowExact can fall back to it once the selection moves to
        // another case.
        _scan = node.Member.RankingUtilization;
        Utilization = LoadGroupingCopy.Utilization(_scan);
        IsGoverning = node.IsGoverningMember;
    }

    internal override void ShowExact(Guid? selectedCaseId, double? exact)
    {
        // The exact value applies only on the selected row. With no scan reading the row shows
        // none, even if an exact value exists. For example, with scan 0.82 and exact 0.91, the
        // selected row shows 0.91 and any other selection leaves it at 0.82.
        double? shown = selectedCaseId == CaseId ? exact : null;
        Utilization = LoadGroupingCopy.Utilization(_scan is { } scan ? shown ?? scan : null);
    }

    /// <summary>Selects this case wherever it sits in the hierarchy.</summary>
    [ReactiveCommand]
    private void Select()
    {
        // The grouping, the selected case and the manual pick are written in one update, so they
        // change together.
        _stateStore.UpdateUi(state => state with
        {
            SelectedLoadGrouping = _ownGrouping,
            SelectedLoadCombinationId = CaseId,
            ManuallyPickedCaseId = CaseId,
        });
        _onPicked();
    }
}
