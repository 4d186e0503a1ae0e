namespace ZalroNo.Section.WPF.ViewModels.Visualization;

using System;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.WPF.ViewModels;
using ZalroNo.Section.WPF.Theming;
using ReactiveUI;

/// <summary>
/// ViewModel for the right panel containing the 2D section visualization
/// and analysis charts.
/// </summary>
public class RightPanelViewModel : ReactiveObject, IDisposable
{
    /// <summary>
    /// Gets the section visualization viewmodel with configuration dropdowns.
    /// </summary>
    public SectionVisualizationViewModel SectionVisualization { get; }

    /// <summary>
    /// Gets the analysis charts viewmodel.
    /// </summary>
    public AnalysisChartsViewModel AnalysisCharts { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="RightPanelViewModel"/> class
    /// by delegating construction of its children to the factory.
    /// </summary>
    /// <param name="factory">The factory responsible for creating the child viewmodels.</param>
    public RightPanelViewModel(RightPanelViewModelFactory factory)
    {
        // Both children come from the factory, so the charts are registered with the factory's
        // shared Activity while they are being created.
        SectionVisualization = factory.CreateSectionVisualization();
        AnalysisCharts = factory.CreateAnalysisCharts();
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // The panel owns both children and disposes them together; the factory hands each one over
        // without keeping a reference to it.
        SectionVisualization.Dispose();
        AnalysisCharts.Dispose();
    }
}

/// <summary>
/// Factory that constructs the children of <see cref="RightPanelViewModel"/>.
/// </summary>
public sealed class RightPanelViewModelFactory
{
    /// <summary>
    /// These are held only to be forwarded into the children; the factory itself calls none of
    /// them.
    /// </summary>
    private readonly StateStore _stateStore;
    private readonly ISectionAnalysisService _analysisService;
    private readonly IInteractionSurfaceProvider _surfaceProvider;
    private readonly IZeroSliceProvider _zeroSliceProvider;
    private readonly ILoadCaseSliceProvider _loadCaseSliceProvider;
    private readonly IConcreteSectionProvider _sectionProvider;
    private readonly Core.Services.Bending.ISelectedCaseBendingProvider _selectedCaseBending;
    private readonly ILoadCaseSelectionService _loadCaseSelection;
    private readonly IStressResultsProvider _stressResultsProvider;
    private readonly IDesignCheckRunProvider _designCheckRunProvider;
    private readonly IReinforcementValidityProvider _reinforcementValidityProvider;
    private readonly IPopoutWindowService _popoutWindowService;
    private readonly IChart3DSettingsService _chart3DSettings;
    private readonly ISectionChartTheme _chartTheme;
    private readonly INMMPointProvider _nmmPoints;
    private readonly IAppSettingsService _appSettings;
    private readonly IObservable<string> _activePageTag;
    private readonly ICoverAdequacyService _coverAdequacyService;
    private readonly ZalroNo.Telemetry.ITelemetryService _telemetryService;
    /// <summary>
    /// May be null. It is forwarded as is to the section visualization, which then receives null
    /// when the host has no such overlay.
    /// </summary>
    private readonly System.Action _openUlsLoadPathSettings;

    /// <summary>
    /// The activity tracker shared by every chart this factory constructs: once per window, so the two
    /// panels dim as one. See <see cref="ChartActivity"/>.
    /// </summary>
    public ChartActivity Activity { get; } = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="RightPanelViewModelFactory"/> class,
    /// holding all shared services required to construct the panel's children.
    /// </summary>
    /// <param name="stateStore">The shared state store.</param>
    /// <param name="analysisService">The analysis service.</param>
    /// <param name="surfaceProvider">The interaction surface provider.</param>
    /// <param name="zeroSliceProvider">The zero-load slice provider.</param>
    /// <param name="loadCaseSliceProvider">The load-case slice provider.</param>
    /// <param name="sectionProvider">The concrete section provider.</param>
    /// <param name="selectedCaseBending">The selected-case bending provider.</param>
    /// <param name="loadCaseSelection">The load-case selection service.</param>
    /// <param name="stressResultsProvider">The stress results provider.</param>
    /// <param name="designCheckRunProvider">The design check run provider.</param>
    /// <param name="reinforcementValidityProvider">The reinforcement validity provider.</param>
    /// <param name="popoutWindowService">The pop-out window service.</param>
    /// <param name="chart3DSettings">The 3D chart settings service.</param>
    /// <param name="chartTheme">The section chart theme.</param>
    /// <param name="nmmPoints">The pre-computed N-M-M points provider (Spec 042).</param>
    /// <param name="appSettings">The shared application settings service.</param>
    /// <param name="activePageTag">The tag of the currently active page.</param>
    /// <param name="coverAdequacyService">The cover adequacy service.</param>
    /// <param name="telemetryService">The telemetry service forwarded to the section visualization for
    /// the "Open ULS load sheet" usage event (Spec 051).</param>
    /// <param name="openUlsLoadPathSettings">Opens the settings cockpit focused on the ULS load path
    /// editor (Spec 051); null when the host has no such overlay.</param>
    public RightPanelViewModelFactory(
        StateStore stateStore,
        ISectionAnalysisService analysisService,
        IInteractionSurfaceProvider surfaceProvider,
        IZeroSliceProvider zeroSliceProvider,
        ILoadCaseSliceProvider loadCaseSliceProvider,
        IConcreteSectionProvider sectionProvider,
        Core.Services.Bending.ISelectedCaseBendingProvider selectedCaseBending,
        ILoadCaseSelectionService loadCaseSelection,
        IStressResultsProvider stressResultsProvider,
        IDesignCheckRunProvider designCheckRunProvider,
        IReinforcementValidityProvider reinforcementValidityProvider,
        IPopoutWindowService popoutWindowService,
        IChart3DSettingsService chart3DSettings,
        ISectionChartTheme chartTheme,
        INMMPointProvider nmmPoints,
        IAppSettingsService appSettings,
        IObservable<string> activePageTag,
        ICoverAdequacyService coverAdequacyService,
        ZalroNo.Telemetry.ITelemetryService telemetryService,
        System.Action openUlsLoadPathSettings = null)
    {
        // Only references are stored here and nothing is built, so each Create call below produces
        // a fresh child.
        _stateStore = stateStore;
        _analysisService = analysisService;
        _surfaceProvider = surfaceProvider;
        _zeroSliceProvider = zeroSliceProvider;
        _loadCaseSliceProvider = loadCaseSliceProvider;
        _sectionProvider = sectionProvider;
        _selectedCaseBending = selectedCaseBending;
        _loadCaseSelection = loadCaseSelection;
        _stressResultsProvider = stressResultsProvider;
        _designCheckRunProvider = designCheckRunProvider;
        _reinforcementValidityProvider = reinforcementValidityProvider;
        _popoutWindowService = popoutWindowService;
        _chart3DSettings = chart3DSettings;
        _chartTheme = chartTheme;
        _nmmPoints = nmmPoints;
        _appSettings = appSettings;
        _activePageTag = activePageTag;
        _coverAdequacyService = coverAdequacyService;
        _telemetryService = telemetryService;
        _openUlsLoadPathSettings = openUlsLoadPathSettings;
    }

    /// <summary>Creates the section visualization viewmodel.</summary>
    public SectionVisualizationViewModel CreateSectionVisualization()
        => new(_stateStore, _popoutWindowService, _sectionProvider, _loadCaseSelection,
               _activePageTag, _stressResultsProvider, _designCheckRunProvider, _selectedCaseBending,
               _reinforcementValidityProvider, _coverAdequacyService, _telemetryService, _appSettings,
               _openUlsLoadPathSettings);

    /// <summary>Creates the analysis charts viewmodel.</summary>
    public AnalysisChartsViewModel CreateAnalysisCharts()
    {
        // A new instance on every call. Calling this twice yields two chart sets, and each is
        // tracked by the shared Activity.
        var analysisCharts = new AnalysisChartsViewModel(
            _stateStore,
            _analysisService,
            _surfaceProvider,
            _zeroSliceProvider,
            _loadCaseSliceProvider,
            _sectionProvider,
            _selectedCaseBending,
            _loadCaseSelection,
            _popoutWindowService,
            _chart3DSettings,
            _chartTheme,
            _nmmPoints,
            _designCheckRunProvider,
            _telemetryService);

        // Tracking runs after construction because the busy signals come from the built child
        // charts. Any of the three marks the shared Activity busy, which dims both panels: the
        // charts' own in-flight, the moment-curvature chart's in-flight, or the 3D solve.
        Activity.Track(
            analysisCharts,
            analysisCharts.WhenAnyValue(x => x.IsInFlight),
            analysisCharts.MomentCurvatureChart.WhenAnyValue(x => x.IsInFlight),
            // The 3D chart's own solve.
            analysisCharts.MxMyN3DChart.ShowsComputingOverlay);

        // Returned only once tracked, so no caller holds charts that the dim cannot see.
        return analysisCharts;
    }

    /// <summary>Creates a standalone pop-out instance of the 3D N-M-M chart for the 7-axis SectionTab.</summary>
    public MxMyN3DViewModel CreateMxMyN3D()
    {
        // A separate instance from AnalysisCharts.MxMyN3DChart, built without the analysis service
        // or the slice providers.
        var chart = new MxMyN3DViewModel(
            _stateStore,
            _surfaceProvider,
            _sectionProvider,
            _selectedCaseBending,
            _loadCaseSelection,
            _popoutWindowService,
            _chart3DSettings,
            _chartTheme,
            _nmmPoints,
            _designCheckRunProvider);
        // Only the computing overlay is tracked for this chart. Registering it with the same
        // Activity lets the pop-out's solve dim the window's panels as well.
        Activity.Track(chart, chart.ShowsComputingOverlay); // the factory does not dispose it
        return chart;
    }
}
