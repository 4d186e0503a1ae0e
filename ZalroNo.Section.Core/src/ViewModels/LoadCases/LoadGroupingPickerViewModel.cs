/*
 * Keeps a dropdown of load groupings and load combinations in step with design check runs and the
 * shared UI state. Each run recomputes the grouping projection and flattens its tree into nodes
 * that carry a depth and their ancestor arms. When the tree's shape signature changes, the row
 * view models are rebuilt; otherwise the existing rows take the new numbers in place. Selection
 * changes from the store, and every run, mark the chosen row, expand the rows that contain it and
 * recompute visibility. Inspection properties derive from the store's inspected check, bending
 * answers feed the utilization text, and all subscriptions end together on Dispose.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Bending;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.UI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
/// The custom dropdown over the viewer's load groupings and load combos, on the Load case tab.
///
/// Built from <see cref="LoadGroupingProjection"/>'s tree, flattened into one flat list with an
/// indent per depth. The tree holds section headers, grouping rows and their member rows; the flat
/// list shows one row at a time and hides the children of a collapsed parent. Selecting a row
/// expands every container above it.
/// </summary>
public sealed partial class LoadGroupingPickerViewModel : ReactiveUI.ReactiveObject, System.IDisposable, INotifyDisposed
{
    [Reactive]
    private bool _showPicker;

    [Reactive]
    private bool _isOpen;

    [Reactive]
    private string _selectedGroupingName = "Select a load grouping";

    [Reactive]
    private string _selectedCaseName;

    [Reactive]
    private string _selectedCaseUtilization;

    [ObservableAsProperty]
    private string _inspectionLabel;

    [ObservableAsProperty]
    private bool _isInspecting;

    [ObservableAsProperty]
    private string _leaveInspectionName = "";
    private readonly StateStore _stateStore;
    private readonly ObservableCollection<LoadGroupingPickerRowViewModel> _rows = [];
    private readonly CompositeDisposable _subscriptions = [];
    /// <summary>
    /// Starts empty, so a selection that arrives before any run resolves against no groupings and
    /// shows the placeholder name.
    /// </summary>
    private LoadGroupingPicker _picker = LoadGroupingPicker.Empty;
    private SelectedCaseBending _selectedBending;
    /// <summary>
    /// Starts null and Signature never returns null, so the first run always rebuilds, even when it
    /// has no rows.
    /// </summary>
    private string _lastSignature;
    private bool _disposed;

    public LoadGroupingPickerViewModel(
        StateStore stateStore,
        IDesignCheckRunProvider runProvider,
        ISelectedCaseBendingProvider selectedCaseBending,
        System.Reactive.Concurrency.IScheduler scheduler = null)
    {
        _stateStore = stateStore;
        // A passed scheduler replaces the main-thread scheduler for every ObserveOn below, so rows
        // and properties change on that one scheduler.
        var ui = scheduler ?? ReactiveUI.RxSchedulers.MainThreadScheduler;
        Rows = new System.Collections.ObjectModel.ReadOnlyObservableCollection<LoadGroupingPickerRowViewModel>(_rows);
        // Runs with a null answer are dropped, so the rows from the last non-null run stay on
        // screen.
        runProvider.Results.Select(static c => c.Answer).Where(static run => run != null)
            .ObserveOn(ui)
            .Subscribe(OnRun)
            .DisposeWith(_subscriptions);
        // Only these three selection fields are compared, so other UI state changes do not trigger
        // a reselect.
        stateStore.UiState
            .Select(static ui => (ui.SelectedLoadGrouping, ui.SelectedLoadCombinationId, ui.ManuallyPickedCaseId))
            .DistinctUntilChanged()
            .ObserveOn(ui)
            .Subscribe(t => ApplySelection(t.SelectedLoadGrouping, t.SelectedLoadCombinationId, t.ManuallyPickedCaseId))
            .DisposeWith(_subscriptions);
        // The label is null when no check is inspected or the inspected check is not shown in the
        // current state; null then drives IsInspecting to false and LeaveInspectionName to empty.
        _inspectionLabelHelper = stateStore.UiState
            .Select(static ui =>
            {
                var i = ui.InspectedCheck;
                return i?.IsShownIn(ui) == true ? CheckInspectionCopy.Label(i.CheckName, i.CombinationName) : null;
            })
            .DistinctUntilChanged()
            .ObserveOn(ui)
            .ToProperty(this, static x => x.InspectionLabel)
            .DisposeWith(_subscriptions);
        // No ObserveOn here: InspectionLabel is only set from the ui-scheduled pipeline above.
        _isInspectingHelper = this.WhenAnyValue(static x => x.InspectionLabel)
            .Select(static label => label != null)
            .ToProperty(this, static x => x.IsInspecting)
            .DisposeWith(_subscriptions);
        _leaveInspectionNameHelper = this.WhenAnyValue(static x => x.InspectionLabel)
            .Select(static label => label == null ? "" : CheckInspectionCopy.Leave(label))
            .ToProperty(this, static x => x.LeaveInspectionName)
            .DisposeWith(_subscriptions);
        // The demand registration joins the other subscriptions, so Dispose releases it too.
        selectedCaseBending.RequestDemand(nameof(LoadGroupingPickerViewModel)).DisposeWith(_subscriptions);
        // A new bending answer only refreshes the utilization text and rows' exact values; the
        // tree and the selection are left alone.
        selectedCaseBending.Bending.Select(static c => c.Answer).DistinctUntilChanged()
            .ObserveOn(ui)
            .Subscribe(bending =>
            {
                _selectedBending = bending;
                ShowSelectedCaseUtilization(_stateStore.CurrentUiState);
            })
            .DisposeWith(_subscriptions);
    }

    public System.Collections.ObjectModel.ReadOnlyObservableCollection<LoadGroupingPickerRowViewModel> Rows { get; }

    /// <summary>
    /// Row order must match the flattened order, because OnRun later updates rows by index. Rebuilt
    /// rows start with fresh expansion state.
    /// </summary>
    private void RebuildRows(IReadOnlyList<FlatNode> flattened)
    {
        _rows.Clear();
        foreach (var (node, depth, containers) in flattened)
        {
            // No discard arm: a node type outside these three makes the switch throw.
            LoadGroupingPickerRowViewModel row = node switch
            {
                LoadGroupingNode.SectionHeader header => new LoadGroupingSectionHeaderViewModel(header.Title, depth, containers),
                LoadGroupingNode.GroupingRow g => new LoadGroupingRowViewModel(_stateStore, g, depth, containers, CloseDropdown, ApplyExpansion),
                LoadGroupingNode.MemberRow m => new LoadGroupingMemberRowViewModel(_stateStore, m, depth, containers, CloseDropdown),
            };
            _rows.Add(row);
        }
    }

    private void CloseDropdown() => IsOpen = false;

    /// <summary>
    /// Hides every row whose ancestry crosses a collapsed ancestor. A row inside a collapsed
    /// ancestor still carries its own expansion state, which applies again once the ancestor
    /// is expanded.
    /// </summary>
    private void ApplyExpansion()
    {
        // Arms of the grouping rows that are currently collapsed.
        var collapsed = _rows.OfType<LoadGroupingRowViewModel>()
            .Where(row => !row.IsExpanded)
            .Select(static row => row.Arm)
            .ToHashSet();
        foreach (var row in _rows)
        {
            // A member under grouping A inside grouping B has containers [B, A]; collapsing B
            // hides it even while A is expanded.
            row.IsRowVisible = collapsed.Count == 0 || !row.Containers.Any(collapsed.Contains);
        }
    }

    private void OnRun(DesignCheckRun run)
    {
        _picker = LoadGroupingProjection.Compute(
            run.Inputs.LoadCases, run.Inputs.Envelopes,
            run.Rich.PerCaseRankingUtilization, CombinationEquationSets.For(run.Inputs.State.DesignCode));
        var flattened = Flatten(_picker.Rows);
        var signature = Signature(flattened);
        // The signature holds no numbers, so a run that only changes utilizations takes the else
        // branch and keeps the rows and their expansion state.
        if (signature != _lastSignature)
        {
            _lastSignature = signature;
            RebuildRows(flattened);
        }
        else
        {
            // Same shape, so the rows survive the run: only their numbers change.
            for (var i = 0; i < flattened.Count; i++)
            {
                (var node, _, _) = flattened[i];
                // An equal signature means the same count and node kinds in the same order, so
                // index i names the same row in both lists.
                switch (_rows[i])
                {
                    case LoadGroupingRowViewModel row when node is LoadGroupingNode.GroupingRow g:
                        row.Apply(g);
                        break;
                    case LoadGroupingMemberRowViewModel row when node is LoadGroupingNode.MemberRow m:
                        row.Apply(m);
                        break;
                    case LoadGroupingSectionHeaderViewModel when node is LoadGroupingNode.SectionHeader:
                        break;
                    default:
                        // Reached only if the rows and the tree fall out of step despite matching
                        // signatures.
                        throw new System.InvalidOperationException(
                            $"Picker row {i} is a {_rows[i].GetType().Name} but the tree has a {flattened[i].Node.GetType().Name} there.");
                }
            }
        }

        // An empty projection hides the picker and forces the dropdown closed.
        ShowPicker = _rows.Count > 0;
        if (!ShowPicker)
        {
            IsOpen = false;
        }

        // Reselects against the new rows, since the current selection may point at rows that did
        // not exist before this run.
        var ui = _stateStore.CurrentUiState;
        ApplySelection(ui.SelectedLoadGrouping, ui.SelectedLoadCombinationId, ui.ManuallyPickedCaseId);
    }

    private void ApplySelection(LoadGroupingSelection grouping, System.Guid? selectedId, System.Guid? pickedId)
    {
        var group = LoadGroupingProjection.ResolveSelected(_picker.Groupings, grouping);
        // False when there is no manual pick; true only when the manual pick is the selected
        // combination.
        var pickedSelectedMember = pickedId.HasValue && pickedId.Value == selectedId;
        var selectedRow = _rows.OfType<LoadGroupingRowViewModel>().FirstOrDefault(r => r.Arm == grouping);
        // Falls back from the matching grouping row's name to a member's display name found by id
        // in any grouping, then to the placeholder.
        SelectedGroupingName = selectedRow?.Name
            ?? _picker.Groupings.SelectMany(static g => g.Members).FirstOrDefault(m => selectedId is { } s && m.Id == s)?.DisplayName
            ?? "Select a load grouping";
        SelectedCaseName = selectedRow == null ? null : LoadGroupingCopy.SelectedCaseName(group, selectedId);
        ShowSelectedCaseUtilization(_stateStore.CurrentUiState);

        var commanded = group?.ResolvedMemberId;
        // && binds tighter than ||. If the grouping resolves to case X and case Y is selected,
        // member row Y is chosen; if X is selected and was not picked manually, no member row is
        // chosen and the grouping row is used.
        LoadGroupingPickerRowViewModel selectedGroup = commanded is { } s && selectedId is { } id && id != s || pickedSelectedMember
            ? MemberRowIn(grouping, selectedId)
            : null;
        // Also covers MemberRowIn finding no row. If neither exists, no row is marked.
        selectedGroup ??= selectedRow;

        // Exactly one row, grouping or member, is marked as selected.
        foreach (var row in _rows)
        {
            switch (row)
            {
                case LoadGroupingRowViewModel r:
                    r.IsSelected = ReferenceEquals(r, selectedGroup);
                    break;
                case LoadGroupingMemberRowViewModel m:
                    m.IsSelected = ReferenceEquals(m, selectedGroup);
                    break;
            }
        }

        // Expanding every container before ApplyExpansion makes the selected row visible.
        if (selectedGroup is not null)
        {
            var containers = selectedGroup.Containers.ToHashSet();
            foreach (var row in _rows.OfType<LoadGroupingRowViewModel>().Where(r => containers.Contains(r.Arm)))
            {
                row.IsExpanded = true;
            }
        }

        ApplyExpansion();
    }

    /// <summary>
    /// The selected case's utilization, taking the viewer's bending result when it belongs to
    /// the selected case; every row is handed that exact value too.
    /// </summary>
    private void ShowSelectedCaseUtilization(UiState ui)
    {
        // The selection's member is matched by id. Without a bending result for the case, the
        // member's ranking value is shown.
        var selectedMember = LoadGroupingProjection.ResolveSelected(_picker.Groupings, ui.SelectedLoadGrouping)?
            .Members.FirstOrDefault(m => m.Id == ui.SelectedLoadCombinationId);
        // The bending result counts only when it belongs to the selected combination; otherwise it
        // is null.
        var bending = _selectedBending != null && _selectedBending.LoadCaseId == ui.SelectedLoadCombinationId
            ? _selectedBending.Result.UtilizationRatio
            : (double?)null;
        // With no ranking value on the member, the text gets null even if a bending result exists;
        // with a ranking of 0.8 and a bending ratio of 0.9, 0.9 is shown.
        SelectedCaseUtilization = LoadGroupingCopy.Utilization(
            selectedMember?.RankingUtilization is { } ranking ? bending ?? ranking : null);
        foreach (var row in _rows)
        {
            row.ShowExact(ui.SelectedLoadCombinationId, bending);
        }
    }

    /// <summary>
    /// The member row within one grouping holding one load combination.
    /// </summary>
    private LoadGroupingMemberRowViewModel MemberRowIn(LoadGroupingSelection grouping, System.Guid? caseId)
        => _rows.OfType<LoadGroupingMemberRowViewModel>().FirstOrDefault(row =>
            row.ParentGrouping == grouping && row.CaseId == caseId);

    [ReactiveCommand]
    private void ToggleOpen() => IsOpen = !IsOpen;

    [ReactiveCommand]
    private void LeaveInspection() => _stateStore.UpdateUi(static ui => ui.InspectedCheck switch
    {
        { } i => i.Leave(ui),
        _ => ui,
    });

    /// <summary>
    /// In tree order, each node with the selection arms of its collapsible ancestors: a node
    /// shows unless one of those arms is collapsed.
    /// </summary>
    private static List<FlatNode> Flatten(IReadOnlyList<LoadGroupingNode> rows)
    {
        // Nodes are added in pre-order: a grouping row comes directly before its children.
        var flat = new List<FlatNode>();
        void Walk(IReadOnlyList<LoadGroupingNode> nodes, int depth, IReadOnlyList<LoadGroupingSelection> containers)
        {
            foreach (var node in nodes)
            {
                flat.Add(new FlatNode(node, depth, containers));
                // Only grouping rows with children recurse. Their children get depth + 1 and a new
                // list: the parent's arms plus this grouping's arm, outermost first.
                if (node is LoadGroupingNode.GroupingRow { Children.Count: > 0 } g)
                {
                    Walk(g.Children, depth + 1, [.. containers, g.Grouping.SelectionArm]);
                }
            }
        }

        Walk(rows, 0, []);
        return flat;
    }

    /// <summary>
    /// Encodes depth, node kind, and each node's identity and text per node, so any change in
    /// structure, naming or order yields a different string.
    /// </summary>
    private static string Signature(IReadOnlyList<FlatNode> flattened)
    {
        var signature = new System.Text.StringBuilder();
        foreach (var (node, depth, _) in flattened)
        {
            signature.Append(depth).Append(':');
            switch (node)
            {
                case LoadGroupingNode.SectionHeader header:
                    signature.Append("H|").Append(header.Title);
                    break;
                case LoadGroupingNode.GroupingRow g:
                    // A grouping without a named case appends nothing after the last separator.
                    signature.Append("G|").Append(g.Grouping.SelectionArm).Append('|').Append(g.Name).Append('|').Append(g.Caption).Append('|').Append(g.NamedCase?.Id);
                    break;
                case LoadGroupingNode.MemberRow m:
                    signature.Append("M|").Append(m.Member.Id).Append('|').Append(m.Member.DisplayName);
                    break;
            }
            signature.Append(';');
        }
        return signature.ToString();
    }

    /// <summary>
    /// Containers holds the arms of every enclosing grouping row, outermost first; ApplyExpansion
    /// and ApplySelection test it.
    /// </summary>
    private readonly record struct FlatNode(LoadGroupingNode Node, int Depth, IReadOnlyList<LoadGroupingSelection> Containers);

    public event System.EventHandler Disposed;

    public void Dispose()
    {
        // Repeated calls return here, so Disposed is raised at most once.
        if (_disposed) return;
        _disposed = true;
        // Raised before the subscriptions end, so handlers still see a live object.
        Disposed?.Invoke(this, System.EventArgs.Empty);
        _subscriptions.Dispose();
    }
}
