using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.CoverFix;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Core.State;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

/// <summary>
/// Owns the section's cover: the derived bar cover demands, the Fix cover commands,
/// the bars ignored for the session, and the consent prompt raised when the cover
/// requirement changes.
/// </summary>
public partial class ReinforcementCoverViewModel : ReactiveObject, IDisposable
{
    private readonly StateStore _stateStore;
    private readonly ICoverAdequacyService _coverAdequacyService;
    private readonly ReinforcementPlacementFeedbackViewModel _feedback;
    private readonly IDialogHostService _dialogHostService;
    private readonly CompositeDisposable _subscriptions = new();

    /// <summary>
    /// True while the cover-consent dialog is open. The cover-change handler
    /// does nothing while it is set.
    /// </summary>
    private bool _isShowingCoverConsent;

    /// <summary>
    /// True while <see cref="LayBarsAtACoverTheEngineerStated"/> runs; the edits made
    /// meanwhile raise no consent prompt.
    /// </summary>
    private bool _engineerIsStatingTheCover;

    /// <summary>
    /// Bars the engineer has marked Ignore Error for this session. A bar leaves the
    /// set when <see cref="FixBarCoverViolation"/> corrects it.
    /// </summary>
    private readonly BehaviorSubject<System.Collections.Immutable.ImmutableHashSet<Guid>> _sessionIgnoredBarIds = new(System.Collections.Immutable.ImmutableHashSet<Guid>.Empty);

    /// <summary>
    /// Bar moves the canvas animates — pushed by <see cref="FixCover"/>,
    /// <see cref="SetCoverExactly"/>, <see cref="FixBarCoverViolation"/> and an accepted
    /// cover shift after a requirement change.
    /// </summary>
    private readonly Subject<System.Collections.Immutable.ImmutableArray<BarMove>> _fixCoverAnimations = new();
    public IObservable<System.Collections.Immutable.ImmutableArray<BarMove>> FixCoverAnimations => _fixCoverAnimations.AsObservable();

    /// <summary>
    /// The cover demand of each piece of the current state, as a function, re-emitted
    /// on every state.
    /// </summary>
    public IObservable<Func<OccupancyDisk, CoverDemand>> BarCoverDemands { get; }

    /// <summary>
    /// The bar cover resolver, rebuilt only when the section geometry changes.
    /// </summary>
    public IObservable<IBarCoverResolver> BarCoverResolver { get; }

    public IObservable<System.Collections.Immutable.ImmutableHashSet<Guid>> SessionIgnoredBarIds => _sessionIgnoredBarIds.AsObservable();

    private readonly ObservableAsPropertyHelper<bool> _coverHasViolationHelper;
    [ObservableAsProperty] private bool _coverHasViolation;

    /// <summary>
    /// Whether the section geometry lets the Fix cover commands move bars at all.
    /// </summary>
    private readonly ObservableAsPropertyHelper<bool> _coverCanBeFixedHelper;
    [ObservableAsProperty] private bool _coverCanBeFixed;

    public ReinforcementCoverViewModel(
        StateStore stateStore,
        ICoverAdequacyService coverAdequacyService,
        ReinforcementDetailingViewModel detailing,
        ReinforcementPlacementFeedbackViewModel feedback,
        IDialogHostService dialogHostService)
    {
        _stateStore = stateStore;
        _coverAdequacyService = coverAdequacyService;
        _feedback = feedback;
        _dialogHostService = dialogHostService;
        // The subjects are disposed with the subscriptions, which completes the animation and
        // ignored-bar streams on Dispose.
        _subscriptions.Add(_fixCoverAnimations);
        _subscriptions.Add(_sessionIgnoredBarIds);

        // The flag is true when any detailing check shows a cover violation. Together with
        // CoverCanBeFixed it gates Fix cover.
        _coverHasViolationHelper = detailing
            .WhenAnyValue(x => x.DetailingChecks)
            .Select(checks => checks.Any(c => c.ShowsCoverViolation))
            .ToProperty(this, nameof(CoverHasViolation));

        BarCoverDemands = _stateStore.State
            .Select(_coverAdequacyService.PieceCoverDemands)
            .ObserveOn(RxSchedulers.MainThreadScheduler);

        // Equal geometry produces no new resolver, so subscribers keep the same instance across
        // edits that leave the shape alone.
        BarCoverResolver = _stateStore.State
            .Select(s => s.Geometry)
            .DistinctUntilChanged() // Created only on shape change.
            .Select(CreateCoverResolver)
            .ObserveOn(RxSchedulers.MainThreadScheduler);

        _coverCanBeFixedHelper = _stateStore.State
            .Select(s => CoverFixCommand.CanApply(s.Geometry))
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, nameof(CoverCanBeFixed));

        _subscriptions.SubscribeCommandErrors(
            FixCoverCommand,
            SetCoverExactlyCommand,
            FixBarCoverViolationCommand,
            IgnoreBarCoverViolationCommand);
        SetupCoverRequirementConsentFlow();
    }

    /// <summary>
    /// The cover requirement change watcher: compares the cover key of consecutive
    /// state changes and, for a journal edit the engineer did not make by stating the
    /// cover, asks for consent to move the bars.
    /// </summary>
    private void SetupCoverRequirementConsentFlow()
    {
        // This holds the previous state of every emission, not only of the distinct ones. The
        // Select must stay ahead of DistinctUntilChanged so that OnlyBarsMoved compares each state
        // with the one immediately before it.
        State.ApplicationState stateBeforeThisEmission = null;

        _stateStore.StateChanges
            .Select(e =>
            {
                // On the first emission there is no earlier state, so OnlyBarsMoved is false.
                var onlyBarsMoved = stateBeforeThisEmission is { } before && OnlyTheBarsChanged(before, e.State);
                // This reads the flag while the change is being emitted, before the hop to the
                // main thread. By the time the main-thread scheduler runs, the finally in
                // LayBarsAtACoverTheEngineerStated may already have cleared it.
                stateBeforeThisEmission = e.State;
                return (
                    e.Cause,
                    EngineerIsStatingTheCover: _engineerIsStatingTheCover,
                    OnlyBarsMoved: onlyBarsMoved,
                    Snapshot: new CoverRequirementSnapshot(CoverFixCommand.PiecesOf(e.State, _coverAdequacyService), e.State.Geometry, e.State));
            })
            .DistinctUntilChanged(x => x.Snapshot.Key)
            .Buffer(2, 1) // [previous, current] per change
            .Where(window => window.Count == 2
                && window[1].Cause == EditCause.ProgrammaticEdit
                && !window[1].EngineerIsStatingTheCover)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Select(window => Observable.FromAsync(
                () => OnCoverRequirementChangedAsync(window[0].Snapshot, window[1].Snapshot, window[1].OnlyBarsMoved)))
            .Concat()
            .Subscribe()
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Whether the two states differ in the reinforcement alone (read results aside).
    /// </summary>
    private static bool OnlyTheBarsChanged(State.ApplicationState before, State.ApplicationState after)
    {
        // The reference check requires that the reinforcement really was replaced. The with-copy
        // then takes the new reinforcement and read results, so record equality is true only when
        // nothing else differs.
        return !ReferenceEquals(before.Reinforcement, after.Reinforcement)
            && before with { Reinforcement = after.Reinforcement, LastReadResults = after.LastReadResults } == after;
    }

    /// <summary>The bar cover demand of the current state.</summary>
    internal CoverDemand CurrentCoverDemand()
        => _coverAdequacyService.BarCoverDemand(_stateStore.CurrentState);

    /// <summary>
    /// Runs <paramref name="layTheBars"/> with the cover-stating flag set, so the edits
    /// it makes raise no consent prompt; the flag is always cleared afterwards.
    /// </summary>
    internal void LayBarsAtACoverTheEngineerStated(Action layTheBars)
    {
        _engineerIsStatingTheCover = true;
        try
        {
            layTheBars();
        }
        finally
        {
            _engineerIsStatingTheCover = false;
        }
    }

    /// <summary>The cover demand of one bar in the current state.</summary>
    internal CoverDemand CurrentCoverDemand(ReinforcementBarState bar)
        => _coverAdequacyService.PieceCoverDemands(_stateStore.CurrentState)(
            new OccupancyDisk(bar.Id, bar.X, bar.Y, bar.Diameter, ElementKind.Rebar));

    private async Task OnCoverRequirementChangedAsync(
        CoverRequirementSnapshot previous,
        CoverRequirementSnapshot current,
        bool throughTheBarsAlone)
    {
        // A change arriving while the dialog is open is dropped, not queued.
        if (_isShowingCoverConsent) return;

        var domain = CoverFixDomain.Of(current.Geometry);
        if (domain == null) return;

        var direction = CoverRequirementChangeDetector.Classify(previous.Demand.MinimumMm, current.Demand.MinimumMm);
        if (direction == CoverRequirementChange.None) return;

        // A relax needs both placement covers: the bars sitting at the old placement are moved to
        // the new one.
        var preview = direction == CoverRequirementChange.Increase
            ? CoverFixPreview.PreviewFix(current.Pieces, domain)
            : CoverFixPreview.PreviewRelax(current.Pieces, previous.Pieces.BarDemand.PlacementMm, current.Pieces.BarDemand.PlacementMm, domain);
        // If the preview would move nothing, no prompt is raised.
        if (!preview.HasAnyShift) return;

        var request = new CoverFixConsentRequest(
            direction, preview.AffectedPieceCount, preview.Kinds, preview.MaxShiftMm,
            previous.Demand.MinimumMm, current.Demand.MinimumMm);

        try
        {
            _isShowingCoverConsent = true;
            var consent = await _dialogHostService.ShowCoverFixConsentAsync(request);
            // The switch has no default arm, so any other consent value throws
            // SwitchExpressionException. The finally still clears the dialog flag.
            var accepted = consent switch
            {
                CoverFixConsent.Apply => true,
                CoverFixConsent.Skip or CoverFixConsent.NotShown => false,
            };
            if (!accepted) return;

            // When the bars alone changed, the triggering state is passed so the shift is
            // dispatched joined to that edit. Otherwise the shift is its own edit.
            ApplyCoverShift(direction, previous.Pieces.BarDemand.PlacementMm, throughTheBarsAlone ? current.State : null);
        }
        finally
        {
            _isShowingCoverConsent = false;
        }
    }

    private void ApplyCoverShift(CoverRequirementChange direction, double previousPlacementMm, State.ApplicationState theBarEditThatLedHere)
    {
        // The shift is recomputed from the current state rather than reused from the preview,
        // because the state can change while the dialog is awaited.
        var state = _stateStore.CurrentState;
        var domain = CoverFixDomain.Of(state.Geometry);
        if (domain == null) return;

        var demand = CurrentCoverDemand();
        var pieces = CoverFixCommand.PiecesOf(state, _coverAdequacyService);
        var result = direction == CoverRequirementChange.Increase
            ? CoverFixService.FixViolations(pieces, domain)
            : CoverFixService.RelaxToCMin(pieces, previousPlacementMm, demand.PlacementMm, domain);

        // The status is shown before the change check, so a sweep that only refused still reports
        // its refusals.
        _feedback.ShowMessage(ReinforcementCoverStrings.SweepMovedSomeBars(
            result.Moves.Length, result.Refusals.Length, result.Kinds));
        // With no changes, no edit is dispatched and no animation is pushed.
        if (!result.AnyChanges) return;

        var descriptor = direction == CoverRequirementChange.Increase
            ? EditDescriptors.MoveReinforcementToIncreasedCover()
            : EditDescriptors.MoveBarsToReducedCover();
        Func<State.ApplicationState, State.ApplicationState> apply =
            s => s with { Reinforcement = result.NewReinforcement, Prestressing = result.NewPrestressing };

        if (theBarEditThatLedHere != null)
            _stateStore.DispatchImmediateJoiningTheEditThatLedTo(theBarEditThatLedHere, descriptor, apply);
        else
            _stateStore.DispatchImmediate(descriptor, apply);
        // The same moves that produced the new reinforcement drive the animation.
        _fixCoverAnimations.OnNext(result.Moves);
    }

    /// <summary>
    /// This returns null when the geometry has no fix domain, or when a rectangular span has no
    /// concrete surface.
    /// </summary>
    internal static IBarCoverResolver CreateCoverResolver(GeometryState geometry)
        => CoverFixDomain.Of(geometry)?.Match<IBarCoverResolver>(
            span =>
            {
                var surface = SectionConcreteSurface.For(geometry);
                if (surface == null) return null;
                return new RectangularBarCoverResolver(surface, span);
            },
            outline => new ConcreteSurfaceBarCoverResolver(outline));

    internal double SpecifiedLongitudinalBarCoverMm(State.ApplicationState state, double barDiameter_mm)
        => _coverAdequacyService.GetSpecifiedLongitudinalBarCover_mm(state, barDiameter_mm);

    internal CoverDemand BarCoverDemand(State.ApplicationState state, double barDiameter_mm)
        => _coverAdequacyService.BarCoverDemand(state, barDiameter_mm);

    public double SpecifiedLongitudinalBarCoverMm(double barDiameter_mm)
        => SpecifiedLongitudinalBarCoverMm(_stateStore.CurrentState, barDiameter_mm);

    /// <summary>The user-facing reason for a <see cref="BarCoverRefusal"/>.</summary>
    internal static string RefusalMessage(BarCoverRefusal refusal, double coverMm, double diameterMm)
        => RefusalMessage(refusal, ReinforcementCoverStrings.Cover(coverMm), diameterMm);

    /// <summary>
    /// The same message with the cover already formatted.
    /// </summary>
    internal static string RefusalMessage(BarCoverRefusal refusal, string cover, double diameterMm)
        => ReinforcementCoverStrings.Refusal(refusal, cover, diameterMm);

    internal bool IsSessionIgnored(Guid barId)
    {
        // This reads the subject's latest value synchronously; it does not subscribe.
        return _sessionIgnoredBarIds.Value.Contains(barId);
    }

    // ── Fix cover command-facing observables ──────────────────────────────

    private IObservable<bool> CoverCanBeFixedStream =>
        this.WhenAnyValue(x => x.CoverCanBeFixed);
    private IObservable<bool> CanFixCover =>
        this.WhenAnyValue(x => x.CoverHasViolation, x => x.CoverCanBeFixed, (v, f) => v && f);

    /// <summary>
    /// Fix cover — applies the cover fix to the current state on request and reports
    /// what moved.
    /// </summary>
    [ReactiveCommand(CanExecute = nameof(CanFixCover))]
    private void FixCover()
    {
        var result = CoverFixCommand.Apply(_stateStore, _coverAdequacyService);

        _feedback.ShowMessage(ReinforcementCoverStrings.SweepMovedSomeBars(
            result.Moves.Length, result.Refusals.Length, result.Kinds));
        // The message is always shown, but an animation is pushed only when something moved.
        if (result.Moves.IsEmpty) return;
        _fixCoverAnimations.OnNext(result.Moves);
    }

    /// <summary>
    /// Set cover exactly — aligns the bars to the placement cover in one edit; when
    /// nothing moves, nothing is dispatched.
    /// </summary>
    [ReactiveCommand(CanExecute = nameof(CoverCanBeFixedStream))]
    private void SetCoverExactly()
    {
        var state = _stateStore.CurrentState;
        var domain = CoverFixDomain.Of(state.Geometry);
        if (domain == null) return;

        // When the result has no changes, the command is a no-op — the status carries the reason.
        var result = CoverFixService.AlignBarsToPlacementCover(CoverFixCommand.PiecesOf(state, _coverAdequacyService), domain);

        _feedback.ShowMessage(ReinforcementCoverStrings.SetCoverMovedSomeBars(
            result.Moves.Length, result.Refusals.Length, result.Kinds));
        // The status is shown even when nothing moves; it carries the reason.
        if (!result.AnyChanges)
            return;

        _stateStore.DispatchImmediate(
            EditDescriptors.SetBarsToSpecifiedCover(result.Moves.Length),
            s => s with { Reinforcement = result.NewReinforcement });
        // The animation is pushed after the dispatch, so the canvas animates toward the state
        // already stored.
        _fixCoverAnimations.OnNext(result.Moves);
    }

    /// <summary>
    /// Fixes the cover of one bar; a refusal is reported and moves nothing.
    /// </summary>
    [ReactiveCommand]
    private void FixBarCoverViolation(ReinforcementBarViewModel bar)
    {
        // A null bar, or a bar no longer in the current state, is a silent no-op.
        if (bar == null) return;

        var state = _stateStore.CurrentState;
        var current = state.Reinforcement.Bars.FirstOrDefault(b => b.Id == bar.Id);
        if (current == null) return;
        var domain = CoverFixDomain.Of(state.Geometry);
        if (domain == null) return;

        // The demand is taken from the bar before it moves, so the refusal text uses the cover and
        // diameter that failed.
        var demand = CurrentCoverDemand(current);

        var result = CoverFixService.FixSinglePiece(
            CoverFixCommand.PiecesOf(state, _coverAdequacyService), current.Id, domain);
        // Only the first refusal is shown. With no refusal the message is an empty string.
        _feedback.ShowMessage(result.Refusals
            .Select(refusal => RefusalMessage(refusal, demand.MinimumMm, current.Diameter))
            .FirstOrDefault(string.Empty));
        if (!result.AnyChanges) return;

        _stateStore.DispatchImmediate(
            EditDescriptors.FixBarCoverViolation(),
            s => s with { Reinforcement = result.NewReinforcement });
        _fixCoverAnimations.OnNext(result.Moves);

        // Intent resolution: it is no longer a violation, so it must no longer be Ignored.
        if (_sessionIgnoredBarIds.Value.Contains(bar.Id))
            _sessionIgnoredBarIds.OnNext(_sessionIgnoredBarIds.Value.Remove(bar.Id));
    }

    /// <summary>
    /// Ignore Error — marks the bar as ignored for this session; does not move it.
    /// </summary>
    [ReactiveCommand]
    private void IgnoreBarCoverViolation(ReinforcementBarViewModel bar)
    {
        if (bar == null) return;

        // Ignoring an already ignored bar pushes no new set, so subscribers see no repeat
        // emission.
        if (_sessionIgnoredBarIds.Value.Contains(bar.Id)) return;

        // The set is immutable, so each change publishes a new instance through the subject.
        _sessionIgnoredBarIds.OnNext(_sessionIgnoredBarIds.Value.Add(bar.Id));
    }

    public void Dispose() => _subscriptions.Dispose();

    private readonly record struct CoverRequirementSnapshot(
        CoverFixPieces Pieces,
        GeometryState Geometry,
        State.ApplicationState State)
    {
        /// <summary>The values whose change counts as a cover requirement change.</summary>
        public (ReinforcementState Reinforcement, CoverDemand BarDemand,
            PrestressingState Prestressing, CoverDemand StrandDemand, GeometryState Geometry) Key
            => (Pieces.Reinforcement, Pieces.BarDemand,
                Pieces.Prestressing, Pieces.StrandDemand, Geometry);

        /// <summary>
        /// The cover demand of the reinforcement as a whole: the bar demand, the strand
        /// demand where there are strands but no bars, and otherwise the larger of the two.
        /// </summary>
        public CoverDemand Demand
        {
            get
            {
                // Example: bars need a minimum of 35 mm and strands need 45 mm, with both present.
                // The demand is the strand demand of 45 mm. At 40 mm each, the bar demand is used.
                if (!ReinforcementOccupancy.PrestressDisks(Pieces.Prestressing).Any())
                    // No strand at all — the ordinary bar-cover question.
                    return Pieces.BarDemand;
                if (Pieces.Reinforcement.Bars.Count == 0)
                    // Strand and no bar — the strand question.
                    return Pieces.StrandDemand;
                // The larger of the two; a tie goes to the bar demand.
                return Pieces.StrandDemand.MinimumMm > Pieces.BarDemand.MinimumMm
                    ? Pieces.StrandDemand
                    : Pieces.BarDemand;
            }
        }
    }
}
