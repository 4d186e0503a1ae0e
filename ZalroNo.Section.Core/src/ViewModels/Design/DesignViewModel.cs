/*
 * Gathers the user's search criteria for a reinforced section: which reinforcement axes vary,
 * optional width and height ranges, the ranking objective and the steel rate sources. It saves
 * them as preferences and resolves them, together with the stored defaults and the application
 * state, into one replayed criteria stream. Run and ReRunWithSeed resolve the criteria again from
 * the current state and hand them to the proposal provider, and Cancel stops the run. What the
 * provider streams back becomes bindable properties and two row lists: the ranked proposal list
 * and a live best-so-far list. Accept applies one proposal as an undoable edit. Every
 * subscription, helper, binder and child view model is collected in one disposable that Dispose
 * releases.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Base;
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Telemetry;
using ZalroNo.UI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Section.Core.Models.Section;

namespace ZalroNo.Section.Core.ViewModels.Design;

/// <summary>
/// The design workspace. Owns three concerns: setting the search criteria, requesting a run
/// from <see cref="IDesignProposalProvider"/>, and surveying the proposal set it carries back.
/// Search and verification themselves live in the provider; the view model requests a run and
/// lets the provider's computed pipeline carry everything back.
/// </summary>
public partial class DesignViewModel : RoutableViewModelBase, IDisposable, INotifyDisposed
{
    /// <summary>The seed a fresh run is requested with.</summary>
    private const int DefaultSeed = 4242;

    /// <summary>How many proposals are listed before the "show more" control appears.</summary>
    private const int ProposalsShownBeforeShowMore = 3;

    /// <summary>
    /// Built from a descriptor made with a null argument only to read its Name. WireProposalRows
    /// compares the timeline's current edit against this name to decide whether Undo applies to an
    /// accepted proposal.
    /// </summary>
    private static readonly string ApplyEditName = EditDescriptors.ApplyDesignProposal(null!).Name;

    /// <summary>
    /// The store is read for its current state and sent edits, UI-state updates and undo. It is
    /// also observed for state, UI state, edit refusals and the timeline.
    /// </summary>
    private readonly StateStore _stateStore;
    private readonly IDesignProposalProvider _provider;
    private readonly IDesignCheckRunProvider _checkRunProvider;
    private readonly IDesignCriteriaDefaults _criteriaDefaults;
    private readonly IToastService _toastService;
    private readonly ITelemetryService _telemetryService;
    private readonly IChart3DSettingsService _chart3DSettings;
    /// <summary>
    /// Owns every subscription, property helper, row binder and child view model created in the
    /// constructor and the Wire methods. Dispose releases them all at once.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();
    /// <summary>
    /// Keeps Proposals in step with the projected ranking rows. Rows are matched by Id, so an
    /// existing row view model is updated in place rather than recreated.
    /// </summary>
    private readonly ProjectedRowsBinder<DesignProposalRow, DesignProposalRowViewModel> _proposalsBinder;
    /// <summary>
    /// Feeds BestSoFar. It only holds rows while a run is in flight; see BestSoFarRows.
    /// </summary>
    private readonly ProjectedRowsBinder<DesignProposalRow, DesignProposalRowViewModel> _bestSoFarBinder;
    /// <summary>
    /// Tuple of the state, the resolved criteria (null when they cannot be resolved) and the rates.
    /// Replay(1) with RefCount lets every consumer share one resolution and get the latest value on
    /// subscribe.
    /// </summary>
    private readonly IObservable<(ApplicationState State, DesignCriteria? Criteria, MaterialRateResolution Rates)> _resolvedCriteria;
    private readonly IObservable<ProposalRanking> _rankings;
    /// <summary>
    /// Holds the disposables of the current design card's check rows. Assigning a new value
    /// disposes the previous card's rows.
    /// </summary>
    private readonly SerialDisposable _currentDesignRows = new();

    /// <summary>
    /// Both reinforcement axes start free. Both geometry axes start fixed with no bounds until
    /// LoadPreferences overwrites them.
    /// </summary>
    [Reactive] private bool _varyLongitudinalBars = true;
    [Reactive] private bool _varyStirrups = true;
    [Reactive] private bool _varySectionWidth;
    [Reactive] private double? _sectionWidthMin_mm;
    [Reactive] private double? _sectionWidthMax_mm;
    [Reactive] private bool _varySectionHeight;
    [Reactive] private double? _sectionHeightMin_mm;
    [Reactive] private double? _sectionHeightMax_mm;
    /// <summary>
    /// Persisted through BuildPreferences. Once true, ShowCostSeedNote stays false whatever the
    /// rates.
    /// </summary>
    [Reactive] private bool _costSeedNoteDismissed;
    /// <summary>
    /// Accumulates proposals pushed by the provider's Verified stream during a run. It is emptied
    /// when a run starts.
    /// </summary>
    [Reactive] private ImmutableArray<DesignProposal> _verifiedSoFar = ImmutableArray<DesignProposal>.Empty;

    /// <summary>
    /// Replaced as a whole list by WireCurrentDesignRows whenever the current design card changes.
    /// </summary>
    [Reactive(SetModifier = AccessModifier.Private)]
    private IReadOnlyList<DesignCheckRowViewModel> _currentDesignChecks = Array.Empty<DesignCheckRowViewModel>();

    /// <summary>
    /// Each of these fields is backed by a helper assigned in the constructor or a Wire method. The
    /// initializer value shown stands until that helper first emits.
    /// </summary>
    [ObservableAsProperty] private bool _isInFlight;
    [ObservableAsProperty] private ProposalSetStaleness _staleness = ProposalSetStaleness.Current.Instance;
    [ObservableAsProperty] private DesignProposalSet? _proposalSet;
    [ObservableAsProperty] private DesignProgress? _progress;
    [ObservableAsProperty] private double? _progressFraction;
    [ObservableAsProperty] private bool _canRun;
    [ObservableAsProperty] private string? _cannotRunReason;
    [ObservableAsProperty] private string? _cannotRunReasonBesideRun;
    [ObservableAsProperty] private string? _sectionRefusal;
    [ObservableAsProperty] private bool _offersStirrups;
    /// <summary>
    /// Starts true to match WhenShapeMatchesTheSearchedSet, which reports true while there is no
    /// proposal set.
    /// </summary>
    [ObservableAsProperty] private bool _canAccept = true;
    [ObservableAsProperty] private ProposalsEmptyState? _emptyState;
    [ObservableAsProperty] private DesignClaimLine? _claimLine;
    [ObservableAsProperty] private string? _sectionWidthLadder;
    [ObservableAsProperty] private string? _sectionHeightLadder;
    [ObservableAsProperty] private string? _staleNote;
    [ObservableAsProperty] private bool _showCostSeedNote;
    [ObservableAsProperty] private CurrentDesignCard? _currentDesign;
    [ObservableAsProperty] private bool _canUndoApply;
    [ObservableAsProperty] private string? _showMoreLabel;
    [ObservableAsProperty] private string? _listTrailing;
    [ObservableAsProperty] private bool _isAProposalOpen;
    [ObservableAsProperty] private string? _longitudinalBarsLadder;
    [ObservableAsProperty] private string? _stirrupsLadder;
    /// <summary>
    /// Starts true so the page shows its before-first-run state until the provider's first
    /// proposals value arrives.
    /// </summary>
    [ObservableAsProperty] private bool _isBeforeFirstRun = true;
    [ObservableAsProperty] private int _feasibleSoFar;
    [ObservableAsProperty] private int _triedSoFar;

    /// <summary>
    /// Makes Dispose run its body at most once.
    /// </summary>
    private bool _disposed;

    public ReadOnlyObservableCollection<DesignProposalRowViewModel> Proposals { get; }

    public ReadOnlyObservableCollection<DesignProposalRowViewModel> BestSoFar { get; }

    public SteelRatesViewModel SteelRates { get; }

    /// <summary>Objective chip selection.</summary>
    public RankByViewModel RankBy { get; }

    /// <summary>
    /// The standing plain-language copy for how this run searches (from
    /// <see cref="IDesignCriteriaDefaults.ConsumeSearchMethodNote"/>), frozen for the session.
    /// </summary>
    public string? SearchMethodNote { get; }

    /// <summary>
    /// The live width toggle/range: unchecked search READS the drawn width,
    /// checked one SEARCHES between the two entered bounds.
    /// </summary>
    private GeometryAxisEntry WidthEntry =>
        GeometryAxisRestriction.FromEntry(VarySectionWidth, SectionWidthMin_mm, SectionWidthMax_mm);

    /// <summary>The live height toggle/range.</summary>
    private GeometryAxisEntry HeightEntry =>
        GeometryAxisRestriction.FromEntry(VarySectionHeight, SectionHeightMin_mm, SectionHeightMax_mm);

    /// <summary>
    /// The width restriction the entry states, or the drawn width held fixed where the entry
    /// names no usable range.
    /// </summary>
    private GeometryAxisRestriction WidthRestriction => StatedOrFixed(WidthEntry);

    /// <inheritdoc cref="WidthRestriction"/>
    private GeometryAxisRestriction HeightRestriction => StatedOrFixed(HeightEntry);

    /// <summary>
    /// Match has three branches: a usable range, no range, and a non-positive minimum. The last two
    /// both fall back to Fixed, so a half-entered range searches as if the drawn dimension were
    /// held.
    /// </summary>
    private static GeometryAxisRestriction StatedOrFixed(GeometryAxisEntry entry) =>
        entry.Match(
            restriction => restriction,
            () => new GeometryAxisRestriction.Fixed(),
            () => new GeometryAxisRestriction.Fixed());

    /// <summary>
    /// The checkboxes map straight to Free or Fixed. Geometry goes through StatedOrFixed. Because
    /// BuildPreferences stores these values, an unusable range entry is saved as Fixed and reloads
    /// with its checkbox cleared and no bounds.
    /// </summary>
    private DesignRestrictions StatedRestrictions => new()
    {
        LongitudinalBars = VaryLongitudinalBars
            ? new AxisRestriction.Free()
            : new AxisRestriction.Fixed(),
        Stirrups = VaryStirrups
            ? new AxisRestriction.Free()
            : new AxisRestriction.Fixed(),
        SectionWidth = WidthRestriction,
        SectionHeight = HeightRestriction,
    };

    /// <summary>
    /// The one problem with what the user has entered for the two geometry ranges, or null.
    /// </summary>
    private string? GeometryProblem() =>
        Problem(WidthEntry, "No section width range to search. Enter both bounds, at least one 50 mm step apart.",
                "No section width range to search. Enter a smallest width above 0 mm.")
        ?? Problem(HeightEntry, "No section height range to search. Enter both bounds, at least one 50 mm step apart.",
                   "No section height range to search. Enter a smallest height above 0 mm.");

    /// <summary>
    /// Returns null for a usable entry. Because GeometryProblem chains with ??, a width problem
    /// hides any height problem until the width is corrected.
    /// </summary>
    private static string? Problem(GeometryAxisEntry entry, string noRange, string nonPositiveMinimum) =>
        entry.Match<string?>(_ => null, () => noRange, () => nonPositiveMinimum);

    /// <summary>Ticks whenever anything entered for the two geometry ranges changes.</summary>
    private IObservable<Unit> GeometryEntry() =>
        this.WhenAnyValue(
            x => x.VarySectionWidth,
            x => x.SectionWidthMin_mm,
            x => x.SectionWidthMax_mm,
            x => x.VarySectionHeight,
            x => x.SectionHeightMin_mm,
            x => x.SectionHeightMax_mm,
            (_, _, _, _, _, _) => Unit.Default);

    /// <summary>
    /// Wiring order matters here. Each helper must be assigned before another chain reads its
    /// property, since WhenAnyValue reads the property immediately on subscribe.
    /// </summary>
    public DesignViewModel(
        IScreen host,
        StateStore stateStore,
        IDesignProposalProvider provider,
        IDesignCheckRunProvider checkRunProvider,
        IDesignCriteriaDefaults criteriaDefaults,
        IToastService toastService,
        ITelemetryService telemetryService,
        IChart3DSettingsService chart3DSettings,
        IDesignCheckService designCheckService)
        : base(host, "design")
    {
        // Dependencies are stored first because Resolve and the command bodies read them through
        // fields.
        _stateStore = stateStore;
        _provider = provider;
        _checkRunProvider = checkRunProvider;
        _criteriaDefaults = criteriaDefaults;
        _toastService = toastService;
        _telemetryService = telemetryService;
        _chart3DSettings = chart3DSettings;

        // Created here and owned by this view model. RankBy, RankingRatesViewModel and the
        // preference write-back all observe its rate sources.
        SteelRates = new SteelRatesViewModel();
        _subscriptions.Add(SteelRates);

        // Most outputs below are marshalled to this scheduler before they become properties.
        var main = RxSchedulers.MainThreadScheduler;

        // The criteria are resolved once here for every consumer: the state, the stored
        // defaults and the entered geometry ranges.
        _resolvedCriteria = stateStore.State
            .CombineLatest(
                criteriaDefaults.Changed.StartWith(Unit.Default),
                GeometryEntry(),
                (state, _, _) =>
                {
                    // Resolve reads only the state and the stored defaults' Current. The
                    // defaults-changed tick and the geometry-entry tick serve only as triggers to
                    // resolve again.
                    var resolution = Resolve(state);
                    return (state, resolution.Criteria, resolution.Rates);
                })
            .ObserveOn(main)
            .Replay(1)
            .RefCount();

        // Only distinct rate changes reach RankBy, so a resolution that yields the same rates
        // causes no rebuild there.
        var rates = _resolvedCriteria
            .Select(t => t.Rates).DistinctUntilChanged();

        // RankBy receives the rates, the main-thread state, the steel rates, a ranking-rates view
        // model (disposed with this one), a flag that is true while either geometry axis varies,
        // and the stored preference notes.
        RankBy = new RankByViewModel(
            rates,
            stateStore.State.ObserveOn(main),
            SteelRates,
            new RankingRatesViewModel(stateStore, SteelRates)
                .DisposeWith(_subscriptions),
            this.WhenAnyValue(x => x.VarySectionWidth, x => x.VarySectionHeight, (w, h) => w || h),
            criteriaDefaults.ConsumePreferenceNotes());
        _subscriptions.Add(RankBy);

        // Read once, so the note stays fixed for this view model's lifetime.
        SearchMethodNote = criteriaDefaults.ConsumeSearchMethodNote();

        // The ranking stream is shared by the proposal rows, the claim line and the trailing list
        // line.
        _rankings = ProposalRankings.Of(provider);

        // This must run after RankBy and SteelRates exist, because it writes into both. It also
        // runs before the seeding and write-back subscriptions, so loaded bounds block seeding and
        // the write-back starts from the loaded values.
        LoadPreferences(criteriaDefaults.Current);

        // Opening a range seeds it from the drawn section, but only while neither bound is set:
        // a bound already set is the user's.
        this.WhenAnyValue(x => x.VarySectionWidth)
            .Where(free => free && !SectionWidthMin_mm.HasValue && !SectionWidthMax_mm.HasValue)
            .Subscribe(_ =>
                SeedGeometryAxis(stateStore.CurrentState, horizontal: true, min => SectionWidthMin_mm = min, max => SectionWidthMax_mm = max))
            .DisposeWith(_subscriptions);
        // Same rule as for width. A height range loaded from preferences already has bounds, so
        // the filter keeps seeding from overwriting it.
        this.WhenAnyValue(x => x.VarySectionHeight)
            .Where(free => free && !SectionHeightMin_mm.HasValue && !SectionHeightMax_mm.HasValue)
            .Subscribe(_ =>
                SeedGeometryAxis(stateStore.CurrentState, horizontal: false, min => SectionHeightMin_mm = min, max => SectionHeightMax_mm = max))
            .DisposeWith(_subscriptions);

        // What the user ASKED for, written back to the settings whenever it changes. The first
        // value is the one just loaded, so it is skipped.
        Observable.Merge(
                this.WhenAnyValue(x => x.VaryLongitudinalBars, x => x.VaryStirrups, x => x.CostSeedNoteDismissed,
                    (_, _, _) => Unit.Default),
                GeometryEntry(),
                RankBy.WhenAnyValue(x => x.Chosen).Select(_ => Unit.Default),
                SteelRates.Co2.WhenAnyValue(x => x.Source).Select(_ => Unit.Default),
                SteelRates.Cost.WhenAnyValue(x => x.Source).Select(_ => Unit.Default))
            .Select(_ => BuildPreferences())
            .Skip(1)
            .DistinctUntilChanged()
            .Subscribe(criteriaDefaults.Remember)
            .DisposeWith(_subscriptions);

        // The current design's check run, taken from the check provider's computed value. Repeats
        // are dropped so the projections rebuild only on a new run.
        var liveRun = checkRunProvider.Results
            .Select(c => c.Ghost)
            .DistinctUntilChanged();

        // The row tuple is null while there is no set. Otherwise it carries the set, how it stands
        // against the current state, and the geometry it is read against. Any change in ranking,
        // set standing, live check run or design-page UI state reprojects the cards.
        _proposalsBinder = ProjectedRowsBinder.ReadOnlyInSourceOrder<DesignProposalRow, DesignProposalRowViewModel>(
            vm => vm.Id,
            _rankings.CombineLatest(
                provider.Proposals
                    .Select(c => c.Ghost)
                    .DistinctUntilChanged()
                    .CombineLatest(
                        stateStore.State,
                        // Where the set was made and the geometry it is read against.
                        (set, state) => set is null
                            ? ((DesignProposalSet Set, DesignRunStanding Standing, GeometryState Geometry)?)null
                            : (set, set.StandingIn(state), state.Geometry))
                    .DistinctUntilChanged(),
                liveRun,
                stateStore.UiState.Select(ui => ui.DesignPage).DistinctUntilChanged(),
                (ranking, standing, live, page) => ProposalRowsProjection.Cards(ranking, standing, live, page)),
            row => row.Id,
            NewProposalRow,
            (vm, row) => vm.UpdateFrom(row),
            25);
        // Exposed from the binder, so the view sees only the binder's updates.
        Proposals = _proposalsBinder.Items;
        _subscriptions.Add(_proposalsBinder);

        // This must be assigned before WireCurrentDesignRows, whose WhenAnyValue on CurrentDesign
        // reads the property at once.
        _currentDesignHelper = CurrentDesignOf(liveRun);
        WireCurrentDesignRows(designCheckService, chart3DSettings);

        // WireRunStates creates the helpers behind IsBeforeFirstRun, FeasibleSoFar and TriedSoFar.
        // WireProposalRows reads TriedSoFar and FeasibleSoFar later, so this has to come first.
        var (isBeforeFirstRun, feasibleSoFar, triedSoFar, bestSoFar) = WireRunStates();
        _isBeforeFirstRunHelper = isBeforeFirstRun;
        _feasibleSoFarHelper = feasibleSoFar;
        _triedSoFarHelper = triedSoFar;
        _bestSoFarBinder = bestSoFar;
        BestSoFar = _bestSoFarBinder.Items;

        // The warning threshold can change between runs. The rows captured it when they were
        // created, so they are re-aimed here — the proposed designs and the current design's checks.
        chart3DSettings.Changed.ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(_ =>
        {
            // Only rows that already exist are updated here. Rows created later pick up the
            // threshold at creation, in NewProposalRow and RowOf. This subscription must come
            // after Proposals and BestSoFar are assigned.
            foreach (var row in Proposals.Concat(BestSoFar))
            {
                row.UtilizationWarningThreshold = chart3DSettings.WarningThreshold;
            }
            foreach (var row in CurrentDesignChecks)
            {
                row.UtilizationWarningThreshold = chart3DSettings.WarningThreshold;
            }
        }).DisposeWith(_subscriptions);

        // Feeds the cost-seed note below. For example, ranking on minimum cost with an entered
        // steel price but an indicative concrete price still shows the note, while ranking on any
        // other objective hides it whatever the prices. The objective is taken through RankedOn
        // over the stated restrictions, so it is recomputed when the geometry entry changes.
        var concreteSeeded = stateStore.State
            .Select(s => s.ConcreteRates.Active.PriceIsIndicative)
            .DistinctUntilChanged();

        // A cost ranking that rests on a seeded steel price or an indicative concrete price says so,
        // until the user dismisses the note.
        _showCostSeedNoteHelper = RankBy.WhenAnyValue(x => x.Chosen)
            .CombineLatest(GeometryEntry(), (chosen, _) => StatedRestrictions.RankedOn(chosen))
            .CombineLatest(
                SteelRates.Cost.WhenAnyValue(x => x.Source)
                    .CombineLatest(this.WhenAnyValue(x => x.CostSeedNoteDismissed), (steel, dismissed) => (steel, dismissed)),
                (objective, rest) => (objective, rest.steel, rest.dismissed))
            .CombineLatest(
                concreteSeeded,
                (criteria, concreteIsSeed) =>
                    criteria.objective == DesignObjective.MinimumCost
                    && !criteria.dismissed
                    && (criteria.steel is SteelCostSource.Seeded || concreteIsSeed))
            .ObserveOn(main)
            .ToProperty(this, x => x.ShowCostSeedNote);
        _subscriptions.Add(_showCostSeedNoteHelper);

        // The raw computed set without DistinctUntilChanged, so every provider emission reaches
        // ProposalSet.
        _proposalSetHelper = provider.Proposals
            .Select(c => c.Ghost)
            .ObserveOn(main)
            .ToProperty(this, x => x.ProposalSet);
        _subscriptions.Add(_proposalSetHelper);

        // Several chains depend on this flag: the claim line, the Cancel command, the list labels
        // and whether a proposal is shown open.
        _isInFlightHelper = provider.Proposals
            .Select(c => c.InFlight)
            .ObserveOn(main)
            .ToProperty(this, x => x.IsInFlight);
        _subscriptions.Add(_isInFlightHelper);

        // This needs IsInFlight, TriedSoFar and FeasibleSoFar to be wired already, which happens
        // just above.
        var (canUndoApply, showMoreLabel, listTrailing, isAProposalOpen) = WireProposalRows();
        _canUndoApplyHelper = canUndoApply;
        _showMoreLabelHelper = showMoreLabel;
        _listTrailingHelper = listTrailing;
        _isAProposalOpenHelper = isAProposalOpen;

        // Accept is disabled once the drawn section's shape differs from the shape of the set's
        // first proposal. The initial value true matches the no-set case.
        _canAcceptHelper = WhenShapeMatchesTheSearchedSet(provider, stateStore)
            .ObserveOn(main)
            .ToProperty(this, x => x.CanAccept, initialValue: true)
            .DisposeWith(_subscriptions);

        _stalenessHelper = provider.Staleness
            .ObserveOn(main)
            .ToProperty(this, x => x.Staleness)
            .DisposeWith(_subscriptions);

        // Null while the set is current. Otherwise it holds the copy for what changed since the
        // set was made.
        _staleNoteHelper = this.WhenAnyValue(x => x.Staleness)
            .Select(s => s.Match<string?>(
                () => null,
                stale => ProposalSetStalenessCopy.Note(stale.Changed)))
            .ToProperty(this, x => x.StaleNote)
            .DisposeWith(_subscriptions);

        // Cast to nullable so the property can hold null before any progress arrives.
        _progressHelper = provider.Progress
            .Select(p => (DesignProgress?)p)
            .ObserveOn(main)
            .ToProperty(this, x => x.Progress)
            .DisposeWith(_subscriptions);

        // For example, 3 of 12 candidates verified gives 0.25. Searching progress gives null, so
        // the bar stays indeterminate until verification starts.
        _progressFractionHelper = this.WhenAnyValue(x => x.Progress)
            .Select(VerifiedFractionOrNullWhileSearching)
            .ToProperty(this, x => x.ProgressFraction)
            .DisposeWith(_subscriptions);

        // The empty state is derived from the whole computed value, including its in-flight
        // status, not just from the set.
        _emptyStateHelper = provider.Proposals
            .Select(ProposalsEmptyState.For)
            .ObserveOn(main)
            .ToProperty(this, x => x.EmptyState);
        _subscriptions.Add(_emptyStateHelper);

        // No claim line is shown while a run is in flight, so a line about the previous set never
        // sits beside a running search.
        _claimLineHelper = this.WhenAnyValue(x => x.IsInFlight)
            .CombineLatest(
                this.WhenAnyValue(x => x.ProposalSet),
                _rankings,
                (inFlight, set, ranking) => inFlight ? null : DesignClaimLine.For(ranking, set))
            .ToProperty(this, x => x.ClaimLine)
            .DisposeWith(_subscriptions);

        // The ONE ladder both Run's availability and its reason read: an edit refusal first,
        // then a geometry entry problem, then the section's own preconditions and criteria.
        IObservable<(bool CanRun, string? Reason)> Runnability() =>
            stateStore.State
                .CombineLatest(
                    criteriaDefaults.Changed.StartWith(Unit.Default),
                    provider.Proposals.Select(c => c.InFlight).StartWith(false),
                    GeometryEntry().Select(_ => GeometryProblem()),
                    stateStore.EditRefusal,
                    (state, _, busy, geometry, refusal) =>
                        refusal is not null ? (false, refusal)
                        : geometry is not null ? (false, geometry)
                        : ComputeRunnability(state, busy))
                .ObserveOn(main);

        // Runnability is called once here and once for the reason, so each builds its own chain
        // from the same ladder and the two always agree. Example: with valid criteria and a run in
        // progress, ComputeRunnability returns false with a null reason, so Run is disabled with
        // no explanation text. The in-flight flag starts as false so the combination can emit
        // before the provider does.
        _canRunHelper = Runnability()
            .Select(r => r.CanRun)
            .ToProperty(this, x => x.CanRun);
        _subscriptions.Add(_canRunHelper);

        _cannotRunReasonHelper = Runnability()
            .Select(r => r.Reason)
            .ToProperty(this, x => x.CannotRunReason);
        // The reason also feeds CannotRunReasonBesideRun, which drops it whenever some RankBy rate
        // line's Missing text equals it exactly, so the same message is not shown twice.
        _subscriptions.Add(_cannotRunReasonHelper);

        // The copy beside Run drops a reason a rate line already carries.
        _cannotRunReasonBesideRunHelper = this
            .WhenAnyValue(x => x.CannotRunReason, x => x.RankBy.Rates,
                (reason, rates) => reason != null && rates.Any(rate => rate.Missing == reason) ? null : reason)
            .ToProperty(this, x => x.CannotRunReasonBesideRun)
            .DisposeWith(_subscriptions);

        // The initial value is computed synchronously from CurrentState, so the refusal is right
        // before the scheduled stream first delivers.
        _sectionRefusalHelper = stateStore.State
            .Select(DesignProposalService.CheckSection)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.SectionRefusal, initialValue: DesignProposalService.CheckSection(stateStore.CurrentState))
            .DisposeWith(_subscriptions);

        // Seeded synchronously from CurrentState for the same reason as SectionRefusal.
        _offersStirrupsHelper = stateStore.State
            .Select(s => s.CanHoldAStirrupCage)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.OffersStirrups, initialValue: stateStore.CurrentState.CanHoldAStirrupCage)
            .DisposeWith(_subscriptions);

        // While the criteria do not resolve, GeometryAxisLadder.For receives null.
        _sectionWidthLadderHelper = _resolvedCriteria
            .Select(t => GeometryAxisLadder.For(t.Criteria?.Restrictions.SectionWidth))
            .ToProperty(this, x => x.SectionWidthLadder)
            .DisposeWith(_subscriptions);

        _sectionHeightLadderHelper = _resolvedCriteria
            .Select(t => GeometryAxisLadder.For(t.Criteria?.Restrictions.SectionHeight))
            .ToProperty(this, x => x.SectionHeightLadder)
            .DisposeWith(_subscriptions);

        // Replayed and shared, so both reinforcement ladders come from one computation per
        // criteria change.
        var axisNotes = AxisNotes();

        _longitudinalBarsLadderHelper = LongitudinalBarsLadderOf(axisNotes);
        _stirrupsLadderHelper = StirrupsLadderOf(axisNotes);
    }

    private IObservable<bool> WhenCanAccept => this.WhenAnyValue(x => x.CanAccept);

    private IObservable<bool> WhenCanRun => this.WhenAnyValue(x => x.CanRun);

    /// <summary>
    /// Re-run needs both a runnable page and a claim line that carries a reproduction, meaning a
    /// seed and a method.
    /// </summary>
    private IObservable<bool> WhenCanReRun =>
        this.WhenAnyValue(x => x.CanRun, x => x.ClaimLine,
            (canRun, line) => canRun && line?.Reproduction is not null);

    private IObservable<bool> WhenIsInFlight => this.WhenAnyValue(x => x.IsInFlight);

    private IObservable<bool> WhenCanUndoApply => this.WhenAnyValue(x => x.CanUndoApply);

    /// <summary>
    /// Whether the drawn section still has the shape the searched set was made for; true while
    /// there is no set.
    /// </summary>
    private static IObservable<bool> WhenShapeMatchesTheSearchedSet(IDesignProposalProvider provider, StateStore stateStore) =>
        provider.Proposals
            .Select(c => c.Ghost is { } set ? set.Proposals.FirstOrDefault()?.Candidate.Geometry.Shape : null)
            .CombineLatest(
                stateStore.State.Select(s => s.Geometry.Shape),
                (proposed, current) => proposed is not { } shape || shape == current)
            .DistinctUntilChanged();

    /// <summary>
    /// Accept this proposal — its section becomes the drawn section, as one undoable edit.
    /// </summary>
    [ReactiveCommand(CanExecute = nameof(WhenCanAccept))]
    private void Accept(DesignProposalRowViewModel? row)
    {
        // A null row, as from a command invoked without a parameter, is ignored.
        if (row is null)
        {
            return;
        }

        var candidate = row.Proposal.Candidate;
        // The resize is measured from the drawn geometry at click time to the candidate's
        // geometry. It names the edit and also words the toast.
        var resize = SectionResize.Between(_stateStore.CurrentState.Geometry, candidate.Geometry);
        // The descriptor's name matches ApplyEditName, which is what lets CanUndoApply turn true
        // once the edit is on the timeline.
        _stateStore.DispatchImmediate(EditDescriptors.ApplyDesignProposal(resize), candidate.AppliedTo);
        _toastService.Show(DesignProposalsCopy.ProposalApplied(resize), ToastType.Success);
    }

    [ReactiveCommand(CanExecute = nameof(WhenCanRun))]
    private void Run()
    {
        // Criteria are resolved again from the state at click time rather than taken from the
        // replayed stream, so the request pairs the state and criteria exactly.
        var state = _stateStore.CurrentState;
        var resolution = Resolve(state);
        // Normally unreachable, because CanRun is already false whenever the criteria do not
        // resolve.
        if (resolution.Criteria is null)
        {
            return;
        }

        _telemetryService.TrackEvent("Design.RunStarted", new Dictionary<string, string>
        {
            ["Method"] = resolution.Criteria.Algorithm.Key,
        });
        // Every plain run uses the same fixed seed, so equal state and criteria always go to the
        // provider with equal inputs.
        _provider.RequestRun(state, resolution.Criteria, DefaultSeed);
    }

    /// <summary>
    /// Re-run the search as the current claim line reported it — same seed, same method — so
    /// the same sample comes back.
    /// </summary>
    [ReactiveCommand(CanExecute = nameof(WhenCanReRun))]
    private void ReRunWithSeed()
    {
        // The command is also callable without its CanExecute check, so the reproduction is
        // checked again here.
        if (ClaimLine?.Reproduction is not { } reproduction)
        {
            return;
        }

        var state = _stateStore.CurrentState;
        var resolution = Resolve(state);
        if (resolution.Criteria is null)
        {
            return;
        }

        _telemetryService.TrackEvent("Design.SeedReRun", new Dictionary<string, string>
        {
            ["Method"] = reproduction.Method.Key,
        });
        // Only the algorithm and the seed come from the reported run. Every other criterion is
        // resolved now, so criteria changed since that run are searched as they stand now.
        _provider.RequestRun(state, resolution.Criteria with { Algorithm = reproduction.Method }, reproduction.Seed);
    }

    [ReactiveCommand(CanExecute = nameof(WhenIsInFlight))]
    private void Cancel()
    {
        // The provider is left to settle the in-flight state. IsInFlight and the chains that
        // depend on it follow from its output.
        _provider.CancelRun();
    }

    [ReactiveCommand]
    private void DismissCostSeedNote()
    {
        CostSeedNoteDismissed = true;
    }

    [ReactiveCommand]
    private void ToggleProposal(Guid proposal)
    {
        // Flips the given proposal's open state in the design-page UI state, which the proposal
        // row projection reads back.
        _stateStore.UpdateUi(ui => ui with { DesignPage = ui.DesignPage.Toggling(proposal) });
    }

    [ReactiveCommand]
    private void ShowEveryProposal()
    {
        // After this, ShowMoreLabel turns null because every proposal is listed.
        _stateStore.UpdateUi(ui => ui with { DesignPage = ui.DesignPage with { ShowsEveryProposal = true } });
    }

    [ReactiveCommand(CanExecute = nameof(WhenCanUndoApply))]
    private void UndoApply()
    {
        // Undoes whatever edit sits at the timeline position. CanExecute only allows this while
        // that edit is an applied proposal.
        _stateStore.Undo();
    }

    /// <summary>
    /// RankBy.Chosen is set before the checkboxes, but nothing is written back yet because the
    /// write-back subscription is created afterwards.
    /// </summary>
    private void LoadPreferences(DesignCriteriaPreferences prefs)
    {
        RankBy.Chosen = prefs.RankBy;
        VaryLongitudinalBars = prefs.LongitudinalBars is AxisRestriction.Free;
        VaryStirrups = prefs.Stirrups is AxisRestriction.Free;
        LoadGeometryAxis(prefs.SectionWidth,
            free => VarySectionWidth = free,
            min => SectionWidthMin_mm = min,
            max => SectionWidthMax_mm = max);
        LoadGeometryAxis(prefs.SectionHeight,
            free => VarySectionHeight = free,
            min => SectionHeightMin_mm = min,
            max => SectionHeightMax_mm = max);
        CostSeedNoteDismissed = prefs.CostSeedNoteDismissed;
        SteelRates.Co2.Load(prefs.SteelCo2Source);
        SteelRates.Cost.Load(prefs.SteelCostSource);
    }

    /// <summary>
    /// Stores what the user stated, not what resolved. Unusable geometry entries are saved as Fixed
    /// through StatedRestrictions.
    /// </summary>
    private DesignCriteriaPreferences BuildPreferences() => new()
    {
        RankBy = RankBy.Chosen,
        LongitudinalBars = StatedRestrictions.LongitudinalBars,
        Stirrups = StatedRestrictions.Stirrups,
        SectionWidth = StatedRestrictions.SectionWidth,
        SectionHeight = StatedRestrictions.SectionHeight,
        SteelCo2Source = SteelRates.Co2.Source,
        SteelCostSource = SteelRates.Cost.Source,
        CostSeedNoteDismissed = CostSeedNoteDismissed,
    };

    /// <summary>
    /// The order is preconditions, then unresolved criteria, then busy, and the first failure wins.
    /// For example, a section that fails a precondition reports that reason even while a run is
    /// busy.
    /// </summary>
    private (bool CanRun, string? Reason) ComputeRunnability(ApplicationState state, bool busy)
    {
        if (DesignProposalService.CheckPreconditions(state) is { } precondition)
        {
            return (false, precondition);
        }

        var resolution = Resolve(state);
        if (resolution.Criteria is null)
        {
            return (false, resolution.UnresolvedReason);
        }

        // Resolved criteria with no run in progress are the only case that allows Run.
        return (!busy, null);
    }

    /// <summary>
    /// Reads the defaults' Current on every call, so a stored change is seen without resubscribing.
    /// </summary>
    private DesignCriteriaResolution Resolve(ApplicationState state) =>
        DesignCriteriaResolver.Resolve(_criteriaDefaults.Current, state);

    private static double? VerifiedFractionOrNullWhileSearching(DesignProgress? progress) =>
        progress?.Match<double?>(
            _ => null,
            verifying => (double)verifying.Done / verifying.Total);

    /// <summary>
    /// The drawn size's first item is taken for the horizontal axis and the second for the vertical
    /// one. If either the drawn size or the seeded range is missing, the bounds stay empty. Setting
    /// min before max means the geometry entry briefly ticks with only one bound set.
    /// </summary>
    private void SeedGeometryAxis(ApplicationState state, bool horizontal, Action<double?> min, Action<double?> max)
    {
        if (GeometryRangeSeed.DrawnSize(state.Geometry) is not { } drawn)
        {
            return;
        }

        if (GeometryRangeSeed.Around(horizontal ? drawn.Item1 : drawn.Item2) is not { } range)
        {
            return;
        }

        min(range.Item1);
        max(range.Item2);
    }

    /// <summary>
    /// Only a Searched restriction opens the axis with its bounds. Any other restriction clears the
    /// checkbox and both bounds.
    /// </summary>
    private static void LoadGeometryAxis(GeometryAxisRestriction restriction, Action<bool> free, Action<double?> min, Action<double?> max)
    {
        free(restriction is GeometryAxisRestriction.Searched);
        min((restriction as GeometryAxisRestriction.Searched)?.Min_mm);
        max((restriction as GeometryAxisRestriction.Searched)?.Max_mm);
    }

    /// <summary>
    /// Null when there is no live check run, which WireCurrentDesignRows turns into an empty check
    /// list.
    /// </summary>
    private ObservableAsPropertyHelper<CurrentDesignCard?> CurrentDesignOf(IObservable<DesignCheckRun?> liveRun) =>
        liveRun
            .Select(CurrentDesignProjection.Of)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.CurrentDesign)
            .DisposeWith(_subscriptions);

    /// <summary>
    /// One row view model per check of the current design; the rows of the previous card are
    /// disposed when a new card arrives.
    /// </summary>
    private void WireCurrentDesignRows(IDesignCheckService designCheckService, IChart3DSettingsService chart3DSettings)
    {
        // Registered with the subscriptions so that the last card's rows are released on Dispose
        // as well.
        _currentDesignRows.DisposeWith(_subscriptions);
        this.WhenAnyValue(x => x.CurrentDesign)
            .Subscribe(card =>
            {
                // The new rows are published first, and only then does assigning the
                // SerialDisposable dispose the previous card's rows. A null card gives an empty
                // list and still releases the old rows.
                var rows = new CompositeDisposable();
                CurrentDesignChecks = card is null
                    ? []
                    : [.. card.Checks.Select(check => RowOf(card, check, designCheckService, chart3DSettings, rows))];
                _currentDesignRows.Disposable = rows;
            })
            .DisposeWith(_subscriptions);
    }

    /// <summary>A check row whose details are built the first time its popup opens or it is pinned.</summary>
    private static DesignCheckRowViewModel RowOf(
        CurrentDesignCard card,
        DesignCheckResult check,
        IDesignCheckService designCheckService,
        IChart3DSettingsService chart3DSettings,
        CompositeDisposable rows)
    {
        // Takes the threshold at creation. Later threshold changes reach the row through the
        // constructor's re-aim loop.
        var row = new DesignCheckRowViewModel(check) { UtilizationWarningThreshold = chart3DSettings.WarningThreshold };
        // Details are built only once, when the row is first shown. The null check stops later
        // openings or pins from rebuilding them.
        row.WhenAnyValue(x => x.IsAnyPopupOpen, x => x.IsPinned, (open, pinned) => open || pinned)
            .Where(shown => shown && row.Details is null)
            .Subscribe(_ => row.UpdateDetails(designCheckService.BuildCheckDetails(card.Run, row.CheckType)))
            .DisposeWith(rows);
        // The row goes into the same card-scoped group as its subscription, so both are disposed
        // when the card is replaced.
        row.DisposeWith(rows);
        return row;
    }

    private (ObservableAsPropertyHelper<bool> CanUndoApply,
        ObservableAsPropertyHelper<string?> ShowMoreLabel,
        ObservableAsPropertyHelper<string?> ListTrailing,
        ObservableAsPropertyHelper<bool> IsAProposalOpen) WireProposalRows()
    {
        // The timeline check that follows offers Undo only while the edit at the current position
        // carries ApplyEditName.
        var main = RxSchedulers.MainThreadScheduler;

        // Undo is offered while the edit at the timeline's position is an applied proposal.
        var canUndoApply = _stateStore.Timeline
            .Select(timeline => timeline.EditAt(timeline.CurrentPosition)?.Descriptor.Name == ApplyEditName)
            .DistinctUntilChanged()
            .ObserveOn(main)
            .ToProperty(this, x => x.CanUndoApply)
            .DisposeWith(_subscriptions);

        // Emits the proposal count as the first item and the in-flight flag as the second. The
        // three outputs below read these items.
        var listed = this.WhenAnyValue(x => x.Proposals.Count, x => x.IsInFlight);

        // Example: five proposals, no run in flight, and the page not expanded gives ShowMore(2).
        // Three or fewer proposals, a running search, or an expanded page gives null.
        var showMoreLabel = listed
            .CombineLatest(
                _stateStore.UiState.Select(ui => ui.DesignPage.ShowsEveryProposal).DistinctUntilChanged(),
                (t, everyShown) => t.Item2 || everyShown || t.Item1 <= ProposalsShownBeforeShowMore
                    ? null
                    : ProposalRowCopy.ShowMore(t.Item1 - ProposalsShownBeforeShowMore))
            .ObserveOn(main)
            .ToProperty(this, x => x.ShowMoreLabel)
            .DisposeWith(_subscriptions);

        // While a run is in flight the trailing line counts tried and passing candidates;
        // afterwards it counts the fully verified proposals of the ranking.
        var listTrailing = listed
            .CombineLatest(
                this.WhenAnyValue(x => x.TriedSoFar, x => x.FeasibleSoFar),
                _rankings,
                (t, run, ranking) =>
                {
                    // After the run, this counts only fully verified ranked entries. It stays null
                    // while the list is empty or no ranking exists.
                    if (!t.Item2)
                    {
                        return t.Item1 <= 0 || ranking is null
                            ? null
                            : ProposalRowCopy.ListTrailing(
                                ranking.Ranked.Count(entry => entry.Proposal.IsFullyVerified),
                                ranking.Objective);
                    }

                    // During a run, this stays null until at least one candidate has been tried.
                    return run.Item1 <= 0
                        ? null
                        : DesignProposalsCopy.TriedAndPassing(run.Item1, run.Item2);
                })
            .ObserveOn(main)
            .ToProperty(this, x => x.ListTrailing)
            .DisposeWith(_subscriptions);

        // True only when no run is in flight and the open id belongs to a listed row, so an id
        // left over from an earlier set reads as closed.
        var isAProposalOpen = listed
            .CombineLatest(
                _stateStore.UiState.Select(ui => ui.DesignPage.OpenProposal).DistinctUntilChanged(),
                (t, open) => !t.Item2 && open is { } id && Proposals.Any(row => row.Id == id))
            .DistinctUntilChanged()
            .ObserveOn(main)
            .ToProperty(this, x => x.IsAProposalOpen)
            .DisposeWith(_subscriptions);

        // All four helpers are already registered with the subscriptions, and the constructor only
        // assigns them.
        return (canUndoApply, showMoreLabel, listTrailing, isAProposalOpen);
    }

    /// <summary>
    /// The ladder notes need both the state and the resolved criteria, which may be null.
    /// </summary>
    private IObservable<ReinforcementAxisNotes> AxisNotes() =>
        _resolvedCriteria
            .Select(t => ReinforcementAxisLadder.For(t.State, t.Criteria))
            .Replay(1)
            .RefCount();

    private ObservableAsPropertyHelper<string?> LongitudinalBarsLadderOf(IObservable<ReinforcementAxisNotes> notes) =>
        notes
            .Select(n => n.Bars)
            .ToProperty(this, x => x.LongitudinalBarsLadder)
            .DisposeWith(_subscriptions);

    private ObservableAsPropertyHelper<string?> StirrupsLadderOf(IObservable<ReinforcementAxisNotes> notes) =>
        notes
            .Select(n => n.Stirrups)
            .ToProperty(this, x => x.StirrupsLadder)
            .DisposeWith(_subscriptions);

    /// <summary>
    /// Used by both binders, so every new proposal row takes the current warning threshold.
    /// </summary>
    private DesignProposalRowViewModel NewProposalRow(DesignProposalRow row) =>
        new(row) { UtilizationWarningThreshold = _chart3DSettings.WarningThreshold };

    /// <summary>
    /// The in-flight state of a run: whether any run has happened yet, how many candidates were
    /// tried and passed so far, and the best verified proposals so far.
    /// </summary>
    private RunStateOutputs WireRunStates()
    {
        var main = RxSchedulers.MainThreadScheduler;

        // The initial value true holds until the provider's first value says otherwise.
        var isBeforeFirstRun = _provider.Proposals
            .Select(ProposalsEmptyState.BeforeFirstRun)
            .DistinctUntilChanged()
            .ObserveOn(main)
            .ToProperty(this, x => x.IsBeforeFirstRun, initialValue: true);
        _subscriptions.Add(isBeforeFirstRun);

        // A starting run clears what the previous one verified and the page's open/expanded state.
        _provider.Proposals
            .Select(c => c.InFlight)
            .DistinctUntilChanged()
            .ObserveOn(main)
            .Where(running => running)
            .Subscribe(_ =>
            {
                // Runs only when the flag turns true, because DistinctUntilChanged comes first. It
                // clears the previous run's verified proposals and the page's open and expanded
                // state before new results arrive.
                VerifiedSoFar = ImmutableArray<DesignProposal>.Empty;
                _stateStore.UpdateUi(ui => ui with { DesignPage = DesignPageUiState.Empty });
            })
            .DisposeWith(_subscriptions);

        // Each verified proposal is appended to a new immutable array, keeping arrival order. That
        // assignment is what re-triggers the best-so-far and feasible counts.
        _provider.Verified
            .Subscribe(proposal => VerifiedSoFar = VerifiedSoFar.Add(proposal))
            .DisposeWith(_subscriptions);

        var verifiedSoFar = this.WhenAnyValue(x => x.VerifiedSoFar);

        // Counts only fully verified proposals among those streamed so far in this run.
        var feasibleSoFar = verifiedSoFar
            .Select(live => live.Count(proposal => proposal.IsFullyVerified))
            .ToProperty(this, x => x.FeasibleSoFar);
        _subscriptions.Add(feasibleSoFar);

        // While a run is in flight this switches to the Evaluated count of searching progress,
        // starting at 0. Verifying progress is filtered out, so the count holds at its last
        // searching value. When the run ends, Switch moves to a single 0.
        var triedSoFar = _provider.Proposals
            .Select(c => c.InFlight)
            .DistinctUntilChanged()
            .Select(inFlight => inFlight
                ? _provider.Progress
                    .OfType<DesignProgress.Searching>()
                    .Select(s => s.Evaluated)
                    .StartWith(0)
                : Observable.Return(0))
            .Switch()
            .ObserveOn(main)
            .ToProperty(this, x => x.TriedSoFar);
        _subscriptions.Add(triedSoFar);

        // Repeats are dropped so an unchanged resolution does not reproject the best-so-far rows.
        var criteria = _resolvedCriteria
            .Select(t => t.Criteria)
            .DistinctUntilChanged();

        // Reprojects whenever a proposal is verified, the in-flight flag flips, the baseline check
        // run changes, or the criteria change.
        var bestSoFar = ProjectedRowsBinder.ReadOnly<DesignProposalRow, DesignProposalRowViewModel>(
            verifiedSoFar.CombineLatest(
                _provider.Proposals.Select(c => c.InFlight).DistinctUntilChanged(),
                _checkRunProvider.Results.Select(c => c.Ghost).DistinctUntilChanged(),
                criteria,
                (live, inFlight, baseline, at) => BestSoFarRows(live, inFlight, baseline, at)),
            row => row.Id,
            NewProposalRow,
            (vm, row) => vm.UpdateFrom(row),
            1);
        _subscriptions.Add(bestSoFar);

        return new RunStateOutputs(isBeforeFirstRun, feasibleSoFar, triedSoFar, bestSoFar);
    }

    /// <summary>
    /// Returns an empty list once the run ends or when the criteria do not resolve, so BestSoFar
    /// empties as soon as a run finishes.
    /// </summary>
    private static IReadOnlyList<DesignProposalRow> BestSoFarRows(
        ImmutableArray<DesignProposal> verifiedSoFar,
        bool inFlight,
        DesignCheckRun? liveBaseline,
        DesignCriteria? at)
    {
        if (!inFlight || at is null)
        {
            return Array.Empty<DesignProposalRow>();
        }

        // The ranking uses the resolved objective and rates. The live check run serves as the
        // baseline.
        return ProposalRowsProjection.BestSoFar(verifiedSoFar, at.Objective, at.Rates, liveBaseline);
    }

    public event EventHandler? Disposed;

    /// <summary>
    /// A second call returns at once. Disposed is raised before the subscriptions are released, so
    /// handlers run while everything is still wired.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        Disposed?.Invoke(this, EventArgs.Empty);
        // This releases every helper, binder, child view model and the current card's rows
        // together.
        _subscriptions.Dispose();
    }
}
