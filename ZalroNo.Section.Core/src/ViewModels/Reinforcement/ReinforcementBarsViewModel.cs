/*
 * Keeps a live collection of bar row view models in step with the bars in the state store, and
 * turns user actions on those rows back into state dispatches. A projected-rows binder creates or
 * updates one row per bar whenever the bar list changes. Separate subscriptions push cover
 * minimums, cover resolvers, seat notes, session-ignored flags and placement-feedback dots onto
 * the rows that already exist. Position and diameter edits are validated against the section's
 * other occupants before the binder applies them, and refused edits are published on
 * PlacementRejected. Adding, removing, duplicating and quick patterns each build a new
 * reinforcement state and dispatch it under one edit descriptor, and every subscription and
 * subject is released through one composite disposable.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.CoverFix;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Loads;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using static System.Math;
using ClearBarPlacement = ZalroNo.Section.Core.Validation.ClearBarPlacement;
using static ZalroNo.Section.Core.State.EditDescriptors;
using static ZalroNo.Section.DesignCodes.Common.PerformanceLogger;

namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

/// <summary>
/// Projects the reinforcement bars held in <see cref="StateStore"/> onto <see cref="Bars"/> and turns
/// row edits, adds, removals, duplicates and quick patterns into state dispatches.
/// </summary>
public partial class ReinforcementBarsViewModel : ReactiveObject, IDisposable
{
    /// <summary>A cover edit closer than this to the bar's current cover is ignored.</summary>
    const double ValueTolerance = 1e-4;

    readonly StateStore _stateStore;
    readonly ReinforcementCoverViewModel _cover;
    readonly ReinforcementPlacementFeedbackViewModel _feedback;
    readonly CompositeDisposable _subscriptions = new();
    readonly EditableProjectedRowsBinder<ReinforcementBarState, ReinforcementBarViewModel> _barsBinder;
    /// <summary>
    /// Buffer size 1 replays only the most recent settled row collection, so a late subscriber
    /// still receives the current rows at once.
    /// </summary>
    readonly ReplaySubject<ReadOnlyObservableCollection<ReinforcementBarViewModel>> _settled = new(1);
    readonly Subject<ReinforcementPlacementRejection> _placementRejected = new();
    readonly Subject<string> _addBlocked = new();
    readonly Subject<string> _addNoted = new();
    /// <summary>
    /// Cached result of the latest BarSeat.CornersBesideTheirRow emission, kept so that rows
    /// created later by CreateBarVm get the same seat note as rows refreshed by the subscription.
    /// It is empty until the first state emission arrives.
    /// </summary>
    IReadOnlySet<Guid> _cornersBesideTheirRow = new HashSet<Guid>();

    /// <summary>
    /// Backing field for the generated read-only property. Its helper is assigned in the
    /// constructor from the rows' ShowCoverViolationChip values.
    /// </summary>
    [ObservableAsProperty]
    bool _anyVisibleCoverViolationChip;

    internal ReinforcementCoverViewModel Cover => _cover;

    /// The live row collection, projected one-to-one from <c>State.ApplicationState.Reinforcement.Bars</c>.
    public ReadOnlyObservableCollection<ReinforcementBarViewModel> Bars { get; }

    /// <summary>
    /// Raised by GuardBarEdit and RefuseBarDiameterText with the row id, the refused field name and
    /// a message.
    /// </summary>
    public IObservable<ReinforcementPlacementRejection> PlacementRejected => _placementRejected.AsObservable();

    /// <summary>
    /// Raised by AddBar when neither the layer placement nor the clear-seat search finds room for a
    /// new bar.
    /// </summary>
    public IObservable<string> AddBlocked => _addBlocked.AsObservable();

    /// <summary>
    /// Raised by AddBar only when the added bar did not get its full cover; an ordinary add raises
    /// nothing.
    /// </summary>
    public IObservable<string> AddNoted => _addNoted.AsObservable();

    /// <summary>
    /// Fed by the binder's settled callback below, which passes it the row collection.
    /// </summary>
    internal IObservable<ReadOnlyObservableCollection<ReinforcementBarViewModel>> Settled => _settled.AsObservable();

    public ReinforcementBarsViewModel(StateStore stateStore, ReinforcementCoverViewModel cover,
        ReinforcementPlacementFeedbackViewModel feedback, IScheduler binderScheduler)
    {
        _stateStore = stateStore;
        _cover = cover;
        _feedback = feedback;
        // The subjects go into the same composite as the subscriptions, so a single Dispose call
        // releases them all.
        _subscriptions.Add(_settled);
        _subscriptions.Add(_placementRejected);
        _subscriptions.Add(_addBlocked);
        _subscriptions.Add(_addNoted);

        // The row source is the state's bar list passed through DistinctUntilChanged, so a state
        // change that leaves the same list in place does not reach the binder. Committed row edits
        // replace the bar that has the matching id, at its current index, inside one Dispatch.
        _barsBinder = ProjectedRowsBinder.Editable<ReinforcementBarState, ReinforcementBarViewModel>(
            vm => vm.Id,
            stateStore.State.Select(s => s.Reinforcement.Bars).DistinctUntilChanged(),
            b => b.Id,
            CreateBarVm,
            (vm, updated) =>
            {
                vm.UpdateFromState(updated);
                // The cover minimum depends on the bar's position and diameter, so it is
                // recomputed from the updated bar every time the row is refreshed rather than kept
                // from when the row was created.
                vm.CoverMinimum = _cover.CurrentCoverDemand(updated).Minimum;
            },
            () => _stateStore.CurrentState.Reinforcement.Bars,
            (edit, _, updated) => _stateStore.Dispatch(
                edit,
                s => s with
                {
                    Reinforcement = s.Reinforcement.EditBars(
                        [updated.Id],
                        bars => bars.SetItem(bars.FindIndex(b => b.Id == updated.Id), updated)),
                }),
            25,
            bars => _settled.OnNext(bars),
            binderScheduler);

        Bars = _barsBinder.Items;
        // Disposing the composite also disposes the binder, which owns the row collection.
        _subscriptions.Add(_barsBinder);

        // MergeMany emits when a row is added, because WhenAnyValue starts with the current value,
        // but it emits nothing when a row is removed. The second merge of the raw change set makes
        // a removal trigger the recount as well. DistinctUntilChanged keeps repeated equal results
        // from raising the property again.
        _anyVisibleCoverViolationChipHelper = Bars
            .ToObservableChangeSet()
            .MergeMany(bar => bar.WhenAnyValue(b => b.ShowCoverViolationChip))
            .Select(_ => Unit.Default)
            .Merge(Bars.ToObservableChangeSet().Select(_ => Unit.Default))
            .Select(_ => Bars.Any(b => b.ShowCoverViolationChip))
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.AnyVisibleCoverViolationChip);

        // Bars has to be assigned first, because every handler set up here walks the Bars
        // collection.
        SubscribeViewScopedContext();

        // Attaches error handling for the two generated commands, tied to the same composite
        // disposable.
        _subscriptions.SubscribeCommandErrors(AddBarCommand, RemoveBarCommand);
    }

    /// <summary>Pushes the view-scoped context — seat notes, cover demands, cover resolvers, ignored bars
    /// and placement dots — onto every row.</summary>
    void SubscribeViewScopedContext()
    {
        // Each state emission recomputes the set and stores it before refreshing existing rows, so
        // any row created afterwards reads the same set.
        _stateStore.State
            .Select(BarSeat.CornersBesideTheirRow)
            .Subscribe(corners =>
            {
                _cornersBesideTheirRow = corners;
                foreach (var b in Bars) b.SeatNote = ReinforcementBarViewModel.SeatNoteFor(corners, [b.Id]);
            })
            .DisposeWith(_subscriptions);

        // The emitted value is a function from an occupancy disk to a demand. Each row is turned
        // into a disk from its current X, Y and diameter before the function is applied.
        _cover.BarCoverDemands.Subscribe(demandOf =>
        {
            foreach (var b in Bars)
            {
                var demand = demandOf(new OccupancyDisk(b.Id, b.X, b.Y, b.Diameter, ElementKind.Rebar));
                b.CoverMinimum = demand.Minimum;
            }
        })
            .DisposeWith(_subscriptions);

        _cover.BarCoverResolver.Subscribe(resolver =>
        {
            // The same resolver instance is handed to every row, replacing the geometry-based one
            // that CreateBarVm assigned.
            foreach (var b in Bars) b.CoverResolver = resolver;
        })
            .DisposeWith(_subscriptions);

        _cover.SessionIgnoredBarIds.Subscribe(ignored =>
        {
            foreach (var b in Bars)
            {
                bool now = ignored.Contains(b.Id);
                // The flag is written only when it changes, so rows whose state is unchanged raise
                // no property notification.
                if (b.IsSessionIgnored != now) b.IsSessionIgnored = now;
            }
        })
            .DisposeWith(_subscriptions);

        // The placement-feedback dots, looked up by row id.
        _feedback.Dots.Subscribe(result =>
        {
            foreach (var b in Bars)
            {
                // A row with no entry in the result is reset to no clearance problem, not outside
                // and an empty tooltip, which clears any dot it showed before.
                var dot = result.Pieces.GetValueOrDefault(b.Id);
                b.SetValidation(
                    dot?.HasClearanceProblem ?? false,
                    dot?.IsOutside ?? false,
                    dot?.Tooltip ?? string.Empty);
            }
        })
            .DisposeWith(_subscriptions);
    }

    /// Creates a child bar's view model, reading the current state once, at creation.
    ReinforcementBarViewModel CreateBarVm(ReinforcementBarState initial)
    {
        var current = _stateStore.CurrentState;
        // The row receives this parent so its own edits can call back into the Edit and Update
        // methods here.
        var vm = ReinforcementBarViewModel.FromState(initial, this);
        vm.CoverMinimum = _cover.CurrentCoverDemand(initial).Minimum;
        // The resolver built here from the current geometry stays in place until BarCoverResolver
        // emits and replaces it on every row.
        vm.CoverResolver = ReinforcementCoverViewModel.CreateCoverResolver(current.Geometry);
        vm.IsSessionIgnored = _cover.IsSessionIgnored(initial.Id);
        vm.SeatNote = ReinforcementBarViewModel.SeatNoteFor(_cornersBesideTheirRow, [initial.Id]);
        return vm;
    }

    /// <summary>Applies one row's edited transform to state under an <paramref name="edit"/>.</summary>
    internal void UpdateBar(EditDescriptor edit, Guid id,
        Func<ReinforcementBarState, ReinforcementBarState> transform) =>
        _barsBinder.UpdateRow(edit, id, transform);

    /// <summary>
    /// Applies a position edit unless the moved bar would fail placement validation; a refused edit
    /// is reported to the row and through <see cref="PlacementRejected"/>.
    /// </summary>
    internal void EditBarX(Guid id, double x) => GuardBarEdit(EditBarHorizontalPosition(_feedback.Convention), id,
        nameof(ReinforcementBarViewModel.X),
        b => b with { X = x });

    internal void EditBarY(Guid id, double y) => GuardBarEdit(EditBarVerticalPosition(_feedback.Convention), id,
        nameof(ReinforcementBarViewModel.Y),
        b => b with { Y = y });

    internal void EditBarDiameter(Guid id, double diameter) => GuardBarEdit(EditDescriptors.EditBarDiameter(), id,
        nameof(ReinforcementBarViewModel.DiameterText),
        b => b with { Diameter = diameter });

    /// <summary>Marks the row's diameter cell as rejected and reports why the typed text was refused.</summary>
    internal void RefuseBarDiameterText(Guid id, string typed)
    {
        var row = Bars.FirstOrDefault(b => b.Id == id);
        // An id with no matching row is ignored, and nothing is published.
        if (row is null) return;

        row.NotifyEditRejected(nameof(ReinforcementBarViewModel.DiameterText));
        _placementRejected.OnNext(new ReinforcementPlacementRejection(
            id, nameof(ReinforcementBarViewModel.DiameterText),
            TypedNumberCopy.RefusedDiameterText(typed, row.DiameterText)));
    }

    /// <summary>
    /// Reads the current state and looks up the bar by id. A missing id, or a transform that
    /// returns an equal record, ends the method with no dispatch and no rejection. Otherwise the
    /// candidate is validated against the occupancy of the whole state and against an environment
    /// built from a copy of the state with the candidate swapped in at its index.
    /// </summary>
    void GuardBarEdit(EditDescriptor edit, Guid id, string editedField,
        Func<ReinforcementBarState, ReinforcementBarState> transform)
    {
        var state = _stateStore.CurrentState;
        var bars = state.Reinforcement.Bars;
        int index = bars.FindIndex(b => b.Id == id);
        if (index < 0) return;

        var current = bars[index];
        var candidate = transform(current);
        // Record equality means a retyped value that equals the stored one is dropped, so it
        // neither dispatches nor rejects.
        if (candidate == current) return;

        var placed = new OccupancyDisk(id, candidate.X, candidate.Y, candidate.Diameter, ElementKind.Rebar);
        var keepApart = ReinforcementOccupancy.FromState(state);
        var environment = ReinforcementOccupancy.EnvironmentFor(state, 0.0,
            state.Reinforcement with { Bars = bars.SetItem(index, candidate) });
        var problems = ReinforcementPlacementValidator.ValidateCandidate(placed, keepApart, environment);
        // Any validation problem at all refuses the edit. The row is marked for the edited field,
        // and the problems are turned into a single message.
        if (problems.Count != 0)
        {
            Bars.FirstOrDefault(b => b.Id == id)?.NotifyEditRejected(editedField);
            _placementRejected.OnNext(
                new ReinforcementPlacementRejection(id, editedField, ReinforcementValidationStrings.ForPlacement(problems)));
            return;
        }

        // The transform ignores its argument and returns the candidate that was just validated, so
        // the binder commits exactly that candidate.
        UpdateBar(edit, id, _ => candidate);
    }

    /// <summary>Moves a bar to the position its cover resolver finds for the requested cover.</summary>
    internal void EditBarDesiredCover(Guid id, double targetCoverMm)
    {
        var row = Bars.FirstOrDefault(b => b.Id == id);
        if (row is null) return;

        var resolver = row.CoverResolver;
        // With no resolver the cell is marked rejected, but no message is shown.
        if (resolver is null)
        {
            row.NotifyEditRejected("DesiredCover");
            return;
        }
        // A tiny change is ignored. For example, if the row's cover is 40 and the target is
        // 40.00005, the difference of 0.00005 is below 1e-4 and nothing happens.
        if (Abs(targetCoverMm - row.Cover) < ValueTolerance) return;

        var state = _stateStore.CurrentState;
        // The bar is read from state rather than from the row, so the resolver works from the
        // stored position and diameter.
        var current = state.Reinforcement.Bars.FirstOrDefault(b => b.Id == id);
        if (current is null) return;

        // Match takes one handler per outcome. Only the first outcome moves the bar. The first two
        // outcomes return an empty message, and the remaining four return a message explaining why
        // no position was found.
        string message = resolver.ResolveForTargetCover(
                new OccupancyDisk(current.Id, current.X, current.Y, current.Diameter, ElementKind.Rebar),
                targetCoverMm,
                [.. ReinforcementOccupancy.From(state.IsSlab, state.Reinforcement, state.Prestressing)])
            .Match<string>(
                (x, y) =>
                {
                    MoveBarTo(id, current, x, y);
                    return string.Empty;
                },
                () => string.Empty,
                () => ReinforcementCoverStrings.NoPositionInSection(ElementKind.Rebar, targetCoverMm, current.Diameter),
                () => ReinforcementCoverStrings.NoPositionNearThisBar(ElementKind.Rebar, targetCoverMm),
                () => ReinforcementCoverStrings.BlockedByANeighbour(targetCoverMm),
                () => "The saw left this strand short of splitting cover to the sawn face. It was cast before the slab was sawn, so Fix cover leaves it where it is.");

        // ShowMessage is called with the empty string too. Only a non-empty message marks the cell
        // as rejected.
        _feedback.ShowMessage(message);
        if (message.Length > 0) row.NotifyEditRejected("DesiredCover");
    }

    private void MoveBarTo(Guid id, ReinforcementBarState current, double x, double y)
    {
        // The bar keeps the snapshot that was passed to the resolver, with only X and Y replaced,
        // and is written back at its current index.
        _stateStore.DispatchImmediate(
            EditBarCover(),
            s => s with
            {
                Reinforcement = s.Reinforcement.EditBars(
                    [id],
                    bars => bars.SetItem(
                        bars.FindIndex(b => b.Id == id),
                        current with { X = x, Y = y })),
            });
    }

    /// <summary>
    /// When set, a bar added at a beam's bottom-layer seats is stacked under the existing bottom run.
    /// </summary>
    public bool FillsBeamBottomLayers { get; set; }

    /// <summary>Enters a bar at a free seat and notes when it could not get its full cover.</summary>
    [ReactiveCommand]
    private void AddBar()
    {
        using (Time("Reinf.AddBar"))
        {
            var state = _stateStore.CurrentState;
            var r = state.Reinforcement;
            var existing = r.Bars.ToList();

            // The diameter depends on the member type, and the cover demand is worked out for that
            // diameter. The demand's placement figure drives seat searching, and its minimum
            // figure is used only in the notes.
            var diameter = r.DiameterToAddOn(state.MemberType);
            var demand = _cover.BarCoverDemand(state, diameter);
            var placementMm = demand.PlacementMm;

            var suggestion = SmartBarPositionSuggester.SuggestNextPosition(
                existing, diameter, state.Geometry, placementMm);
            // The layer path applies only when the option is on and the suggester is starting or
            // filling a row; the corner phases fall through to the corner search.
            var atLayerSeat = FillsBeamBottomLayers && suggestion.Phase is
                PlacementPhase.NewRow
                    or PlacementPhase.FillRow;

            if (atLayerSeat)
            {
                // Stack the new bar under the existing bottom run; AddTo returns null when no layer seat is left.
                var layered = BeamBottomBarPlacement.AddTo(state, placementMm);
                if (layered is null)
                {
                    _addBlocked.OnNext("No clear space to add a bar");
                    return;
                }
                _stateStore.Dispatch(EditDescriptors.AddBar(), s => s with { Reinforcement = layered });
                return;
            }

            // The suggested point is adjusted by BarSeat.InTheBendOf and returned as a pair, which
            // is the start point for the clear-seat search.
            var corner = BarSeat.InTheBendOf(state, suggestion.X, suggestion.Y, diameter);
            var placed = ClearBarPlacement.FindNear(state, diameter, corner, suggestion.Phase, demand);

            if (placed is null)
            {
                _addBlocked.OnNext("No clear space to add a bar");
                return;
            }

            // A FillsBeamBottomLayers run also takes the layer seat when the corner search lands
            // somewhere other than the corner it started from.
            if (FillsBeamBottomLayers && suggestion.Phase is PlacementPhase.Empty
                    or PlacementPhase.BottomRight or PlacementPhase.TopLeft or PlacementPhase.TopRight
                && Abs(placed.X - corner.Item1) + Abs(placed.Y - corner.Item2) > 1.0)
            {
                var besideTheLayer = BeamBottomBarPlacement.AddTo(state, placementMm);
                // If no layer seat is left, the bar is added at the position the corner search
                // found.
                if (besideTheLayer is not null)
                {
                    _stateStore.Dispatch(EditDescriptors.AddBar(), s => s with { Reinforcement = besideTheLayer });
                    return;
                }
            }

            var newBarState = ReinforcementBarState.Create(placed.X, placed.Y, diameter);
            _stateStore.Dispatch(EditDescriptors.AddBar(), s => s with
            {
                Reinforcement = s.Reinforcement.AddBar(newBarState),
            });

            // Named only when it matters; an ordinary add says nothing.
            var minimumMm = demand.MinimumMm;
            // The kind of placement result decides the note. For a bar under the check minimum,
            // the note also names the largest diameter that would get its cover at the same corner
            // and phase, with the cover demand recomputed for each candidate diameter.
            string? note = placed switch
            {
                BarPlace.WithItsCover => null,
                BarPlace.CloserToAHole hole =>
                    state.MemberType == MemberType.HollowCoreSlab
                        ? ReinforcementValidationStrings.AddedCloserToACore(diameter,
                            hole.ClearToHole_mm, minimumMm, placementMm)
                        : ReinforcementValidationStrings.AddedCloserToAVoid(diameter,
                            hole.ClearToHole_mm, minimumMm, placementMm),
                BarPlace.AtTheCheckMinimum => ReinforcementValidationStrings.AddedAtTheCheckMinimum(
                    diameter, minimumMm, placementMm),
                BarPlace.UnderTheCheckMinimum under =>
                    ReinforcementValidationStrings.AddedUnderTheCheckMinimum(diameter, under.Clear_mm,
                        minimumMm) + " " + (ClearBarPlacement.LargestThatGetsTheCover(state, diameter,
                        corner, suggestion.Phase,
                        candidateDiameter => _cover.BarCoverDemand(state, candidateDiameter)) is { } smallerDiameter
                        ? ReinforcementValidationStrings.SmallerBarGetsItsCover(smallerDiameter)
                        : "No common bar size gets the cover it needs there."),
                BarPlace.UnderTheCover => ReinforcementValidationStrings.AddedUnderTheCover(diameter,
                    placementMm),
            };
            // The note is published only after the dispatch above.
            if (note is not null) _addNoted.OnNext(note);
        }
    }

    /// <summary>Removes the given bars under one edit.</summary>
    internal void RemoveBars(EditDescriptor edit, IReadOnlySet<Guid> barIds)
    {
        // An empty set returns before dispatching, so no edit is recorded.
        if (barIds.Count == 0) return;
        // All listed ids are removed by one RemoveAll inside a single edit, so ids that match no
        // bar are simply skipped.
        _stateStore.Dispatch(
            edit,
            s => s with
            {
                Reinforcement = s.Reinforcement.EditBars(
                    barIds, bars => bars.RemoveAll(b => barIds.Contains(b.Id))),
            });
    }

    /// <summary>
    /// Command parameter is a row; a null parameter is ignored.
    /// </summary>
    [ReactiveCommand]
    private void RemoveBar(ReinforcementBarViewModel bar)
    {
        if (bar is null) return;
        RemoveBars(EditDescriptors.RemoveBar(), new HashSet<Guid> { bar.Id });
    }

    /// <summary>
    /// Inserts a copy of <paramref name="bar"/> right after it, 30 mm along the width but kept inside
    /// the cover, and selects the copy.
    /// </summary>
    internal void DuplicateBar(ReinforcementBarViewModel bar)
    {
        // The copy is shifted 30 mm in X but capped so that its far edge stays at the specified
        // cover from the right face. With a width of 300, cover of 40 and diameter of 20 the cap
        // is 300 - 40 - 10 = 250, so a bar at X 230 is copied to 250, not 260.
        var state = _stateStore.CurrentState;
        double width = state.Geometry.OverallWidth;
        double coverMm = _cover.SpecifiedLongitudinalBarCoverMm(state, bar.Diameter);
        var newBarState = ReinforcementBarState.Create(
            Min(bar.X + 30.0, width - coverMm - bar.Diameter / 2.0), bar.Y, bar.Diameter);
        // The selection is set to the new bar's id before the insert is dispatched; the id already
        // exists because Create produced it.
        ReinforcementSelectionUi.Set(_stateStore, ImmutableHashSet.Create(newBarState.Id));

        var bars = state.Reinforcement.Bars;
        int index = bars.FindIndex(b => b.Id == bar.Id);
        // If the source bar is no longer in state, the copy goes at the end of the list.
        int insertIndex = index >= 0 ? index + 1 : bars.Count;
        _stateStore.DispatchImmediate(
            EditDescriptors.DuplicateBar(),
            s => s with { Reinforcement = s.Reinforcement.InsertBar(insertIndex, newBarState) });
    }

    /// <summary>Applies a quick pattern under one edit, or appends its bars when <paramref name="append"/> is set.</summary>
    internal void ApplyQuickPattern(ReinforcementLayoutRequest request, IReadOnlyList<ReinforcementBarState> bars,
        bool append)
    {
        // The edit descriptor is named after the pattern as it is known for the current geometry.
        string name = QuickPatternAvailability.NameOf(_stateStore.CurrentState.Geometry, request.Pattern);
        _stateStore.DispatchImmediate(
            EditDescriptors.ApplyQuickPattern(name, append),
            s => s with { Reinforcement = append ? Appended(s, request, bars) : Applied(s, request) });
    }

    /// <summary>
    /// Builds a fresh pattern layout from the request and keeps the current pattern's extras, or
    /// none if the layout is explicit. PatternLayoutProjection.Relaid then recomputes the bars from
    /// that layout and the geometry.
    /// </summary>
    static ReinforcementState Applied(ApplicationState s, ReinforcementLayoutRequest request)
    {
        // The record is copied first so the Layout assignment below changes only the copy and
        // never the state passed in.
        // The live pattern's extras, which the preview screened against, are carried over as the
        // new pattern's extras; its own bars and an explicit layout's bars are replaced.
        var r = s.Reinforcement with { Layout = new ReinforcementLayout.Pattern { Request = request, Extras = (s.Reinforcement.Layout as ReinforcementLayout.Pattern)?.Extras ?? [] } };

        return PatternLayoutProjection.Relaid(r, s.Geometry);
    }

    /// <summary>
    /// When a pattern layout is already live, the given bars are added as they are. Otherwise the
    /// current explicit bars become the extras of a new pattern built from the request, and the
    /// whole layout is relaid.
    /// </summary>
    static ReinforcementState Appended(ApplicationState s, ReinforcementLayoutRequest request,
        IReadOnlyList<ReinforcementBarState> bars) =>
        s.Reinforcement.Layout is ReinforcementLayout.Pattern
            ? s.Reinforcement.AddBars(bars)
            : PatternLayoutProjection.Relaid(
                s.Reinforcement with { Layout = new ReinforcementLayout.Pattern { Request = request, Extras = s.Reinforcement.Bars } },
                s.Geometry);

    /// <summary>
    /// Disposes the binder, the state and cover subscriptions, and the subjects that were added to
    /// the composite.
    /// </summary>
    public void Dispose() => _subscriptions.Dispose();
}
