using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Common;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

/// <summary>
/// The panel grid selection over shared transient UI state.
///
/// Selection is one shared set of reinforcement bar ids (<see cref="ReinforcementSelectionUi"/>),
/// mirrored by the canvas and compared by value. The grid works with bars or rows; the
/// <see cref="ReinforcementDisplayOptionsViewModel.DisplayByRow"/> option decides which of the two
/// the set is resolved into.
///
/// Re-entrance is cut by the set-value comparison: a set equal to the current grid selection is ignored.
/// </summary>
public partial class ReinforcementSelectionViewModel : ReactiveObject, IDisposable
{
    private readonly StateStore _stateStore;
    private readonly ReinforcementBarsViewModel _bars;
    private readonly ReinforcementRowsViewModel _rows;
    private readonly ReinforcementDisplayOptionsViewModel _display;
    private readonly CompositeDisposable _subscriptions = new();
    // Last selection snapshot we reconciled, for the move-vs-clear diff.
    private ImmutableHashSet<Guid> _seenSet = ImmutableHashSet.Create<Guid>();

    // `[Reactive]` / `[ObservableAsProperty]` fields become the public properties of the same name.

    /// <summary>The bar the panel acts on.</summary>
    [Reactive] private ReinforcementBarViewModel? _selectedBar;

    /// <summary>The row the panel acts on.</summary>
    [Reactive] private ReinforcementRowViewModel? _selectedRow;

    /// <summary>Every selected grid row.</summary>
    [Reactive] private IReadOnlyList<ReinforcementRowViewModel> _selectedRows = Array.Empty<ReinforcementRowViewModel>();

    /// <summary>Every selected grid bar.</summary>
    [Reactive] private IReadOnlyList<ReinforcementBarViewModel> _selectedBars = Array.Empty<ReinforcementBarViewModel>();

    /// <summary>Number of selected grid rows.</summary>
    [ObservableAsProperty] private int _selectedRowCount;

    public ReinforcementSelectionViewModel(StateStore stateStore,
        ReinforcementBarsViewModel bars,
        ReinforcementRowsViewModel rows,
        ReinforcementDisplayOptionsViewModel display)
    {
        _stateStore = stateStore;
        _bars = bars;
        _rows = rows;
        _display = display;

        _selectedRowCountHelper = this
            .WhenAnyValue(x => x.SelectedRows)
            .Select(r => r.Count)
            .ToProperty(this, x => x.SelectedRowCount);

        // Clearing the anchor row also clears the multi-row list. Every place that sets both lists
        // assigns the row first for this reason.
        this.WhenAnyValue(x => x.SelectedRow)
            .Where(row => row is null)
            .Subscribe(_ => SelectedRows = Array.Empty<ReinforcementRowViewModel>())
            .DisposeWith(_subscriptions);

        // Canvas / data mirror one shared set. Rows after bars so Row-major can recover the row from it.
        ReinforcementSelectionUi.Stream(_stateStore)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(ReconcileFromSet)
            .DisposeWith(_subscriptions);

        _bars.Settled.Subscribe(OnBarsChanged).DisposeWith(_subscriptions);
        _rows.Settled.Subscribe(OnRowsChanged).DisposeWith(_subscriptions);

        // Routes exceptions from each command through the shared error subscription instead of
        // letting them end the command's error stream.
        _subscriptions.SubscribeCommandErrors(DeleteSelectedBarCommand, DeleteSelectedBarsCommand, DuplicateSelectedBarCommand,
            DeleteSelectedRowCommand, DeleteSelectedRowsCommand, DuplicateRowCommand);
    }

    /// <summary>
    /// The data grid has a clicked row and its checkbox set. Whether the panel fields a bar or a row
    /// is the display dial; either way every grid selection is published.
    /// </summary>
    public void SyncGridSelection(object? item, IReadOnlyList<object?> items)
    {
        // SelectedRow must be assigned before SelectedRows. A null row empties SelectedRows
        // through the constructor subscription, which would wipe the list set below.
        SelectedRow = item as ReinforcementRowViewModel;
        SelectedBar = item as ReinforcementBarViewModel;
        SelectedRows = items.OfType<ReinforcementRowViewModel>().ToList();
        SelectedBars = items.OfType<ReinforcementBarViewModel>().ToList();
        // Publishes the union of anchors and lists. The stream then echoes it back into
        // ReconcileFromSet, where the equality check stops it.
        ReinforcementSelectionUi.Set(_stateStore, CurrentSelectedIds());
    }

    private void OnBarsChanged(ReadOnlyObservableCollection<ReinforcementBarViewModel> bars)
    {
        // Drop ids the refilter removed.
        var liveIds = bars.Select(b => b.Id).ToHashSet();
        var selection = ReinforcementSelectionUi.Get(_stateStore);
        // Publishes only when the refilter actually removed a selected id.
        if (selection.Count > 0 && selection.Any(id => !liveIds.Contains(id)))
        {
            selection = selection.Where(liveIds.Contains).ToImmutableHashSet();
            ReinforcementSelectionUi.Set(_stateStore, selection);
        }
        // Runs whether or not anything was pruned, against the pruned set.
        ReconcileFromSet(selection);
    }

    private void OnRowsChanged(ReadOnlyObservableCollection<ReinforcementRowViewModel> rows)
    {
        // Rows move on reassignment / reorder — follow the panel's row by content, else it silently
        // Applies the wrong row to the edited bar.
        var row = SelectedRow;
        // A row no longer in the collection is replaced by the first row sharing any bar id with
        // it. Old {a,b} after a reorder picks a row holding {b,c}, or null if none remains.
        if (row is not null && !rows.Contains(row))
        {
            var selIds = row.BarIds.ToHashSet();
            SelectedRow = rows.FirstOrDefault(r => r.BarIds.Any(selIds.Contains));
        }

        if (SelectedRows.Count > 0)
        {
            // Containment is by instance, so rebuilt rows are dropped from the multi-select rather
            // than followed. SelectedRows is only reassigned when something was dropped.
            var rowsStill = SelectedRows.Where(rows.Contains).ToList();
            if (rowsStill.Count != SelectedRows.Count)
            {
                SelectedRows = rowsStill;
            }
        }
    }

    /// <summary>
    /// Bring a changed selection set into the grid, per the display dial: row display resolves the
    /// set into rows first and falls back to bars; bar display does the reverse.
    /// </summary>
    private void ReconcileFromSet(ImmutableHashSet<Guid> ids)
    {
        // Ids that left the set since the last reconcile.
        var cleared = _seenSet.Except(ids);
        // Update before the early returns so the next reconcile diffs against this set, including
        // sets this panel published itself.
        _seenSet = ids;

        // The re-entrance stop: a set equal to the ids the grid already shows, such as the echo of
        // our own publish, changes nothing. _seenSet has already moved on, so the next diff still
        // starts from this set.
        if (CurrentSelectedIds().SetEquals(ids))
        {
            return;
        }

        if (ids.Count == 0)
        {
            SelectedBar = null;
            SelectedBars = Array.Empty<ReinforcementBarViewModel>();
            SelectedRow = null;
            SelectedRows = Array.Empty<ReinforcementRowViewModel>();
            return;
        }

        if (_display.DisplayByRow)
        {
            if (!SelectRowsHolding(ids, cleared))
            {
                // No row holds the set: fall back to bars.
                SelectBars(ids);
            }

            return;
        }

        // Column-major (dial off): bars first, rows only when no bar matches.
        if (!SelectBars(ids))
        {
            SelectRowsHolding(ids, cleared);
        }
    }

    private bool SelectBars(ImmutableHashSet<Guid> ids)
    {
        var live = _bars.Bars.Where(b => ids.Contains(b.Id)).ToList();
        if (live.Count == 0)
        {
            return false;
        }

        // The anchor is the first matching bar in _bars.Bars order, not set order.
        SelectedBar = live[0];
        SelectedBars = live;
        SelectedRow = null;
        SelectedRows = Array.Empty<ReinforcementRowViewModel>();
        return true;
    }

    /// <summary>
    /// Mirror the set's holding rows into the grid: anchor = the first holding row + every
    /// holding row.
    /// </summary>
    /// <returns>False only when no row holds any id of the set.</returns>
    private bool SelectRowsHolding(ImmutableHashSet<Guid> ids, ImmutableHashSet<Guid> left)
    {
        // A row counts as holding when it has any id of the set, not all of them. This still
        // returns true if every holding row is then filtered out as clicked off, leaving rows and
        // bars empty.
        var born = _rows.Rows.Where(r => r.BarIds.Any(ids.Contains)).ToList();
        if (born.Count == 0)
        {
            return false;
        }

        // Ids that left the set while their bars still exist were clicked off; a row holding any of
        // them is not selected.
        var clickedOff = left.Intersect(_stateStore.CurrentState.Reinforcement.Bars.Select(b => b.Id));
        var clickedRows = born.Where(r => !r.BarIds.Any(clickedOff.Contains)).ToList();
        SelectedRow = clickedRows.FirstOrDefault();
        SelectedRows = clickedRows;
        SelectedBar = null;
        SelectedBars = Array.Empty<ReinforcementBarViewModel>();
        return true;
    }

    private ImmutableHashSet<Guid> CurrentSelectedIds()
    {
        var builder = ImmutableHashSet.CreateBuilder<Guid>();
        // An anchor that is missing from its list still contributes its ids.
        if (SelectedBar is { } b)
        {
            builder.Add(b.Id);
        }

        foreach (var bar in SelectedBars)
        {
            builder.Add(bar.Id);
        }

        if (SelectedRow is { } r)
        {
            builder.UnionWith(r.BarIds);
        }

        foreach (var row in SelectedRows)
        {
            builder.UnionWith(row.BarIds);
        }

        return builder.ToImmutable();
    }

    /// <summary>Delete the bar the panel acts on.</summary>
    [ReactiveCommand]
    private void DeleteSelectedBar()
    {
        if (SelectedBar is null)
        {
            return;
        }

        using var deleteTime = PerformanceLogger.Time("Reinf.DeleteSelectedBar");
        _bars.RemoveBars(EditDescriptors.RemoveSelectedBar(), new HashSet<Guid> { SelectedBar.Id });
    }

    /// <summary>Delete every selected bar — one command over the multi-select.</summary>
    [ReactiveCommand]
    private void DeleteSelectedBars(IReadOnlyList<object?>? items)
    {
        // Bars among the command parameter win. The panel's SelectedBars is used only when items
        // is null or holds no bars.
        var selectedBars = items?.OfType<ReinforcementBarViewModel>().ToList() ?? [];
        if (selectedBars.Count == 0 && SelectedBars.Count > 0)
        {
            selectedBars = SelectedBars.ToList();
        }

        if (selectedBars.Count == 0)
        {
            return;
        }

        _bars.RemoveBars(EditDescriptors.RemoveSelectedBars(),
            selectedBars.Select(b => b.Id).ToHashSet());
    }

    /// <summary>Duplicate a bar, defaulting to the selected one.</summary>
    [ReactiveCommand]
    private void DuplicateSelectedBar(ReinforcementBarViewModel? bar)
    {
        bar ??= SelectedBar;
        if (bar is null)
        {
            return;
        }

        _bars.DuplicateBar(bar);
    }

    /// <summary>Delete the row the panel acts on.</summary>
    [ReactiveCommand]
    private void DeleteSelectedRow()
    {
        if (SelectedRow is null)
        {
            return;
        }

        _rows.RemoveRowBars(EditDescriptors.RemoveSelectedRebarRow(), SelectedRow.BarIds.ToHashSet());

        // Clearing the row also empties SelectedRows via the subscription.
        SelectedRow = null;
    }

    /// <summary>Delete every selected row — "Delete Row" over a multi-row selection.</summary>
    [ReactiveCommand]
    private void DeleteSelectedRows(IReadOnlyList<object?>? items)
    {
        // Rows among the command parameter win. The panel's SelectedRows is used only when items
        // is null or holds no rows.
        var selectedRows = items?.OfType<ReinforcementRowViewModel>().ToList() ?? [];
        if (selectedRows.Count == 0 && SelectedRows.Count > 0)
        {
            selectedRows = SelectedRows.ToList();
        }

        if (selectedRows.Count == 0)
        {
            return;
        }

        _rows.RemoveRowBars(EditDescriptors.RemoveSelectedRebarRows(),
            selectedRows.SelectMany(r => r.BarIds).ToHashSet());

        // The list is cleared before the row, so the subscription fired by the null row has
        // nothing left to clear.
        SelectedRows = Array.Empty<ReinforcementRowViewModel>();
        SelectedRow = null;
    }

    /// <summary>Duplicate every bar of a row, defaulting to the selected one.</summary>
    [ReactiveCommand]
    private void DuplicateRow(ReinforcementRowViewModel? row)
    {
        row ??= SelectedRow;
        if (row is null)
        {
            return;
        }

        _rows.DuplicateRow(row);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Clear the shared selection set: it belongs to this panel instance.
        ReinforcementSelectionUi.Set(_stateStore, ImmutableHashSet<Guid>.Empty);
        _subscriptions.Dispose();
    }
}
