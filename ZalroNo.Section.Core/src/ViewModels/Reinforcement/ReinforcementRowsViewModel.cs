using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

/// <summary>The rebar rows table: the projected rows and the add/remove/duplicate/merge commands. Owns the row projection
/// ProjectedRowsBinder (keyed by <see cref="ReinforcementRowViewModel.RowId"/> so a row keeps its UI state across bar-set changes).
/// <para>
/// <see cref="Settled"/> republishes the binder's settled materialised list once the coalesced sync has reconciled the rows with the
/// group projection.
/// </para>
/// Its observable properties (<see cref="RowsMergeMessage"/>, <see cref="IsSlabStrip"/>) and commands are the binding surface of the view.
/// </summary>
public partial class ReinforcementRowsViewModel : ReactiveObject, IDisposable
{
    private readonly StateStore _stateStore;
    private readonly ReinforcementCoverViewModel _cover;
    private readonly ReinforcementPlacementFeedbackViewModel _feedback;

    private readonly CompositeDisposable _subscriptions = new();
    private readonly ProjectedRowsBinder<BarRowDisplayGroup, ReinforcementRowViewModel> _rowsBinder;
    /// <summary>
    /// Replays the last settled list so a late subscriber still gets the current rows.
    /// </summary>
    private readonly ReplaySubject<ReadOnlyObservableCollection<ReinforcementRowViewModel>> _settled = new(1);
    /// <summary>
    /// Empty until the first state emission, so early rows get no seat note.
    /// </summary>
    private IReadOnlySet<Guid> _cornersBesideTheirRow = new HashSet<Guid>();

    [ObservableAsProperty]
    private string _rowsMergeMessage = string.Empty;

    [ObservableAsProperty]
    private bool _isSlabStrip;

    /// <summary>The projected, read-only rows from the ProjectedRowsBinder (the coalesced, keyed update).
    /// Projection identity is <see cref="ReinforcementRowViewModel.RowId"/>.</summary>
    public ReadOnlyObservableCollection<ReinforcementRowViewModel> Rows { get; }

    /// <summary>Emits the ProjectedRowsBinder's settled, materialised <see cref="Rows"/> list once the latest projected pass has reconciled it.
    /// Consumers needing the final rows subscribe here instead of sampling <see cref="Rows"/> while the binder's coalesced sync is pending.</summary>
    internal IObservable<ReadOnlyObservableCollection<ReinforcementRowViewModel>> Settled => _settled.AsObservable();

    public ReinforcementRowsViewModel(StateStore stateStore, ReinforcementCoverViewModel cover, ReinforcementPlacementFeedbackViewModel feedback, IScheduler binderScheduler)
    {
        _stateStore = stateStore;
        _cover = cover;
        _feedback = feedback;
        // Disposed along with the subscriptions, which completes Settled for its subscribers.
        _subscriptions.Add(_settled);

        _rowsBinder = ProjectedRowsBinder.ReadOnly(
            BarRowGroupingProjection.Create(
                _stateStore.State
                    .Select(s => (s.Reinforcement.Bars, s.Geometry.OverallWidth, s.Geometry.OverallHeight)),
                _stateStore.UiState.Select(ui => ui.PendingRowMerge)),
            g => g.RowId,
            g => WithSeatNote(ReinforcementRowViewModel.FromGroup(g, RowContext(g), this)),
            (vm, g) =>
            {
                // An existing row is updated in place and its seat note recomputed, because its
                // bar ids may have changed.
                vm.UpdateFrom(g, RowContext(g));
                WithSeatNote(vm);
            },
            resetThreshold: 25,
            onChangeset: rows => _settled.OnNext(rows),
            scheduler: binderScheduler);
        Rows = _rowsBinder.Items;
        _subscriptions.Add(_rowsBinder);

        // Merge prompt message — pure derivation from PendingRowMerge.
        _rowsMergeMessageHelper = _stateStore.UiState
            .Select(ui => ui.PendingRowMerge)
            .DistinctUntilChanged()
            .CombineLatest(
                _stateStore.State.Select(s => s.Reinforcement.Bars).DistinctUntilChanged(),
                (pm, bars) => FormatMergeMessage(pm, bars))
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.RowsMergeMessage);

        // Drop a stale merge prompt once the bars no longer support it.
        _ = _stateStore.State
            .Select(s => s.Reinforcement.Bars)
            .DistinctUntilChanged()
            .CombineLatest(
                _stateStore.UiState.Select(ui => ui.PendingRowMerge).DistinctUntilChanged(),
                (bars, pm) => (bars, pm))
            .Where(t => t.pm is not null && !BarRowGroupingProjection.IsMergeStillValid(t.bars, t.pm))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => _stateStore.UpdateUi(ui => ui with { PendingRowMerge = null }))
            .DisposeWith(_subscriptions);

        // Seat notes: republish the row notes whenever the set of corner bars beside their row changes.
        _stateStore.State
            .Select(BarSeat.CornersBesideTheirRow)
            .Subscribe(corners =>
            {
                _cornersBesideTheirRow = corners;
                // Rows created later by the binder get their note from the factory instead.
                foreach (var bar in Rows) WithSeatNote(bar);
            })
            .DisposeWith(_subscriptions);

        _isSlabStripHelper = _stateStore.State
            .Select(s => s.Geometry is SlabStripGeometryState)
            .DistinctUntilChanged()
            .ToProperty(this, x => x.IsSlabStrip);

        // Per-row validation tooltip — pushed from the placement-dots projection whenever it emits.
        _feedback.Dots.Subscribe(result =>
        {
            // Read on each emission so the tooltips follow a change of convention.
            var convention = _feedback.Convention;
            foreach (var row in Rows)
                row.SetValidation(ReinforcementPlacementDotsProjection.RowTooltip(result, row.Y, row.BarIds, convention));
        }).DisposeWith(_subscriptions);

        // Routes exceptions thrown by these commands to one handler so they are not left
        // unobserved.
        ReactiveCommandErrorExtensions.SubscribeCommandErrors(_subscriptions, AddRowCommand, RemoveRowCommand, MergeDuplicateRowsCommand);
    }

    /// <summary>Sets a row's seat note from the corner bars that sit beside their row.</summary>
    private ReinforcementRowViewModel WithSeatNote(ReinforcementRowViewModel row)
    {
        row.SeatNote = ReinforcementBarViewModel.SeatNoteFor(_cornersBesideTheirRow, row.BarIds);
        return row;
    }

    /// <summary>A projected group's row context — overall width and height and the specified cover, read off the current state.</summary>
    private ReinforcementRowViewModel.RowContext RowContext(BarRowDisplayGroup group)
    {
        var state = _stateStore.CurrentState;
        return new ReinforcementRowViewModel.RowContext(
            state.Geometry.OverallWidth, state.Geometry.OverallHeight,
            _cover.SpecifiedLongitudinalBarCoverMm(state, group.Bars[0].Diameter));
    }

    /// <summary>Applies a new Y to a row, re-screens and commits (an overlap veto rejects the edit).</summary>
    internal void EditRowY(Guid rowId, double y) =>
        EditRow(rowId, EditDescriptors.EditRebarRowPosition(_feedback.Convention), "Y", y: y);

    /// <summary>Re-packs a row with a new bar count (at least one bar).</summary>
    internal void EditRowBarCount(Guid rowId, int barCount) =>
        EditRow(rowId, EditDescriptors.EditRebarRowBarCount(), "BarCount", barCount: Math.Max(1, barCount));

    /// <summary>Re-packs a row with the bar count derived from a new spacing.</summary>
    internal void EditRowSpacing(Guid rowId, double spacing) =>
        EditRow(rowId, EditDescriptors.EditRebarRowSpacing(), "Spacing", spacing: spacing);

    /// <summary>Rewrites every diameter in a row, then re-packs it; a veto rejects the edit.</summary>
    internal void EditRowDiameter(Guid rowId, double diameter) =>
        EditRow(rowId, EditDescriptors.EditRebarRowDiameter(), "DiameterText", diameter: diameter);

    private void EditRow(Guid rowId, EditDescriptor edit, string editedField, double? y = null,
        int? barCount = null, double? spacing = null, double? diameter = null)
    {
        // A row that has left the projection since the edit began is ignored.
        var rowVm = Rows.FirstOrDefault(r => r.RowId == rowId);
        if (rowVm is null)
            return;

        var state = _stateStore.CurrentState;
        // A null argument keeps the row's current value.
        var currentY = y ?? rowVm.Y;
        var currentDia = diameter ?? rowVm.Diameter;
        // Cover depends on diameter, so it is taken for the new diameter before packing.
        var cover = _cover.SpecifiedLongitudinalBarCoverMm(state, currentDia);
        var overallWidth = state.Geometry.OverallWidth;

        int currentBarCount;
        // A spacing edit takes precedence over the bar count and derives it from the width and
        // cover.
        if (spacing.HasValue)
        {
            currentBarCount = ReinforcementRowViewModel.CalculateBarCountFromSpacing(
                spacing.Value, overallWidth, cover);
        }
        else
        {
            currentBarCount = barCount ?? rowVm.BarCount;
        }

        // The edited row's old bars are left out of the screen so the new row is never vetoed for
        // overlapping the bars it replaces.
        var newBarStates = rowVm.ToBars(currentY, currentBarCount, currentDia, overallWidth, cover);
        var oldBarIds = rowVm.BarIds.ToHashSet();

        var otherBars = state.Reinforcement.Bars
            .Where(b => !oldBarIds.Contains(b.Id))
            .ToList();

        // Nothing is dispatched on a veto; the row is told which field was rejected so the view
        // can revert that field.
        var result = BarSetPlacement.Screen(newBarStates, otherBars, state);
        if (result.Rejected.Count > 0)
        {
            _feedback.ShowMessage(ReinforcementCoverStrings.RowRejectedMessage(_feedback.Convention, currentY, result.SharedCause));
            rowVm.NotifyEditRejected(editedField);
            return;
        }

        // An edit that lands on another row's Y bucket raises a merge prompt.
        var landsOnOtherRow = otherBars
            .Any(b => BarRowGroupingProjection.Quantize(b.Y) == BarRowGroupingProjection.Quantize(currentY));

        // The binder applies this replacement group under the same RowId, bars ordered by X, so
        // the row keeps its UI state through the edit.
        var replacement = new BarRowDisplayGroup(rowId,
            [.. newBarStates.OrderBy(b => b.X)], currentY, false);
        if (!_rowsBinder.ExecuteEdit(() => _stateStore.DispatchImmediate(edit, s => s with
            {
                Reinforcement = s.Reinforcement with
                {
                    Bars =  s.Reinforcement.Bars.RemoveAll(b => oldBarIds.Contains(b.Id)).AddRange(newBarStates)
                }
            }), rowId, replacement))
        {
            // An edit the binder does not apply is treated as rejected.
            rowVm.NotifyEditRejected(editedField);
            return;
        }

        // The prompt is raised only after the binder has applied the edit; its source ids are the
        // new bars, not the old ones.
        if (landsOnOtherRow)
        {
            var sourceIds = newBarStates.Select(b => b.Id).ToImmutableList();
            _stateStore.UpdateUi(ui => ui with { PendingRowMerge = new PendingRowMerge(sourceIds, currentY) });
        }
    }

    private static string FormatMergeMessage(PendingRowMerge? pm, IReadOnlyList<ReinforcementBarState> bars)
    {
        // Empty when no merge is pending or the bars no longer support it.
        if (pm is null || !BarRowGroupingProjection.IsMergeStillValid(bars, pm))
            return string.Empty;
        var targetBucket = BarRowGroupingProjection.Quantize(pm.TargetY);
        // Counts every bar in the target bucket, including the moved row's bars.
        var count = bars.Count(b => BarRowGroupingProjection.Quantize(b.Y) == targetBucket);
        // Invariant formatting keeps a point decimal separator. For example, a target Y of 120
        // reads "120.0 mm".
        return FormattableString.Invariant($"2 rows share Y = {pm.TargetY:F1} mm ({count} bars total)");
    }

    // ---- Commands ----

    [ReactiveCommand]
    private void MergeDuplicateRows()
    {
        // Closes the merge prompt.
        _stateStore.UpdateUi(ui => ui with { PendingRowMerge = null });
    }

    [ReactiveCommand]
    private void AddRow()
    {
        using var addRowTimer = DesignCodes.Common.PerformanceLogger.Time("Reinf.AddRow");
        var state = _stateStore.CurrentState;
        var reinfModel = state.Reinforcement;

        // Compute the next free Y row: start at cover + half the default dia, advance by dia + 20 mm until it fits.
        var cover = _cover.SpecifiedLongitudinalBarCoverMm(state, reinfModel.DefaultDiameter);
        // The first try sits one half diameter above the cover. For example, cover 40 and diameter
        // 16 try Y = 48, then 84, 120, and so on in steps of 36.
        var candidateY = cover + reinfModel.DefaultDiameter / 2.0;
        var verticalStep = reinfModel.DefaultDiameter + 20.0;
        // The loop stops at the first Y whose three-bar row fits beside the existing bars, or once
        // Y reaches the overall height.
        while (candidateY < state.Geometry.OverallHeight)
        {
            var candidate = ReinforcementCalculationService.CalculateRowBars(
                candidateY, 3, reinfModel.DefaultDiameter, state.Geometry.OverallWidth, cover);
            if (BarSetPlacement.AllFit(candidate, reinfModel.Bars, state))
                break;
            candidateY += verticalStep;
        }

        if (candidateY >= state.Geometry.OverallHeight)
            return;

        // The bars are rebuilt for the Y the loop ended on, since the candidate set is local to
        // the loop.
        var newBarStates = ReinforcementCalculationService.CalculateRowBars(
            candidateY, 3, reinfModel.DefaultDiameter, state.Geometry.OverallWidth, cover);
        _stateStore.DispatchImmediate(EditDescriptors.AddRebarRow(), s => s with
        {
            Reinforcement = s.Reinforcement with
            {
                Bars = s.Reinforcement.Bars.AddRange(newBarStates)
            }
        });
    }

    /// <summary>Removes all bars of the given set in one dispatched edit.</summary>
    internal void RemoveRowBars(EditDescriptor edit, IReadOnlySet<Guid> barIds)
    {
        // An empty set dispatches nothing.
        if (barIds.Count == 0)
            return;
        _stateStore.DispatchImmediate(edit, s => s with
        {
            Reinforcement = s.Reinforcement with
            {
                Bars = s.Reinforcement.Bars.RemoveAll(b => barIds.Contains(b.Id))
            }
        });
    }

    [ReactiveCommand]
    private void RemoveRow(ReinforcementRowViewModel row)
    {
        // The command parameter can arrive as null from the view.
        if (row is null) return;
        // Remove every bar in the row.
        RemoveRowBars(EditDescriptors.RemoveRebarRow(), row.BarIds.ToHashSet());
    }

    internal void DuplicateRow(ReinforcementRowViewModel row)
    {
        var state = _stateStore.CurrentState;
        var overallWidth = state.Geometry.OverallWidth;
        var cover = _cover.SpecifiedLongitudinalBarCoverMm(state, row.Diameter);
        // The first try is one step past the source row. For example, Y 50 with diameter 20 tries
        // 90, then 130.
        var candidateY = row.Y + row.Diameter + 20.0;
        var verticalStep = row.Diameter + 20.0;
        while (candidateY < state.Geometry.OverallHeight)
        {
            var candidate = ReinforcementCalculationService.CalculateRowBars(
                candidateY, row.BarCount, row.Diameter, overallWidth, cover);
            // The screen includes the source row's own bars, so the copy is placed clear of them.
            if (BarSetPlacement.AllFit(candidate, state.Reinforcement.Bars, state))
                break;
            candidateY += verticalStep;
        }

        if (candidateY >= state.Geometry.OverallHeight)
            return;

        var newBarStates = ReinforcementCalculationService.CalculateRowBars(
            candidateY, row.BarCount, row.Diameter, overallWidth, cover);
        _stateStore.DispatchImmediate(EditDescriptors.DuplicateRebarRow(), s => s with
        {
            Reinforcement = s.Reinforcement with
            {
                Bars = s.Reinforcement.Bars.AddRange(newBarStates)
            }
        });
    }

    public void Dispose() => _subscriptions.Dispose();
}
