using ReactiveUI.SourceGenerators;

using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
/// One <see cref="LoadGroupingNode"/> row. Every status it might carry is written once in <see cref="Apply"/>
/// — which runs on construction and again when the projection recomputes — so the projection's output change
/// is the one event carrying a row's state forward, and nothing reads the store at render time.
/// </summary>
public sealed partial class LoadGroupingRowViewModel : LoadGroupingPickerRowViewModel
{
    private readonly StateStore _stateStore;
    private readonly Action _onPicked;
    private readonly Action _onExpansionChanged;
    private LoadGroupingNode.GroupingRow _node;

    [Reactive] private bool _isExpanded = true;
    [Reactive] private bool _isSelected;
    [Reactive] private bool _isGoverning;
    [Reactive] private string _utilization;

    public LoadGroupingRowViewModel(
        StateStore stateStore,
        LoadGroupingNode.GroupingRow node,
        int depth,
        IReadOnlyList<LoadGroupingSelection> containers,
        Action onPicked,
        Action onExpansionChanged)
        : base(depth, containers)
    {
        _stateStore = stateStore;
        _node = node;
        _onPicked = onPicked;
        _onExpansionChanged = onExpansionChanged;
        // These four are read once from the construction node; Apply does not refresh them, so a
        // recompute that changes a row's name, caption, arm or children needs a new row.
        Arm = node.Grouping.SelectionArm;
        Name = node.Name;
        Caption = node.Caption;
        HasChildren = node.Children.Count > 0;
        Apply(node);
    }

    public LoadGroupingSelection Arm { get; }
    public string Name { get; }
    public string Caption { get; }

    public override Guid? NamedCaseId => _node.NamedCase?.Id;

    public bool HasChildren { get; }

    [ReactiveCommand]
    private void ToggleExpanded()
    {
        IsExpanded = !IsExpanded;
        _onExpansionChanged();
    }

    internal void Apply(LoadGroupingNode.GroupingRow node)
    {
        // The node is swapped first because NamedCaseId, ShowExact and Select all read it
        // afterwards.
        _node = node;
        Utilization = LoadGroupingCopy.Utilization(node.RankingUtilization);
        IsGoverning = node.IsGoverningMember;
    }

    /// <remarks>
    /// The exact figure stands in for the ranking one only on the row whose governing member is the
    /// selected case; a row without a ranking figure shows none.
    /// </remarks>
    internal override void ShowExact(Guid? selectedCaseId, double? exact)
    {
        // For example, ranking 0.82 with exact 0.79 shows 0.79 when the selected case governs this
        // row, and 0.82 otherwise or when exact is null. With no ranking figure, nothing is shown.
        double? shown = _node.RankingUtilization is { } ranking
            ? (selectedCaseId is { } caseId && _node.Grouping.GoverningMemberId == caseId ? exact : null) ?? ranking
            : null;
        Utilization = LoadGroupingCopy.Utilization(shown);
    }

    [ReactiveCommand]
    private void Select()
    {
        // The combination falls back from the named case to the resolved member, and otherwise
        // keeps the current selection.
        _stateStore.UpdateUi(s => s with
        {
            SelectedLoadGrouping = Arm,
            SelectedLoadCombinationId = NamedCaseId ?? _node.Grouping.ResolvedMemberId ?? s.SelectedLoadCombinationId
        });

        // The sheet the mouse opened is not the list's business; closing it is its.
        _onPicked();
    }
}
