/*
 * Drives the three 2-D interaction charts (Mx-N, My-N, Mx-My) and owns the 3D and moment-curvature
 * view models shown behind the tab index. Each chart is an ObservableCollection of series built
 * once in the constructor at fixed slots (curve 0, safe/warning/failing 1-3, selected 4, hovered
 * 5, ray legs 6/7, capacity point 8, governing 9, SLS context 10), and every later step rewrites
 * those slots in place. With no load case selected, zero-slice curves fill slot 0 and markers are
 * bucketed from the NMM points; with a ULS case selected, the load-case slice replaces them and is
 * cached so threshold, grouping or run changes re-bucket without a recompute. Provider results are
 * moved to the main-thread scheduler before they touch any series, and Dispose tears every
 * pipeline down through one CompositeDisposable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Linq;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.WPF.Charts;
using SkiaSharp;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.Theming;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.Core.Services.Bending;
using ZalroNo.Telemetry;
using ZalroNo.UI;

namespace ZalroNo.Section.WPF.ViewModels.Visualization;

/// <summary>
/// Reactive view model for the interaction diagrams, using ReactiveUI.
/// </summary>
public partial class AnalysisChartsViewModel : ReactiveObject, IDisposable, INotifyDisposed
{
    /// <summary>
    /// Read both as streams (State, UiState, ProjectReplaced) and as snapshots (CurrentState,
    /// CurrentUiState) at paint time.
    /// </summary>
    private readonly StateStore _stateStore;
    private readonly IInteractionSurfaceProvider _surfaceProvider;
    private readonly IZeroSliceProvider _zeroSliceProvider;
    private readonly ILoadCaseSliceProvider _loadCaseSliceProvider;
    private readonly IPopoutWindowService _popoutWindowService;
    /// <summary>
    /// Every pipeline built in the constructor, plus the Picker, is added here, so a single Dispose
    /// call unhooks all of them.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();
    private readonly IChart3DSettingsService _chart3DSettings;
    private readonly ISectionChartTheme _chartTheme;
    private readonly IConcreteSectionProvider _sectionProvider;
    private readonly IDesignCheckRunProvider _designCheckRunProvider;
    private readonly INMMPointProvider _nmmPoints;
    /// <summary>
    /// Pushed by OnUtilizationThresholdsChanged; the constructor's subscription re-buckets on the
    /// main thread, using the zero-slice points or the cached slice.
    /// </summary>
    private readonly Subject<Unit> _thresholdsChangedSubject = new();
    
    /// <summary>
    /// Fires on a utilisation threshold change. The plotted load-case points are re-coloured from the
    /// retained surface/slice on the main thread — no recompute.
    /// </summary>
    internal System.IObservable<Unit> ThresholdsChangedNotifications => _thresholdsChangedSubject.AsObservable();

    /// <summary>Fires when a zero-slice compute settles with its capacity curves.</summary>
    internal System.IObservable<Unit> ZeroSliceCurvesReadyNotifications => _zeroSliceCurvesReady.AsObservable();

    // Retained so a threshold change re-colours the points WITHOUT a recompute. The slice is the active load case's; the surface is re-fetched at paint time.
    private volatile bool _disposed;
    /// <summary>
    /// Last successful slice for the selected case; set to null by a failed slice so that later
    /// re-buckets and control-point draws cannot reuse stale data.
    /// </summary>
    private LoadCaseSlice? _cachedSlice;
    /// <summary>
    /// The three zero-slice point lists are set together on a successful settle and nulled together
    /// on a failure; PlaceZeroSliceMarkers returns early unless all three are present.
    /// </summary>
    private List<ObservablePoint>? _zeroSliceMxnPoints;
    private List<ObservablePoint>? _zeroSliceMynPoints;
    private List<ObservablePoint>? _zeroSliceMxmyPoints;
    
    // Fires (a Unit tick, drawing only) when a zero-slice compute settles with its capacity curves, so the
    // zero-slice marker placement re-runs on what it reads.
    private readonly Subject<Unit> _zeroSliceCurvesReady = new();
    /// <summary>
    /// Last settled zero-slice curves; feeds the control-point layer and the once-cracked outline
    /// and splits plain from cracked markers.
    /// </summary>
    private InteractionCurves? _zeroSliceCurves;
    
    // Shared paints for axis chrome, assigned once per axis at construction. Updated
    // in-place on theme change to avoid per-frame paint object reallocation.
    private readonly SolidColorPaint _axisNamePaint;
    private readonly SolidColorPaint _axisLabelPaint;
    /// <summary>
    /// Shared by the safe/warning/failing slots and the SLS context markers on all three charts;
    /// RepaintLoadCaseMarkers rewrites its colour with the dimming alpha applied.
    /// </summary>
    private readonly SolidColorPaint _loadCaseStrokePaint;
    /// <summary>
    /// Rings the selected (4) and hovered (5) slots on every chart; only its colour is changed on a
    /// theme change.
    /// </summary>
    private readonly SolidColorPaint _selectedStrokePaint;
    
    // ── Reactive Properties ──
    
    [Reactive]
    private int _selectedTabIndex;

    /// <summary>
    /// Gates both the control-point markers and the envelope branch highlight; a toggle re-runs
    /// both through the constructor's WhenAnyValue subscription.
    /// </summary>
    [Reactive]
    private bool _isAnnotationsVisible;

    /// <summary>
    /// Overlay layers; each is appended into the three series collections once in the constructor
    /// and later repainted or reapplied in place.
    /// </summary>
    private readonly ControlPointMarkerLayer _controlPointMarkers;
    private readonly CapacityPlaneLayer _capacityPlanes;
    private readonly CrackedOutlineLayer _crackedOutline;

    /// <summary>Which series index holds the capacity point marker on a Mx-N / My-N / Mx-My chart.</summary>
    public const int CapacityPointSeriesIndex = 8;

    /// <summary>
    /// Set true when a slice or zero-slice compute starts and false when it settles; merged with
    /// the section's own in-flight flag into IsInFlight.
    /// </summary>
    [Reactive]
    private bool _isComputing;

    /// <summary>
    /// True while the section or a chart compute is in flight.
    /// </summary>
    [Reactive]
    private bool _isInFlight;
    /// <summary>
    /// 64 of the byte range 0-255, about a quarter opacity, applied to the load-case stroke and
    /// fills while the picker is inspecting.
    /// </summary>
    private const byte OtherCasesDimmedAlpha = 64;
    /// <summary>
    /// Mirrors Picker.IsInspecting and is read by RepaintLoadCaseMarkers to choose the alpha.
    /// </summary>
    private bool _otherCasesDimmed;

    /// <summary>
    /// Cycles "Computing." to "Computing..." every 400 ms while IsInFlight holds, and reads "Ready"
    /// otherwise.
    /// </summary>
    [Reactive]
    private string _statusMessage;

    /// <summary>
    /// Throttled by 100 ms from the state; when false on a non-slab member, tabs 3 and 4 are
    /// hidden, and a zero-slice in-flight tick does not raise IsComputing.
    /// </summary>
    [Reactive]
    private bool _hasCapacityReinforcement;
    /// <summary>The error message of a settled section or curve compute, if any.</summary>
    [Reactive]
    private string _sectionError;
    /// <summary>The empty state for the MxN / MyN tabs. Driven by `WhenAnyValue(HasCapacityReinforcement,
    /// SectionError)` projected through `InteractionChartEmptyState.For`.</summary>
    [Reactive]
    private InteractionChartEmptyState _emptyState;
    /// <summary>The settled Mx-My notice about capped axial capacity, kept beside
    /// <c>SectionError</c> rather than folded into it. <see langword="null"/> while no cap applies.</summary>
    [Reactive]
    private string? _mxMyAxialCapacityMessage;
    /// <summary>The empty state for the Mx-My tab — <c>SectionError</c> folded together with
    /// <c>MxMyAxialCapacityMessage</c> through <c>InteractionChartEmptyState.ForMxMy</c>.</summary>
    [Reactive]
    private InteractionChartEmptyState _mxMyEmptyState;

    /// <summary>
    /// A slab hides tabs 1 to 4, so only Mx-N stays reachable.
    /// </summary>
    [Reactive]
    private bool _isSlab;

    /// <summary>
    /// Projected from the ULS combinations only; MxOnly hides tabs 1 and 2, MyOnly hides tabs 0 and
    /// 2.
    /// </summary>
    [Reactive]
    private Core.Projections.InteractionDiagramSet _interactionDiagramSet;

    /// <summary>
    /// True when the combination list, SLS cases included, has any entry.
    /// </summary>
    [ObservableAsProperty]
    private bool _hasLoadCases;

    /// <summary>
    /// Null both with no selection and with an SLS selection; null switches every handler into
    /// zero-slice mode.
    /// </summary>
    [ObservableAsProperty]
    private LoadCombinationState? _selectedLoadCase;
    
    /// <summary>
    /// The three slice captions are written only by CaptionSlices and become an empty string when
    /// their value is null.
    /// </summary>
    [Reactive]
    private string _mxNSliceInfo;
    [Reactive]
    private string _myNSliceInfo;
    [Reactive]
    private string _mxMySliceInfo;
    /// <summary>
    /// The four tab headers are assigned only in RefreshAxisLabels, which runs on
    /// AxisLabels.LabelsChanged.
    /// </summary>
    [Reactive]
    private string _mhNTabHeader;
    [Reactive]
    private string _mvNTabHeader;
    [Reactive]
    private string _mhMvTabHeader;
    [Reactive]
    private string _mhMvNTabHeader;
    /// <summary>
    /// Each contour label shows the value at which the other axis was sliced; Reformat re-renders
    /// it on a culture change.
    /// </summary>
    private readonly SliceContourLabel _mxNContourLabel;
    private readonly SliceContourLabel _myNContourLabel;

    /// <summary>
    /// Result of CaseContextAnnotationSeries.Apply, recomputed on each ApplyCaseContextAnnotations.
    /// </summary>
    [Reactive]
    private CaseContextAnnotations? _caseContext;
    /// <summary>Captions for the three slice sub-headers, refreshed together on a
    /// culture flip so the two per-case captioning paths cannot drift.</summary>
    private sealed record SliceCaptions(double? My_kNm, double? Mx_kNm, double? N_kN)
    {
        /// <summary>
        /// All three captions null, so CaptionSlices writes an empty string to every sub-header.
        /// </summary>
        public static SliceCaptions None { get; } = new(null, null, null);
    }
    /// <summary>
    /// Last captions applied; RefreshAxisLabels replays them in the new language, and a failed zero
    /// slice keeps My and Mx while clearing only N.
    /// </summary>
    private SliceCaptions _sliceCaptions = SliceCaptions.None;


    /// <summary>
    /// The load-grouping picker shared by the charts.
    /// </summary>
    public LoadGroupingPickerViewModel Picker { get; }

    /// <summary>
    /// Both child view models are built in the constructor and disposed in Dispose after the
    /// subscriptions.
    /// </summary>
    public MxMyN3DViewModel MxMyN3DChart { get; }
    public MomentCurvatureViewModel MomentCurvatureChart { get; }

    /// <summary>
    /// Series slots are positional: every method indexes into these collections, so the order of
    /// the constructor's append calls fixes their meaning.
    /// </summary>
    public ObservableCollection<ISeries> MxNSeries { get; }
    public ObservableCollection<ISeries> MyNSeries { get; }
    public ObservableCollection<ISeries> MxMySeries { get; }

    /// <summary>
    /// Only element 0 of each axis array is read or written by this class; the Mx-N and My-N Y axes
    /// are inverted.
    /// </summary>
    public MathAxis[] MxNXAxes { get; }
    public MathAxis[] MxNYAxes { get; }
    public MathAxis[] MyNXAxes { get; }
    public MathAxis[] MyNYAxes { get; }
    public MathAxis[] MxMyXAxes { get; }
    public MathAxis[] MxMyYAxes { get; }
    private readonly SliceContourLabel _mxMyContourLabel;

    /// <summary>
    /// Used as an absolute tolerance per coordinate in UpdateCapacityPoint and as a squared-length
    /// tolerance for the reach leg; for example a reach of 0.0005 has squared length 2.5e-7, below
    /// 1e-6, so it is not drawn.
    /// </summary>
    private const double RayDegenerateProjectionEpsilon = 1e-6;

    /// <summary>Which series index holds the hovered-branch indicator on a Mx-N / My-N / Mx-My chart.</summary>
    public const int HoveredSeriesIndex = 5;

    /// <summary>Which series index holds the SLS context markers, appended after the ray pair.</summary>
    public const int SlsContextSeriesIndex = 10;

    // Series roles, left to right: 0 curve, 1-3 safe/warning/failing, 4 selected, 5 hovered,
    // 6/7 ray legs, 8 capacity X, 9 governing, 10 the SLS context markers.
    internal static SKColor SafeGreen => UtilizationPalette.Safe.AsSkColor();
    /// <summary>
    /// Palette colours are converted on each access rather than cached.
    /// </summary>
    internal static SKColor WarningAmber => UtilizationPalette.Warning.AsSkColor();
    internal static SKColor FailingRed => UtilizationPalette.Failure.AsSkColor();
    internal static SKColor SlsContextGrey => UtilizationPalette.Neutral.AsSkColor();

    /// <summary>
    /// Raised once from Dispose, before the disposed flag is set and before the subscriptions are
    /// torn down.
    /// </summary>
    public event EventHandler? Disposed;

    /// <summary>
    /// Names used only in telemetry; the indices match the tab order that the hidden-tab logic uses
    /// (3 is the viewer tab, 4 moment-curvature).
    /// </summary>
    private static string DiagramTabName(int index) => index switch
    {
        0 => "Mx-N",
        1 => "My-N",
        2 => "Mx-My",
        3 => "3D",
        4 => "M-kappa",
        _ => $"Unknown({index})",
    };

    /// <summary>
    /// Step order matters: series and axes are built and decorated before any pipeline writes to
    /// them, and the 3D view model exists before OnThemeChanged reads its ray.
    /// </summary>
    public AnalysisChartsViewModel(
        StateStore stateStore,
        ISectionAnalysisService analysisService,
        IInteractionSurfaceProvider surfaceProvider,
        IZeroSliceProvider zeroSliceProvider,
        ILoadCaseSliceProvider loadCaseSliceProvider,
        IConcreteSectionProvider sectionProvider,
        ISelectedCaseBendingProvider selectedCaseBending,
        ILoadCaseSelectionService loadCaseSelection,
        IPopoutWindowService popoutWindowService,
        IChart3DSettingsService chart3DSettings,
        ISectionChartTheme chartTheme,
        INMMPointProvider nmmPoints,
        IDesignCheckRunProvider designCheckRunProvider,
        ITelemetryService telemetryService)
    {
        _stateStore = stateStore;
        _surfaceProvider = surfaceProvider;
        _zeroSliceProvider = zeroSliceProvider;
        _loadCaseSliceProvider = loadCaseSliceProvider;
        _sectionProvider = sectionProvider;
        _popoutWindowService = popoutWindowService;
        _chart3DSettings = chart3DSettings;
        _chartTheme = chartTheme;
        _designCheckRunProvider = designCheckRunProvider;
        _nmmPoints = nmmPoints;

        // Skip(1) drops the initial tab value so only user tab changes are tracked, and
        // DistinctUntilChanged drops repeated reports of the same tab.
        this.WhenAnyValue(x => x.SelectedTabIndex)
            .Skip(1)
            .DistinctUntilChanged()
            .Subscribe(i => telemetryService.TrackFeatureUsage(
                "Navigation.TabChanged",
                new Dictionary<string, string> { ["Group"] = "InteractionDiagram", ["Tab"] = DiagramTabName(i) }))
            .DisposeWith(_subscriptions);

        // These paint objects are created once; OnThemeChanged changes only their colours, so the
        // axes holding them pick up a new theme without being reassigned.
        _axisNamePaint = chartTheme.CreateAxisNamePaint();
        _axisLabelPaint = chartTheme.CreateAxisLabelPaint();
        _loadCaseStrokePaint = new SolidColorPaint(SectionChartTheme.TertiaryInk(chartTheme.IsDarkTheme)) { StrokeThickness = 1f };
        _selectedStrokePaint = new SolidColorPaint(SectionChartTheme.PrimaryInk(chartTheme.IsDarkTheme)) { StrokeThickness = 1f };

        // The factory builds the base series of each chart; the appends below add the later slots
        // in order.
        var seriesFactory = new InteractionChartSeriesFactory(chartTheme);
        MxNSeries = seriesFactory.Interaction(AxisLabels.MhN_Series);
        MyNSeries = seriesFactory.Interaction(AxisLabels.MvN_Series);
        MxMySeries = seriesFactory.Interaction(AxisLabels.MhMv_Series);
        MxNXAxes = seriesFactory.Axes(AxisLabels.MomentH_Math_kNm);
        MxNYAxes = seriesFactory.Axes(AxisLabels.Axial_Math_kN);
        MyNXAxes = seriesFactory.Axes(AxisLabels.MomentV_Math_kNm);
        MyNYAxes = seriesFactory.Axes(AxisLabels.Axial_Math_kN);
        MxMyXAxes = seriesFactory.Axes(AxisLabels.MomentH_Math_kNm);
        MxMyYAxes = seriesFactory.Axes(AxisLabels.MomentV_Math_kNm);

        // Denser labels on the axial axes and sparse ticks on the Mx-My vertical axis; these are
        // set once and never changed.
        foreach (var axis in MxNYAxes.Concat(MyNYAxes))
            axis.LabelsDensity = 1.5f;
        foreach (var axis in MxMyYAxes)
            axis.UseSparseTicks();
        // Axial values run downward on the Mx-N and My-N charts; the contour labels below receive
        // this flag so their placement matches.
        MxNYAxes[0].IsInverted = true;
        MyNYAxes[0].IsInverted = true;

        // StartWith seeds the current section state so IsInFlight has a value before the section
        // stream emits; the combined flag is true while either the section or a chart compute is
        // in flight.
        _sectionProvider.Section
            .Select(c => c.InFlight)
            .StartWith(_sectionProvider.CurrentSection.InFlight)
            .CombineInFlight(this.WhenAnyValue(x => x.IsComputing))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(v => IsInFlight = v)
            .DisposeWith(_subscriptions);

        // CombineLatest waits for every source once, so the zero-slice and surface inputs are
        // seeded; the surface counts as failed only when it has settled with an error, and
        // InteractionChartEmptyState.Cause turns the four inputs into the message.
        Observable.CombineLatest(
                _sectionProvider.Section.Select(c => c.Error),
                _zeroSliceProvider.Curves.Select(c => c.Error).StartWith((string?)null),
                this.WhenAnyValue(x => x.SelectedLoadCase).Select(lc => lc is not null),
                _surfaceProvider.Surface.Select(c => c is not null && !c.InFlight && c.Error is not null).StartWith(false),
                InteractionChartEmptyState.Cause)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(error => SectionError = error)
            .DisposeWith(_subscriptions);

        // Assigning the shared paints to every axis is what lets OnThemeChanged recolour all six
        // axis arrays through two paint objects.
        AssignSharedPaintsToAxes(MxNXAxes);
        AssignSharedPaintsToAxes(MxNYAxes);
        AssignSharedPaintsToAxes(MyNXAxes);
        AssignSharedPaintsToAxes(MyNYAxes);
        AssignSharedPaintsToAxes(MxMyXAxes);
        AssignSharedPaintsToAxes(MxMyYAxes);
        // Runs before the appends because it only needs slots 1 to 5, which the factory already
        // created.
        AssignStrokesToLoadCaseSeries(MxNSeries);
        AssignStrokesToLoadCaseSeries(MyNSeries);
        AssignStrokesToLoadCaseSeries(MxMySeries);

        // Ray legs and capacity point, then governing, then SLS context: this order yields slots
        // 6/7, 8, 9 and 10, which the rest of the class reads by index.
        InteractionMarkerSeries.AppendRay(MxNSeries, chartTheme);
        InteractionMarkerSeries.AppendRay(MyNSeries, chartTheme);
        InteractionMarkerSeries.AppendRay(MxMySeries, chartTheme);
        InteractionMarkerSeries.AppendGoverning(MxNSeries);
        InteractionMarkerSeries.AppendGoverning(MyNSeries);
        InteractionMarkerSeries.AppendGoverning(MxMySeries);
        InteractionMarkerSeries.AppendSlsContext(MxNSeries, _loadCaseStrokePaint);
        InteractionMarkerSeries.AppendSlsContext(MyNSeries, _loadCaseStrokePaint);
        InteractionMarkerSeries.AppendSlsContext(MxMySeries, _loadCaseStrokePaint);
        // Branch, annotation and hover series go after slot 10, so they do not disturb the fixed
        // indices.
        EnvelopeBranchSeries.Append(new[] { MxNSeries, MyNSeries, MxMySeries });
        CaseContextAnnotationSeries.Append(MxNSeries, chartTheme);
        CaseContextAnnotationSeries.Append(MyNSeries, chartTheme);
        EnvelopeHoverSeries.Append(new[] { MxNSeries, MyNSeries, MxMySeries });

        // Overlay layers are appended after all indexed slots; each layer keeps its own reference
        // to what it added.
        _capacityPlanes = new CapacityPlaneLayer();
        _capacityPlanes.Append(MxNSeries, MyNSeries, MxMySeries);
        _crackedOutline = new CrackedOutlineLayer();
        _crackedOutline.Append(MxNSeries, MyNSeries, MxMySeries);
        _controlPointMarkers = new ControlPointMarkerLayer(chartTheme);
        _controlPointMarkers.Append(MxNSeries);
        _controlPointMarkers.Append(MyNSeries);
        _controlPointMarkers.Append(MxMySeries);

        // The contour labels are appended last; the Mx-My label gets false because neither of its
        // axes is inverted.
        _mxNContourLabel = new SliceContourLabel(chartTheme, AxisLabels.FormatContourMv_Math, MxNYAxes[0].IsInverted);
        MxNSeries.Add(_mxNContourLabel.Series);
        _myNContourLabel = new SliceContourLabel(chartTheme, AxisLabels.FormatContourMh_Math, MyNYAxes[0].IsInverted);
        MyNSeries.Add(_myNContourLabel.Series);
        _mxMyContourLabel = new SliceContourLabel(chartTheme, AxisLabels.FormatContourN_Math, false);
        MxMySeries.Add(_mxMyContourLabel.Series);

        // Combos carries every combination; capacityCombos filters out SLS for the diagram set and
        // for surface demand.
        var combos = loadCaseSelection.Combos;
        // Only the ULS combinations have a capacity to draw.
        var capacityCombos = combos.Select(list =>
            (IReadOnlyList<LoadCombinationState>)list.Where(c => !c.LimitState.IsSls()).ToList());

        // Added to _subscriptions so the picker is disposed with the pipelines.
        Picker = new LoadGroupingPickerViewModel(stateStore, designCheckRunProvider, selectedCaseBending);
        _subscriptions.Add(Picker);

        // While the picker inspects a grouping, every other case's markers fade to
        // OtherCasesDimmedAlpha; leaving inspection restores full alpha.
        Picker.WhenAnyValue(x => x.IsInspecting)
            .Subscribe(inspecting =>
            {
                _otherCasesDimmed = inspecting;
                RepaintLoadCaseMarkers();
            })
            .DisposeWith(_subscriptions);

        // An SLS case selection reads as no selection on these charts.
        _selectedLoadCaseHelper = loadCaseSelection.SelectedLoadCase
            .Select(lc => lc is null || !lc.LimitState.IsSls() ? lc : null)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.SelectedLoadCase);

        // DistinctUntilChanged keeps list refreshes that do not flip emptiness from raising a
        // change.
        _hasLoadCasesHelper = combos
            .Select(list => list.Count > 0)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.HasLoadCases);

        // The 3D model shares the same providers and selection, so its ray and capacity point
        // describe the same case the 2-D charts show.
        MxMyN3DChart = new MxMyN3DViewModel(stateStore, surfaceProvider, sectionProvider, selectedCaseBending, loadCaseSelection,
            popoutWindowService, chart3DSettings, chartTheme, nmmPoints, designCheckRunProvider);
        MomentCurvatureChart = new MomentCurvatureViewModel(analysisService, sectionProvider, loadCaseSelection, chartTheme);

        // Tab 3 is the 3D viewer.
        var isViewerTab = this.WhenAnyValue(x => x.SelectedTabIndex)
            .Select(i => i == 3)
            .DistinctUntilChanged();

        // The surface is demanded while the viewer tab is shown; the returned handle is disposed
        // with the view model.
        _surfaceProvider.RequestDemandWhile(isViewerTab, "AnalysisCharts")
            .DisposeWith(_subscriptions);

        // The surface is also demanded in zero-slice mode when at least one ULS combination
        // exists, because PlaceZeroSliceMarkers judges plain points against it.
        _surfaceProvider.RequestDemandWhile(
                this.WhenAnyValue(x => x.SelectedLoadCase)
                    .CombineLatest(capacityCombos, (selected, capacity) => selected is null && capacity.Count > 0)
                    .DistinctUntilChanged(),
                "AnalysisCharts.ZeroSliceUtilization")
            .DisposeWith(_subscriptions);

        // Tells the 3D model whether its viewer is on screen.
        isViewerTab
            .Subscribe(MxMyN3DChart.SetViewerVisible)
            .DisposeWith(_subscriptions);

        // A change to either the ray or the capacity point repaints all three charts' ray legs and
        // capacity markers.
        MxMyN3DChart.WhenAnyValue(x => x.CurrentRay, x => x.CapacityPoint)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => ApplyRayToCharts(MxMyN3DChart.CurrentRay))
            .DisposeWith(_subscriptions);

        // Skip(1) ignores the initial value; hiding the ray clears the legs and the capacity point
        // on all three charts.
        MxMyN3DChart.WhenAnyValue(x => x.IsRayVisible)
            .Skip(1)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(visible =>
            {
                if (visible)
                {
                    ApplyRayToCharts(MxMyN3DChart.CurrentRay);
                    return;
                }
                ClearRaySeries(MxNSeries);
                ClearRaySeries(MyNSeries);
                ClearRaySeries(MxMySeries);
            })
            .DisposeWith(_subscriptions);

        // Six triggers can fire together on one edit; the 16 ms throttle, about one frame at 60
        // Hz, lets only the last of a burst reach ApplyCaseContextAnnotations.
        Observable.Merge(
                this.WhenAnyValue(x => x.SelectedLoadCase).Select(_ => Unit.Default),
                MxMyN3DChart.WhenAnyValue(x => x.IsRayVisible).Select(_ => Unit.Default),
                nmmPoints.Points.Select(_ => Unit.Default),
                _sectionProvider.Section.Where(c => !c.InFlight).Select(_ => Unit.Default),
                _stateStore.State
                    .Select(s => (s.MemberType, s.DesignCheckSettings.MinimumEccentricityMode, s.DesignCode))
                    .DistinctUntilChanged()
                    .Select(_ => Unit.Default),
                _zeroSliceCurvesReady)
            .Throttle(TimeSpan.FromMilliseconds(16))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => ApplyCaseContextAnnotations())
            .DisposeWith(_subscriptions);

        // DistinctUntilChanged runs before Throttle, so only real flips wait out the 100 ms quiet
        // period.
        _stateStore.State
            .Select(s => s.HasCapacityReinforcement())
            .DistinctUntilChanged()
            .Throttle(TimeSpan.FromMilliseconds(100))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(has => HasCapacityReinforcement = has)
            .DisposeWith(_subscriptions);

        // Both empty states are recomputed whenever reinforcement, section error or axial cap
        // notice changes; Mx-My also folds in the cap notice.
        this.WhenAnyValue(x => x.HasCapacityReinforcement, x => x.SectionError, x => x.MxMyAxialCapacityMessage)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(t =>
            {
                EmptyState = InteractionChartEmptyState.For(t.Item1, t.Item2);
                MxMyEmptyState = InteractionChartEmptyState.ForMxMy(t.Item1, t.Item2, t.Item3);
            })
            .DisposeWith(_subscriptions);

        // Only distinct values reach IsSlab, on the main thread.
        _stateStore.State
            .Select(s => s.IsSlab)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(isSlab => IsSlab = isSlab)
            .DisposeWith(_subscriptions);

        // Replacing the project refits all three charts so that no zoom from the previous project
        // remains.
        _stateStore.ProjectReplaced
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ =>
            {
                ResetMxNZoom();
                ResetMyNZoom();
                ResetMxMyZoom();
            })
            .DisposeWith(_subscriptions);

        // The diagram set is derived from ULS combinations only, so SLS cases never change which
        // tabs exist.
        capacityCombos
            .Select(list => InteractionDiagramSetProjection.Compute(list))
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(set => InteractionDiagramSet = set)
            .DisposeWith(_subscriptions);

        // Move off a tab that the current member type / diagram set hides.
        this.WhenAnyValue(x => x.IsSlab, x => x.InteractionDiagramSet, x => x.HasCapacityReinforcement)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(t =>
            {
                // Worked cases: slab hides [1,2,3,4]; MxOnly hides [1,2]; MyOnly hides [0,2]; any
                // other set hides none.
                var (isSlab, diagramSet, hasCapacity) = t;
                int[] hiddenByKind = isSlab
                    ? new[] { 1, 2, 3, 4 }
                    : diagramSet switch
                    {
                        InteractionDiagramSet.MxOnly => new[] { 1, 2 },
                        InteractionDiagramSet.MyOnly => new[] { 0, 2 },
                        _ => Array.Empty<int>(),
                    };
                // Without capacity reinforcement on a non-slab member, tabs 3 and 4 are also
                // hidden; for example MyOnly becomes [0,2,3,4] and a selected tab 3 jumps to 1.
                // Every combination leaves tab 0 or tab 1 visible, so First always finds one.
                int[] hiddenTabIndices = isSlab || hasCapacity ? hiddenByKind : [.. hiddenByKind, 3, 4];
                if (hiddenTabIndices.Contains(SelectedTabIndex))
                    SelectedTabIndex = Enumerable.Range(0, 5).First(i => !hiddenTabIndices.Contains(i));
            })
            .DisposeWith(_subscriptions);

        // Each slice state, in flight or settled, is applied on the main thread.
        _loadCaseSliceProvider.Slice
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(ApplySlicedResult)
            .DisposeWith(_subscriptions);

        // The slice is demanded only while a ULS case is selected.
        _loadCaseSliceProvider.RequestDemandWhile(
                this.WhenAnyValue(x => x.SelectedLoadCase).Select(lc => lc is not null).DistinctUntilChanged(),
                "AnalysisCharts.Sliced")
            .DisposeWith(_subscriptions);

        // Switch drops the running interval once IsInFlight turns false; StartWith shows
        // "Computing." at once, then ticks 0,1,2,3 at 400 ms give one, two, three and one dots.
        this.WhenAnyValue(x => x.IsInFlight)
            .Select(inFlight => inFlight
                ? Observable.Interval(TimeSpan.FromMilliseconds(400))
                    .Select(i => "Computing" + new string('.', (int)(i % 3) + 1))
                    .StartWith("Computing.")
                : Observable.Return("Ready"))
            .Switch()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(msg => StatusMessage = msg)
            .DisposeWith(_subscriptions);

        // The NMM points stream, also read synchronously through CurrentPoints during placement.
        var points = nmmPoints.Points;

        // Zero-slice curves are demanded only in no-selection mode, the exact complement of the
        // slice demand above.
        _zeroSliceProvider.RequestDemandWhile(
                this.WhenAnyValue(x => x.SelectedLoadCase).Select(lc => lc is null).DistinctUntilChanged(),
                "AnalysisCharts.ZeroSlice")
            .DisposeWith(_subscriptions);

        // Zero-slice states are applied on the main thread; ApplyZeroSliceCurves ignores them
        // while a case is selected.
        _zeroSliceProvider.Curves
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(ApplyZeroSliceCurves)
            .DisposeWith(_subscriptions);

        // Points, settled curves and settled surfaces are coalesced over 50 ms; the Where runs
        // after ObserveOn so it reads selection and cached points on the main thread.
        Observable.Merge(
                points.Select(_ => Unit.Default),
                _zeroSliceCurvesReady,
                _surfaceProvider.Surface.Where(c => !c.InFlight).Select(_ => Unit.Default))
            .Throttle(TimeSpan.FromMilliseconds(50))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Where(_ => SelectedLoadCase is null && _zeroSliceMxnPoints is not null)
            .Subscribe(_ => PlaceZeroSliceMarkers())
            .DisposeWith(_subscriptions);

        // With no case, the zero-slice markers are re-placed; with a case, the cached slice is
        // re-bucketed; with neither cached, nothing is drawn.
        _thresholdsChangedSubject
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ =>
            {
                if (SelectedLoadCase is null)
                {
                    PlaceZeroSliceMarkers();
                    return;
                }
                if (_cachedSlice is not null)
                    ApplySliceCategorization(BucketSlice(_cachedSlice));
            })
            .DisposeWith(_subscriptions);

        // A grouping change or a new run result re-colours markers from retained data, the same
        // two paths as a threshold change.
        _stateStore.UiState
            .Select(u => u.SelectedLoadGrouping)
            .DistinctUntilChanged()
            .Select(_ => Unit.Default)
            .Merge(_designCheckRunProvider.Results
                .Select(c => c.Answer)
                .Where(r => r is not null)
                .Select(_ => Unit.Default))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ =>
            {
                // Guards the gap between teardown starting and the scheduled callback running.
                if (_disposed) return;
                if (SelectedLoadCase is null)
                {
                    PlaceZeroSliceMarkers();
                    return;
                }
                if (_cachedSlice is not null)
                    ApplySliceCategorization(BucketSlice(_cachedSlice));
            })
            .DisposeWith(_subscriptions);

        // Later theme changes repaint the same objects in place.
        _chartTheme.ThemeChanged
            .Subscribe(_ => OnThemeChanged())
            .DisposeWith(_subscriptions);
        // Called once directly so the initial colours, including the dim alpha, come from the live
        // theme.
        OnThemeChanged();

        // A settings change is treated as a threshold change and routed through the subject.
        _chart3DSettings.Changed
            .Subscribe(_ => OnUtilizationThresholdsChanged())
            .DisposeWith(_subscriptions);

        // A culture flip renames axes, series and headers and redraws the control points, whose
        // labels come from AxisLabels.
        AxisLabels.LabelsChanged
            .Subscribe(_ =>
            {
                RefreshAxisLabels();
                ApplyControlPointMarkers();
            })
            .DisposeWith(_subscriptions);

        // Skip(1) drops the initial combined value; later toggles or selection changes redraw
        // control points and branch styling.
        this.WhenAnyValue(x => x.IsAnnotationsVisible, x => x.SelectedLoadCase, (_, _) => Unit.Default)
            .Skip(1)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ =>
            {
                ApplyControlPointMarkers();
                ApplyBranchStyling();
            })
            .DisposeWith(_subscriptions);

        // Errors thrown by the three pop-out commands are routed to one handler instead of ending
        // the command pipelines.
        ReactiveCommandErrorExtensions.SubscribeCommandErrors(
            _subscriptions,
            new IHandleObservableErrors[] { PopOutMxNCommand, PopOutMyNCommand, PopOutMxMyCommand });
    }
    
    /// <summary>
    /// The envelope branches published for the hover indicators; cleared whenever the curve changes,
    /// so an indicator never outlives the curve it marked.
    /// </summary>
    public EnvelopeHoverCurves EnvelopeHover { get; private set; } = EnvelopeHoverCurves.None;

    /// <summary>
    /// The settled design-check run.
    /// </summary>
    internal DesignCheckRun? SettledRun => _designCheckRunProvider.Current.Answer;

    /// <summary>
    /// Called on every settle, success or failure, so hover indicators never outlive their curve.
    /// </summary>
    private void PublishEnvelopeHover(EnvelopeHoverCurves curves)
    {
        EnvelopeHover = curves;
        EnvelopeHoverSeries.ClearIndicators(MxNSeries, MyNSeries, MxMySeries);
        // The branch styling draws from the hover just published, so a settle carrying a
        // new branch set restyles at once, not merely on the next hover move.
        ApplyBranchStyling();
    }

    /// <summary>
    /// Re-styles the critical-arc traces: every branch traced, the hovered one highlighted.
    /// Keyed off the hover, so an arriving settle lands the highlight on the right branch and a
    /// cleared hover drops it.
    /// </summary>
    private void ApplyBranchStyling()
    {
        // Reached from late callbacks, so it checks disposal before drawing.
        if (_disposed) return;
        EnvelopeBranchSeries.Draw(
            MxNSeries, MyNSeries, MxMySeries,
            IsAnnotationsVisible ? EnvelopeHover : EnvelopeHoverCurves.None);
    }

    /// <summary>
    /// Uses the shared instances rather than copies, so a colour change reaches every axis.
    /// </summary>
    private void AssignSharedPaintsToAxes(MathAxis[] axes)
    {
        foreach (var axis in axes)
        {
            axis.NamePaint = _axisNamePaint;
            axis.LabelsPaint = _axisLabelPaint;
        }
    }

    /// <summary>
    /// Clears bucket slots 1-3, selected 4, governing 9 and SLS 10; the curve, hover and ray slots
    /// stay untouched.
    /// </summary>
    private void ClearLoadCaseMarkers()
    {
        foreach (var series in new[] { MxNSeries, MyNSeries, MxMySeries })
        {
            for (var caseIndex = 1; caseIndex <= 4; caseIndex++) ChartSeriesData.ClearSeriesDataLoadCase(series[caseIndex]);
            ChartSeriesData.ClearSeriesDataLoadCase(series[9]);  // the governing γ
            ChartSeriesData.ClearSeriesDataLoadCase(series[SlsContextSeriesIndex]);
        }
    }
    
    
    /// <summary>Places the load-case markers for the zero slice: plain points are judged against the
    /// interaction surface, cracked points by their own cracked-case ratios.</summary>
    private void PlaceZeroSliceMarkers()
    {
        // Nothing is placed before the first successful zero slice or after a failed one.
        if (_zeroSliceMxnPoints is null || _zeroSliceMynPoints is null || _zeroSliceMxmyPoints is null)
        {
            return;
        }

        // The timer runs to the end of the method.
        using var _ = PerformanceLogger.Time("Charts.PlaceZeroSliceMarkers");

        // Thresholds and points are read once so all three charts bucket against the same values.
        var warning = _chart3DSettings.WarningThreshold;
        var failure = _chart3DSettings.FailureThreshold;
        var nmmPoints = _nmmPoints.CurrentPoints;

        // Without a run there is no grouping cloud and the buckets are built from the points
        // alone.
        var run = _designCheckRunProvider.Current.Ghost;
        var cloud = run is null
            ? null
            : SelectedGroupingCloudProjection.Resolve(run, _stateStore.CurrentUiState, nmmPoints);
        // Points with a once-cracked case are split off and judged by their own ratios; the rest
        // are judged against the surface.
        var (plain, cracked) = CrackedCaseMarkers.Split(
            nmmPoints, _zeroSliceCurves?.OnceCracked, _designCheckRunProvider.Current.Ghost);
        // A zero Z scale goes with a missing surface, and then the plain predicate returns null
        // instead of a ratio.
        var plainCylinder = _surfaceProvider.CurrentSurface.Ghost;
        var plainCylinderZScale = plainCylinder is null ? 0 : UtilizationMath.CalculateZScale(plainCylinder);
        var crackedCases = CrackedCaseMarkers.Cases(_designCheckRunProvider.Current.Ghost);

        // Ratio of one point against the surface using its N, Mx and My values.
        double? PlainPredicateMr1(NMMPoint p) =>
            plainCylinder is null
                ? null
                : UtilizationMath.TryComputeRatio(
                    new ZalroNo.Section.Core.Services.Interaction3DPoint(p.N_kN, p.Mx_kNm, p.My_kNm),
                    plainCylinder, plainCylinderZScale);

        // Uses the cracked case's ratio when the run holds one for this point id; otherwise null.
        double? CrackedPredicateMr1(NMMPoint p) =>
            crackedCases.TryGetValue(p.Id, out var crackedCase) ? crackedCase.Ratio : null;

        (List<LoadCasePoint> SafePlain, List<LoadCasePoint> WarningPlain, List<LoadCasePoint> FailingPlain, List<SlsContextPoint> SlsContextPlain) Markers(
            Func<NMMPoint, (double X, double Y)> at)
        {
            // Builds one chart's buckets from a projection to the chart's two axes.
            var plainBuckets = LoadCaseMarkerBuckets.FromZeroSlice(
                plain, cloud, at, PlainPredicateMr1, warning, failure);
            // With no cracked points the plain buckets are returned unchanged.
            if (cracked.Count == 0) return plainBuckets;
            var crackedBuckets = LoadCaseMarkerBuckets.FromZeroSlice(
                cracked, cloud, at, CrackedPredicateMr1, warning, failure);
            var (safePlain, warningPlain, failingPlain, slsPlain) = plainBuckets;
            var (safeCracked, warningCracked, failingCracked, slsCracked) = crackedBuckets;
            // Plain points come first in every merged bucket, followed by cracked ones.
            return (
                [.. safePlain, .. safeCracked],
                [.. warningPlain, .. warningCracked],
                [.. failingPlain, .. failingCracked],
                [.. slsPlain, .. slsCracked]);
        }

        // Mx-N projects each point to (Mx, N); selected and governing slots are cleared because no
        // case is selected.
        var mxNMarkers = Markers(p => (p.Mx_kNm, p.N_kN));
        ChartSeriesData.UpdateSeriesData(MxNSeries[1], mxNMarkers.SafePlain);
        ChartSeriesData.UpdateSeriesData(MxNSeries[2], mxNMarkers.WarningPlain);
        ChartSeriesData.UpdateSeriesData(MxNSeries[3], mxNMarkers.FailingPlain);
        ChartSeriesData.UpdateSeriesData(MxNSeries[SlsContextSeriesIndex], mxNMarkers.SlsContextPlain);
        ChartSeriesData.ClearSeriesDataLoadCase(MxNSeries[4]);
        ChartSeriesData.ClearSeriesDataLoadCase(MxNSeries[9]);

        // My-N uses (My, N).
        var myNMarkers = Markers(p => (p.My_kNm, p.N_kN));
        ChartSeriesData.UpdateSeriesData(MyNSeries[1], myNMarkers.SafePlain);
        ChartSeriesData.UpdateSeriesData(MyNSeries[2], myNMarkers.WarningPlain);
        ChartSeriesData.UpdateSeriesData(MyNSeries[3], myNMarkers.FailingPlain);
        ChartSeriesData.UpdateSeriesData(MyNSeries[SlsContextSeriesIndex], myNMarkers.SlsContextPlain);
        ChartSeriesData.ClearSeriesDataLoadCase(MyNSeries[4]);
        ChartSeriesData.ClearSeriesDataLoadCase(MyNSeries[9]);

        // Mx-My uses (Mx, My).
        var mxMyMarkers = Markers(p => (p.Mx_kNm, p.My_kNm));
        ChartSeriesData.UpdateSeriesData(MxMySeries[1], mxMyMarkers.SafePlain);
        ChartSeriesData.UpdateSeriesData(MxMySeries[2], mxMyMarkers.WarningPlain);
        ChartSeriesData.UpdateSeriesData(MxMySeries[3], mxMyMarkers.FailingPlain);
        ChartSeriesData.UpdateSeriesData(MxMySeries[SlsContextSeriesIndex], mxMyMarkers.SlsContextPlain);
        ChartSeriesData.ClearSeriesDataLoadCase(MxMySeries[4]);
        ChartSeriesData.ClearSeriesDataLoadCase(MxMySeries[9]);

        // Runs after all three charts are filled so the bounds include the new markers.
        RefitAxes();
    }

    /// <summary>
    /// Handles each slice state: in flight, failed or settled.
    /// </summary>
    private void ApplySlicedResult(Computed<LoadCaseSlice?> c)
    {
        // A late slice arriving after the selection cleared is ignored so it cannot overwrite the
        // zero-slice view.
        if (SelectedLoadCase is null) return;

        // The previous drawing stays on screen while the new slice computes.
        if (c.InFlight)
        {
            IsComputing = true;
            return;
        }

        // On failure the slice provider has already written the log; here we only
        // detach. Leaving the previous capacity curve, readouts and captions in place
        // would put incompatible labels on one pair of axes.
        // Computed.Ghost is non-null only on success.
        if (c.Ghost is null)
        {
            // Failure clears every piece drawn from a slice in one pass, leaving blank charts
            // instead of mixed old and new data.
            ChartSeriesData.ClearSeriesData(MxNSeries[0]);
            ChartSeriesData.ClearSeriesData(MyNSeries[0]);
            ChartSeriesData.ClearSeriesData(MxMySeries[0]);
            ClearLoadCaseMarkers();
            ClearRaySeries(MxNSeries);
            ClearRaySeries(MyNSeries);
            ClearRaySeries(MxMySeries);
            CaptionSlices(SliceCaptions.None);
            MxMyAxialCapacityMessage = null;
            ClearContourLabels();
            _cachedSlice = null;
            _capacityPlanes.Apply(null);
            _crackedOutline.Apply(null);
            PublishEnvelopeHover(EnvelopeHoverCurves.None);
            ApplyControlPointMarkers();
            IsComputing = false;
            return;
        }

        // Cached before drawing so threshold and grouping handlers can re-bucket this exact slice.
        _cachedSlice = c.Ghost;
        ApplySlice(c.Ghost);
        IsComputing = false;
    }

    /// <summary>
    /// Draws — or, when annotations are hidden, clears — the governing control point, fed from the
    /// zero-slice curves or from the selected case's slice. Gated by the annotations toggle.
    /// </summary>
    private void ApplyControlPointMarkers()
    {
        // The zero-slice curves feed the markers with no case, the cached slice with a case, and
        // null clears them when annotations are hidden.
        if (_disposed) return;
        if (SelectedLoadCase is null)
            ControlPointMarkerLayer.Draw(MxNSeries, MyNSeries, MxMySeries,
                IsAnnotationsVisible ? _zeroSliceCurves : null, AxisLabels.Interaction_Axes);
        else
            ControlPointMarkerLayer.Draw(MxNSeries, MyNSeries, MxMySeries,
                IsAnnotationsVisible ? _cachedSlice : null, AxisLabels.Interaction_Axes);
    }

    /// <summary>Captions, curve and contours off ONE slice: the axial slice value is not
    /// captioned when the Mx-My capacity is capped, and the cap notice is shown instead.</summary>
    private void ApplySlice(LoadCaseSlice slice)
    {
        // Publishing first restyles the branches against the new slice before anything else is
        // drawn.
        PublishEnvelopeHover(EnvelopeHoverCurves.From(slice));
        // Both M-N arcs plot moment on X and axial force on Y.
        var mxnPoints = ChartSeriesData.Arcs(slice.MxN, point => point.M_kNm, point => point.N_kN);
        var myNPoints = ChartSeriesData.Arcs(slice.MyN, point => point.M_kNm, point => point.N_kN);
        ChartSeriesData.UpdateSeriesData(MxNSeries[0], mxnPoints);
        ChartSeriesData.UpdateSeriesData(MyNSeries[0], myNPoints);

        var mxMyPoints = ChartSeriesData.Arcs(slice.MxMy, point => point.Mx_kNm, point => point.My_kNm);
        ChartSeriesData.UpdateSeriesData(MxMySeries[0], mxMyPoints);

        // Refit runs before the contour labels are placed.
        RefitAxes();
        _mxNContourLabel.Set(mxnPoints, slice.SliceMy_kNm);
        _myNContourLabel.Set(myNPoints, slice.SliceMx_kNm);
        // Set before the captions so the Mx-My empty state and the N caption agree.
        MxMyAxialCapacityMessage = slice.MxMyAxialCapacityMessage;
        // N_kN is captioned only when no axial cap applies; otherwise the notice stands beside the chart.
        CaptionSlices(new SliceCaptions(
            slice.SliceMy_kNm, slice.SliceMx_kNm,
            slice.MxMyAxialCapacityMessage is null ? slice.SliceN_kN : null));
        // With an axial cap the Mx-My contour gets no value, matching the missing caption.
        _mxMyContourLabel.Set(mxMyPoints, slice.MxMyAxialCapacityMessage is null ? slice.SliceN_kN : null);
        // Planes and cracked outline follow the same slice; a slice without a cracked outline
        // passes null through.
        _capacityPlanes.Apply(slice);
        _crackedOutline.Apply(slice.OnceCracked);
        // Markers are bucketed after the curves, then control points and case context are
        // refreshed against the same slice.
        ApplySliceCategorization(BucketSlice(slice));
        ApplyControlPointMarkers();
        ApplyCaseContextAnnotations();
    }

    /// <summary>Buckets one slice's load-case points by ratio, after re-judging them against the
    /// settled cracked cases — never a recompute.</summary>
    private SliceCategorizedData BucketSlice(LoadCaseSlice slice)
    {
        // Rejudges with the current run first, so a run that settled after the slice still sets
        // the cracked ratios.
        slice = CrackedCaseMarkers.Rejudge(slice, _designCheckRunProvider.Current.Ghost);
        var run = _designCheckRunProvider.Current.Ghost;
        var cloud = run is null
            ? null
            : Core.Projections.SubCombinationCloudSliceProjection.Resolve(run, _stateStore.CurrentUiState, slice);
        // Thresholds are read at call time, which is why a threshold change only needs this call
        // to re-colour.
        return LoadCaseMarkerBuckets.FromSlice(
            slice, cloud, _chart3DSettings.WarningThreshold, _chart3DSettings.FailureThreshold);
    }

    private void ApplySliceCategorization(SliceCategorizedData data)
    {
        // A null SelectedColor (missing ratio for the now-selected case) leaves the
        // previous highlight colour in place rather than blanking the highlight.
        if (data.SelectedColor is { } selectedColor)
        {
            // The same fill is applied to all three charts so the selected case reads alike
            // everywhere.
            ChartSeriesData.UpdateSelectedSeriesFill(MxNSeries[4], selectedColor);
            ChartSeriesData.UpdateSelectedSeriesFill(MyNSeries[4], selectedColor);
            ChartSeriesData.UpdateSelectedSeriesFill(MxMySeries[4], selectedColor);
        }

        // Each chart gets its safe, warning, failing, selected, governing and SLS context lists in
        // slot order.
        ChartSeriesData.UpdateSeriesData(MxNSeries[1], data.MxN.Safe);
        ChartSeriesData.UpdateSeriesData(MxNSeries[2], data.MxN.Warning);
        ChartSeriesData.UpdateSeriesData(MxNSeries[3], data.MxN.Failing);
        ChartSeriesData.UpdateSeriesData(MxNSeries[4], data.MxN.Selected);
        ChartSeriesData.UpdateSeriesData(MxNSeries[9], data.MxN.Governing);
        ChartSeriesData.UpdateSeriesData(MxNSeries[SlsContextSeriesIndex], data.MxN.SlsContext);

        ChartSeriesData.UpdateSeriesData(MyNSeries[1], data.MyN.Safe);
        ChartSeriesData.UpdateSeriesData(MyNSeries[2], data.MyN.Warning);
        ChartSeriesData.UpdateSeriesData(MyNSeries[3], data.MyN.Failing);
        ChartSeriesData.UpdateSeriesData(MyNSeries[4], data.MyN.Selected);
        ChartSeriesData.UpdateSeriesData(MyNSeries[9], data.MyN.Governing);
        ChartSeriesData.UpdateSeriesData(MyNSeries[SlsContextSeriesIndex], data.MyN.SlsContext);

        ChartSeriesData.UpdateSeriesData(MxMySeries[1], data.MxMy.Safe);
        ChartSeriesData.UpdateSeriesData(MxMySeries[2], data.MxMy.Warning);
        ChartSeriesData.UpdateSeriesData(MxMySeries[3], data.MxMy.Failing);
        ChartSeriesData.UpdateSeriesData(MxMySeries[4], data.MxMy.Selected);
        ChartSeriesData.UpdateSeriesData(MxMySeries[9], data.MxMy.Governing);
        ChartSeriesData.UpdateSeriesData(MxMySeries[SlsContextSeriesIndex], data.MxMy.SlsContext);

        // Refit after the data, so bounds include the new markers.
        RefitAxes();
    }

    /// <summary>Refresh axis bounds on every chart.</summary>
    private void RefitAxes()
    {
        // Refit runs on every data change; Fit below is used for the explicit reset.
        InteractionChartFit.Refit(MxNSeries, MxNXAxes[0], MxNYAxes[0]);
        InteractionChartFit.Refit(MyNSeries, MyNXAxes[0], MyNYAxes[0]);
        InteractionChartFit.Refit(MxMySeries, MxMyXAxes[0], MxMyYAxes[0]);
    }

    /// <summary>
    /// Public reset per chart, also called for all three when a project is replaced.
    /// </summary>
    public void ResetMxNZoom() => InteractionChartFit.Fit(MxNSeries, MxNXAxes[0], MxNYAxes[0]);
    public void ResetMyNZoom() => InteractionChartFit.Fit(MyNSeries, MyNXAxes[0], MyNYAxes[0]);
    public void ResetMxMyZoom() => InteractionChartFit.Fit(MxMySeries, MxMyXAxes[0], MxMyYAxes[0]);
    /// <summary>Stroke the load-case marker series with the shared paints.</summary>
    private void AssignStrokesToLoadCaseSeries(ObservableCollection<ISeries> series)
    {
        // Safe / Warning / Failing (idx 1/2/3): a soft stroke sets the dots apart.
        for (var idx = 1; idx <= 3; idx++)
            if (series[idx] is ScatterSeries<LoadCasePoint> bendingSeries)
                bendingSeries.Stroke = _loadCaseStrokePaint;

        // Selected (4) and hovered (5): a strong ring that picks the case out on every chart.
        for (var idx = 4; idx <= 5; idx++)
            if (series[idx] is ScatterSeries<LoadCasePoint> specialSeries)
                specialSeries.Stroke = _selectedStrokePaint;
    }

    /// <summary>
    /// A threshold change re-buckets every plotted load-case point against the new thresholds from the
    /// retained surface/slice — no recompute.
    /// </summary>
    private void OnUtilizationThresholdsChanged()
    {
        // Routing through the subject lets the handler re-bucket on the main thread whatever
        // thread raised the settings change.
        if (_disposed) return;
        _thresholdsChangedSubject.OnNext(Unit.Default);
    }

    /// <summary>Repaints every themed element for the new theme — called once from the constructor and again on every ThemeChanged.</summary>
    private void OnThemeChanged()
    {
        // Mutating the shared paints recolours every axis name and label at once.
        _axisNamePaint.Color = _chartTheme.AxisLabelColor;
        _axisLabelPaint.Color = _chartTheme.AxisLabelColor;

        // Only the colour of a fresh zero-line paint is used; the existing ZeroPaint objects on
        // each axis are recoloured.
        var zeroLineColor = _chartTheme.CreateZeroLinePaint().Color;
        UpdateZeroPaintColor(MxNXAxes, zeroLineColor);
        UpdateZeroPaintColor(MxNYAxes, zeroLineColor);
        UpdateZeroPaintColor(MyNXAxes, zeroLineColor);
        UpdateZeroPaintColor(MyNYAxes, zeroLineColor);
        UpdateZeroPaintColor(MxMyXAxes, zeroLineColor);
        UpdateZeroPaintColor(MxMyYAxes, zeroLineColor);
        // The load-case stroke is left to RepaintLoadCaseMarkers so the dim alpha is kept.
        _selectedStrokePaint.Color = SectionChartTheme.PrimaryInk(_chartTheme.IsDarkTheme);

        // Curves are recoloured in place, so the series keep their data.
        RepaintCapacityCurve(MxNSeries);
        RepaintCapacityCurve(MyNSeries);
        RepaintCapacityCurve(MxMySeries);
        // Re-applies the current dim state in the new theme's colours.
        RepaintLoadCaseMarkers();
        // Re-applying the ray recomputes its colour and capacity point with the current palette.
        ApplyRayToCharts(MxMyN3DChart.CurrentRay);
        ApplyCaseContextAnnotations();
        _controlPointMarkers.RepaintForTheme();
        _capacityPlanes.RepaintForTheme();
        _crackedOutline.RepaintForTheme();
        EnvelopeHoverSeries.RepaintForTheme(MxNSeries, MyNSeries, MxMySeries);
    }

    /// <summary>
    /// Both the stroke and the fills get the same alpha, so dimming fades whole markers.
    /// </summary>
    private void RepaintLoadCaseMarkers()
    {
        // For example, inspecting gives alpha 64; otherwise 255, fully opaque.
        var alpha = _otherCasesDimmed ? OtherCasesDimmedAlpha : byte.MaxValue;
        _loadCaseStrokePaint.Color = SectionChartTheme.TertiaryInk(_chartTheme.IsDarkTheme).WithAlpha(alpha);

        // The count check skips any collection that does not yet hold slot 10.
        foreach (var series in new[] { MxNSeries, MyNSeries, MxMySeries })
            if (series.Count > SlsContextSeriesIndex)
                UpdateLoadCaseFillColors(series, SafeGreen.WithAlpha(alpha), WarningAmber.WithAlpha(alpha), FailingRed.WithAlpha(alpha), SlsContextGrey.WithAlpha(alpha));
    }

    /// <summary>Recolours the safe / warning / failing and SLS context fills in place.</summary>
    internal static void UpdateLoadCaseFillColors(
        ObservableCollection<ISeries> series, SKColor safe, SKColor warning, SKColor failure, SKColor slsContext)
    {
        // Each slot is recoloured only when its type and paint match; any other slot is left as it
        // is.
        if (series[1] is ScatterSeries<LoadCasePoint> safeSeries &&
            safeSeries.Fill is SolidColorPaint safePaint) safePaint.Color = safe;

        if (series[2] is ScatterSeries<LoadCasePoint> warningSeries &&
            warningSeries.Fill is SolidColorPaint warningPaint) warningPaint.Color = warning;

        if (series[3] is ScatterSeries<LoadCasePoint> failingSeries &&
            failingSeries.Fill is SolidColorPaint failingPaint) failingPaint.Color = failure;

        if (series[SlsContextSeriesIndex] is ScatterSeries<SlsContextPoint> slsSeries &&
            slsSeries.Fill is SolidColorPaint slsPaint) slsPaint.Color = slsContext;
    }

    /// <summary>
    /// Recolours an existing curve's line and fill <b>in place</b> for the current theme.
    /// </summary>
    private void RepaintCapacityCurve(ObservableCollection<ISeries> series)
    {
        // Follows the same hue policy as the envelope hover series.
        if (series[0] is LineSeries<ObservablePoint> capacityCurve)
        {
            // The same envelope hue serves stroke and fill; a 1.8 stroke width is used to derive
            // the stroke colour.
            var hue = InteractionChartSeriesFactory.EnvelopeHue(_chartTheme);
            if (capacityCurve.Stroke is SolidColorPaint strokePaint)
                strokePaint.Color = hue.CreateSeriesStrokePaint(1.8f).Color;

            if (capacityCurve.Fill is SolidColorPaint fillPaint)
                fillPaint.Color = hue.CreateSeriesFillPaint().Color;
        }
    }

    /// <summary>
    /// Only axes with a solid zero paint are recoloured.
    /// </summary>
    private static void UpdateZeroPaintColor(MathAxis[] axes, SKColor color)
    {
        foreach (var axis in axes)
            if (axis.ZeroPaint is SolidColorPaint colorPaint)
                colorPaint.Color = color;
    }

    /// <summary>
    /// Zero-slice counterpart of ApplySlicedResult, used only while no case is selected.
    /// </summary>
    private void ApplyZeroSliceCurves(Computed<InteractionCurves?> c)
    {
        // A stale emission arriving after teardown is ignored.
        if (_disposed) return;
        // A settle arriving after a case was selected is dropped so it cannot replace the slice
        // curve.
        if (SelectedLoadCase is not null) return;

        // The previous curves stay visible during the compute.
        if (c.InFlight)
        {
            // Mirror ApplySlicedResult: surface the in-flight ticker whenever a zero-slice
            // compute is beginning.
            if (HasCapacityReinforcement) IsComputing = true;
            return;
        }

        // Published in both branches so the hover follows the curve or disappears with it.
        PublishEnvelopeHover(
            c.Ghost is null ? EnvelopeHoverCurves.None : EnvelopeHoverCurves.From(c.Ghost));
        // Computed.Ghost is non-null only on a successful settle.
        if (c.Ghost is not null)
        {
            // The M-N curves are copied point by point, while Mx-My goes through Arcs.
            var mxnPoints = c.Ghost.MxN.Select(p => new ObservablePoint(p.M_kNm, p.N_kN)).ToList();
            var mynPoints = c.Ghost.MyN.Select(p => new ObservablePoint(p.M_kNm, p.N_kN)).ToList();
            var mxmyPoints = ChartSeriesData.Arcs(c.Ghost.MxMy, p => p.Mx_kNm, p => p.My_kNm);
            // Cached so marker placement, threshold changes and control points can reuse these
            // curves.
            _zeroSliceMxnPoints = mxnPoints;
            _zeroSliceMynPoints = mynPoints;
            _zeroSliceMxmyPoints = mxmyPoints;
            _zeroSliceCurves = c.Ghost;
            ChartSeriesData.UpdateSeriesData(MxNSeries[0], mxnPoints);
            ChartSeriesData.UpdateSeriesData(MyNSeries[0], mynPoints);
            ChartSeriesData.UpdateSeriesData(MxMySeries[0], mxmyPoints);
            RefitAxes();
            // The zero slice has no other-moment value, so the Mx-N and My-N contours are cleared.
            _mxNContourLabel.Set(null, null);
            _myNContourLabel.Set(null, null);
            // Set before captions so the N caption and Mx-My empty state agree.
            MxMyAxialCapacityMessage = c.Ghost.MxMyAxialCapacityMessage;
            // N_kN is captioned only when no axial cap applies; otherwise the notice stands beside the chart.
            CaptionSlices(new SliceCaptions(null, null, MxMyAxialCapacityMessage is null ? c.Ghost.SliceN_kN : null));
            // The Mx-My contour uses the same capped-or-not rule as the caption.
            _mxMyContourLabel.Set(mxmyPoints, MxMyAxialCapacityMessage is null ? c.Ghost.SliceN_kN : null);
            // Control points are drawn before the ready signal, which triggers throttled marker
            // placement.
            ApplyControlPointMarkers();
            // Signal the marker placement, which reads these curves.
            _zeroSliceCurvesReady.OnNext(Unit.Default);
        }
        else
        {
            // On failure every cache is nulled so PlaceZeroSliceMarkers stops until the next
            // success.
            ChartSeriesData.ClearSeriesData(MxNSeries[0]);
            ChartSeriesData.ClearSeriesData(MyNSeries[0]);
            ChartSeriesData.ClearSeriesData(MxMySeries[0]);
            _zeroSliceMxnPoints = null;
            _zeroSliceMynPoints = null;
            _zeroSliceMxmyPoints = null;
            _zeroSliceCurves = null;
            MxMyAxialCapacityMessage = null;
            // Only the N caption is dropped; the two moment captions keep their last values.
            CaptionSlices(_sliceCaptions with { N_kN = null });
            ClearContourLabels();

            // A failed settle must not strand the previous markers on the old curve.
            ClearLoadCaseMarkers();

            // The control-point dot repaints in lockstep with the curve clear above.
            ApplyControlPointMarkers();
        }

        // Capacity planes are always cleared in zero-slice mode; the cracked outline follows the
        // curves, or null after a failure.
        _capacityPlanes.Apply(null);
        _crackedOutline.Apply(_zeroSliceCurves?.OnceCracked);
        ApplyCaseContextAnnotations();
        // Cleared last, after everything is drawn or cleared.
        IsComputing = false;
    }

    /// <summary>
    /// Paint the 2-D charts off the 3D view model's ray: its leg in each of the three planes, coloured
    /// by the ratio, plus the capacity point.
    /// </summary>
    private void ApplyRayToCharts(UtilizationRay? ray)
    {
        // Legs and capacity point are cleared together whenever there is no ray or it is hidden.
        if (ray is null || !MxMyN3DChart.IsRayVisible)
        {
            ClearRaySeries(MxNSeries);
            ClearRaySeries(MyNSeries);
            ClearRaySeries(MxMySeries);
            return;
        }

        // The 3D model's capacity colour ratio takes precedence over the ray's own ratio.
        var color = GetRayColor(MxMyN3DChart.CapacityColourRatio ?? ray.Ratio);
        // The ray's surface intersection stands in when the 3D model has no capacity point.
        var capacityPoint = MxMyN3DChart.CapacityPoint ?? ray.SurfaceIntersection;
        // A leg from the 3D model is used as is; otherwise it is built from the checked load
        // point, or the ray's, to the capacity point.
        var leg = MxMyN3DChart.RayLeg
            ?? CapacityMarkerProjection.Leg(MxMyN3DChart.CheckedLoadPoint ?? ray.LoadPoint, capacityPoint, null);
        // The same 3-D leg is projected into each chart's plane.
        UpdateRaySeries(MxNSeries, leg.InPlane(p => new PlanePoint(p.Mx_kNm, p.N_kN)), color);
        UpdateRaySeries(MyNSeries, leg.InPlane(p => new PlanePoint(p.My_kNm, p.N_kN)), color);
        UpdateRaySeries(MxMySeries, leg.InPlane(p => new PlanePoint(p.Mx_kNm, p.My_kNm)), color);
        // The capacity point is placed only for a ULS or accidental selection and is cleared
        // otherwise.
        var capacityVisible = SelectedCaseShowsCapacity();
        UpdateCapacityPoint(MxNSeries, capacityPoint.Mx_kNm, capacityPoint.N_kN, capacityVisible);
        UpdateCapacityPoint(MyNSeries, capacityPoint.My_kNm, capacityPoint.N_kN, capacityVisible);
        UpdateCapacityPoint(MxMySeries, capacityPoint.Mx_kNm, capacityPoint.My_kNm, capacityVisible);
    }

    /// <summary>Whether the selected load case is an ultimate limit state case, whose capacity point is drawn.</summary>
    private bool SelectedCaseShowsCapacity()
    {
        // With no selection this returns false, so the zero-slice mode never shows a capacity
        // point.
        var limitState = SelectedLoadCase?.LimitState;
        return limitState is LimitState.ULS or LimitState.ACC;
    }

    /// <summary>Place or clear one chart's capacity point. A projection at the origin is not drawn.</summary>
    private static void UpdateCapacityPoint(ObservableCollection<ISeries> series, double x, double y, bool show)
    {
        // Skips charts whose slot 8 is not the expected scatter series with an observable value
        // list.
        if (series[CapacityPointSeriesIndex] is not ScatterSeries<ObservablePoint, XMarkGeometry, MathLabelGeometry>
            { Values: ObservableCollection<ObservablePoint> capacityValues })
            return;
        capacityValues.Clear();
        // For example (0.0000005, 0.0) is treated as the origin and not drawn.
        var degenerateMeasure = Math.Abs(x) < RayDegenerateProjectionEpsilon
            && Math.Abs(y) < RayDegenerateProjectionEpsilon;
        if (show && !degenerateMeasure)
            capacityValues.Add(new ObservablePoint(x, y));
    }

    /// <summary>Write one projected plane leg into a chart's leg series (6 and 7) in the given colour.
    /// A degenerate leg clears the series.</summary>
    private void UpdateRaySeries(ObservableCollection<ISeries> series, PlaneLeg leg, SKColor color)
    {
        // A squared tolerance of 1e-12 means a distance of 1e-6.
        const double coincidenceEpsilonSquared = 1e-12;
        // When start, near and far all coincide the leg has no length and the slots are cleared.
        if (leg.Start.DistanceSquaredTo(leg.Near) < coincidenceEpsilonSquared
            && leg.Start.DistanceSquaredTo(leg.Far) < coincidenceEpsilonSquared)
        {
            ClearRaySeries(series);
            return;
        }
        // The arm runs from start to near; the reach runs from near to far.
        var nearX = leg.Near.X; var nearY = leg.Near.Y; var farX = leg.Far.X; var farY = leg.Far.Y;
        if (series[6] is LineSeries<ObservablePoint> armLine)
        {
            // The cast assumes slot 6 holds an observable value list.
            var arm = (ObservableCollection<ObservablePoint>)armLine.Values!;
            arm.Clear();
            arm.Add(new ObservablePoint(leg.Start.X, leg.Start.Y));
            arm.Add(new ObservablePoint(nearX, nearY));
            SetRayStrokeColor(armLine, color);
        }
        if (series[7] is LineSeries<ObservablePoint> reachLine)
        {
            var reach = (ObservableCollection<ObservablePoint>)reachLine.Values!;
            reach.Clear();
            // For example near (10, 5) and far (10.0005, 5) give a squared length of 2.5e-7, so
            // the reach is left empty while its colour is still set.
            var deltaX = farX - nearX;
            var deltaY = farY - nearY;
            if (deltaX * deltaX + deltaY * deltaY > RayDegenerateProjectionEpsilon)
            {
                reach.Add(new ObservablePoint(nearX, nearY));
                reach.Add(new ObservablePoint(farX, farY));
            }
            SetRayStrokeColor(reachLine, color);
        }
    }

    /// <summary>Clear the ray's two leg series and the capacity point together, so the leg and the
    /// point can never drift apart.</summary>
    internal static void ClearRaySeries(ObservableCollection<ISeries> series)
    {
        // Only observable value lists are cleared; other slot types are skipped.
        if (series[6] is LineSeries<ObservablePoint> armLine
            && armLine.Values is ObservableCollection<ObservablePoint> armValues)
            armValues.Clear();
        if (series[7] is LineSeries<ObservablePoint> reachLine
            && reachLine.Values is ObservableCollection<ObservablePoint> reachValues)
            reachValues.Clear();
        // Show false clears slot 8 whatever the coordinates are.
        UpdateCapacityPoint(series, 0, 0, show: false);
    }

    private static void SetRayStrokeColor(LineSeries<ObservablePoint> series, SKColor color)
    {
        // Only solid strokes are recoloured.
        if (series.Stroke is SolidColorPaint strokePaint)
            strokePaint.Color = color;
    }

    /// <summary>Resolve the selected case from the live state, compute its ULS design actions when
    /// the ray is visible, and push the case context annotations into the Mx-N and My-N charts.</summary>
    private void ApplyCaseContextAnnotations()
    {
        // Called from throttled callbacks, so disposal is checked first.
        if (_disposed) return;
        var appState = _stateStore.CurrentState;
        var section = _sectionProvider.CurrentSection.Ghost;
        var pushed = SelectedLoadCase;
        // Prefers the live combination with results from the current state, matched by id, and
        // falls back to the selected instance.
        var field = pushed is null
            ? null
            : appState.GetAllLoadCombinationsWithResults().FirstOrDefault(lc => lc.Id == pushed.Id) ?? pushed;
        // Design actions are computed only with the ray visible, a settled section and a selected
        // case; otherwise null clears them.
        var action = MxMyN3DChart.IsRayVisible && section is not null && field is not null
            ? UlsDesignActions.For(field, section, appState.MemberType, appState.DesignCheckSettings.MinimumEccentricityMode)
            : null;
        // The minimum-moment sense reported by the settled run for this case.
        var reportedSense = field is null ? null : ZalroNo.Section.Core.Projections.NMMPointProjection.ReportedSense(
            _designCheckRunProvider.Current.Ghost, field.Id);
        // The design code's minimum-eccentricity clause is passed so the annotations can cite it.
        CaseContext = CaseContextAnnotationSeries.Apply(MxNSeries, MyNSeries, action, reportedSense, appState.DesignCode.CreateDesignCode().Version.MinimumEccentricityClause);
    }

    /// <summary>Maps the ray's ratio to the utilisation palette.</summary>
    private SKColor GetRayColor(double ratio)
    {
        // Failure is checked before warning; with warning 0.8 and failure 1.0, a ratio of 0.95 is
        // amber and exactly 1.0 is red.
        var warning = _chart3DSettings.WarningThreshold;
        var failure = _chart3DSettings.FailureThreshold;
        if (ratio >= failure) return FailingRed;
        if (ratio >= warning) return WarningAmber;
        return SafeGreen;
    }
    

    /// <summary>
    /// Reapplies every culture-dependent string to axes, series, tabs, contour labels, captions and
    /// planes.
    /// </summary>
    private void RefreshAxisLabels()
    {
        MxNXAxes[0].Name = AxisLabels.MomentH_Math_kNm;
        MyNXAxes[0].Name = AxisLabels.MomentV_Math_kNm;
        MxMyXAxes[0].Name = AxisLabels.MomentH_Math_kNm;
        MxMyYAxes[0].Name = AxisLabels.MomentV_Math_kNm;
        MxNYAxes[0].Name = AxisLabels.Axial_Math_kN;
        MyNYAxes[0].Name = AxisLabels.Axial_Math_kN;

        if (MxNSeries[0] is LineSeries<ObservablePoint> mxNCurve)
            mxNCurve.Name = AxisLabels.MhN_Series;

        if (MyNSeries[0] is LineSeries<ObservablePoint> myNCurve)
            myNCurve.Name = AxisLabels.MvN_Series;

        if (MxMySeries[0] is LineSeries<ObservablePoint> mxMyCurve)
            mxMyCurve.Name = AxisLabels.MhMv_Series;

        // Re-read on every culture flip so no header keeps the previous language.
        MhNTabHeader = AxisLabels.MhN_Tab_Math;
        // The other three tab headers follow the same rule.
        MvNTabHeader = AxisLabels.MvN_Tab_Math;
        MhMvTabHeader = AxisLabels.MhMv_Tab_Math;
        MhMvNTabHeader = AxisLabels.MhMvN_Tab_Math;
        // Contour labels re-render their stored values in the new culture.
        _mxNContourLabel.Reformat();
        _myNContourLabel.Reformat();
        _mxMyContourLabel.Reformat();
        // Replays the last captions so the sub-headers change language without a recompute.
        CaptionSlices(_sliceCaptions);
        // The capacity plane labels are refreshed too.
        _capacityPlanes.Relabel();
    }
    
    /// <summary>
    /// Stores the captions for later replay, then formats each present value.
    /// </summary>
    private void CaptionSlices(SliceCaptions at)
    {
        _sliceCaptions = at;
        // A null moment or force becomes an empty string; for example My 12.5 and Mx null fill
        // only the Mx-N sub-header.
        MxNSliceInfo = at.My_kNm is { } my ? AxisLabels.FormatSliceMhN_Math(my) : "";
        MyNSliceInfo = at.Mx_kNm is { } mx ? AxisLabels.FormatSliceMvN_Math(mx) : "";
        MxMySliceInfo = at.N_kN is { } n ? AxisLabels.FormatSliceMhMv_Math(n) : "";
    }

    /// <summary>The colour of the capacity point marker.</summary>
    internal static SKColor CapacityPointColor => UtilizationPalette.Capacity.AsSkColor();

    /// <summary>
    /// Clears all three contour labels together.
    /// </summary>
    private void ClearContourLabels()
    {
        _mxNContourLabel.Set(null, null);
        _myNContourLabel.Set(null, null);
        _mxMyContourLabel.Set(null, null);
    }

    /// <summary>
    /// Repeat calls return early.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        // Handlers run while the flag is still false and the subscriptions are still live.
        Disposed?.Invoke(this, EventArgs.Empty);
        _disposed = true;
        // Stops all pipelines, including the picker, before the child view models are disposed.
        _subscriptions.Dispose();
        // Child view models are disposed last.
        MxMyN3DChart.Dispose();
        MomentCurvatureChart.Dispose();
    }

    // ── Popout Commands ──
    [ReactiveCommand]
    private void PopOutMxN() => _popoutWindowService.PopOut(PopoutContentType.MxNChart, null);

    /// <summary>
    /// Generated command for the My-N pop-out; its errors go through SubscribeCommandErrors.
    /// </summary>
    [ReactiveCommand]
    private void PopOutMyN() => _popoutWindowService.PopOut(PopoutContentType.MyNChart, null);

    /// <summary>
    /// Generated command for the Mx-My pop-out; no parameter is passed to the popout service.
    /// </summary>
    [ReactiveCommand]
    private void PopOutMxMy() => _popoutWindowService.PopOut(PopoutContentType.MxMyChart, null);
}
