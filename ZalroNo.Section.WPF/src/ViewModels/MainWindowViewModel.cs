/*
 * Acts as the main window's view model. It owns the router and the page view models, the project
 * file lifecycle (new, open, save, autosave recovery and the update restart) and the design code
 * picker. The StateStore holds the project state; the commands here load, hold, restore and save
 * that state, and the current file path and on-disk schema version are tracked beside it. Page
 * view models come from injected factories: most are rebuilt on each navigation and the previous
 * one disposed, while results, shear reinforcement, forces and design are kept for the window's
 * life. Every prompt that leaves the open project first commits any focused edit, then asks about
 * unsaved changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using ZalroNo.Desktop;
using ZalroNo.Persistence;
using ZalroNo.Section.Core;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Navigation;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.Core.ViewModels.AI;
using ZalroNo.Section.Core.ViewModels.Design;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.Core.ViewModels.Materials;
using ZalroNo.Section.Core.ViewModels.Prestress;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.Section.Core.ViewModels.Shell;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.WPF.Services;
using ZalroNo.Section.WPF.ViewModels.Geometry;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ZalroNo.Update;
using ZalroNo.Telemetry;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Section.WPF.Licensing;
using ZalroNo.Section.Core.Extensions;

namespace ZalroNo.Section.WPF.ViewModels;

public partial class MainWindowViewModel : ReactiveObject, IScreen, IDisposable
{
    /// <summary>
    /// Filter for the open and save dialogs. Each pair of segments separated by "|" is a display
    /// label followed by its wildcard pattern.
    /// </summary>
    private const string ProjectFileFilter = "ZalroNo Section Project (*.asproj)|*.asproj|All files (*.*)|*.*";

    private readonly StateStore _stateStore;
    private readonly AutosaveService<AutosaveProject> _autosaveService;
    private readonly IFileDialogService _fileDialogService;
    private readonly IErrorDialogService _errorDialogService;
    private readonly ZalroNo.Desktop.Notifications.IToastService _toastService;
    private readonly IDialogHostService _dialogHostService;
    private readonly FeedbackLauncher _feedbackLauncher;
    private readonly PrecastElementWindowService _precastElement;
    private readonly ResumeAfterRestartStore _resumeAfterRestart;
    private readonly ZalroNo.Desktop.IApplicationLifecycleService _lifecycle;
    private readonly INavigationService _navigation;
    private readonly IFocusedEdit _focusedEdit;
    private readonly PreviewFeatureAccess _previewFeatures;
    private readonly TheoryManualLauncher _theoryManualLauncher;
    private readonly RecentFilesService _recentFilesService;
    private readonly ReleaseNotesService _releaseNotesService;
    private readonly UpdateService? _updateService;
    private readonly VersionPolicyService? _versionPolicyService;
    private readonly IDesignCodeDefaults _designCodeDefaults;
    private readonly IDesignCriteriaDefaults _designCriteriaDefaults;
    private readonly IDesignCodeEditService _designCodeEditor;
    private readonly IAppSettingsService _appSettings;
    private readonly ZalroNo.Section.WPF.Theming.ISectionChartTheme _chartTheme;
    private readonly ZalroNo.Telemetry.ITelemetryService _telemetryService;
    private readonly IInteractionSurfaceProvider _surfaceProvider;
    private readonly IZeroSliceProvider _zeroSliceProvider;
    private readonly IStressResultsProvider _stressResultsProvider;
    private readonly IConcreteSectionProvider _sectionProvider;
    private readonly ICombinationProvider _combinations;
    private readonly INavigationHost _navigationHost;
    /// <summary>
    /// Every long-lived subscription made by this view model is added here, and all of them are
    /// released together in Dispose.
    /// </summary>
    private readonly System.Reactive.Disposables.CompositeDisposable _subscriptions = new();
    /// <summary>
    /// Pages popped by NavigateBack, with the most recent on top. NavigateForward pops from here,
    /// and any other navigation empties it.
    /// </summary>
    private readonly Stack<IRoutableViewModel> _forwardStack = new();
    /// <summary>
    /// Feeds NavigateForwardCommand's can-execute. Each push, pop and clear keeps it in step with
    /// _forwardStack, and it starts false because the stack starts empty.
    /// </summary>
    private readonly System.Reactive.Subjects.BehaviorSubject<bool> _canNavigateForward = new(false);
    /// <summary>
    /// True only while NavigateForward re-navigates to a popped page, so the Router.Navigate
    /// subscription does not wipe the rest of the forward stack.
    /// </summary>
    private bool _isForwardNavigating;
    /// <summary>
    /// Signals each successful save. It is handed to the update banner as its work-saved stream and
    /// completed in Dispose.
    /// </summary>
    private readonly System.Reactive.Subjects.Subject<System.Reactive.Unit> _projectSaved = new();

    private readonly ResultsViewModel _resultsViewModel;
    private readonly ShearReinforcementViewModel _shearReinforcementViewModel;
    /// <summary>
    /// Built on the first visit to Forces and then kept, so later visits reuse the same instance.
    /// </summary>
    private ForcesViewModel? _forcesViewModel;
    /// <summary>
    /// Built on the first visit to Design and then kept, like the forces page.
    /// </summary>
    private DesignViewModel? _designViewModel;

    /// <summary>
    /// Holds a settings anchor requested by OpenSettingsAt until the next Settings page is built,
    /// which takes it.
    /// </summary>
    private readonly PendingSettingsAnchor _settingsAnchor = new();
    private readonly Func<IScreen, GeometryViewModel> _geometryFactory;
    private readonly Func<IScreen, ConcreteViewModel> _concreteFactory;
    private readonly Func<IScreen, SteelViewModel> _steelFactory;
    private readonly Func<IScreen, CreepShrinkageViewModel> _creepShrinkageFactory;
    private readonly Func<IScreen, ExposureClassViewModel> _exposureClassFactory;
    private readonly Func<IScreen, FireViewModel> _fireFactory;
    private readonly Func<IScreen, ReinforcementViewModel> _reinforcementFactory;
    private readonly Func<IScreen, PrestressingViewModel> _prestressingFactory;
    private readonly Func<IScreen, ForcesViewModel> _forcesFactory;
    private readonly Func<IScreen, DesignViewModel> _designFactory;
    private readonly Func<IScreen, ReportViewModel> _reportFactory;
    private readonly Func<IScreen, SettingsAnchor?, SettingsViewModel> _settingsFactory;
    /// <summary>
    /// Remembers which destination each page was built for, so the current page can be reported
    /// back to the navigation host. A ConditionalWeakTable does not keep its keys alive and needs
    /// reference-type values, hence the StrongBox around the enum.
    /// </summary>
    private readonly ConditionalWeakTable<IRoutableViewModel, StrongBox<NavDestination>> _pageBuiltFor = new();
    /// <summary>
    /// Pages that live for the whole window and so are never disposed on navigation. They are
    /// compared by reference, so two distinct pages never collapse into one entry.
    /// </summary>
    private readonly HashSet<IRoutableViewModel> _keptPages = new(ReferenceEqualityComparer.Instance);

    public RoutingState Router { get; } = new();
    public ReactiveCommand<Unit, IRoutableViewModel> NavigateBackCommand { get; }
    public ReactiveCommand<Unit, IRoutableViewModel> NavigateForwardCommand { get; }
    public EditHistoryToolbarViewModel EditHistory { get; }
    public CommandPaletteViewModel CommandPalette { get; }

    [Reactive] private string? _currentFilePath;
    /// <summary>
    /// Schema version of the project file as last read or written. It is null for a new project and
    /// after Save As to another path, and save telemetry reports it as the version the file came
    /// from.
    /// </summary>
    private int? _diskSchemaVersion;
    [ObservableAsProperty] private string _windowTitle = "ZalroNo Section";
    [Reactive] private bool _isOfferingRecovery;
    [ObservableAsProperty] private bool _isDirty;
    [ObservableAsProperty] private bool _isPrecastElementGranted;
    [Reactive] private bool _isChatPanelOpen;

    /// <summary>
    /// Version string of a build without a stamped version. CheckWhatsNewOnStartupAsync skips the
    /// release notes prompt for it.
    /// </summary>
    private const string UnstampedLocalBuildVersion = "0.0.0";

    public ReactiveCommand<Unit, Unit> ToggleChatCommand { get; }
    public ZalroNo.Section.Core.ViewModels.AI.ChatViewModel? ChatViewModel { get; }
    [ObservableAsProperty] private AnalysisStatus _analysisStatus = AnalysisStatus.NothingToAnalyse;
    [ObservableAsProperty] private string _statusText = StatusBarCopy.Status(AnalysisStatus.NothingToAnalyse, []);
    public RightPanelViewModel RightPanelViewModel { get; }
    public RightPanelViewModelFactory RightPanelViewModelFactory { get; }
    public ZalroNo.Desktop.ViewModels.UpdateBannerViewModel? UpdateBannerViewModel { get; }
    [ObservableAsProperty] private bool _isCalculating;
    [ObservableAsProperty] private bool _hasLoadCombinations;
    public string Version { get; } = VersionHelper.GetCurrentVersion();
    public LicenseStatusViewModel LicenseStatus { get; }
    public StatusBarViewModel StatusBar { get; }
    public ZalroNo.Telemetry.ITelemetryService Telemetry => _telemetryService;

    [Reactive] private NationalAnnexOption _selectedNationalAnnex = null!;
    [Reactive] private NationalAnnexVersionOption? _selectedVersion;
    [Reactive] private bool _isDesignCodeFlyoutOpen;
    [Reactive] private string _selectedEurocodeVersionCode = "2004";
    [ObservableAsProperty] private string _designCodeDisplayText = "";
    [ObservableAsProperty] private string _designCodeEditionText = "";
    [ObservableAsProperty] private bool _hasMultipleVersions;
    [ObservableAsProperty] private IReadOnlyList<NationalAnnexVersionOption> _versionOptions = null!;
    [Reactive] private IReadOnlyList<RecentFileEntry> _recentFiles = [];
    [Reactive] private IReadOnlyList<RecentFileEntry> _quickRecentFiles = [];
    [ObservableAsProperty] private bool _hasQuickRecentFiles;

    /// <summary>
    /// Annex options the picker offers: the annexes in DesignCodeOptions that are not flagged as
    /// coming soon. SyncDesignCodeFromState falls back to the first entry, so this list must not be
    /// empty.
    /// </summary>
    public static IReadOnlyList<NationalAnnexOption> NationalAnnexOptions { get; } =
        [.. DesignCodeOptions.NationalAnnexes.Where(na => !na.IsComingSoon)];

    public MainWindowViewModel(
        StateStore stateStore,
        AutosaveService<AutosaveProject> autosaveService,
        IFileDialogService fileDialogService,
        IErrorDialogService errorDialogService,
        IDialogHostService dialogHostService,
        ISectionAnalysisService sectionAnalysisService,
        IInteractionSurfaceProvider surfaceProvider,
        IZeroSliceProvider zeroSliceProvider,
        ILoadCaseSliceProvider loadCaseSliceProvider,
        IConcreteSectionProvider sectionProvider,
        ZalroNo.Section.Core.Services.Bending.ISelectedCaseBendingProvider selectedCaseBending,
        ILoadCaseSelectionService loadCaseSelection,
        ICombinationProvider combinations,
        INavigationHost navigationHost,
        RecentFilesService recentFilesService,
        ReleaseNotesService releaseNotesService,
        IDesignCheckRunProvider runProvider,
        IReinforcementValidityProvider reinforcementValidityProvider,
        IStressResultsProvider stressResultsProvider,
        IPopoutWindowService popoutWindowService,
        ZalroNo.Telemetry.ITelemetryService telemetryService,
        IChart3DSettingsService chart3DSettings,
        ZalroNo.Section.WPF.Theming.ISectionChartTheme chartTheme,
        IDesignCodeDefaults designCodeDefaults,
        IDesignCriteriaDefaults designCriteriaDefaults,
        IDesignCodeEditService designCodeEditor,
        IAppSettingsService appSettings,
        ICoverAdequacyService coverAdequacyService,
        INMMPointProvider nmmPoints,
        FeedbackLauncher feedbackLauncher,
        TheoryManualLauncher theoryManualLauncher,
        ZalroNo.Desktop.Notifications.IToastService toastService,
        ICoordinateConventionSource coordinateConvention,
        LicenseStatusViewModel licenseStatus,
        PrecastElementWindowService precastElement,
        PreviewFeatureAccess previewFeatures,
        ResumeAfterRestartStore resumeAfterRestart,
        ZalroNo.Desktop.IApplicationLifecycleService lifecycle,
        INavigationService navigation,
        IFocusedEdit focusedEdit,
        Func<IScreen, GeometryViewModel> geometryFactory,
        Func<IScreen, ConcreteViewModel> concreteFactory,
        Func<IScreen, SteelViewModel> steelFactory,
        Func<IScreen, CreepShrinkageViewModel> creepShrinkageFactory,
        Func<IScreen, ExposureClassViewModel> exposureClassFactory,
        Func<IScreen, FireViewModel> fireFactory,
        Func<IScreen, ReinforcementViewModel> reinforcementFactory,
        Func<IScreen, ShearReinforcementViewModel> shearReinforcementFactory,
        Func<IScreen, PrestressingViewModel> prestressingFactory,
        Func<IScreen, ForcesViewModel> forcesFactory,
        Func<IScreen, ResultsViewModel> resultsFactory,
        Func<IScreen, DesignViewModel> designFactory,
        Func<IScreen, ReportViewModel> reportFactory,
        Func<IScreen, SettingsAnchor?, SettingsViewModel> settingsFactory,
        UpdateService? updateService = null,
        UpdateOptions? updateOptions = null,
        VersionPolicyService? versionPolicyService = null,
        ZalroNo.Section.Core.ViewModels.AI.ChatViewModel? chatViewModel = null)
    {
        _stateStore = stateStore;
        LicenseStatus = licenseStatus;
        _precastElement = precastElement;
        _previewFeatures = previewFeatures;
        _resumeAfterRestart = resumeAfterRestart;
        _lifecycle = lifecycle;
        _navigation = navigation;
        _focusedEdit = focusedEdit;
        ChatViewModel = chatViewModel;
        _autosaveService = autosaveService;
        _fileDialogService = fileDialogService;
        _errorDialogService = errorDialogService;
        _toastService = toastService;
        _dialogHostService = dialogHostService;
        _feedbackLauncher = feedbackLauncher;
        _theoryManualLauncher = theoryManualLauncher;
        _recentFilesService = recentFilesService;
        _releaseNotesService = releaseNotesService;
        _updateService = updateService;
        _versionPolicyService = versionPolicyService;
        _designCodeDefaults = designCodeDefaults;
        _designCriteriaDefaults = designCriteriaDefaults;
        _designCodeEditor = designCodeEditor;
        _appSettings = appSettings;
        _chartTheme = chartTheme;
        _surfaceProvider = surfaceProvider;
        _zeroSliceProvider = zeroSliceProvider;
        _stressResultsProvider = stressResultsProvider;
        _telemetryService = telemetryService;
        _sectionProvider = sectionProvider;
        _combinations = combinations;
        _navigationHost = navigationHost;
        _geometryFactory = geometryFactory;
        _concreteFactory = concreteFactory;
        _steelFactory = steelFactory;
        _creepShrinkageFactory = creepShrinkageFactory;
        _fireFactory = fireFactory;
        _exposureClassFactory = exposureClassFactory;
        _reinforcementFactory = reinforcementFactory;
        _prestressingFactory = prestressingFactory;
        _forcesFactory = forcesFactory;
        _designFactory = designFactory;
        _reportFactory = reportFactory;
        _settingsFactory = settingsFactory;

        // The right panel factory receives the router's current page segment as a stream. It also
        // gets a callback that opens Settings at the ULS failure load path anchor.
        RightPanelViewModelFactory = new RightPanelViewModelFactory(
            stateStore,
            sectionAnalysisService,
            surfaceProvider,
            zeroSliceProvider,
            loadCaseSliceProvider,
            sectionProvider,
            selectedCaseBending,
            loadCaseSelection,
            stressResultsProvider,
            runProvider,
            reinforcementValidityProvider,
            popoutWindowService,
            chart3DSettings,
            chartTheme,
            nmmPoints,
            appSettings,
            Router.CurrentViewModel.Select(vm => vm?.UrlPathSegment),
            coverAdequacyService,
            _telemetryService,
            openUlsLoadPathSettings: () => OpenSettingsAt(SettingsAnchor.UlsFailureLoadPath));
        RightPanelViewModel = new RightPanelViewModel(RightPanelViewModelFactory);

        // The update banner is built only when an update service is installed and options are
        // supplied; otherwise UpdateBannerViewModel stays null. Engineer activity is read from the
        // running WPF application, or from a stream that never emits when there is none.
        if (updateService != null && updateService.IsInstalled && updateOptions != null)
            UpdateBannerViewModel = new ZalroNo.Desktop.ViewModels.UpdateBannerViewModel(
                updateService, updateOptions, _telemetryService,
                System.Windows.Application.Current is { } application
                    ? ZalroNo.Desktop.EngineerActivity.InThisApplication(application)
                    : Observable.Never<Unit>(),
                versionPolicyService?.PolicyEvaluation,
                showReleaseNotes: dialogHostService.ShowReleaseNotesOfAsync,
                workSaved: _projectSaved);

        // Results is kept for the window's life. The changed mark and the close-on-leave
        // subscription both compare the router's current page with this exact instance, so it must
        // exist before either is built.
        _resultsViewModel = Keep(resultsFactory(this));
        ResultsChangedMark = CreateResultsChangedMark(runProvider);
        _subscriptions.Add(CloseTheCalculationOffResults());
        _shearReinforcementViewModel = Keep(shearReinforcementFactory(this));

        // The toast announcements wired next read the toolbar's undo and redo travels, so the
        // toolbar must exist first.
        EditHistory = new EditHistoryToolbarViewModel(stateStore, telemetryService);
        WireHistoryAnnouncements(toastService);
        WireForceScopeAnnouncements(toastService, coordinateConvention);

        ToggleChatCommand = ReactiveCommand.Create(() => { IsChatPanelOpen = !IsChatPanelOpen; });

        // Starts from the preview grant known now, then follows grant changes on the main thread.
        // OpenPrecastElement and its example command can execute only while it is true.
        _isPrecastElementGrantedHelper = previewFeatures.Granted
            .Select(granted => granted.PrecastElement)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, vm => vm.IsPrecastElementGranted, initialValue: previewFeatures.Current.PrecastElement);

        _isDirtyHelper = _stateStore.IsDirty
            .ToProperty(this, x => x.IsDirty);

        // The title is recomputed through ProjectLifecycleCopy.WindowTitle whenever either the
        // file path or the dirty flag changes.
        _windowTitleHelper = this
            .WhenAnyValue(vm => vm.CurrentFilePath)
            .CombineLatest(_stateStore.IsDirty, ProjectLifecycleCopy.WindowTitle)
            .ToProperty(this, vm => vm.WindowTitle);

        // Calculating is true while any of eight sources is busy: six provider streams, the
        // results page and the right panel overlays. CombineLatest emits nothing until every
        // source has emitted once, so each provider stream starts with its current value; without
        // StartWith the flag would stay false until every provider had produced a result.
        // DistinctUntilChanged keeps repeated values from reaching the bound property.
        _isCalculatingHelper = _surfaceProvider.Surface.Select(c => c.InFlight)
            .StartWith(_surfaceProvider.CurrentSurface.InFlight)
            .CombineLatest(
                _zeroSliceProvider.Curves.Select(c => c.InFlight)
                    .StartWith(_zeroSliceProvider.CurrentCurves.InFlight),
                loadCaseSliceProvider.Slice.Select(c => c.InFlight)
                    .StartWith(loadCaseSliceProvider.CurrentSlice.InFlight),
                selectedCaseBending.Bending.Select(c => c.InFlight)
                    .StartWith(selectedCaseBending.Current.InFlight),
                _stressResultsProvider.StressResults.Select(c => c.InFlight)
                    .StartWith(_stressResultsProvider.CurrentResults.InFlight),
                _sectionProvider.Section.Select(c => c.InFlight)
                    .StartWith(_sectionProvider.CurrentSection.InFlight),
                _resultsViewModel.WhenAnyValue(x => x.IsInFlight),
                RightPanelViewModelFactory.Activity.AnyOverlayUp,
                (surface, curve, slice, bending, stress, section, results, charts) =>
                    surface || curve || slice || bending || stress || section || results || charts)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, vm => vm.IsCalculating, initialValue: false);

        // Shared by the analysis status and the status text, so both react to the results page's
        // uncomputed checks.
        var unverifiedChecks = _resultsViewModel
            .WhenAnyValue(x => x.UncomputedChecks);

        // The section stream starts with the current section for the same reason. Until the first
        // emission the property keeps its NothingToAnalyse initial value.
        _analysisStatusHelper = this
            .WhenAnyValue(vm => vm.IsCalculating)
            .CombineLatest(
                _stateStore.State,
                _sectionProvider.Section.StartWith(_sectionProvider.CurrentSection),
                unverifiedChecks,
                AnalysisStatusProjection.Of)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, vm => vm.AnalysisStatus);

        // The status text is rebuilt from the projected analysis status and the uncomputed checks.
        // It starts from the NothingToAnalyse copy set on the field.
        _statusTextHelper = this
            .WhenAnyValue(vm => vm.AnalysisStatus)
            .CombineLatest(unverifiedChecks, StatusBarCopy.Status)
            .ToProperty(this, vm => vm.StatusText);

        // The status bar reads the analysis status and text as one pair and the licence text and
        // brush key as another. Clicking its results entry requests the Results page through the
        // navigation service.
        StatusBar = new StatusBarViewModel(
                this.WhenAnyValue<MainWindowViewModel, StatusBarReading, AnalysisStatus, string>(
                    x => x.AnalysisStatus, x => x.StatusText,
                    (analysis, status) => new StatusBarReading(analysis, status)),
                _resultsViewModel.Strips.ObserveOn(RxSchedulers.MainThreadScheduler),
                LicenseStatus
                    .WhenAnyValue<LicenseStatusViewModel, StatusBarLicence, string, string>(
                        x => x.StatusText, x => x.StatusBrushKey,
                        (text, key) => new StatusBarLicence(text, key)),
                Version,
                () => _navigation.RequestPage(NavDestination.Results))
            .DisposeWith(_subscriptions);

        // True when at least one load combination exists. It is seeded from the current
        // combinations, so the flag is right before the first emission.
        _hasLoadCombinationsHelper = _combinations.Combos
            .Select(combos => combos.Count > 0)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, vm => vm.HasLoadCombinations, initialValue: _combinations.CurrentCombos.Count > 0);

        // Mirrors every change of CurrentFilePath into the state store, including the initial
        // value.
        this.WhenAnyValue(vm => vm.CurrentFilePath)
            .Subscribe(path => _stateStore.CurrentFilePath = path)
            .DisposeWith(_subscriptions);

        // Back is available only with at least two pages on the stack, since the bottom page has
        // nothing beneath it.
        var canGoBack = this.WhenAnyValue(x => x.Router.NavigationStack.Count)
            .Select(count => count > 1);

        NavigateBackCommand = ReactiveCommand.CreateFromObservable(
            () =>
            {
                // A focused edit that refuses to commit cancels the navigation. The empty
                // observable completes the command without moving.
                if (!_focusedEdit.TryCommitUnlessRefused()) return Observable.Empty<IRoutableViewModel>();
                if (Router.NavigationStack.Count > 1)
                {
                    // The page being left is pushed onto the forward stack before the router pops
                    // it, so NavigateForward can return to it.
                    var currentVm = Router.NavigationStack[Router.NavigationStack.Count - 1];
                    _forwardStack.Push(currentVm);
                    _canNavigateForward.OnNext(true);
                }
                return Router.NavigateBack.Execute();
            },
            canGoBack);

        NavigateForwardCommand = ReactiveCommand.Create(
            (Unit _) =>
            {
                // Returns null when the edit refuses to commit or the forward stack is empty, so
                // the command's result is null instead of a page.
                if (!_focusedEdit.TryCommitUnlessRefused()) return null;
                if (_forwardStack.Count > 0)
                {
                    // The flag brackets the router call so the Router.Navigate subscription below
                    // treats this as a forward step and keeps the rest of the forward stack. This
                    // relies on the router emitting before the flag is reset. Example: going back
                    // twice from C pushes C and then B; forward pops B, navigates to it, and
                    // leaves C available.
                    _isForwardNavigating = true;
                    var routable = _forwardStack.Pop();
                    _canNavigateForward.OnNext(_forwardStack.Count > 0);
                    Router.Navigate.Execute(routable).Subscribe();
                    _isForwardNavigating = false;
                    return routable;
                }
                return null;
            },
            _canNavigateForward);

        // Any navigation that is not a forward step drops the forward history and turns the
        // forward command off.
        Router.Navigate
            .Subscribe(_ =>
            {
                if (!_isForwardNavigating)
                {
                    _forwardStack.Clear();
                    _canNavigateForward.OnNext(false);
                }
            })
            .DisposeWith(_subscriptions);

        // The first page, Geometry, is scheduled on the main thread scheduler rather than
        // navigated to inline from the constructor. Take(1) makes it a single navigation.
        Observable.Timer(TimeSpan.Zero, RxSchedulers.MainThreadScheduler)
            .Take(1)
            .Subscribe(_ => Navigate(NavDestination.Geometry))
            .DisposeWith(_subscriptions);

        // The picker properties are set from state before the projections below subscribe. Several
        // of those projections dereference SelectedNationalAnnex, which would fail on its null!
        // initial value.
        SyncDesignCodeFromState();

        _designCodeDisplayTextHelper = this
            .WhenAnyValue(
                x => x.SelectedNationalAnnex,
                x => x.SelectedEurocodeVersionCode,
                (na, euroCode) => (na, euroCode))
            .Select(tuple =>
            {
                var (na, euroCode) = tuple;
                // Any Eurocode version code other than "2004" is shown as the Gen2 preview.
                // Example: code "2004" with an annex whose CountryName is "Ireland" displays
                // "EC2:2004, Ireland".
                var sectionCode = euroCode == "2004" ? "EC2:2004" : "EC2:Gen2 (Preview)";
                return $"{sectionCode}, {na.CountryName}";
            })
            .ToProperty(this, vm => vm.DesignCodeDisplayText);

        // The edition text names the selected version only when the annex has more than one
        // version; otherwise it is empty, even if a version is selected.
        _designCodeEditionTextHelper = this
            .WhenAnyValue(x => x.SelectedNationalAnnex, x => x.SelectedVersion)
            .Select(t => (t.Item1.HasMultipleVersions ? t.Item2 : null) is NationalAnnexVersionOption sv ? sv.DisplayName : "")
            .ToProperty(this, vm => vm.DesignCodeEditionText);

        _hasMultipleVersionsHelper = this
            .WhenAnyValue(x => x.SelectedNationalAnnex)
            .Select(na => na.HasMultipleVersions)
            .ToProperty(this, vm => vm.HasMultipleVersions);

        _versionOptionsHelper = this
            .WhenAnyValue(x => x.SelectedNationalAnnex)
            .Select(na => na.Versions)
            .ToProperty(this, vm => vm.VersionOptions);

        // True when the quick list holds at least one file. That list holds at most three entries
        // taken from the recent files.
        _hasQuickRecentFilesHelper = this
            .WhenAnyValue(x => x.QuickRecentFiles)
            .Select(files => files.Count > 0)
            .ToProperty(this, vm => vm.HasQuickRecentFiles);

        // InitializeDesignCode's version subscription skips its first value, so the
        // SelectedVersion already set by SyncDesignCodeFromState above is not sent back into state
        // as an edit.
        InitializeDesignCode();
        InitializeRecentFiles();
        SetupCoreNavigation();
        SetupNavigationTelemetry();
        SubscribeThemeChanges();

        // The palette gets the generated navigation and file command properties, plus the edit
        // history's undo, redo and history commands.
        CommandPalette = new CommandPaletteViewModel(new CommandPaletteCommands
        {
            Navigate = NavigateCommand,
            NewProject = NewCommand,
            OpenProject = OpenCommand,
            SaveProject = SaveCommand,
            Undo = EditHistory.UndoCommand,
            Redo = EditHistory.RedoCommand,
            OpenEditHistory = EditHistory.OpenEditHistoryCommand
        });

        _subscriptions.SubscribeCommandErrors(
            ExitCommand, NavigateBackCommand, NavigateForwardCommand,
            SelectEurocodeVersionCommand, SelectNationalAnnexCommand, ToggleDesignCodeFlyoutCommand,
            OpenDesignCodeSettingsCommand, ToggleThemeCommand,
            ShowAboutCommand, ShowLicenseCommand, ShowWhatsNewCommand, ShowFeedbackCommand, ShowTheoryManualCommand,
            OpenPrecastElementCommand, OpenPrecastElementExampleCommand,
            NavigateCommand, NewCommand, OpenCommand, SaveCommand, SaveAsCommand, OpenRecentFileCommand);
    }

    private void InitializeDesignCode()
    {
        // Any change to the design code in state, including one from undo or redo, re-syncs the
        // picker on the main thread. DistinctUntilChanged ignores state changes that leave the
        // design code equal.
        _stateStore.State
            .Select(s => s.DesignCode)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => SyncDesignCodeFromState())
            .DisposeWith(_subscriptions);

        // A version picked in the UI becomes a design code edit. Skip(1) drops the value current
        // at subscription, and the comparison with state drops values that already match it. That
        // comparison is what stops the sync after the edit, and the state subscription above, from
        // feeding the same version back as a second edit.
        this.WhenAnyValue(x => x.SelectedVersion)
            .Skip(1)
            .WhereNotNull()
            .Where(version => version.VersionCode != _stateStore.CurrentState.DesignCode.NationalAnnexVersionCode)
            .Subscribe(version =>
            {
                DispatchDesignCode(
                    EditDescriptors.SetNationalAnnexEdition(version.DisplayName),
                    dc => dc with
                    {
                        NationalAnnexVersionCode = version.VersionCode,
                    });
                SyncDesignCodeFromState();
            })
            .DisposeWith(_subscriptions);
    }

    private void SyncDesignCodeFromState()
    {
        var dc = _stateStore.CurrentState.DesignCode;

        SelectedEurocodeVersionCode = dc.EurocodeVersionCode;
        // An annex code with no matching option falls back to the first option in the list.
        SelectedNationalAnnex = NationalAnnexOptions.FirstOrDefault(na => na.CountryCode == dc.NationalAnnexCode)
                               ?? NationalAnnexOptions[0];
        // Only multi-version annexes carry a selected version, and an unknown version code falls
        // back to the annex's default version. Single-version annexes set it to null.
        if (SelectedNationalAnnex.HasMultipleVersions)
        {
            SelectedVersion = SelectedNationalAnnex.Versions.FirstOrDefault(v => v.VersionCode == dc.NationalAnnexVersionCode)
                           ?? SelectedNationalAnnex.DefaultVersion;
        }
        else
        {
            SelectedVersion = null;
        }
    }

    /// <summary>
    /// Every design code change goes through the edit service with a descriptor naming the edit,
    /// not by writing state directly.
    /// </summary>
    private void DispatchDesignCode(EditDescriptor edit, Func<DesignCodeState, DesignCodeState> transform)
        => _designCodeEditor.Apply(edit, transform);

    private DesignCodeState DefaultDesignCode() => _designCodeDefaults.Current;

    /// <summary>
    /// Concrete rate seed handed to the project reader when opening files and autosaves.
    /// </summary>
    private Core.State.ConcreteRateSeed ConcreteRatesBeforeTheRateTable()
        => _designCriteriaDefaults.ConcreteRatesBeforeTheRateTable;

    [ReactiveCommand]
    private void SelectEurocodeVersion(string versionCode)
    {
        // An unknown or coming-soon version code only closes the flyout and changes nothing in
        // state.
        var option = DesignCodeOptions.EurocodeVersions.FirstOrDefault(v => v.VersionCode == versionCode);
        if (option == null || option.IsComingSoon)
        {
            IsDesignCodeFlyoutOpen = false;
            return;
        }

        DispatchDesignCode(
            EditDescriptors.SetEurocodeVersion(option.VersionCode),
            dc => dc with { EurocodeVersionCode = versionCode });

        IsDesignCodeFlyoutOpen = false;
    }

    [ReactiveCommand]
    private void SelectNationalAnnex(NationalAnnexOption option)
    {
        if (option.IsComingSoon)
            return;

        // Choosing an annex also resets the annex version to that annex's default, or to null when
        // it has none. The safety class code is kept only when the new annex's country code is
        // "se"; any other annex sets it to "SK3".
        DispatchDesignCode(
            EditDescriptors.SetNationalAnnex(option.CountryName),
            dc => dc with
            {
                NationalAnnexCode = option.CountryCode,
                NationalAnnexVersionCode = option.DefaultVersion?.VersionCode,
                SafetyClassCode = option.CountryCode == "se" ? dc.SafetyClassCode : "SK3",
            });

        // Close flyout unless user needs to select a version for multi-version NA
        if (!option.HasMultipleVersions)
        {
            IsDesignCodeFlyoutOpen = false;
        }
    }

    [ReactiveCommand]
    private void ToggleDesignCodeFlyout()
    {
        IsDesignCodeFlyoutOpen = !IsDesignCodeFlyoutOpen;
    }

    [ReactiveCommand]
    private void OpenDesignCodeSettings()
    {
        IsDesignCodeFlyoutOpen = false;
        Navigate(NavDestination.Settings);
    }

    [ReactiveCommand]
    private void ToggleTheme()
    {
        // Only flips the stored preference. SubscribeThemeChanges applies the new theme when the
        // settings report the change.
        ZalroNo.Section.Core.Services.AppThemePreferences.Flip(_appSettings);
    }

    private void SubscribeThemeChanges()
    {
        // The current theme is prepended and then skipped, so only a real change of theme reaches
        // ApplyTheme. DistinctUntilChanged drops Changed events that leave the theme the same.
        _appSettings.Changed
            .Select(_ => _appSettings.Theme)
            .StartWith(_appSettings.Theme)
            .DistinctUntilChanged()
            .Skip(1)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(theme =>
            {
                Helpers.ThemeApplicator.ApplyTheme(theme, _chartTheme);
            })
            .DisposeWith(_subscriptions);
    }

    [ReactiveCommand]
    private async Task ShowAbout()
        => await _dialogHostService.ShowAboutAsync().ConfigureAwait(true);

    [ReactiveCommand]
    private async Task ShowLicense()
        => await _dialogHostService.ShowLicenseAsync().ConfigureAwait(true);

    [ReactiveCommand]
    private async Task ShowWhatsNew()
        => await _dialogHostService.ShowWhatsNewAsync(markAsSeen: true).ConfigureAwait(true);

    /// <summary>
    /// Can-execute stream shared by both Precast Element commands, following the granted flag.
    /// </summary>
    private IObservable<bool> WhenPrecastElementGranted => this.WhenAnyValue(vm => vm.IsPrecastElementGranted);

    [ReactiveCommand(CanExecute = nameof(WhenPrecastElementGranted))]
    private void OpenPrecastElement() => _precastElement.Open();

    [ReactiveCommand(CanExecute = nameof(WhenPrecastElementGranted))]
    private Task OpenPrecastElementExample() => _precastElement.OpenExampleAsync();

    /// <summary>
    /// Set by ConfirmCloseAsync to the outcome of the last close confirmation.
    /// </summary>
    public bool MayCloseWithoutAsking { get; private set; }

    /// <summary>
    /// Precast Element is asked first. The &amp;&amp; means the project's unsaved changes prompt
    /// appears only if Precast Element agreed to close. The outcome is stored in
    /// MayCloseWithoutAsking before it is returned.
    /// </summary>
    public async Task<bool> ConfirmCloseAsync()
    {
        var precastElementSettled = await _precastElement.ConfirmCloseAsync().ConfigureAwait(true);
        var mayClose = precastElementSettled && await ConfirmSafeToInterruptAsync().ConfigureAwait(true);
        return MayCloseWithoutAsking = mayClose;
    }

    [ReactiveCommand]
    private async Task Exit()
    {
        // Shutdown happens only after ConfirmCloseAsync agrees, and that call also records
        // MayCloseWithoutAsking.
        if (await ConfirmCloseAsync().ConfigureAwait(true))
            _lifecycle.Shutdown();
    }

    /// <summary>
    /// Paths ending in .aspe, compared case-insensitively, go to the Precast Element window instead
    /// of this project.
    /// </summary>
    private static bool IsPrecastElementProject(string path)
        => string.Equals(Path.GetExtension(path), ".aspe", StringComparison.OrdinalIgnoreCase);

    public Task OpenPrecastElementFileAsync(string path)
    {
        // Without the preview grant the file is not opened; an error dialog naming the path is
        // shown instead.
        if (!_previewFeatures.Current.PrecastElement)
            return _errorDialogService.ShowErrorAsync("Precast Element is not open to you",
                "Precast Element is a preview. Ask ZalroNo for access to open this project.", path);
        return _precastElement.OpenFileAsync(path);
    }

    [ReactiveCommand]
    private async Task ShowFeedback()
        => await _feedbackLauncher.OpenAsync(FeedbackPrefill.Blank).ConfigureAwait(true);

    [ReactiveCommand]
    private async Task ShowTheoryManual()
    {
        // Open's result is turned into failure copy. Null means the manual opened and no dialog is
        // needed.
        var failure = TheoryManualCopy.For(_theoryManualLauncher.Open());
        if (failure is not null)
            await _errorDialogService.ShowErrorAsync(failure.Title, failure.Message, failure.Details).ConfigureAwait(true);
    }

    private void InitializeRecentFiles()
    {
        RefreshRecentFiles();

        // Each RecentFilesChanged raise rebuilds both lists on the main thread.
        Observable.FromEvent(h => _recentFilesService.RecentFilesChanged += h, h => _recentFilesService.RecentFilesChanged -= h)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => RefreshRecentFiles())
            .DisposeWith(_subscriptions);
    }

    private void RefreshRecentFiles()
    {
        // The quick list takes the first three entries. With five recent files, RecentFiles holds
        // all five and QuickRecentFiles the first three.
        var files = _recentFilesService.GetRecentFiles();
        RecentFiles = files;
        QuickRecentFiles = files.Take(3).ToList();
    }

    public async Task<bool> ConfirmSafeToInterruptAsync()
    {
        // Returns true when the project may be interrupted. A clean project clears the autosave,
        // and so does choosing not to save. Choosing Save returns true only if the project is
        // clean afterwards, so a cancelled Save As, a failed write or an edit made during the save
        // blocks the interruption. Any other answer returns false.
        if (!_focusedEdit.TryCommitUnlessRefused()) return false;

        if (!IsDirty)
        {
            _autosaveService.ClearAutosave();
            return true;
        }

        var result = await _errorDialogService
            .ShowUnsavedChangesDialogAsync(string.IsNullOrEmpty(CurrentFilePath) ? null : Path.GetFileName(CurrentFilePath))
            .ConfigureAwait(true);

        switch (result)
        {
            case ConfirmationResult.Save:
                await Save().ConfigureAwait(true);
                return !IsDirty;
            case ConfirmationResult.DontSave:
                _autosaveService.ClearAutosave();
                return true;
            default:
                return false;
        }
    }

    public async Task<bool> CheckVersionPolicyAsync()
    {
        // Without a version policy service nothing blocks. Only a hard minimum that the current
        // build fails shows the forced update dialog and returns false; other enforcement levels
        // pass.
        if (_versionPolicyService == null) return true;

        var evaluation = _versionPolicyService.CurrentEvaluation;
        if (evaluation.EnforcementLevel == EnforcementLevel.HardMinimum && !evaluation.IsAllowed)
        {
            await _dialogHostService.ShowForceUpdateAsync(evaluation).ConfigureAwait(true);
            return false;
        }

        return true;
    }

    public async Task CheckWhatsNewOnStartupAsync()
    {
        // Unstamped local builds never prompt. Stamped builds prompt only when the release notes
        // service reports unseen notes.
        if (Version == UnstampedLocalBuildVersion) return;

        if (!_releaseNotesService.HasUnseenReleaseNotes()) return;

        await _dialogHostService.ShowWhatsNewAsync(markAsSeen: true).ConfigureAwait(true);
    }

    /// <summary>
    /// Returns what to open after the autosave offer: a recovered autosave, the file behind a
    /// declined autosave, or nothing. IsOfferingRecovery is set while the dialog is up. It is
    /// cleared on recovery and when an exception escapes; otherwise it stays set for
    /// LoadFreshProject or OpenFileAsync to clear once a project is chosen.
    /// </summary>
    public async Task<AutosaveOffer> RecoverAutosaveAsync()
    {
        AutosaveOffer? offer = null;
        string? declinedProject = null;

        // An autosave left by another session is claimed before the check, so it can be offered
        // too.
        _autosaveService.ClaimOrphanedAutosave();

        if (!_autosaveService.HasAutosave())
            return new AutosaveOffer.NothingToOpen();

        IsOfferingRecovery = true;
        try
        {
            do
            {
                var autosaveInfo = _autosaveService.GetAutosaveInfo();
                // An autosave without a file path is labelled Untitled. The timestamp label is
                // empty when there is no timestamp; otherwise it is " from " followed by the
                // general short date-time form.
                var fileName = !string.IsNullOrEmpty(autosaveInfo.FilePath)
                    ? Path.GetFileName(autosaveInfo.FilePath)
                    : "Untitled";
                var timestampLabel = autosaveInfo.Timestamp.HasValue
                    ? $" from {autosaveInfo.Timestamp.Value:g}"
                    : "";

                var answer = await _dialogHostService.ShowAutosaveRecoveryAsync(fileName, timestampLabel).ConfigureAwait(true);

                // Recover loads the autosave and ends the offer. OpenAnother ends it with the
                // first declined file, if there is one. Discard yields null, so the loop goes on
                // to the next autosave. Any other answer throws.
                offer = answer switch
                {
                    AutosaveRecoveryAnswer.Recover => RecoveredOffer(),
                    AutosaveRecoveryAnswer.OpenAnother => OfferProjectOnly(declinedProject),
                    AutosaveRecoveryAnswer.Discard => null,
                    _ => throw new ArgumentOutOfRangeException(nameof(answer), answer, null),
                };

                if (offer != null)
                    return offer;

                // A declined offer stops the dialog for that throw-away autosave.
                _autosaveService.ClearAutosave();

                // The declined file becomes the project to show instead if the offer ends without one.
                if (declinedProject == null && File.Exists(autosaveInfo.FilePath))
                    declinedProject = autosaveInfo.FilePath;

                // After a discard, if an autosave is still present the loop ends and the declined
                // project is offered. If none is left, an orphaned one is claimed, and the dialog
                // repeats only when that claim produced one.
                if (_autosaveService.HasAutosave()) break;
                _autosaveService.ClaimOrphanedAutosave();
            } while (_autosaveService.HasAutosave());
        }
        catch
        {
            // The flag is reset before rethrowing, so a failed offer does not leave the window
            // marked as offering recovery.
            IsOfferingRecovery = false;
            throw;
        }

        return OfferProjectOnly(declinedProject);
    }

    private AutosaveOffer RecoveredOffer()
    {
        LoadRecoveredAutosave();
        IsOfferingRecovery = false;
        return new AutosaveOffer.Recovered();
    }

    /// <summary>
    /// A null declined project means nothing to open; otherwise that file path is offered as
    /// Declined.
    /// </summary>
    internal static AutosaveOffer OfferProjectOnly(string? declinedProject)
        => declinedProject is null
            ? new AutosaveOffer.NothingToOpen()
            : new AutosaveOffer.Declined(declinedProject);

    /// <summary>
    /// Each failure (no data, a refusal from the reader, or a JSON or IO error while reading) loads
    /// a freshly seeded project marked as recovered instead. Only a successful read sets
    /// CurrentFilePath, to the path stored with the autosave.
    /// </summary>
    private void LoadRecoveredAutosave()
    {
        try
        {
            var autosaveData = _autosaveService.RecoverAutosave();
            if (autosaveData == null)
            {
                LoadRecoveredFallbackProject();
                return;
            }

            ProjectFileReader.Open(autosaveData.State.ProjectJson, DefaultDesignCode(), ConcreteRatesBeforeTheRateTable()).Switch(
                (state, _) =>
                {
                    _stateStore.LoadStateAsRecovered(state);
                    CurrentFilePath = autosaveData.FilePath;
                },
                refusal =>
                {
                    Serilog.Log.Warning("Autosave recovery refused: {Detail}", refusal.Detail);
                    LoadRecoveredFallbackProject();
                });
        }
        catch (Exception ex) when (ex is JsonException or IOException)
        {
            Serilog.Log.Warning(ex, "Autosave could not be read");
            LoadRecoveredFallbackProject();
        }
    }

    private void LoadRecoveredFallbackProject()
        => _stateStore.LoadStateAsRecovered(RememberedLayoutSeeder.SeedFreshProject(DefaultDesignCode()));

    /// <summary>
    /// Loads the seeded blank project as a new session and closes any pending recovery offer. It
    /// leaves CurrentFilePath alone; callers that need it cleared set it themselves.
    /// </summary>
    public void LoadFreshProject()
    {
        _stateStore.LoadState(RememberedLayoutSeeder.SeedFreshProject(DefaultDesignCode()), new SessionOrigin.NewProject());
        IsOfferingRecovery = false;
    }

    private void SetupNavigationTelemetry()
    {
        // Captured by the subscription below, these hold the page last shown and when it appeared.
        // Each page change first reports how long the previous page was on screen, then logs the
        // tab change. The first page reports no duration because lastView starts null.
        var lastNav = DateTime.UtcNow;
        string? lastView = null;
        Router.CurrentViewModel.Subscribe(vm =>
        {
            if (lastView != null)
                _telemetryService.TrackPageView(lastView, DateTime.UtcNow - lastNav);
            var currentView = vm?.UrlPathSegment;
            _telemetryService.TrackEvent("Navigation.TabChanged", new Dictionary<string, string>
            {
                ["Group"] = "Main",
                ["Tab"] = currentView ?? "(none)",
                ["From"] = lastView ?? "(none)"
            });
            lastView = currentView;
            lastNav = DateTime.UtcNow;
        }).DisposeWith(_subscriptions);
    }

    private void AnnounceNewProject(
        (HeldProject Held, string? FilePath, int? SchemaVersion) replaced)
    {
        // The toast's Undo action executes UndoNewProjectCommand with the held project, path and
        // schema version captured before the new project replaced them.
        _toastService.Show(
            "New project started",
            new ZalroNo.Desktop.Notifications.ToastAction("Undo", () => UndoNewProjectCommand.Execute(replaced).Subscribe()),
            ZalroNo.Desktop.Notifications.ToastType.Info);
    }

    [ReactiveCommand]
    private async Task UndoNewProject((HeldProject held, string? filePath, int? schemaVersion) replaced)
    {
        await _telemetryService.ExecuteTrackedAsync(async () =>
        {
            // Undoing asks the same leave question as New, so edits made in the fresh project are
            // not dropped silently. Then the held state, path and schema version are put back.
            if (!await MayLeaveTheOpenProjectAsync().ConfigureAwait(true)) return;
            _stateStore.Restore(replaced.held);
            CurrentFilePath = replaced.filePath;
            _diskSchemaVersion = replaced.schemaVersion;
        }, nameof(UndoNewProject), nameof(MainWindowViewModel)).ConfigureAwait(true);
    }

    /// <summary>
    /// The whole leaving prompt in one place: the New, Open and Open my project paths all set a
    /// project aside the same way, so they all ask the same question and honour it the same way.
    /// </summary>
    private async Task<bool> MayLeaveTheOpenProjectAsync()
    {
        if (!_focusedEdit.TryCommitUnlessRefused()) return false;
        if (!IsDirty) return true;

        var result = await _errorDialogService
            .ShowUnsavedChangesDialogAsync(string.IsNullOrEmpty(CurrentFilePath) ? null : Path.GetFileName(CurrentFilePath))
            .ConfigureAwait(true);
        // Cancel keeps the project. Don't Save leaves it without touching the autosave. Save
        // leaves only if the project is clean afterwards.
        if (result == ConfirmationResult.Cancel) return false;
        if (result == ConfirmationResult.DontSave) return true;

        await Save().ConfigureAwait(true);
        return !IsDirty;
    }

    [ReactiveCommand]
    private async Task New()
    {
        await _telemetryService.ExecuteTrackedAsync(async () =>
        {
            if (!await MayLeaveTheOpenProjectAsync().ConfigureAwait(true)) return;
            // The state is held before LoadFreshProject replaces it, together with the path and
            // schema version, so the toast's Undo can bring all three back.
            var replaced = (held: _stateStore.Hold(), filePath: CurrentFilePath, schemaVersion: _diskSchemaVersion);
            LoadFreshProject();
            CurrentFilePath = null;
            _diskSchemaVersion = null;
            AnnounceNewProject(replaced);
            _telemetryService.TrackEvent("Export.ProjectNew");
        }, nameof(New), nameof(MainWindowViewModel)).ConfigureAwait(true);
    }

    [ReactiveCommand]
    private async Task Open()
    {
        await _telemetryService.ExecuteTrackedAsync(async () =>
        {
            if (!await MayLeaveTheOpenProjectAsync().ConfigureAwait(true)) return;

            // The leave prompt comes before the file dialog, so cancelling the file dialog leaves
            // the already-settled project in place.
            var filePath = _fileDialogService.ShowOpenDialog(ProjectFileFilter, windowTitle: "Open Project");
            if (filePath == null) return;
            // Precast Element files open in their own window and do not replace the project in the
            // state store.
            if (IsPrecastElementProject(filePath)) { await OpenPrecastElementFileAsync(filePath).ConfigureAwait(true); return; }

            // Null means the reader refused the file or it could not be read; the dialog for that
            // has already been shown.
            var opened = await TryLoadProjectFileAsync(filePath).ConfigureAwait(true);
            if (opened == null) return;

            // The session origin carries only the file name, while CurrentFilePath keeps the full
            // path that Save and the recent files list use.
            _stateStore.LoadState(opened.State, new SessionOrigin.OpenedFile(Path.GetFileName(filePath)));
            CurrentFilePath = filePath;
            AnnounceCreepLeftAtOldDefault(opened.State);
            _recentFilesService.AddRecentFile(filePath);
            TrackProjectOpened(filePath, opened.FileVersion);
        }, nameof(Open), nameof(MainWindowViewModel)).ConfigureAwait(true);
    }

    [ReactiveCommand]
    private async Task Save()
    {
        // A refused focused edit stops the save before any tracking. An untitled project goes
        // through SaveAs, which repeats this check.
        if (!_focusedEdit.TryCommitUnlessRefused()) return;
        await _telemetryService.ExecuteTrackedAsync(async () =>
        {
            if (string.IsNullOrEmpty(CurrentFilePath))
            {
                await SaveAs().ConfigureAwait(true);
                return;
            }
            if (await SaveToFileAsync(CurrentFilePath).ConfigureAwait(true))
                TrackProjectSaved(CurrentFilePath);
        }, nameof(Save), nameof(MainWindowViewModel)).ConfigureAwait(true);
    }

    /// <summary>
    /// Suggests a Save As name for an untitled project traced from a drawing: the drawing's file
    /// name without extension plus .asproj, so "beam.dxf" suggests "beam.asproj". Any other
    /// geometry gives no suggestion.
    /// </summary>
    private static string? NameFromTracedDrawing(GeometryState geometry)
        => geometry is VoidedOutlineGeometryState
            {
                Origin: GeometryOrigin.TracedDrawing drawing
            }
            ? Path.GetFileNameWithoutExtension(drawing.File) + ".asproj"
            : null;

    [ReactiveCommand]
    private async Task SaveAs()
    {
        if (!_focusedEdit.TryCommitUnlessRefused()) return;
        await _telemetryService.ExecuteTrackedAsync(async () =>
        {
            var initialFileName = !string.IsNullOrEmpty(CurrentFilePath)
                ? Path.GetFileName(CurrentFilePath)
                : NameFromTracedDrawing(_stateStore.CurrentState.Geometry);
            var initialDirectory = !string.IsNullOrEmpty(CurrentFilePath)
                ? Path.GetDirectoryName(CurrentFilePath)
                : null;

            var filePath = _fileDialogService.ShowSaveDialog(ProjectFileFilter, windowTitle: "Save Project As", initialFileName: initialFileName, initialDirectory: initialDirectory);
            if (filePath == null) return;
            if (!await SaveToFileAsync(filePath).ConfigureAwait(true)) return;
            // Saving to a different file, compared by full path and case-insensitively, means the
            // new file has no earlier on-disk schema, so the version is cleared before
            // TrackProjectSaved reports it. Example: saving "a.asproj" as "A.ASPROJ" in the same
            // folder keeps the version.
            if (!string.Equals(string.IsNullOrEmpty(CurrentFilePath) ? null : Path.GetFullPath(CurrentFilePath), Path.GetFullPath(filePath), StringComparison.OrdinalIgnoreCase))
                _diskSchemaVersion = null;
            CurrentFilePath = filePath;
            TrackProjectSaved(filePath);
        }, nameof(SaveAs), nameof(MainWindowViewModel)).ConfigureAwait(true);
    }

    private async Task<bool> SaveToFileAsync(string filePath)
    {
        try
        {
            // The state reference is captured before the await, so MarkAsSaved records exactly
            // what was written and not what is current when the write finishes.
            var written = _stateStore.CurrentState;
            var fileContent = JsonMigrator.Serialize(new ProjectFile { State = written }, ProjectFileJson.Options);
            await File.WriteAllTextAsync(filePath, fileContent).ConfigureAwait(true);
            // Only a save that wrote what is still on the screen resolves the work. A save can span
            // the prompt's await, and clearing here would quietly destroy the edits made while it
            // ran, exactly like the open and close paths it sits beside did before they carried
            // the state they wrote.
            _stateStore.MarkAsSaved(written);
            // Example: an edit made while WriteAllTextAsync awaited replaces CurrentState, the
            // reference test fails, and the autosave is kept for that newer work.
            if (ReferenceEquals(_stateStore.CurrentState, written)) _autosaveService.ClearAutosave();
            _recentFilesService.AddRecentFile(filePath);
            return true;
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            // JSON, IO and access errors become a dialog and a false result. Other exceptions
            // propagate to the caller.
            var refusal = SaveFailure.Of(filePath, ex);
            await _errorDialogService.ShowErrorAsync(
                "Save Failed",
                refusal.Message(filePath),
                ex.Message).ConfigureAwait(true);
            return false;
        }
    }

    [ReactiveCommand]
    private async Task OpenRecentFile(string filePath)
    {
        // A missing or empty path is dropped from the recent files list before the error is shown.
        if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
        {
            _recentFilesService.RemoveRecentFile(filePath);
            await _errorDialogService.ShowErrorAsync(
                "File Not Found",
                "The file could not be opened.",
                $"The file '{Path.GetFileName(filePath)}' no longer exists.").ConfigureAwait(true);
            return;
        }
        // Precast Element files are routed before the leave prompt, since opening them leaves this
        // project in the state store.
        if (IsPrecastElementProject(filePath)) { await OpenPrecastElementFileAsync(filePath).ConfigureAwait(true); return; }
        if (!await MayLeaveTheOpenProjectAsync().ConfigureAwait(true)) return;

        var opened = await TryLoadProjectFileAsync(filePath).ConfigureAwait(true);
        if (opened == null) return;

        _stateStore.LoadState(opened.State, new SessionOrigin.OpenedFile(Path.GetFileName(filePath)));
        CurrentFilePath = filePath;
        AnnounceCreepLeftAtOldDefault(opened.State);
        _recentFilesService.AddRecentFile(filePath);
        TrackProjectOpened(filePath, opened.FileVersion);
    }

    /// <summary>
    /// Opening a file answers any offer of the throw-away Untitled autosave still on the screen,
    /// whichever door the file came through and whether or not it loaded: recovering an unsaved
    /// file could only reopen what the engineer has just decided to look at instead.
    /// </summary>
    public async Task OpenFileAsync(string filePath)
    {
        try
        {
            await OpenRecentFile(filePath).ConfigureAwait(true);
        }
        finally
        {
            IsOfferingRecovery = false;
        }
    }

    private void AnnounceCreepLeftAtOldDefault(ApplicationState opened)
    {
        // Only projects flagged as leaving creep at the earlier default get the warning toast.
        if (!opened.CreepShrinkage.CreepLeftAtOldDefault) return;
        _toastService.Show(
            "Creep was left at an earlier version's default, φ = 0, so the quasi-permanent checks and any prestress losses take no creep. Open the Creep page to switch.",
            ZalroNo.Desktop.Notifications.ToastType.Warning);
    }

    private void TrackProjectOpened(string path, int schemaVersion)
    {
        // The opened file's schema version becomes the baseline that the next save's telemetry
        // reports as the version the file came from.
        _diskSchemaVersion = schemaVersion;
        _telemetryService.TrackEvent("Export.ProjectOpened",
            Core.Services.Telemetry.ProjectFileTelemetry.Opened(path, schemaVersion));
    }

    private void TrackProjectSaved(string path)
    {
        // Telemetry gets the current schema and the previous on-disk one, and then the file counts
        // as being at the current schema. The saved signal reaches the update banner.
        _telemetryService.TrackEvent("Export.ProjectSaved",
            Core.Services.Telemetry.ProjectFileTelemetry.Saved(path, ProjectFile.CurrentSchemaVersion, _diskSchemaVersion));
        _diskSchemaVersion = ProjectFile.CurrentSchemaVersion;
        _projectSaved.OnNext(Unit.Default);
    }

    private async Task<ProjectFileRead.Opened?> TryLoadProjectFileAsync(string filePath)
    {
        try
        {
            var fileContent = await File.ReadAllTextAsync(filePath).ConfigureAwait(true);
            // The reader returns either a state with its file version or a refusal. Match turns
            // the first into an Opened result and the second into an error dialog and null.
            return await ProjectFileReader.Open(fileContent, DefaultDesignCode(), ConcreteRatesBeforeTheRateTable()).Match<Task<ProjectFileRead.Opened?>>(
                (state, fileVersion) => Task.FromResult<ProjectFileRead.Opened?>(new ProjectFileRead.Opened(state, fileVersion)),
                async refusal =>
                {
                    await _errorDialogService.ShowErrorAsync(refusal.Title, refusal.Message, refusal.Detail).ConfigureAwait(true);
                    return null;
                }).ConfigureAwait(true);
        }
        catch (IOException ex)
        {
            // A read failure before parsing becomes a read-failed refusal, shown in the same
            // dialog shape.
            var refusal = ProjectFileReader.ReadFailed(filePath, ex);
            await _errorDialogService.ShowErrorAsync(refusal.Title, refusal.Message, refusal.Detail).ConfigureAwait(true);
            return null;
        }
    }

    public void Dispose()
    {
        // The page on top of the router is disposed unless it is kept, matching what Navigate does
        // when leaving a page. Each kept page is then disposed once.
        if (Router.NavigationStack.Count > 0)
        {
            var lastVm = Router.NavigationStack[Router.NavigationStack.Count - 1];
            if (lastVm != null && !_keptPages.Contains(lastVm))
                (lastVm as IDisposable)?.Dispose();
        }

        foreach (var page in _keptPages)
            (page as IDisposable)?.Dispose();

        RightPanelViewModel.Dispose();
        ResultsChangedMark.Dispose();
        EditHistory.Dispose();
        CommandPalette.Dispose();
        _subscriptions.Dispose();

        // Completing the saved signal tells subscribers such as the update banner that no more
        // saves follow.
        _projectSaved.OnCompleted();
    }

    private void WireForceScopeAnnouncements(
        ZalroNo.Desktop.Notifications.IToastService toastService,
        ICoordinateConventionSource convention)
    {
        // Buffer(2, 1) pairs each state with the one before it: states s0, s1, s2 give [s0, s1]
        // and then [s1, s2]. A trailing one-item buffer on completion is dropped by the count
        // filter. Each pair, with the current coordinate convention, yields an optional notice,
        // and only non-null notices become toasts.
        _stateStore.StateChanges
            .Buffer(count: 2, skip: 1)
            .Where(pair => pair.Count == 2)
            .Select(pair => OutOfScopeForcesNotice.For(pair[0], pair[1], convention.Current))
            .Where(sentence => sentence is not null)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(
                sentence => toastService.Show(sentence!, ZalroNo.Desktop.Notifications.ToastType.Info))
            .DisposeWith(_subscriptions);
    }

    private void WireHistoryAnnouncements(ZalroNo.Desktop.Notifications.IToastService toastService)
    {
        // Announcement sentences are composed on the task pool and shown on the main thread.
        UndoRedoAnnouncer.Announce(EditHistory.Travels, _appSettings, RxSchedulers.TaskpoolScheduler)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(sentence => toastService.Show(sentence, ZalroNo.Desktop.Notifications.ToastType.Info))
            .DisposeWith(_subscriptions);
    }

    private void SetupCoreNavigation()
    {
        // Requests made through the navigation host are routed into Navigate on the main thread,
        // so they pass the same focused edit commit as a click.
        _navigationHost.Requests
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(Navigate)
            .DisposeWith(_subscriptions);

        Router.CurrentViewModel
            .Subscribe(vm =>
            {
                // Only pages built by Navigate are in the table, so no other page is reported to
                // the host.
                if (vm is not null && _pageBuiltFor.TryGetValue(vm, out var destination))
                    _navigationHost.ReportCurrentPage(destination.Value);
            })
            .DisposeWith(_subscriptions);
    }

    public void OpenSettingsAt(SettingsAnchor anchor)
    {
        // The anchor is stored before navigating because building the Settings page takes it from
        // the pending holder.
        _settingsAnchor.Request(anchor);
        Navigate(NavDestination.Settings);
    }

    /// <summary>
    /// Registers a page as living for the window: Navigate never disposes it when leaving, and
    /// Dispose disposes it once at the end.
    /// </summary>
    private T Keep<T>(T page) where T : IRoutableViewModel
    {
        _keptPages.Add(page);
        return page;
    }

    [ReactiveCommand]
    private void Navigate(NavDestination tag)
    {
        // An edit still in flight belongs to the page the engineer is leaving, so it is
        // committed before that page's view model goes away.
        if (!_focusedEdit.TryCommitUnlessRefused()) return;

        // Most destinations get a fresh page each time. Shear reinforcement and results reuse the
        // instances built in the constructor, and forces and design are built on the first visit
        // and then kept. The Settings page takes any pending anchor, so an anchor applies to one
        // page only. An unknown destination throws.
        IRoutableViewModel vm = tag switch
        {
            NavDestination.Geometry => _geometryFactory(this),
            NavDestination.Concrete => _concreteFactory(this),
            NavDestination.Steel => _steelFactory(this),
            NavDestination.CreepShrinkage => _creepShrinkageFactory(this),
            NavDestination.ExposureClass => _exposureClassFactory(this),
            NavDestination.Fire => _fireFactory(this),
            NavDestination.Reinforcement => _reinforcementFactory(this),
            NavDestination.ShearReinforcement => _shearReinforcementViewModel,
            NavDestination.Prestressing => _prestressingFactory(this),
            NavDestination.Forces => _forcesViewModel ??= Keep(_forcesFactory(this)),
            NavDestination.Results => _resultsViewModel,
            NavDestination.Design => _designViewModel ??= Keep(_designFactory(this)),
            NavDestination.Report => _reportFactory(this),
            NavDestination.Settings => _settingsFactory(this, _settingsAnchor.Take()),
            _ => throw new ArgumentOutOfRangeException(nameof(tag), tag, null),
        };
        
        // A page this window keeps for its whole life is left where it is; retiring it would
        // tear down the subscriptions wired to it.
        if (Router.NavigationStack.Count > 0)
        {
            var lastVm = Router.NavigationStack[Router.NavigationStack.Count - 1];
            if (lastVm != null && !_keptPages.Contains(lastVm))
                (lastVm as IDisposable)?.Dispose();
        }

        // Records the destination for the new page, replacing any earlier entry for a reused kept
        // page, so SetupCoreNavigation can report it.
        _pageBuiltFor.AddOrUpdate(vm, new StrongBox<NavDestination>(tag));
        Router.Navigate.Execute(vm).Subscribe();
    }

    public ZalroNo.Section.Core.ViewModels.Results.ResultsChangedMarkViewModel ResultsChangedMark { get; }

    /// <summary>
    /// True while the results changed mark is showing. The accessible name and tooltip below are
    /// derived from it.
    /// </summary>
    public IObservable<bool> ResultsMarkShown => ResultsChangedMark.WhenAnyValue(m => m.IsShown);

    public IObservable<string> ResultsNavAccessibleName =>
        ResultsMarkShown.Select(shown => shown
            ? "Results, changed since you last read it"
            : "Results");

    public IObservable<string?> ResultsNavToolTip =>
        ResultsMarkShown.Select(shown => shown
            ? "A result changed since you last read this page."
            : null);

    /// <summary>
    /// The same kept results instance that the Results destination navigates to.
    /// </summary>
    public ZalroNo.Section.Core.ViewModels.Results.ResultsViewModel DockedResults => _resultsViewModel;

    /// <summary>
    /// Each change to any page other than the results page closes whatever check is open on the
    /// results page.
    /// </summary>
    private IDisposable CloseTheCalculationOffResults() =>
        Router.CurrentViewModel.Where(vm => vm != _resultsViewModel).Subscribe(_ => _resultsViewModel.CloseOpenCheck());

    /// <summary>
    /// The mark learns whether results is the current page by comparing the router's page with the
    /// kept results instance.
    /// </summary>
    private ZalroNo.Section.Core.ViewModels.Results.ResultsChangedMarkViewModel CreateResultsChangedMark(ZalroNo.Section.Core.Services.IDesignCheckRunProvider runProvider) =>
        new(runProvider,
            Router.CurrentViewModel.Select(vm => vm == _resultsViewModel),
            _stateStore);

    public async Task<bool> LeaveForUpdateRestartAsync()
    {
        // Returns false and leaves everything open when the project can't be settled or Precast
        // Element keeps its window. A resume point that fails to write is only logged, and the
        // restart still goes ahead.
        var project = await ProjectToResumeAsync().ConfigureAwait(true);
        if (project is null) return false;

        var precast = await _precastElement.CloseForRestartAsync().ConfigureAwait(true);
        if (precast is PrecastElementOnRestart.KeptOpen) return false;

        // A Precast Element window closed with a file to reopen passes that path on; one closed
        // without a file gives null.
        var reopenedPrecast = precast is PrecastElementOnRestart.Closed { Reopen: { } path } ? path : null;
        if (!_resumeAfterRestart.TryLeave(project, _navigation.CurrentPage, reopenedPrecast))
            Serilog.Log.Warning("The resume point for the update restart could not be written");
        return true;
    }

    public async Task<bool> ResumeAfterRestartAsync()
    {
        // Take consumes the stored point, so a resume happens at most once. No point means a
        // normal start.
        var point = _resumeAfterRestart.Take();
        if (point is null) return false;

        // Unsaved work reloads from the autosave, a saved file reopens only if it still exists,
        // and an untitled project starts blank. Any other project kind throws.
        var reloaded = point.Project switch
        {
            ResumedProject.UnsavedWork => ReloadTheUnsavedWork(),
            ResumedProject.SavedFile { Path: var path } => await ReopenAsync(path).ConfigureAwait(true),
            ResumedProject.Untitled => StartUntitled(),
            _ => throw new ArgumentOutOfRangeException(nameof(point), point.Project, null),
        };
        if (!reloaded) return false;

        // The saved page is restored through the command, which takes the same Navigate path as a
        // click.
        if (point.Page is { } page)
            NavigateCommand.Execute(page).Subscribe();

        // A Precast Element file that still exists is reopened. A window that had no file, or
        // whose file is gone, opens empty when the preview is granted.
        if (point.PrecastElement is { FilePath: { } reopen } && File.Exists(reopen))
            await OpenPrecastElementFileAsync(reopen).ConfigureAwait(true);
        else if (point.PrecastElement is not null && IsPrecastElementGranted)
            _precastElement.Open();
        return true;
    }

    private async Task<ResumedProject?> ProjectToResumeAsync()
    {
        if (!_focusedEdit.TryCommitUnlessRefused()) return null;

        // Dirty work that the autosave now holds is carried over without a prompt. Otherwise the
        // usual unsaved changes prompt decides, and a refusal cancels the restart.
        if (IsDirty && UnsavedWorkIsInTheAutosave())
            return new ResumedProject.UnsavedWork();

        if (!await ConfirmSafeToInterruptAsync().ConfigureAwait(true)) return null;

        // After the prompt the project is either clean or discarded. It resumes as its saved file
        // when it has a path, and as a blank untitled project otherwise.
        return !string.IsNullOrEmpty(CurrentFilePath)
            ? new ResumedProject.SavedFile(CurrentFilePath)
            : new ResumedProject.Untitled();
    }

    private bool UnsavedWorkIsInTheAutosave()
    {
        // A marker left by one already-resolved project belongs to that project and not to this one.
        _autosaveService.ClearAutosave();
        // An autosave that survives the clear does not belong to this project, so this project's
        // work is not treated as being in it.
        if (_autosaveService.HasAutosave()) return false;

        // The autosave writes on a thirty second timer and only if there is something to write, so a
        // project whose last edit is under half a minute old has no file of its own to point at, and
        // that is not recognised as work worth carrying over. A write is forced here synchronously
        // instead.
        _autosaveService.ForceAutosave();
        return _autosaveService.HasAutosave();
    }

    private bool ReloadTheUnsavedWork()
    {
        // The autosave is claimed as in normal startup recovery. Without one there is nothing to
        // reload, and the resume reports failure.
        _autosaveService.ClaimOrphanedAutosave();
        if (!_autosaveService.HasAutosave()) return false;

        LoadRecoveredAutosave();
        IsOfferingRecovery = false;
        return true;
    }

    private async Task<bool> ReopenAsync(string path)
    {
        // A file removed since the restart reports failure instead of being opened.
        if (!File.Exists(path)) return false;
        await OpenFileAsync(path).ConfigureAwait(true);
        return true;
    }

    // Nothing on disk to return to, and nothing unsaved either: the model restarts from the same blank
    // start a File > New project begins from, rather than carrying whatever was in it last time.
    private bool StartUntitled()
    {
        LoadFreshProject();
        return true;
    }
}
