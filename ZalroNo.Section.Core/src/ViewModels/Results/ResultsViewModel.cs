using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Models.DesignChecks.Restraint;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.FixLevers;
using ZalroNo.Section.Core.Services.Navigation;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Base;
using ZalroNo.Telemetry;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.DesignCodes;

namespace ZalroNo.Section.Core.ViewModels.Results;

/// <summary>
/// The Results tab: a card per design-check category, driven reactively by the state
/// store and the design-check run provider.
/// </summary>
public partial class ResultsViewModel : RoutableViewModelBase, IDisposable
{
    private readonly StateStore _stateStore;
    private readonly IDesignCheckRunProvider _runProvider;
    private readonly IDesignCheckService _designCheckService;
    private readonly ICoordinateConventionSource _conventionSource;
    private readonly ITelemetryService _telemetryService;
    private readonly IChart3DSettingsService _chart3DSettings;
    private readonly ILoadCaseSelectionService _loadCaseSelection;
    private readonly UlsLoadPathEditorViewModel _ulsLoadPathEditor;
    private readonly ProfiledBondSourceEditorViewModel _profiledBondSourceEditor;
    private readonly ColdWorkedCompressionEditorViewModel _coldWorkedCompressionEditor;
    private readonly BeyondMidDepthCrackingEditorViewModel _beyondMidDepthCrackingEditor;
    private readonly CrackWidthStrainLevelEditorViewModel _crackWidthStrainLevelEditor;
    private readonly HollowCoreWebShearMethodEditorViewModel _hollowCoreWebShearMethodEditor;
    private readonly WebFlangeShearAssumptionsEditorViewModel _webFlangeShearAssumptionsEditor;
    private readonly StrutAngleEditorViewModel _strutAngleEditor;
    private readonly CompositeDisposable _subscriptions = new();
    private readonly ResultsMixSnapshot _mixSnapshot;

    /// <summary>The card rendering each check category, in display order.</summary>
    public IReadOnlyList<CheckCardViewModel> Cards { get; }

    /// <summary>The card for a check category; throws if no card of that category is hosted.</summary>
    public CheckCardViewModel Card(DesignCheckCategory category) =>
        Cards.Single(c => c.Category == category);

    /// <summary>Every configured check row; updated when results emit.</summary>
    public ObservableCollection<DesignCheckRowViewModel> AllChecks { get; } = [];

    /// <summary>The insights of the latest run.</summary>
    public ObservableCollection<InsightRowViewModel> Insights { get; } = [];

    /// <summary>The rows of the capacity block.</summary>
    public ObservableCollection<CapacityBlockRowViewModel> CapacityRows { get; } = [];

    /// <summary>True while the capacity block has rows to show.</summary>
    [Reactive] private bool _showCapacityBlock;

    /// <summary>
    /// The force stated in the capacity report. Empty when there is no report.
    /// </summary>
    [Reactive]
    private string _capacityStatedForce = "";

    private readonly ScalarSliceBinder<CapacityReadoutState> _capacityBinder;
    private readonly ScalarField<double> _capacityAxialForce;

    /// <summary>
    /// The axial force to check against the capacity, in kN. Edits are dispatched
    /// throttled through the capacity readout slice.
    /// </summary>
    public double CapacityAxialForce_kN
    {
        // The getter reads the field. The setter dispatches a throttled edit, so the state can lag
        // the field until that edit fires.
        get => _capacityAxialForce.Value;
        set => _capacityAxialForce.Edit(value);
    }

    /// <summary>Adds a ULS design force carrying the capacity readout's axial force
    /// to the load combinations.</summary>
    [ReactiveCommand]
    private void CheckDesignForce()
    {
        // The new force keeps NewDesignForce's other values and takes N from the state's capacity
        // readout, not from the field.
        var force = _stateStore.CurrentState.LoadCombinations.NewDesignForce() with
        {
            LimitState = DomainObjects.LoadCases.LimitState.ULS,
            N_kN = _stateStore.CurrentState.CapacityReadout.AxialForce_kN,
        };
        _stateStore.DispatchImmediate(
            EditDescriptors.CheckDesignForce(),
            s => s with { LoadCombinations = s.LoadCombinations.AddLoadCombination(force) });
    }

    /// <summary>The collapsible panel listing what no card checks.</summary>
    public NotCheckedPanelViewModel NotChecked { get; }

    /// <summary>
    /// Requests that the named category's card be brought up.
    /// </summary>
    public IObservable<ZalroNo.Section.DesignCodes.Checks.DesignCheckCategory> CardRequests => _cardRequests;

    /// <summary>Subject for <see cref="CardRequests"/>.</summary>
    private readonly Subject<ZalroNo.Section.DesignCodes.Checks.DesignCheckCategory> _cardRequests = new();
    /// <inheritdoc cref="CardRequests"/>
    public void RequestCard(ZalroNo.Section.DesignCodes.Checks.DesignCheckCategory category)
        => _cardRequests.OnNext(category);

    /// <summary>
    /// Opens <paramref name="row"/>&#8217;s own calculation by executing its activate command.
    /// </summary>
    public void OpenTheCalculation(DesignCheckRowViewModel row)
        => row.ActivateCommand.Execute().Subscribe();

    /// <summary>The rows of every card, in card order.</summary>
    private IReadOnlyList<DesignCheckRowViewModel> Steppable() =>
        [.. Cards.SelectMany(card => card.Rows)];

    /// <summary>Opens the calculation <paramref name="by"/> rows away from the open one,
    /// wrapping around; with none open, the first or the last.</summary>
    [ReactiveCommand]
    private void StepTheCalculation(int by)
    {
        var rows = Steppable();
        if (rows.Count == 0)
        {
            return;
        }

        // An open row that is not among the card rows counts as none open.
        var index = OpenCheck is { } open ? IndexOf(rows, open) : -1;
        // With no open row, a positive step opens the first row and any other step opens the last.
        // Otherwise the index wraps. With 5 rows, open index 0 and a step of -1 give (0 - 1 + 5) %
        // 5 = 4, and open index 4 with +1 gives 0.
        OpenTheCalculation(rows[index < 0
            ? by > 0 ? 0 : rows.Count - 1
            : (index + by + rows.Count) % rows.Count]);
    }

    /// <summary>
    /// Rows are matched by reference. Returns -1 when the row is absent.
    /// </summary>
    private static int IndexOf(IReadOnlyList<DesignCheckRowViewModel> rows, DesignCheckRowViewModel row)
    {
        for (var i = 0; i < rows.Count; i++)
        {
            if (ReferenceEquals(rows[i], row))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>Closes the popup of the open check, if any.</summary>
    public void CloseOpenCheck()
    {
        // Clearing the flag also clears OpenCheck through the popup observables.
        if (OpenCheck is { } open)
        {
            open.IsAnyPopupOpen = false;
        }
    }

    /// <summary>The limit-state strip, recomputed whenever a row changes.</summary>
    public IObservable<LimitStateStrip> Strips { get; }

    /// <summary>
    /// Fed by Strips and the busy flag. It opens calculations and requests cards through this view
    /// model.
    /// </summary>
    public LimitStateStripViewModel Strip { get; }

    /// <summary>Whether the governing load case is shown; saved with the results view settings.</summary>
    [Reactive]
    private bool _showGoverningLoadCase = true;

    /// <summary>The governing row.</summary>
    [ObservableAsProperty] private GoverningCheck? _governing;
    /// <summary>
    /// The verification of all rows, recomputed on any row state change.
    /// </summary>
    [ObservableAsProperty] private RunVerification _verification;

    /// <summary>The overall verdict, projected from <see cref="Verification"/>.</summary>
    [ObservableAsProperty]
    private DesignCheckStatus _overallStatus;

    /// <summary>The row whose popup is open; null when none is.</summary>
    [ObservableAsProperty]
    private DesignCheckRowViewModel? _openCheck;

    /// <summary>The open row's position among all card rows, as "n of m".</summary>
    [ObservableAsProperty]
    private string? _openCheckPosition;

    /// <summary>The force of the open check's governing combination.</summary>
    [Reactive]
    private CalculationForceViewModel? _openCheckForce;

    /// <summary>
    /// Mirrors the InFlight flag of the latest result.
    /// </summary>
    [Reactive]
    private bool _isInFlight;

    /// <summary>Whether to hide the deactivated checks.</summary>
    [Reactive]
    private bool _hideDeactivatedChecks;

    /// <summary>The rows that were not computed.</summary>
    [ObservableAsProperty]
    private IReadOnlyList<UnverifiedRow> _uncomputedChecks = Array.Empty<UnverifiedRow>();

    /// <summary>
    /// Empty when the latest result carries no error.
    /// </summary>
    [Reactive] private string _analysisErrorMessage = "";

    /// <summary>
    /// Order matters here. Fields and shared editors come before the default rows, rows before the
    /// observables and cards, and cards before the setup subscriptions.
    /// </summary>
    public ResultsViewModel(
        IScreen hostScreen,
        StateStore stateStore,
        IDesignCheckRunProvider runProvider,
        IDesignCheckService designCheckService,
        IStrutAngleProposer strutAngleProposer,
        IFixLeverService fixLevers,
        ICoordinateConventionSource conventionSource,
        INavigationService navigation,
        IAppSettingsService appSettings,
        ITelemetryService telemetryService,
        IChart3DSettingsService chart3DSettings,
        ILoadCaseSelectionService loadCaseSelection)
        : base(hostScreen, "results")
    {
        _stateStore = stateStore;
        _loadCaseSelection = loadCaseSelection;
        _runProvider = runProvider;
        _openTheDesignSearch = () => navigation.RequestPage(NavDestination.Design);
        _openPage = navigation.RequestPage;
        _designCheckService = designCheckService;
        _fixLeverService = fixLevers;
        _conventionSource = conventionSource;
        _telemetryService = telemetryService;
        _chart3DSettings = chart3DSettings;
        // The editors are shared by every row and owned here. Adding them to _subscriptions
        // disposes them with this view model.
        _mixSnapshot = new ResultsMixSnapshot(telemetryService);
        _ulsLoadPathEditor = new UlsLoadPathEditorViewModel(stateStore);
        _subscriptions.Add(_ulsLoadPathEditor);
        _profiledBondSourceEditor = new ProfiledBondSourceEditorViewModel(stateStore);
        _subscriptions.Add(_profiledBondSourceEditor);
        _coldWorkedCompressionEditor = new ColdWorkedCompressionEditorViewModel(stateStore);
        _subscriptions.Add(_coldWorkedCompressionEditor);
        _beyondMidDepthCrackingEditor = new BeyondMidDepthCrackingEditorViewModel(stateStore);
        _subscriptions.Add(_beyondMidDepthCrackingEditor);
        _crackWidthStrainLevelEditor = new CrackWidthStrainLevelEditorViewModel(stateStore);
        _subscriptions.Add(_crackWidthStrainLevelEditor);
        _hollowCoreWebShearMethodEditor = new HollowCoreWebShearMethodEditorViewModel(stateStore);
        _subscriptions.Add(_hollowCoreWebShearMethodEditor);
        _webFlangeShearAssumptionsEditor = new WebFlangeShearAssumptionsEditorViewModel(stateStore);
        _subscriptions.Add(_webFlangeShearAssumptionsEditor);
        _strutAngleEditor = new StrutAngleEditorViewModel(stateStore, runProvider, strutAngleProposer);
        _subscriptions.Add(_strutAngleEditor);
        _capacityBinder = ScalarSliceBinder.For<CapacityReadoutState>(
            stateStore, s => s.CapacityReadout, (s, v) => s with { CapacityReadout = v }, this);
        _capacityAxialForce = _capacityBinder.Double(
            "CapacityAxialForce_kN",
            (_, to) => EditDescriptors.EditCapacityAxialForce(to),
            DispatchMode.Throttled,
            c => c.AxialForce_kN,
            (c, v) => c with { AxialForce_kN = v },
            1e-9);
        _subscriptions.Add(_capacityBinder);

        // Only existing rows are updated here. Rows built later by CreateRow take the threshold
        // when they are created.
        _chart3DSettings.Changed
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ =>
            {
                foreach (var check in AllChecks)
                {
                    check.UtilizationWarningThreshold = _chart3DSettings.WarningThreshold;
                }
            })
            .DisposeWith(_subscriptions);

        // The default rows take the shared editors, the navigation actions and the fix-lever
        // service assigned above. They must exist before the row observables below take their
        // first snapshot.
        InitializeDefaultChecks();
        // StartWith wires the row and card observables to the rows present now, before any
        // collection change.
        var countChanges = Observable.FromEventPattern<
                System.Collections.Specialized.NotifyCollectionChangedEventHandler,
                System.Collections.Specialized.NotifyCollectionChangedEventArgs>(
                h => AllChecks.CollectionChanged += h,
                h => AllChecks.CollectionChanged -= h)
            .Select(_ => Unit.Default)
            .StartWith(Unit.Default);
        // Any change of a row's displayed state, re-wired whenever rows come or go.
        var rowStateChanges = countChanges
            .Select(_ => Observable.Merge(AllChecks.Select(r => Observable.Merge(
                    r.WhenAnyValue(
                        x => x.Status,
                        x => x.Utilization,
                        x => x.IsActivated,
                        x => x.GoverningLoadCaseName,
                        x => x.DisplayName,
                        x => x.Popup,
                        (_, _, _, _, _, _) => Unit.Default),
                    r.WhenAnyValue(
                        x => x.FlaggedUtilization,
                        x => x.Standing,
                        x => x.Result,
                        (_, _, _) => Unit.Default))))
                .StartWith(Unit.Default))
            .Switch();
        // Fires on row additions and removals, on any row's activation, panel membership or
        // category change, and on either filter flag.
        var cardFilterChanges = countChanges
            .Merge(countChanges
                .Select(_ => AllChecks
                    .Select(r => r.WhenAnyValue(
                        x => x.IsActivated,
                        x => x.BelongsToNotCheckedPanel,
                        x => x.Category,
                        (_, _, _) => Unit.Default))
                    .Merge())
                .Switch())
            .Merge(this.WhenAnyValue(x => x.HideDeactivatedChecks).Select(_ => Unit.Default))
            .Merge(this.WhenAnyValue(x => x.ShowCapacityBlock).Select(_ => Unit.Default))
            .StartWith(Unit.Default);
        // There is one card per category value, whether or not any row belongs to it.
        // Card(category) relies on this to find a card for every category.
        Cards = Enum.GetValues<DesignCheckCategory>().Select(category => new CheckCardViewModel(
                category, AllChecks,
                () => new CheckCardViewModel.CardFilter(HideDeactivatedChecks, ShowCapacityBlock),
                cardFilterChanges))
            .ToList();
        // Results with neither an answer nor an error are not passed on. An error is passed on as
        // a null answer.
        NotChecked = new NotCheckedPanelViewModel(
            _runProvider.Results
                .Where(c => c.Answer is not null || c.Error is not null)
                .Select(c => c.Error is null ? c.Answer : null),
            stateStore,
            navigation,
            new NotCheckedOptIns(
                () => SetChordAdequacyFlag(true),
                TurnOnRestraintCrackWidth));
        _subscriptions.Add(NotChecked);

        // Each recomputation sets the Detailing card's note as a side effect, before the governing
        // row is mapped. No governing row gives null.
        _governingHelper = rowStateChanges
            .Select(_ => GoverningCheckProjection.Select(AllChecks))
            .Do(governing => Card(DesignCheckCategory.Detailing).Note =
                GoverningCheckProjection.DetailingCardNote(AllChecks, governing))
            .Select(governing => governing switch
            {
                { } g => new GoverningCheck(
                    g.DisplayName, g.Utilization, g.GoverningLoadCaseName,
                    GoverningCheckProjection.Headline(g)),
                _ => null,
            })
            .ToProperty(this, x => x.Governing);
        _verificationHelper = rowStateChanges
            .Select(_ => DesignRunVerificationProjection.Verify(AllChecks))
            .ToProperty(this, x => x.Verification);
        // The strip runs its own verification rather than reading Verification.
        Strips = rowStateChanges
            .Select(_ => LimitStateStrip.Of(AllChecks, DesignRunVerificationProjection.Verify(AllChecks)));
        Strip = new LimitStateStripViewModel(Strips, this.WhenAnyValue(x => x.IsInFlight),
            OpenTheCalculation, RequestCard);
        _subscriptions.Add(Strip);
        _subscriptions.Add(_cardRequests);
        _overallStatusHelper = this.WhenAnyValue(x => x.Verification)
            .Select(DesignRunVerificationProjection.Status)
            .ToProperty(this, x => x.OverallStatus);
        _uncomputedChecksHelper = rowStateChanges
            .Select(_ => AnalysisStatusProjection.Uncomputed(AllChecks))
            .ToProperty(this, x => x.UncomputedChecks);

        // A row is marked shown in the drawing only while the inspected check is its own
        // and its combination is the one selected.
        rowStateChanges
            .CombineLatest(
                stateStore.UiState
                    .Select(s => (s.InspectedCheck, s.SelectedLoadCombinationId))
                    .DistinctUntilChanged(),
                (_, ui) => ui)
            .Subscribe(((InspectedCheck? Inspected, Guid? Combination) ui) =>
            {
                foreach (var r in AllChecks)
                {
                    // A row is marked only when the inspected check is of its type, its governing
                    // combination is the inspected one, and that combination is still selected.
                    // Every other row is cleared.
                    r.IsShownInDrawing = ui.Inspected is { } shown &&
                        r.CheckType == shown.Check &&
                        r.Result.GoverningLoadCaseId == shown.CombinationId &&
                        shown.CombinationId == ui.Combination;
                }
            })
            .DisposeWith(_subscriptions);
        // Every row's popup state, re-wired whenever rows come or go.
        IObservable<(DesignCheckRowViewModel Row, bool Open)> openPopups = countChanges
            .Select(_ => Observable.Merge(
                AllChecks.Select(r => r.WhenAnyValue(x => x.IsAnyPopupOpen).Select(open => (r, open)))))
            .Switch();
        openPopups
            .Where(o => o.Open)
            .Subscribe(o =>
            {
                // Opening one popup closes every other row's popup. At most one row is open, so
                // OpenCheck below can take the first open row.
                foreach (var r in AllChecks.Where(x => x != o.Row))
                {
                    r.IsAnyPopupOpen = false;
                }
            })
            .DisposeWith(_subscriptions);
        // This is recomputed on any popup change. DistinctUntilChanged keeps OpenCheck from
        // re-raising for the same row.
        _openCheckHelper = openPopups.Select(_ => AllChecks.FirstOrDefault(r => r.IsAnyPopupOpen))
            .DistinctUntilChanged()
            .ToProperty(this, x => x.OpenCheck);
        _openCheckPositionHelper = this.WhenAnyValue(x => x.OpenCheck)
            .Select(open =>
            {
                // The position counts card rows, so the third of twelve reads "3 of 12". A row
                // outside the cards has no position.
                var index = open is null ? -1 : IndexOf(Steppable(), open);
                return index < 0 ? null : $"{index + 1} of {Steppable().Count}";
            })
            .ToProperty(this, x => x.OpenCheckPosition);
        // Leaving a check that was shown in the drawing, for none or for one that
        // can't be shown, takes it out of the drawing.
        this.WhenAnyValue(x => x.OpenCheck)
            .Buffer(2, 1)
            .Where(pair => pair is [not null, var now] && (now is null || !now.CanShowInDrawing))
            .Subscribe(pair => _stateStore.UpdateUi(ui =>
                ui.InspectedCheck is { } shown && shown.Check == pair[0].CheckType
                    ? shown.Leave(ui)
                    : ui))
            .DisposeWith(_subscriptions);
        // The open check and its governing combination drive the drawing and the
        // force shown beside the calculation.
        this.WhenAnyValue(x => x.OpenCheck)
            .Select(open => open is null
                ? Observable.Return<(DesignCheckRowViewModel? row, Guid combinationId)>((null, Guid.Empty))
                : open.WhenAnyValue(x => x.Result.GoverningLoadCaseId)
                    .Select(id => ((DesignCheckRowViewModel? row, Guid combinationId))(open, id)))
            .Switch()
            .DistinctUntilChanged()
            .Subscribe(t =>
            {
                // Only a row not yet shown is sent to the drawing, so a repeated emission doesn't
                // rewrite the UI state.
                if (t.row is { CanShowInDrawing: true, IsShownInDrawing: false } shown)
                {
                    ShowInDrawing(shown);
                }
                // The force view is kept while the governing combination id is unchanged. With no
                // open row this test fails, so the force is disposed and cleared.
                if (OpenCheckForce?.CombinationId == t.combinationId && t.row is not null)
                {
                    return;
                }
                // The previous force view is disposed before it is replaced. A row that can't be
                // shown in the drawing gets no force.
                OpenCheckForce?.Dispose();
                OpenCheckForce = t.row is { CanShowInDrawing: true }
                    ? CalculationForceViewModel.For(_stateStore, t.combinationId, _conventionSource.Current)
                    : null;
            })
            .DisposeWith(_subscriptions);
        // Disposes the last force view on teardown, since the subscription above disposes it only
        // when replacing it.
        Disposable.Create(() => OpenCheckForce?.Dispose())
            .DisposeWith(_subscriptions);
        // These run after Cards is assigned, since their handlers refresh every card.
        SetupResultsSubscription();
        SetupActivationSubscription();
        SetupRegionSyncSubscription();
        SetupChordAdequacySyncSubscription();
        // Both WhenAnyValue calls emit on subscription, so the cards are refreshed once now and
        // again whenever either filter flag changes.
        Observable.Merge(
                this.WhenAnyValue(x => x.HideDeactivatedChecks).Select(_ => Unit.Default),
                this.WhenAnyValue(x => x.ShowCapacityBlock).Select(_ => Unit.Default))
            .Subscribe(_ => RaiseExcludedAffordanceChanged())
            .DisposeWith(_subscriptions);

        // The results view settings are loaded into and saved from this view model.
        _subscriptions.Add(ViewSettingsBinder.Bind(
            () => appSettings.ResultsView,
            s =>
            {
                ShowGoverningLoadCase = s.ShowGoverningLoadCase;
                HideDeactivatedChecks = s.HideDeactivatedChecks;
            },
            () => new ResultsViewSettings
            {
                ShowGoverningLoadCase = ShowGoverningLoadCase,
                HideDeactivatedChecks = HideDeactivatedChecks,
            },
            appSettings.SetResultsView,
            this.WhenAnyValue(x => x.ShowGoverningLoadCase, x => x.HideDeactivatedChecks)
                .Select(_ => Unit.Default)));
    }

    /// <summary>
    /// These rows show before the first run. A run that doesn't report a type removes its row.
    /// </summary>
    private static readonly DesignCheckType[] DefaultCheckTypes =
    [
        DesignCheckType.DetailingReinforcement,
        DesignCheckType.BondAnchorage,
        DesignCheckType.ShearSection,
        DesignCheckType.BeamShear,
        DesignCheckType.HollowCoreWebShear,
        DesignCheckType.ShearInteraction,
        DesignCheckType.SlabVEdPunchingShear,
        DesignCheckType.SlabPunchingShearSet,
        DesignCheckType.TransverseReinforcement,
        DesignCheckType.SlabReinforcementDesign,
        DesignCheckType.CrackWidthForSlabs,
        DesignCheckType.CrackWidthAtSetOfBars,
        DesignCheckType.BeamDeflection,
        DesignCheckType.SlabDeflection,
        DesignCheckType.MaximumLongitudinalF,
    ];

    private void InitializeDefaultChecks()
    {
        foreach (var checkType in DefaultCheckTypes)
        {
            var identity = DesignCheckCatalog.Identity(checkType);
            // Rows start activated. The activation subscription then sets IsActivated from the
            // state whenever its deactivated set changes.
            AllChecks.Add(DesignCheckRowViewModel.CreateDefaultWithDetails(
                checkType,
                identity.Category,
                identity.DisplayName,
                identity.Ec2Paragraph,
                _runProvider,
                _designCheckService,
                ToggleCheckActivation,
                SetRegionFlag,
                SetChordAdequacyFlag,
                RestraintCallbacks,
                CombinationCallbacks,
                isActivated: true,
                ulsLoadPathEditor: _ulsLoadPathEditor,
                profiledBondSourceEditor: _profiledBondSourceEditor,
                coldWorkedCompressionEditor: _coldWorkedCompressionEditor,
                webFlangeShearAssumptionsEditor: _webFlangeShearAssumptionsEditor,
                strutAngleEditor: _strutAngleEditor,
                beyondMidDepthCrackingEditor: _beyondMidDepthCrackingEditor,
                crackWidthStrainLevelEditor: _crackWidthStrainLevelEditor,
                hollowCoreWebShearMethodEditor: _hollowCoreWebShearMethodEditor));
        }

        foreach (var check in AllChecks)
        {
            // Default rows get their navigation and drawing actions here. Rows built later by
            // CreateRow get them in its initializer.
            check.OpenTheDesignSearch = _openTheDesignSearch;
            check.OpenPage = _openPage;
            check.ShowInDrawing = ShowInDrawing;
            HostFixLevers(check);
        }
    }

    /// <summary>
    /// Hosts the fix-lever affordance on a row whose check type has fix levers and that
    /// hosts none yet, then returns the row.
    /// </summary>
    private DesignCheckRowViewModel HostFixLevers(DesignCheckRowViewModel row)
    {
        // A row that already hosts levers, or whose type has none, is left as is. The row is
        // returned so a new row can be hosted inline when added.
        if (row.FixLevers is null && FixLeverKinds.Table.For(row.CheckType) is not null)
        {
            row.HostFixLevers(new FixLeversViewModel(
                row.CheckType, _fixLeverService, _stateStore, _telemetryService,
                RxSchedulers.MainThreadScheduler)
            // Only the reinforcement layout check links to the design search.
            { OpenTheDesignSearch = row.CheckType == DesignCheckType.DetailingReinforcement ? _openTheDesignSearch : null });
        }
        return row;
    }

    /// <summary>
    /// Shows the row's check in the drawing by selecting its governing combination, when
    /// that combination is among the current ones. The selection made before the first
    /// shown check is remembered so leaving can restore it.
    /// </summary>
    private void ShowInDrawing(DesignCheckRowViewModel row)
    {
        // If the governing combination is not among the current combinations, the UI state is left
        // unchanged.
        var caseId = row.Result.GoverningLoadCaseId;
        var available = _loadCaseSelection.CurrentCombos;
        if (available.All(lc => lc.Id != caseId))
        {
            return;
        }

        _stateStore.UpdateUi(ui =>
        {
            // If a check is already shown, its remembered prior selection is carried over.
            // Stepping from one shown check to another therefore still restores the selection made
            // before the first. Example: with combination A selected, showing X records A as
            // prior, and then showing Y keeps A rather than X's combination.
            var (prior, manualPick) = ui.InspectedCheck is { } shown &&
                shown.IsShownIn(ui)
                    ? (shown.PriorCombinationId, shown.PriorManualPick)
                    : (ui.SelectedLoadCombinationId, ui.ManuallyPickedCaseId);
            return ui with
            {
                SelectedLoadCombinationId = caseId,
                ManuallyPickedCaseId = caseId,
                InspectedCheck = new InspectedCheck(
                    row.CheckType, row.DisplayName, caseId,
                    row.GoverningLoadCaseName, prior, manualPick),
            };
        });
    }

    /// <summary>Activate or deactivate a check in the overall verdict.</summary>
    private void ToggleCheckActivation(DesignCheckRowViewModel row)
    {
        var checkType = row.CheckType;
        // activated is the state before the toggle and only feeds the edit label. The reducer
        // flips membership against the state it is given, not this snapshot.
        var activated = !_stateStore.CurrentState.DesignCheckSettings
            .DeactivatedChecks.Contains(checkType);
        _stateStore.DispatchImmediate(
            EditDescriptors.SwitchCheckInOverallVerdict(row.DisplayName, activated),
            s => s with
            {
                DesignCheckSettings = s.DesignCheckSettings with
                {
                    DeactivatedChecks = s.DesignCheckSettings.DeactivatedChecks.Contains(checkType)
                        ? s.DesignCheckSettings.DeactivatedChecks.Remove(checkType)
                        : s.DesignCheckSettings.DeactivatedChecks.Add(checkType),
                },
            });
    }

    /// <summary>Set the maximum-moment-or-concentrated-load region flag; the rows are
    /// reverted when the dispatch is not applied.</summary>
    private void SetRegionFlag(bool region)
    {
        var current = _stateStore.CurrentState.DesignCheckSettings.MaxMomentOrConcentratedLoadRegion;
        // An unchanged flag dispatches nothing, so no empty edit is recorded.
        if (current == region)
        {
            return;
        }

        if (_stateStore.DispatchImmediate(
            EditDescriptors.SwitchMaxMomentRegion(region),
            s => s with
            {
                DesignCheckSettings = s.DesignCheckSettings with
                {
                    MaxMomentOrConcentratedLoadRegion = region,
                },
            }))
        {
            return;
        }

        // The dispatch was not applied, so the rows are set back to the value read before it.
        foreach (var check in AllChecks.Where(r => r.ShowRegionToggle))
        {
            check.MaxMomentOrConcentratedLoadRegion = current;
        }
    }

    /// <summary>
    /// Same shape as SetRegionFlag, for the longitudinal chord adequacy flag. The not-checked
    /// panel's opt-in calls it with true.
    /// </summary>
    private void SetChordAdequacyFlag(bool evaluate)
    {
        var current = _stateStore.CurrentState.DesignCheckSettings
            .EvaluateLongitudinalChordAdequacy;
        if (current == evaluate)
        {
            return;
        }

        if (_stateStore.DispatchImmediate(
            EditDescriptors.SwitchCurtailedOrOffPeakSection(evaluate),
            s => s with
            {
                DesignCheckSettings = s.DesignCheckSettings with
                {
                    EvaluateLongitudinalChordAdequacy = evaluate,
                },
            }))
        {
            return;
        }

        // As in SetRegionFlag, if the dispatch is not applied, the rows' flags go back to the
        // value read before it.
        foreach (var check in AllChecks.Where(r => r.SupportsChordAdequacyToggle))
        {
            check.EvaluateChordAdequacy = current;
        }
    }

    /// <summary>Set the evaluated combination of an overridable check; the rows'
    /// combination editors are reverted when the dispatch is not applied.</summary>
    private void SetEvaluatedCombination(
        DesignCheckType checkType, EvaluatedCombinationSetting setting)
    {
        var current = OverridableChecks.For(checkType) is { } key
            ? _stateStore.CurrentState.DesignCheckSettings.Overrides(key).EvaluatedCombination
            : null;
        // For a check without an overrides key, current is null and setting.Equals(null) is false.
        // ApplyOverrides below then throws NotSupportedException.
        if (setting.Equals(current))
        {
            return;
        }

        if (ApplyOverrides(
            EditDescriptors.SetEvaluatedCombination(
                DesignCheckCatalog.Identity(checkType).DisplayName,
                SegmentLabel(setting)),
            checkType,
            o => o.EvaluatedCombination.Equals(setting)
                ? o
                : o with { EvaluatedCombination = setting }))
        {
            return;
        }

        // The dispatch was not applied, so each row of this check type has its combination editor
        // set back to the setting read before it.
        foreach (var row in AllChecks.Where(r => r.CheckType == checkType))
        {
            if (row.CombinationEditor is { } editor)
            {
                editor.EvaluatedCombination = current;
            }
        }
    }

    /// <summary>The part of the undo label that names a combination setting.</summary>
    private static string SegmentLabel(EvaluatedCombinationSetting setting) => setting switch
    {
        EvaluatedCombinationSetting.PerCode => "Per code",
        EvaluatedCombinationSetting.Pinned p => EvaluatedCombinationProjection.Word(p.LimitState),
        EvaluatedCombinationSetting.Fallback f => EvaluatedCombinationProjection.Word(f.LimitState),
    };

    /// <summary>Records a check's acknowledgment of an unconservative combination.</summary>
    private void SetUnconservativeAck(
        DesignCheckType checkType, AcknowledgedSituation ack)
        => ApplyOverrides(
            EditDescriptors.DismissUnconservativeCombinationWarning(
                DesignCheckCatalog.Identity(checkType).DisplayName),
            checkType,
            o => ack.Equals(o.UnconservativeAck) ? o : o with { UnconservativeAck = ack });

    /// <summary>Records a check's acknowledgment of a fallback combination change.</summary>
    private void SetFallbackTransitionAck(
        DesignCheckType checkType, AcknowledgedSituation ack)
        => ApplyOverrides(
            EditDescriptors.DismissCombinationChangeNote(
                DesignCheckCatalog.Identity(checkType).DisplayName),
            checkType,
            o => ack.Equals(o.FallbackTransitionAck)
                ? o
                : o with { FallbackTransitionAck = ack });

    /// <summary>Sets the project restraint condition through
    /// <see cref="RestraintCrackingEdits.Declare"/>; the rows' restraint editors are
    /// reverted when the dispatch is not applied.</summary>
    private void SetRestraintCondition(RestraintCondition condition)
    {
        var current = _stateStore.CurrentState.DesignCheckSettings.Restraint;
        // The static Equals also handles a null on either side.
        if (Equals(current, condition))
        {
            return;
        }

        if (_stateStore.DispatchImmediate(
            EditDescriptors.EditRestraintCondition(),
            s => RestraintCrackingEdits.Declare(s, condition)))
        {
            return;
        }

        // The dispatch was not applied, so every restraint editor is set back to the condition
        // read before it.
        foreach (var row in AllChecks)
        {
            if (row.RestraintEditor is { } editor)
            {
                editor.RestraintCondition = current;
            }
        }
    }

    /// <summary>Switches restraint cracking on (see <see cref="RestraintCrackingEdits.AskFor"/>).</summary>
    private void TurnOnRestraintCrackWidth()
    {
        // The dispatch result is ignored, and no row editor is reverted here.
        _stateStore.DispatchImmediate(
            EditDescriptors.SwitchOnRestraintCracking(),
            RestraintCrackingEdits.AskFor);
    }

    /// <summary>Applies <paramref name="transform"/> to a check's overrides slot as one
    /// dispatch; throws when the check carries no overrides.</summary>
    private bool ApplyOverrides(
        EditDescriptor edit, DesignCheckType checkType,
        Func<CheckOverrides, CheckOverrides> transform)
    {
        // Only override-bearing checks have a key. Any other type throws before anything is
        // dispatched.
        var key = OverridableChecks.For(checkType)
            ?? throw new NotSupportedException(
                $"'{checkType}' is not an override-bearing check.");
        return _stateStore.DispatchImmediate(
            edit,
            s =>
            {
                var current = s.DesignCheckSettings.Overrides(key);
                var next = transform(current);
                // If the transform returns the same overrides object, as the callers do for an
                // equal value, the state instance is returned unchanged.
                return ReferenceEquals(current, next)
                    ? s
                    : s with { DesignCheckSettings = s.DesignCheckSettings.WithOverrides(key, next) };
            });
    }

    /// <summary>Build a display row for a check result, carrying the host&#8217;s
    /// callbacks.</summary>
    private DesignCheckRowViewModel CreateRow(DesignCheckResult result) => new(
        result, _runProvider, _designCheckService,
        ToggleCheckActivation, SetRegionFlag, SetChordAdequacyFlag,
        RestraintCallbacks, CombinationCallbacks,
        _ulsLoadPathEditor, _profiledBondSourceEditor, _coldWorkedCompressionEditor,
        _webFlangeShearAssumptionsEditor, _strutAngleEditor,
        _beyondMidDepthCrackingEditor, _crackWidthStrainLevelEditor,
        _hollowCoreWebShearMethodEditor)
    {
        UtilizationWarningThreshold = _chart3DSettings.WarningThreshold,
        OpenTheDesignSearch = _openTheDesignSearch,
        OpenPage = _openPage,
        ShowInDrawing = ShowInDrawing
    };

    private readonly Action _openTheDesignSearch;
    private readonly IFixLeverService _fixLeverService;
    private readonly Action<NavDestination> _openPage;

    /// <summary>The restraint callbacks every row&#8217;s editor shares.</summary>
    private RestraintEditorCallbacks RestraintCallbacks => new(SetRestraintCondition);

    /// <summary>The combination editor callbacks every row shares.</summary>
    private CombinationEditorCallbacks CombinationCallbacks => new(
        SetEvaluatedCombination, SetUnconservativeAck, SetFallbackTransitionAck);

    /// <summary>
    /// Keeps each row's activation in step with the state.
    /// </summary>
    private void SetupActivationSubscription()
    {
        _stateStore.State
            .Select(s => s.DesignCheckSettings.DeactivatedChecks)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(deactivated =>
            {
                foreach (var row in AllChecks)
                {
                    // IsActivated follows the state's deactivated set, not the row's own toggle.
                    row.IsActivated = !deactivated.Contains(row.CheckType);
                }

                // Cards are refreshed because activation changes what they exclude.
                RaiseExcludedAffordanceChanged();
            })
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Keep the region flag of each row that shows the toggle
    /// (<see cref="DesignCheckRowViewModel.ShowRegionToggle"/>) in sync with the state.
    /// </summary>
    private void SetupRegionSyncSubscription()
    {
        _stateStore.State
            .Select(s => s.DesignCheckSettings.MaxMomentOrConcentratedLoadRegion)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(region =>
            {
                foreach (var row in AllChecks.Where(r => r.ShowRegionToggle))
                {
                    row.MaxMomentOrConcentratedLoadRegion = region;
                }
            })
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Keep the chord adequacy flag of each row that supports it
    /// (<see cref="DesignCheckRowViewModel.SupportsChordAdequacyToggle"/>) in sync with the state.
    /// </summary>
    private void SetupChordAdequacySyncSubscription()
    {
        _stateStore.State
            .Select(s => s.DesignCheckSettings.EvaluateLongitudinalChordAdequacy)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(evaluate =>
            {
                foreach (var row in AllChecks.Where(r => r.SupportsChordAdequacyToggle))
                {
                    row.EvaluateChordAdequacy = evaluate;
                }
            })
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Tells every card to refresh its excluded-check affordance and its caveats.
    /// </summary>
    private void RaiseExcludedAffordanceChanged()
    {
        foreach (var card in Cards)
        {
            card.RaiseExcludedAffordanceChanged();
            card.RestateCaveats();
        }
    }

    /// <summary>
    /// Subscribes to the run provider's results: a fresh answer updates the rows, the
    /// insights and the capacity block; an error resets them.
    /// </summary>
    private void SetupResultsSubscription()
    {
        _runProvider.Results
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(computed =>
            {
                // The busy flag and the error text follow every emission. An emission in flight
                // leaves the rows, insights and capacity block as they were; a settled one without
                // a run (an error, or nothing to run on) resets them.
                IsInFlight = computed.InFlight;
                AnalysisErrorMessage = computed.Error ?? "";

                if (computed.Answer is { } run)
                {
                    // Rows are updated before the capacity block is rebuilt, because the block
                    // appends the capacity-block check rows it reads from AllChecks. In the other
                    // order it would show the previous run's rows.
                    UpdateChecksFromResults(run);
                    UpdateInsightsFromRun(run);
                    UpdateCapacityBlock(run.Capacity);
                    _mixSnapshot.EmitOnce(run);
                }
                else if (!computed.InFlight)
                {
                    foreach (var row in AllChecks)
                    {
                        row.ResetToNotCalculated();
                    }
                    ClearInsights();
                    UpdateCapacityBlock(null);
                }
            })
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Update the rows from one <see cref="DesignCheckRun"/>: rows of check types no longer
    /// reported are removed, the others are created or updated.
    /// </summary>
    private void UpdateChecksFromResults(DesignCheckRun run)
    {
        // Skipped results get no row, so any row of their type is removed below.
        var displayable = run.Results.Where(r => r.Status != DesignCheckStatus.NotRequired).ToList();
        var unflaggedTypes = displayable.Select(r => r.CheckType).ToHashSet();

        var isSlab = run.Inputs.State.IsSlab;
        var maxMomentOrConcentratedLoadRegion = run.Inputs.State.DesignCheckSettings.MaxMomentOrConcentratedLoadRegion;
        var evaluateChordAdequacy = run.Inputs.State.DesignCheckSettings.EvaluateLongitudinalChordAdequacy;
        var barsAreProfiled = run.Inputs.State.Steel.Grade.Bond == BondType.Profiled;
        var barsAreColdWorked = run.Inputs.State.Steel.Grade.Forming is ReinforcementForming.ColdWorked;
        // The limit states of the project's load cases.
        var presentLimitStates = run.Inputs.LoadCases
            .Select(lc => lc.LimitState)
            .ToHashSet();

        // Remove display rows for check types no longer reported
        foreach (var row in AllChecks.ToList().Where(c => !unflaggedTypes.Contains(c.CheckType)))
        {
            // Removing raises CollectionChanged, which re-wires the per-row observables before the
            // row is disposed. The loop walks a copy, so removing during it is allowed.
            AllChecks.Remove(row);
            row.Dispose();
        }

        // Create or update rows.
        foreach (var result in displayable)
        {
            // Rows are keyed by check type, one row per type.
            var row = AllChecks.FirstOrDefault(c => c.CheckType == result.CheckType);
            if (row is null)
            {
                row = HostFixLevers(CreateRow(result));
                AllChecks.Add(row);
            }
            else
            {
                row.UpdateFromResult(result);
            }

            // The region toggle shows only on the maximum bar spacing row of a slab. Every other
            // row has it cleared.
            row.ShowRegionToggle = isSlab &&
                result.CheckType == DesignCheckType.DetailingSlabMaxSpacing;
            if (row.ShowRegionToggle)
            {
                row.MaxMomentOrConcentratedLoadRegion = maxMomentOrConcentratedLoadRegion;
            }
            row.BarsAreProfiled = barsAreProfiled;
            row.BarsAreColdWorked = barsAreColdWorked;
            row.BeyondMidDepthCrackingDecides = run.Rich.BeyondMidDepthCrackingDecides;
            if (row.SupportsChordAdequacyToggle)
            {
                row.EvaluateChordAdequacy = evaluateChordAdequacy;
            }
            // The set is assigned only when its contents differ, so an equal set raises no change
            // on the editor.
            if (row.CombinationEditor is { } editor &&
                !editor.PresentLimitStates.ToHashSet().SetEquals(presentLimitStates))
            {
                editor.PresentLimitStates = presentLimitStates;
            }
            if (row.RestraintEditor is { } restraintEditor)
            {
                restraintEditor.RestraintCondition =
                    run.Inputs.State.DesignCheckSettings.Restraint;
            }
        }
        // The cards are refreshed once, after the whole batch.
        RaiseExcludedAffordanceChanged();
    }

    /// <summary>
    /// Replaces the insights with those of a fresh run.
    /// </summary>
    private void UpdateInsightsFromRun(DesignCheckRun run)
    {
        // Old insight rows are disposed before the new ones are added.
        ClearInsights();
        foreach (var insight in run.Insights)
        {
            Insights.Add(new InsightRowViewModel(insight));
        }
    }

    /// <summary>Disposes and removes every insight row.</summary>
    private void ClearInsights()
    {
        foreach (var insight in Insights)
        {
            insight.Dispose();
        }
        Insights.Clear();
    }

    /// <summary>
    /// Rebuilds <see cref="CapacityRows"/> from a capacity report and the capacity-block
    /// check rows; with no report the block is cleared.
    /// </summary>
    private void UpdateCapacityBlock(CapacityReport? report)
    {
        // Only resistance rows are disposed here. The other rows are cleared without disposal.
        foreach (var row in CapacityRows.OfType<ResistanceRowViewModel>())
        {
            row.Dispose();
        }

        CapacityRows.Clear();
        if (report is not null)
        {
            foreach (var row in CapacityBlockRows.For(
                         report,
                         _conventionSource.Current))
            {
                CapacityRows.Add(row);
            }

            foreach (var row in CheckCardRows.CapacityBlock(AllChecks, true))
            {
                CapacityRows.Add(row);
            }
        }

        CapacityStatedForce = report is null
            ? ""
            : CapacityBlockRows.StatedForce(report);
        // This is set after the rows are rebuilt. It feeds the card filter, so the cards re-filter
        // when the block appears or empties.
        ShowCapacityBlock = CapacityRows.Count > 0;
    }

    /// <summary>
    /// Cards and rows are disposed before the subscriptions.
    /// </summary>
    public void Dispose()
    {
        foreach (var card in Cards)
        {
            card.Dispose();
        }

        foreach (var check in AllChecks)
        {
            check.Dispose();
        }

        ClearInsights();
        UpdateCapacityBlock(null);

        // Disposed last. This also disposes the shared editors, the capacity binder, the panel,
        // the strip, the card request subject and the open force view.
        _subscriptions.Dispose();
    }
}
