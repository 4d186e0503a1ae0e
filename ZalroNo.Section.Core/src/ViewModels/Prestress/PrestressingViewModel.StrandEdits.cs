using System.Collections.Immutable;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.CoverFix;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Base;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DomainObjects;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Prestress;

/// <summary>
/// Strand layout VM - the cover-adequacy inspector context. The strand list is
/// a state collection, ordered and immutable.
/// The top-bar CoverViewModel is a sibling; strand-specific state (judgements, sentinel minimum,
/// footprint) lives here, fed by the shared StrandCoverState.
/// </summary>
public partial class PrestressingViewModel : ValidatableViewModelBase, IStrandRowEdits, IStrandPatternHost
{
    private void SetupTransferSelectionSync()
    {
        _stateStore.State
            .Select(s => s.Prestressing.TransferLoading)
            .DistinctUntilChanged()
            .ObserveOn(_mainScheduler)
            .Subscribe(transfer =>
            {
                // ResolveTransferSelection is already writing the view from the store; handling
                // this emission too would re-enter it.
                if (_isResolvingTransferSelection)
                    return;

                ResolveTransferSelection();
            })
            .DisposeWith(_subscriptions);

        // The open editor drives the transfer combination from its own dropdown;
        // reconcile store and view from that.
        this.WhenAnyValue(x => x.SelectedTransferCombination)
            .Skip(1)
            .Where(_ => !_isResolvingTransferSelection)
            .Subscribe(selection =>
            {
                // A cleared dropdown writes nothing, so the stored transfer loading stays as it
                // was.
                if (selection is null)
                    return;

                // The store already holds this combination, so nothing is dispatched; this avoids
                // an empty undo step and stops the store-to-view sync from echoing back here.
                if (_stateStore.CurrentState.Prestressing.TransferLoading is TransferLoading.FromCombination f
                    && f.Combination.RuntimeId == selection.Id)
                    return;

                _stateStore.DispatchImmediate(
                    EditDescriptors.SetTransferLoading(selection.Name),
                    state => state with
                    {
                        Prestressing = state.Prestressing with
                        {
                            TransferLoading = new TransferLoading.FromCombination(
                                selection.Reference)
                        }
                    });

                // The store can end up without this selection after the dispatch; the view is then
                // pulled back to whatever the store holds, so the dropdown never shows an
                // uncommitted combination.
                if (_stateStore.CurrentState.Prestressing.TransferLoading is not TransferLoading.FromCombination f2
                    || f2.Combination.RuntimeId != selection.Id)
                    ResolveTransferSelection();
            })
            .DisposeWith(_subscriptions);

        // The view-to-store stream skips its first value, so the initial selection is resolved
        // from the store here.
        ResolveTransferSelection();
    }

    private void ResolveTransferSelection()
    {
        var id = (_stateStore.CurrentState.Prestressing.TransferLoading as TransferLoading.FromCombination)
            ?.Combination.RuntimeId;
        // The selection is null when the store holds no FromCombination, or when its id matches no
        // listed combination.
        var item = id is { } guid
            ? TransferCombinations.FirstOrDefault(c => c.Id == guid)
            : null;

        // Setting the same instance again is skipped, which also keeps the guard flag untouched.
        if (ReferenceEquals(item, SelectedTransferCombination))
            return;

        // The flag stops the view-to-store subscription from dispatching this write back;
        // try/finally clears it even if the setter throws.
        _isResolvingTransferSelection = true;
        try
        {
            SelectedTransferCombination = item;
        }
        finally
        {
            _isResolvingTransferSelection = false;
        }
    }

    /// <summary>The VM's only strand factory: projection rows and user additions alike.</summary>
    private StrandRowViewModel CreateStrandVm(StrandState initial)
    {
        var vm = new StrandRowViewModel(initial, this);
        // A new row is seeded from the current cover snapshots because the cover streams below
        // only update rows already in Strands.
        var (footprint, kind) = Cover.CurrentFootprint();
        vm.Footprint = footprint;
        vm.Kind = kind;
        vm.CoverMinimum = Cover.CurrentStrandDemand().Minimum;
        vm.FaceJudgement = JudgementOf(Cover.CurrentJudgements(), initial.Id);
        vm.CoverResolver = ReinforcementCoverViewModel.CreateCoverResolver(_stateStore.CurrentState.Geometry);
        vm.IsSessionIgnored = Cover.IsSessionIgnored(initial.Id);
        return vm;
    }

    private void SubscribeCoverContext()
    {
        Cover.RequiredClearCoverToStrand
            .Subscribe(minimum =>
            {
                foreach (var row in Strands)
                    row.CoverMinimum = minimum;
            })
            .DisposeWith(_subscriptions);

        Cover.StrandFootprint
            .Subscribe(footprint =>
            {
                foreach (var row in Strands)
                {
                    row.Footprint = footprint.Item1;
                    row.Kind = footprint.Item2;
                }
            })
            .DisposeWith(_subscriptions);

        Cover.StrandCoverResolver
            .Subscribe(resolver =>
            {
                foreach (var row in Strands)
                    row.CoverResolver = resolver;
            })
            .DisposeWith(_subscriptions);

        Cover.HollowCoreStrandJudgements
            .Subscribe(judgements =>
            {
                foreach (var row in Strands)
                    row.FaceJudgement = JudgementOf(judgements, row.Id);
            })
            .DisposeWith(_subscriptions);

        Cover.SessionIgnoredStrandIds
            .Subscribe(ignored =>
            {
                foreach (var row in Strands)
                {
                    var isIgnored = ignored.Contains(row.Id);
                    // The flag is written only when it changes, which avoids change notifications
                    // on every emission.
                    if (row.IsSessionIgnored != isIgnored)
                        row.IsSessionIgnored = isIgnored;
                }
            })
            .DisposeWith(_subscriptions);
    }

    private static StrandFaceJudgement? JudgementOf(
        IReadOnlyDictionary<Guid, StrandFaceJudgement>? judgements, Guid id)
        => judgements is not null && judgements.TryGetValue(id, out var judgement) ? judgement : null;

    public void EditStrandDesiredCover(Guid id, double targetCoverMm)
    {
        var row = Strands.FirstOrDefault(s => s.Id == id);
        if (row is not null)
            Cover.EditStrandDesiredCover(row, targetCoverMm);
    }

    /// <summary>
    /// Debonded-length edits are always refused here. Only the matching row, if one exists, is
    /// notified.
    /// </summary>
    void IStrandRowEdits.EditStrandDebondedLeft(Guid id, double value)
        => Strands.FirstOrDefault(row => row.Id == id)?.NotifyEditRejected("DebondedLeft_m");

    void IStrandRowEdits.EditStrandDebondedRight(Guid id, double value)
        => Strands.FirstOrDefault(row => row.Id == id)?.NotifyEditRejected("DebondedRight_m");

    public void EditStrandX(Guid id, double value)
        => GuardStrandEdit(EditDescriptors.EditStrandHorizontalPosition(Placement.Convention), id, nameof(StrandRowViewModel.X),
            s => Math.Abs(s.X - value) < 1e-9 ? s : s with { X = value });

    public void EditStrandY(Guid id, double value)
        => GuardStrandEdit(EditDescriptors.EditStrandVerticalPosition(Placement.Convention), id, nameof(StrandRowViewModel.Y),
            s => Math.Abs(s.Y - value) < 1e-9 ? s : s with { Y = value });

    public void EditStrandCount(Guid id, int value)
    {
        // Counts below 1 become 1; for example 0 or -3 is stored as 1. An unknown id or an
        // unchanged count dispatches nothing.
        var clamped = Math.Max(1, value);
        var strands = DiscreteStrandsOf(_stateStore.CurrentState.Prestressing);
        var index = strands.FindIndex(s => s.Id == id);
        if (index < 0 || strands[index].StrandCount == clamped)
            return;

        _strandsBinder.UpdateRow(
            EditDescriptors.EditStrandCount(),
            id,
            s => s with { StrandCount = clamped });
    }

    public void EditStrandArea(Guid id, double value)
        => UpdateStrandValue(EditDescriptors.EditStrandArea(), id, s => s.A_p_strand_mm2, (s, v) => s with { A_p_strand_mm2 = v }, value);

    public void EditStrandInitialStress(Guid id, double value)
        => UpdateStrandValue(EditDescriptors.EditStrandInitialStress(), id, s => s.InitialStress_MPa, (s, v) => s with { InitialStress_MPa = v }, value);

    private void UpdateStrandValue(
        EditDescriptor edit,
        Guid id,
        Func<StrandState, double> read,
        Func<StrandState, double, StrandState> write,
        double value)
    {
        var strands = DiscreteStrandsOf(_stateStore.CurrentState.Prestressing);
        var index = strands.FindIndex(s => s.Id == id);
        // An unknown id, or a value within 1e-9 of the stored one, dispatches nothing, so no empty
        // undo step is recorded.
        if (index < 0 || Math.Abs(read(strands[index]) - value) < 1e-9)
            return;

        _strandsBinder.UpdateRow(edit, id, s => write(s, value));
    }

    /// <summary>The shared guard for the X/Y cell edits: geometric only (no settle
    /// recompute), rejected when the candidate position fails placement validation.</summary>
    private void GuardStrandEdit(EditDescriptor edit, Guid id, string editedField,
        Func<StrandState, StrandState> transform)
    {
        var state = _stateStore.CurrentState;
        var strands = DiscreteStrandsOf(state.Prestressing);
        var index = strands.FindIndex(s => s.Id == id);
        if (index < 0)
            return;

        var current = strands[index];
        var candidate = transform(current);
        // This is record equality, so an unchanged candidate causes no dispatch and no rejection.
        if (candidate == current)
            return;

        var (footprint, kind) = ReinforcementOccupancy.StrandFootprint(
            state.Prestressing.System, RequiredDiscreteDiameterOf(state.Prestressing));
        var self = new OccupancyDisk(id, candidate.X, candidate.Y, footprint, kind);
        var obstacles = ReinforcementOccupancy.FromState(state);
        // Cell edits are checked with zero surface clearance. Only the seed probe applies the
        // specified strand cover.
        var environment = ReinforcementOccupancy.EnvironmentFor(state, 0, null);
        var rejection = ReinforcementPlacementValidator.ValidateCandidate(self, obstacles, environment);

        if (rejection.Count > 0)
        {
            // The row is told first, then the rejection and its localized reasons are published to
            // other listeners.
            Strands.FirstOrDefault(s => s.Id == id)?.NotifyEditRejected(editedField);
            _placementRejected.OnNext(new ReinforcementPlacementRejection(
                id, editedField, ReinforcementValidationStrings.ForPlacement(rejection)));
            return;
        }

        // The candidate built and validated from this snapshot is committed as is, not re-derived
        // from the row handed in.
        _strandsBinder.UpdateRow(edit, id, _ => candidate);
    }

    // Auto-add seed: candidate rows are swept top-down and the strand columns of each web
    // are tried in turn; the first column set whose strands are all clear is committed.
    [ReactiveCommand]
    private void AddStrand()
    {
        var state = _stateStore.CurrentState;
        var design = _coverAdequacyService.SpecifiedStrandCover_mm(state);

        // The specified strand cover first, then zero clearance as the fallback.
        foreach (var clearance in new[] { design, 0 })
        {
            var (ys, footprint, isClear) = StrandSeedProbe(state, clearance);
            // The columns are materialised once because they are walked again for every row.
            var columns = StrandSeedColumns(state.Geometry, footprint).ToList();
            foreach (var y in ys)
                foreach (var xs in columns)
                    if (xs.All(x => isClear(x, y)))
                    {
                        Commit(xs, y);
                        return;
                    }
        }

        // Nothing is clear at either clearance: a single strand at mid-width on the first row.
        var neutralYs = StrandSeedProbe(state, 0).Ys;
        Commit([state.Geometry.OverallWidth / 2], neutralYs.First());
        return;

        void Commit(double[] columnXs, double y)
        {
            // Every seeded strand uses the live discrete default area and the model initial
            // stress.
            var additions = columnXs
                .Select(x => SeedStrandAt(_stateStore.CurrentState.Prestressing, x, y))
                .ToArray();
            _stateStore.DispatchImmediate(
                EditDescriptors.AddStrand(),
                s => s with
                {
                    Prestressing = WithDiscreteStrands(s.Prestressing, strands => strands.AddRange(additions))
                });
        }
    }

    /// <summary>The centre of each web of a voided outline: the left edge web, the webs
    /// between neighbouring voids and the right edge web. A section without voids has none.</summary>
    private static IEnumerable<double> WebCentres(GeometryState geometry)
    {
        // A non-voided outline, or one without voids, yields no web centres.
        if (geometry is not VoidedOutlineGeometryState { Voids: { Count: > 0 } voids })
            yield break;

        var edges = voids
            .Select(v => v.ResolveRing().Bounds)
            .Select(b => (Left: b.MinX.Millimeters, Right: b.MaxX.Millimeters))
            .OrderBy(b => b.Left)
            .ToList();

        // This assumes the outline starts at x = 0. Example: width 1200 with voids spanning
        // 100-300 and 500-700 gives web centres 50, 400 and 950.
        yield return edges[0].Left / 2;
        for (var i = 1; i < edges.Count; i++)
            yield return (edges[i - 1].Right + edges[i].Left) / 2;
        yield return (edges[^1].Right + geometry.OverallWidth) / 2;
    }

    /// <summary>The seed probe: the candidate rows from the top down, the horizontal strand
    /// spacing, and the clearance predicate against the existing occupancy at the given
    /// surface clearance. The footprint is the live discrete layout's own diameter.</summary>
    private (IEnumerable<double> Ys, double Footprint, Func<double, double, bool> IsClear) StrandSeedProbe(
        ApplicationState state, double clearance_mm)
    {
        var prestressing = state.Prestressing;
        var (footprint, kind) = ReinforcementOccupancy.StrandFootprint(
            prestressing.System, RequiredDiscreteDiameterOf(prestressing));
        var obstacles = ReinforcementOccupancy.FromState(state);
        var environment = ReinforcementOccupancy.EnvironmentFor(state, clearance_mm, null);
        var rule = TendonSpacingProjection.Rule(prestressing.System);
        var d_g = state.Concrete.MaxAggregateSize_mm;
        var radius = footprint / 2;
        // Rows keep a whole strand plus clearance inside the height. Example: height 200,
        // footprint 12.5, clearance 30 and pitch 40 give minY 36.25, maxY 163.75 and rows 163.75,
        // 123.75, 83.75 and 43.75. If minY exceeds maxY there are no rows.
        var minY = radius + environment.SurfaceClearance_mm;
        var maxY = state.Geometry.OverallHeight - radius - environment.SurfaceClearance_mm;
        var rowPitch = CentreSpacing(TendonSpacingEvaluator.SpacingDirection.Vertical);

        // Vertical rows descend from the top.
        var ys = Enumerable.Range(0, int.MaxValue).TakeWhile(i => minY + i * rowPitch <= maxY)
            .Select(i => maxY - i * rowPitch);
        // The tuple slot named Footprint carries this centre spacing, not the strand diameter; the
        // caller passes it to StrandSeedColumns as such.
        var sliceMinimum = CentreSpacing(TendonSpacingEvaluator.SpacingDirection.Horizontal);
        return (ys, sliceMinimum, IsClear);

        // The footprint plus the minimum clear spacing in that direction, rounded up to the next 5 mm.
        double CentreSpacing(TendonSpacingEvaluator.SpacingDirection direction)
            => Math.Ceiling((footprint + direction.Limit_mm(rule, footprint, d_g)) / 5d) * 5d;

        bool IsClear(double x, double y)
        {
            // The probe disk has an empty id because it stands for no stored strand.
            var disk = new OccupancyDisk(Guid.Empty, x, y, footprint, kind);
            return ReinforcementPlacementValidator.ValidateCandidate(disk, obstacles, environment).Count == 0;
        }
    }

    /// <summary>Removes one strand row in one commit.</summary>
    [ReactiveCommand]
    private void RemoveStrand(StrandRowViewModel row)
    {
        if (row is null)
            return;

        _stateStore.DispatchImmediate(
            EditDescriptors.RemoveStrand(),
            state => state with
            {
                Prestressing = WithDiscreteStrands(state.Prestressing, strands => strands.RemoveAll(s => s.Id == row.Id))
            });
    }

    /// <summary>Removes the strands a multi-select row-header drag selected, in one commit
    /// and one undo step; no selection falls back to the current row.</summary>
    [ReactiveCommand]
    private void RemoveSelectedStrands(IReadOnlyList<object>? items)
    {
        // A null list is treated as empty. Items that are not strand rows are ignored, and
        // duplicates collapse in the set.
        var ids = (items ?? Array.Empty<object>()).OfType<StrandRowViewModel>().Select(s => s.Id).ToHashSet();
        if (ids.Count == 0)
        {
            // RemoveStrand does nothing when no row is selected either.
            RemoveStrand(SelectedStrand);
            return;
        }

        _stateStore.DispatchImmediate(
            ids.Count == 1 ? EditDescriptors.RemoveStrand() : EditDescriptors.RemoveStrands(),
            state => state with
            {
                Prestressing = WithDiscreteStrands(state.Prestressing, strands => strands.RemoveAll(s => ids.Contains(s.Id)))
            });
    }

    /// <summary>Removes every strand row in one commit and one undo step.</summary>
    [ReactiveCommand]
    private void ClearStrands()
        => _stateStore.DispatchImmediate(
            EditDescriptors.RemoveAllStrands(),
            state => state with
            {
                Prestressing = WithDiscreteStrands(state.Prestressing, strands => strands.Clear())
            });

    // Pure accessors over the discrete layout arm.

    private static ImmutableList<StrandState> DiscreteStrandsOf(PrestressingState ps)
        => ps.Layout is DiscreteStrands discrete ? discrete.Strands : ImmutableList<StrandState>.Empty;
    /// <summary>
    /// Both accessors give null for a non-discrete layout.
    /// </summary>
    private static double? DiscreteDefaultAreaOf(PrestressingState ps)
        => ps.Layout is DiscreteStrands discrete ? discrete.DefaultIndividualStrandArea_mm2 : null;
    private static double? DiscreteDiameterOf(PrestressingState ps)
        => ps.Layout is DiscreteStrands discrete ? discrete.IndividualStrandDiameter_mm : null;

    /// <summary>The discrete strand footprint the occupancy checks use. This editor's whole
    /// state machine requires <c>RememberedLayout</c> to have restored a discrete
    /// <c>Layout</c> before any edit/add/remove command can observe it, so a null here is
    /// unreachable, not a designed fallback - assert the invariant rather than modelling
    /// the comparison against an illegal state.</summary>
    private static double RequiredDiscreteDiameterOf(PrestressingState ps)
        => DiscreteDiameterOf(ps)
           ?? throw new UnreachableException($"{nameof(DiscreteDiameterOf)} is null where RememberedLayout guarantees {nameof(DiscreteStrands)}.");

    /// <summary>The seed's strand: the live discrete default area, the model initial stress.</summary>
    private static StrandState SeedStrandAt(PrestressingState ps, double x_mm, double y_mm)
    {
        // The with expression copies what Create returned, so the two property writes below change
        // only this template.
        return StrandState.Create(x_mm, y_mm, 1) with
        {
            A_p_strand_mm2 = DiscreteDefaultAreaOf(ps)
                ?? throw new UnreachableException($"{nameof(DiscreteDefaultAreaOf)} is null where RememberedLayout guarantees {nameof(DiscreteStrands)}."),
            InitialStress_MPa = ps.DefaultInitialStress_MPa,
        };
    }

    /// <summary>Discrete-only strand mutation: a non-discrete system is a wiring invariant
    /// break (the editor layout gate swaps PT editors out), caught here.</summary>
    private static PrestressingState WithDiscreteStrands(PrestressingState ps,
        Func<ImmutableList<StrandState>, ImmutableList<StrandState>> transform)
    {
        if (ps.Layout is not DiscreteStrands discrete)
            // The editor's layout gate swaps these VMs out for a non-discrete system, so a
            // strand commit against one is a wiring invariant break, not a recoverable case.
            throw new UnreachableException(
                $"{ps.Layout.GetType().Name} is a prestress layout with no WithDiscreteStrands arm - RememberedLayout should have restored a discrete layout before this beam/column-only editor's edit commands could run.");

        return ps with { Layout = discrete with { Strands = transform(discrete.Strands) } };
    }

    /// <summary>Writes the discrete layout's default strand area; a null area or a
    /// non-discrete layout leaves the state unchanged.</summary>
    private static PrestressingState WithDiscreteDefaultArea(PrestressingState ps, double? area)
    {
        // A null area or a non-discrete layout returns the same instance unchanged.
        if (area is not { } a || ps.Layout is not DiscreteStrands discrete)
            return ps;

        return ps with { Layout = discrete with { DefaultIndividualStrandArea_mm2 = a } };
    }
}
