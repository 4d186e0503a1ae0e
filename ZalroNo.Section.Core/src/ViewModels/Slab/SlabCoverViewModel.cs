/*
 * Exposes cover checks for a slab's prestressing strand layers and reinforcement bar layers,
 * recomputing its flags whenever the state store or the cover adequacy service emits. A session
 * ignore set of layer ids lives in a subject, and each state or cover tick prunes it so that only
 * ids of layers that are still short survive. The fix commands compute moves through
 * SlabLayerCover against a snapshot of the current state and dispatch immutable edits. The sweep
 * moves every short layer, strands first, in one dispatch. The per-layer commands either move one
 * layer or add its id to the ignore set.
 */
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.CoverFix;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Prestress;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.DesignCodes.Eurocode2.Durability;
using NetTopologySuite.Geometries;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Serilog;

namespace ZalroNo.Section.Core.ViewModels.Slab;

/// <summary>
/// Reinforcement cover for a slab: the prestressing strand layers and the reinforcement bar layers are checked against
/// the required cover, can be moved to it, or have their violation ignored for the session.
/// </summary>
public partial class SlabCoverViewModel : ReactiveObject, IDisposable
{
    private readonly StateStore _stateStore;
    private readonly ICoverAdequacyService _coverAdequacyService;
    private readonly ICoordinateConventionSource _conventionSource;
    private readonly CompositeDisposable _subscriptions = [];

    /// <summary>
    /// A BehaviorSubject, so that Value reads the set synchronously and late subscribers such as
    /// CombineLatest get the latest set at once. It starts empty.
    /// </summary>
    private readonly BehaviorSubject<ImmutableHashSet<Guid>> _sessionIgnoredLayerIds = new(ImmutableHashSet<Guid>.Empty);

    [ObservableAsProperty]
    private IReadOnlyList<DetailingCheckDisplay> _detailingChecks = [];

    [ObservableAsProperty]
    private bool _anyLayerShortOfCover;

    [ObservableAsProperty]
    private bool _anyVisibleStrandLayerChip;

    [ObservableAsProperty]
    private bool _anyVisibleBarLayerChip;

    [Reactive]
    private string _coverMessage = string.Empty;

    public SlabCoverViewModel(
        StateStore stateStore,
        ICoverAdequacyService coverAdequacyService,
        IScheduler mainScheduler,
        ICoordinateConventionSource conventionSource)
    {
        _stateStore = stateStore;
        _coverAdequacyService = coverAdequacyService;
        _conventionSource = conventionSource;
        // Registered with the subscriptions so that Dispose also disposes the subject.
        _subscriptions.Add(_sessionIgnoredLayerIds);

        // Carries no payload, so listeners re-query ContextFor and IsSessionIgnored. It fires on
        // each cover result and on each change to the ignore set, delivered on the main scheduler.
        CoverContextChanged = _coverAdequacyService.Result.Select(_ => Unit.Default)
            .Merge(_sessionIgnoredLayerIds.Select(_ => Unit.Default))
            .ObserveOn(mainScheduler);

        // Rebuilt only when a cover result arrives. BuildDetailingChecks reads whatever state is
        // current at that moment.
        _detailingChecksHelper = _coverAdequacyService.Result.ObserveOn(mainScheduler)
            .Select(_ => BuildDetailingChecks())
            .ToProperty(this, x => x.DetailingChecks);

        // Ticks on any state change or cover result. Every consumer below recomputes from current
        // values and ignores what was emitted.
        var strandState = _stateStore.State.Select(_ => Unit.Default)
            .Merge(_coverAdequacyService.Result.Select(_ => Unit.Default));

        // Prunes the ignore set. This subscription has no ObserveOn, so it runs on whichever
        // thread emitted.
        strandState.Subscribe(_ =>
        {
            var stranded = _sessionIgnoredLayerIds.Value
                .Where(ShortById).ToImmutableHashSet();

            // The filtered set is a subset of the original, so equal counts mean nothing was
            // removed. Skipping OnNext then avoids a redundant CoverContextChanged and chip
            // recomputation.
            if (stranded.Count != _sessionIgnoredLayerIds.Value.Count)
            {
                _sessionIgnoredLayerIds.OnNext(stranded);
            }
        }).DisposeWith(_subscriptions);

        // This flag ignores the session ignore set, so the sweep stays enabled even when every
        // short layer has been ignored. DistinctUntilChanged sits before ObserveOn so unchanged
        // values are never scheduled.
        _anyLayerShortOfCoverHelper = strandState
            .Select(_ => AnyLayerShort())
            .DistinctUntilChanged()
            .ObserveOn(mainScheduler)
            .ToProperty(this, x => x.AnyLayerShortOfCover);

        // True when some short strand layer is not ignored. CombineLatest emits only after
        // strandState has emitted at least once.
        _anyVisibleStrandLayerChipHelper = strandState.CombineLatest(_sessionIgnoredLayerIds,
                (_, ignored) => StrandLayers().Any(l => !ignored.Contains(l.Id) && ContextFor(l).IsShort))
            .DistinctUntilChanged()
            .ObserveOn(mainScheduler)
            .ToProperty(this, x => x.AnyVisibleStrandLayerChip);

        _anyVisibleBarLayerChipHelper = strandState.CombineLatest(_sessionIgnoredLayerIds,
                (_, ignored) => BarLayers().Any(l => !ignored.Contains(l.Id) && ContextFor(l).IsShort))
            .DistinctUntilChanged()
            .ObserveOn(mainScheduler)
            .ToProperty(this, x => x.AnyVisibleBarLayerChip);

        _subscriptions.SubscribeCommandErrors(
            FixCoverCommand, FixLayerCoverViolationCommand, IgnoreLayerCoverViolationCommand);
    }

    /// <summary>
    /// The detailing checks, shown only for a smeared strand layout with at least one layer; otherwise the list is empty.
    /// </summary>
    private IReadOnlyList<DetailingCheckDisplay> BuildDetailingChecks()
    {
        // The property pattern also rejects a null layout or any other layout type, so each of
        // these yields an empty list.
        if (_stateStore.CurrentState.Prestressing.Layout is not SmearedSlabStrands { Layers.IsEmpty: false })
        {
            return [];
        }

        // A single row, computed from the service's latest result.
        return [CoverAdequacyDisplay.Compute(_coverAdequacyService.Current).Row];
    }

    /// <summary>
    /// Provided cover comes from the layer's piece measured against the overall height. Footprint
    /// and kind come from the prestressing system, and the demand comes from the layer's diameter.
    /// </summary>
    public SlabLayerCoverContext ContextFor(SlabPrestressLayer layer)
    {
        var state = _stateStore.CurrentState;
        var (footprint, kind) = SlabLayerCover.Footprint(state.Prestressing.System, layer);

        var demand = _coverAdequacyService.StrandCoverDemand(state, layer.Diameter_mm);

        return new SlabLayerCoverContext(
            SlabLayerCover.ProvidedCover_mm(SlabLayerCover.PieceOf(layer, state.Prestressing.System), state.Geometry.OverallHeight),
            footprint,
            kind,
            demand.MinimumMm,
            demand.PlacementMm,
            PrestressDurabilityModelled());
    }

    /// <summary>
    /// Bars use their diameter as footprint, are always of kind Rebar and always count as
    /// durability-modelled.
    /// </summary>
    public SlabLayerCoverContext ContextFor(SlabReinforcementLayer layer)
    {
        var state = _stateStore.CurrentState;
        var demand = _coverAdequacyService.BarCoverDemand(state, layer.Diameter_mm);

        return new SlabLayerCoverContext(
            SlabLayerCover.ProvidedCover_mm(SlabLayerCover.PieceOf(layer), state.Geometry.OverallHeight),
            layer.Diameter_mm,
            ElementKind.Rebar,
            demand.MinimumMm,
            demand.PlacementMm,
            DurabilityModelled: true);
    }

    private bool PrestressDurabilityModelled() =>
        _coverAdequacyService.Current.UnverifiedPrestressCoverReasons.Count == 0;

    public string? SectionRefusalFor(SlabPrestressLayer layer)
    {
        var state = _stateStore.CurrentState;
        return SectionRefusal(SlabLayerCover.PieceOf(layer, state.Prestressing.System), ContextFor(layer));
    }

    public string? SectionRefusalFor(SlabReinforcementLayer layer) =>
        SectionRefusal(SlabLayerCover.PieceOf(layer), ContextFor(layer));

    /// <summary>
    /// Tries the move with empty obstacle lists, so only the section outline and overall dimensions
    /// can refuse it. A null outline passes through as null.
    /// </summary>
    private string? SectionRefusal(SlabLayerPiece piece, SlabLayerCoverContext context)
    {
        var state = _stateStore.CurrentState;
        var move = MoveOf(piece, context, state, SectionGeometryBuilder.BuildRenderOutline(state)?.Polygon, [], []);

        // Only the third outcome, no position in the section, yields a message. Every other
        // outcome returns null.
        return move.Match<string?>(
            _ => null,
            () => null,
            () => ReinforcementCoverStrings.NoPositionInSection(context.Kind, context.Specified_mm, context.Footprint_mm),
            (_, _) => null);
    }

    public bool IsSessionIgnored(Guid layerId) => _sessionIgnoredLayerIds.Value.Contains(layerId);

    private ImmutableList<SlabPrestressLayer> StrandLayers() => SlabPrestressViewModel.LayersOf(_stateStore.CurrentState.Prestressing);

    private ImmutableList<SlabReinforcementLayer> BarLayers() => _stateStore.CurrentState.SlabReinforcement.Layers;

    /// <summary>
    /// Each ContextFor call re-reads the current state and queries the service once per layer.
    /// </summary>
    private bool AnyLayerShort()
    {
        return StrandLayers().Any(l => ContextFor(l).IsShort) ||
               BarLayers().Any(l => ContextFor(l).IsShort);
    }

    /// <summary>
    /// True for a record that still exists on the slab and still violates — the re-check that keeps a session-ignore set
    /// from outliving the record it excused. A violation that has stopped existing, whether because its layer was
    /// deleted outright or because the next sweep moved it behind cover, carries nothing the user still needs to
    /// dismiss; left in the set it would excuse, not merely hide, the next violation the user authors at that id,
    /// because nothing else ever clears an id outside the current records.
    /// </summary>
    private bool ShortById(Guid id) =>
        StrandLayers().Any(l => l.Id == id && ContextFor(l).IsShort) ||
        BarLayers().Any(l => l.Id == id && ContextFor(l).IsShort);

    private IObservable<bool> CanFixCover => this.WhenAnyValue(x => x.AnyLayerShortOfCover);

    [ReactiveCommand(CanExecute = nameof(CanFixCover))]
    private void FixCover()
    {
        // Everything below works on this one snapshot. Layer ids must be unique within each list,
        // or ToDictionary throws.
        var state = _stateStore.CurrentState;
        var system = state.Prestressing.System;
        var outline = SectionGeometryBuilder.BuildRenderOutline(state)?.Polygon;
        // Keyed by id so moved layers replace their originals in place, and later moves see them
        // as obstacles at their new depth.
        var strandLayers = SlabPrestressViewModel.LayersOf(state.Prestressing).ToDictionary(l => l.Id, l => l);
        var barLayers = state.SlabReinforcement.Layers.ToDictionary(l => l.Id, l => l);

        // Largest shortfall first. A layer with minimum 30 and provided 18 (shortfall 12) moves
        // before one with 25 and 20 (shortfall 5). Contexts are computed once here, before any
        // move.
        var shortStrands = strandLayers.Values
            .Select(l => (Layer: l, Context: ContextFor(l)))
            .Where(t => t.Context.IsShort)
            .OrderByDescending(t => t.Context.Minimum_mm - t.Context.Provided_mm)
            .ToList();

        var shortBars = barLayers.Values
            .Select(l => (Layer: l, Context: ContextFor(l)))
            .Where(t => t.Context.IsShort)
            .OrderByDescending(t => t.Context.Minimum_mm - t.Context.Provided_mm)
            .ToList();

        // Counted before moving, so total minus fixedCount gives the layers that stayed short.
        var total = shortStrands.Count + shortBars.Count;

        if (total == 0)
        {
            return;
        }

        var fixedCount = 0;

        foreach (var (layer, context) in shortStrands)
        {
            var current = strandLayers[layer.Id];
            // Obstacles are the current dictionary values, which include layers already moved
            // earlier in this sweep.
            var outcome = MoveOf(SlabLayerCover.PieceOf(current, system), context, state, outline,
                strandLayers.Values.ToArray(), barLayers.Values.ToArray());

            // Only a successful outcome yields a depth. Any other outcome leaves the layer short
            // and uncounted.
            if (DepthReached(outcome) is { } depth)
            {
                strandLayers[current.Id] = SlabLayerCover.AtMovedDepth(current, depth);
                fixedCount++;
            }
        }

        // The strands are laid first, so the bars that follow see each other's settled depth.
        foreach (var (layer, context) in shortBars)
        {
            var current = barLayers[layer.Id];
            var outcome = MoveOf(SlabLayerCover.PieceOf(current), context, state, outline,
                strandLayers.Values.ToArray(), barLayers.Values.ToArray());

            if (DepthReached(outcome) is { } depth)
            {
                barLayers[current.Id] = SlabLayerCover.AtMovedDepth(current, depth);
                fixedCount++;
            }
        }

        // Reports moved and unmoved counts. With 3 short layers and 2 moved, the arguments are (2,
        // 1).
        CoverMessage = ReinforcementCoverStrings.SweepMovedLayers(fixedCount, total - fixedCount);

        // Nothing is dispatched when no layer moved, so no empty edit is recorded.
        if (fixedCount == 0)
        {
            return;
        }

        // A single dispatch for the whole sweep. The updater maps over the layers in s by id, so
        // layers absent from the dictionaries pass through unchanged and list order is kept.
        _stateStore.DispatchImmediate(EditDescriptors.MoveSlabLayersToRequiredCover(fixedCount), s => s with
        {
            Prestressing = SlabPrestressViewModel.WithLayers(s.Prestressing,
                current => [.. current.Select(l => strandLayers.TryGetValue(l.Id, out var moved) ? moved : l)]),
            SlabReinforcement = s.SlabReinforcement with
            {
                Layers = [.. s.SlabReinforcement.Layers.Select(l =>
                    barLayers.TryGetValue(l.Id, out var moved) ? moved : l)]
            }
        });
    }

    /// <summary>
    /// The depth a layer was moved to, or nothing where the move did not succeed — the layer then stays short.
    /// </summary>
    private static double? DepthReached(SlabLayerCoverMove outcome) =>
        outcome.Match<double?>(depth => depth, () => null, () => null, (_, _) => null);

    /// <summary>
    /// The move targets Specified_mm within the overall width and height and the optional outline.
    /// Obstacles are derived from the given layers relative to this piece.
    /// </summary>
    private static SlabLayerCoverMove MoveOf(
        SlabLayerPiece piece,
        SlabLayerCoverContext context,
        ApplicationState state,
        NetTopologySuite.Geometries.Geometry? outline,
        IReadOnlyList<SlabPrestressLayer> strandLayers,
        IReadOnlyList<SlabReinforcementLayer> barLayers) =>
        SlabLayerCover.MoveToCover(
            piece, context.Specified_mm, state.Geometry.OverallWidth, state.Geometry.OverallHeight, outline,
            SlabLayerCover.Obstacles(piece, strandLayers, barLayers, state.Prestressing.System));

    [ReactiveCommand]
    private void FixLayerCoverViolation(Guid layerId)
    {
        var state = _stateStore.CurrentState;
        var strandLayers = SlabPrestressViewModel.LayersOf(state.Prestressing);
        var barLayers = state.SlabReinforcement.Layers;
        var outline = SectionGeometryBuilder.BuildRenderOutline(state)?.Polygon;

        // An id found in both lists is treated as a strand, since the strand index is checked
        // first.
        var strandIndex = strandLayers.FindIndex(l => l.Id == layerId);
        var barIndex = barLayers.FindIndex(l => l.Id == layerId);

        // An unknown id returns silently and leaves CoverMessage unchanged.
        if (strandIndex < 0 && barIndex < 0)
        {
            return;
        }

        var context = strandIndex >= 0
            ? ContextFor(strandLayers[strandIndex])
            : ContextFor(barLayers[barIndex]);

        var move = MoveOf(
            strandIndex >= 0 ? SlabLayerCover.PieceOf(strandLayers[strandIndex], state.Prestressing.System) : SlabLayerCover.PieceOf(barLayers[barIndex]),
            context, state, outline, strandLayers, barLayers);

        // Every outcome overwrites CoverMessage, so a success or the second outcome clears any
        // earlier message.
        CoverMessage = move.Match(
            depth =>
            {
                if (strandIndex >= 0)
                {
                    // The edit writes by the index found in the snapshot, applied to the layer
                    // list in the dispatched state.
                    _stateStore.DispatchImmediate(EditDescriptors.FixSlabStrandLayerCover(), s => s with
                    {
                        Prestressing = SlabPrestressViewModel.WithLayers(s.Prestressing,
                            current => current.SetItem(strandIndex, SlabLayerCover.AtMovedDepth(current[strandIndex], depth)))
                    });
                }
                else
                {
                    _stateStore.DispatchImmediate(EditDescriptors.FixSlabBarLayerCover(), s => s with
                    {
                        SlabReinforcement = s.SlabReinforcement with
                        {
                            Layers = s.SlabReinforcement.Layers.SetItem(barIndex,
                                SlabLayerCover.AtMovedDepth(s.SlabReinforcement.Layers[barIndex], depth))
                        }
                    });
                }

                return string.Empty;
            },
            () => string.Empty,
            () => ReinforcementCoverStrings.NoPositionInSection(context.Kind, context.Specified_mm, context.Footprint_mm),
            (_, depth) => ReinforcementCoverStrings.SlabLayerBlockedByLayer(
                _conventionSource.Current, context.Specified_mm, depth));
    }

    [ReactiveCommand]
    private void IgnoreLayerCoverViolation(Guid layerId)
    {
        // ImmutableHashSet.Add would return the same set, but OnNext would still emit it, so the
        // guard avoids a redundant notification.
        if (_sessionIgnoredLayerIds.Value.Contains(layerId))
        {
            return;
        }

        // The id is not checked here. If its layer is not short, it stays in the set until the
        // next state or cover tick prunes it.
        _sessionIgnoredLayerIds.OnNext(_sessionIgnoredLayerIds.Value.Add(layerId));
    }

    /// <summary>
    /// Emits on the main scheduler after each cover result or change to the ignore set.
    /// </summary>
    public IObservable<Unit> CoverContextChanged { get; }

    /// <summary>
    /// Disposes the pruning subscription and the ignore subject.
    /// </summary>
    public void Dispose() => _subscriptions.Dispose();
}
