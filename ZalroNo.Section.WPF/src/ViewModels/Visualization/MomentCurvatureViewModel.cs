/*
 * Computes and charts a moment-curvature curve for the current capped ULS section under the
 * selected load case. Section and load-case changes are combined and passed through a 250 ms
 * compute pipeline that calls the analysis service; its Results property then feeds HasCurve,
 * EmptyState, AnalysisNote, PinnedState and a throttled rebuild of the chart series. ChartSeries
 * has a fixed positional layout: 0 is the curve, 1 and 2 are the EI₀ and EI_cr reference lines, 3
 * to 5 are the Cracking, Yield and Ultimate milestones, 6 is the pinned marker and 7 is the
 * hovered marker. RebuildChartSeries, RepaintAxes, PlaceMilestones and SetHovered all rely on that
 * layout. The view drives hover, pinning and zoom reset through the public methods, and theme
 * changes recolor the existing paints in place before a rebuild.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.UI.Charts.Factories;
using ZalroNo.Section.WPF.Charts;
using ZalroNo.Section.WPF.Theming;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using SkiaSharp;

namespace ZalroNo.Section.WPF.ViewModels.Visualization;

public partial class MomentCurvatureViewModel : ReactiveObject, IDisposable
{
    private readonly ISectionAnalysisService _analysisService;
    private readonly IConcreteSectionProvider _sectionProvider;
    private readonly Section.WPF.Theming.ISectionChartTheme _chartTheme;
    /// <summary>
    /// Holds the subscriptions and property helpers that Dispose tears down.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();
    /// <summary>
    /// Holds the Results instance used by the last rebuild; it is compared by reference so that
    /// only a new result object refits the axes.
    /// </summary>
    private MomentCurvatureResults _lastRebuiltResults;

    /// <summary>
    /// Mirrors the load-case selection service after marshalling to the main thread, and feeds the
    /// compute input.
    /// </summary>
    [ObservableAsProperty]
    private LoadCombinationState _selectedLoadCase;

    [Reactive]
    private bool _showCracking = true;

    [Reactive]
    private bool _showYield = true;

    [Reactive]
    private bool _showUltimate = true;

    [Reactive]
    private bool _showStiffnessRefLines = true;

    /// <summary>
    /// Holds the pinned curvature, or null when nothing is pinned. TogglePinAtKappa sets it to the
    /// kappa of an existing curve point, and PinnedState interpolates the full state from it.
    /// </summary>
    [Reactive]
    private double? _selectedKappa;

    /// <summary>
    /// Set by SetHovered, including to null when the hover ends.
    /// </summary>
    [Reactive]
    private MomentCurvaturePoint _hoveredPoint;

    /// <summary>
    /// Caps the decimals that FormatKappaLabel passes to the formatter, because curvatures in 1/m
    /// are small numbers.
    /// </summary>
    private const int KappaTickDecimalsAtMost = 6;

    /// <summary>
    /// Mirrors the InFlight flag of the compute pipeline; it is combined with the section
    /// provider's flag to produce IsInFlight.
    /// </summary>
    [Reactive]
    private bool _isComputing;

    [Reactive]
    private string _statusMessage = "Ready";

    [Reactive]
    private bool _isInFlight;

    /// <summary>
    /// Projected from the Ghost value of the compute pipeline. It is null when the section or load
    /// case is missing, or when the section has no lumped reinforcement geometries.
    /// </summary>
    [ObservableAsProperty]
    private MomentCurvatureResults _results;

    [ObservableAsProperty]
    private MomentCurvaturePoint _pinnedState;

    [ObservableAsProperty]
    private bool _hasCurve;

    /// <summary>
    /// Starts as the state for "no missing lumped bars and no reason given", so the view has a
    /// value before any section arrives.
    /// </summary>
    [ObservableAsProperty]
    private MomentCurvatureEmptyState _emptyState = MomentCurvatureEmptyState.For(false, null);

    [ObservableAsProperty]
    private string _analysisNote;

    /// <summary>
    /// The series are addressed by index elsewhere, so inserting or reordering entries in the
    /// constructor shifts every index-based access.
    /// </summary>
    public ObservableCollection<ISeries> ChartSeries { get; }

    public MathAxis[] XAxes { get; }

    public MathAxis[] YAxes { get; }

    /// <summary>
    /// Sets the fraction of the x-axis maximum beyond which a milestone label flips to the left.
    /// For example, with MaxLimit 0.05 a marker at κ = 0.04 lies past 0.03 and flips.
    /// </summary>
    private const double LabelTurnsLeftPast = 0.6;

    /// <summary>
    /// A scatter series that remembers its default label Side and Offset, so PlaceMilestones can
    /// restore them after a flip.
    /// </summary>
    private sealed class Milestone : ScatterSeries<
        MomentCurvatureMarker,
        CircleGeometry,
        ReadingLabelGeometry>
    {
        public required DataLabelsPosition Side { get; init; }
        public required LvcPoint Offset { get; init; }
    }

    /// <summary>
    /// Taken from the curve's stroke paint so the markers share the curve's hue. It is rebuilt on
    /// every access, so it follows the current theme.
    /// </summary>
    private SKColor MilestoneColor =>
        MomentHue.CreateSeriesStrokePaint(1.8f).Color;

    // The repaint fires on every theme notification, so it reads the
    // *current* ramp (never a captured constant).
    private static SKColor PinnedColor =>
        Section.WPF.Theming.AccentRamp.Current.Stroke.AsSkColor();

    /// <summary>
    /// Ring color drawn around the pinned marker; it depends on whether the theme is dark.
    /// </summary>
    private SKColor Halo => Section.WPF.Theming.SectionChartTheme.SecondaryInk(_chartTheme.IsDarkTheme);

    /// <summary>
    /// Creates a new hued theme on each access, resolving the curve and area brushes by name from
    /// the current chart theme.
    /// </summary>
    private Section.WPF.Theming.HuedChartTheme MomentHue =>
        new(_chartTheme, "MomentCurveBrush", "MomentAreaBrush");

    /// <summary>
    /// Horizontal label offset; its sign picks the side of the marker.
    /// </summary>
    private const float MilestoneClearance = 0.12f;
    /// <summary>
    /// Vertical offset used by the Ultimate label and by any flipped label.
    /// </summary>
    private const float MilestoneLift = 0.9f;
    /// <summary>
    /// Vertical offset of the Cracking label; Yield uses its own literal 1.5.
    /// </summary>
    private const float MilestoneDrop = 0.6f;

    /// <summary>
    /// Marker diameter of the milestones, smaller than the pinned (14) and hovered (12) markers.
    /// </summary>
    private const int MilestoneSize = 7;
    /// <summary>
    /// Sets the ZIndex assigned to each milestone series.
    /// </summary>
    private const int MilestoneLayer = 10;

    /// <summary>
    /// Builds one axis from the shared factory, then overrides the name size and tick labeler.
    /// </summary>
    private static MathAxis BuildAxis(Section.WPF.Theming.ISectionChartTheme theme, string name, Func<double, string> labeler)
    {
        var axis = Charts.MathAxisFactory.Create(theme, name, false, null, null, 12);
        axis.NameTextSize = 12;
        axis.Labeler = labeler;
        return axis;
    }

    /// <summary>
    /// Prints values with magnitude below 1e-9 as "0", so floating-point residue at the origin does
    /// not show as a tiny decimal.
    /// </summary>
    private static string FormatKappaLabel(double v) =>
        Math.Abs(v) < 1e-9 ? "0" : DisplayFormat.AsDecimals(v, 0, KappaTickDecimalsAtMost);

    private static string FormatMomentLabel(double v) =>
        DisplayFormat.AsAxisTick(v);

    /// <summary>
    /// Returns null while there is no curve, so the note disappears together with the curve;
    /// otherwise the disclosure reflects the reference-line and ultimate toggles.
    /// </summary>
    private static string BuildAnalysisNote(MomentCurvatureResults results, bool hasCurve, bool showRefLines, bool showUltimate)
    {
        if (!hasCurve || results is null)
            return null;
        return MomentCurvatureCopy.Disclosure(results, showRefLines, showUltimate);
    }

    public MomentCurvatureViewModel(
        ISectionAnalysisService analysisService,
        IConcreteSectionProvider sectionProvider,
        ILoadCaseSelectionService loadCaseSelection,
        Section.WPF.Theming.ISectionChartTheme chartTheme)
    {
        _analysisService = analysisService;
        _sectionProvider = sectionProvider;
        _chartTheme = chartTheme;

        // ObserveOn keeps the property change on the UI thread, because this property feeds the
        // compute input and the chart bindings.
        _selectedLoadCaseHelper = loadCaseSelection.SelectedLoadCase
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.SelectedLoadCase);

        // --- Chart shell ---

        var lineSeries = SeriesFactory.Line(MomentHue, [], "M-κ", 1.8f, false, null);
        // Dash pattern 4/4 marks the uncracked stiffness line; the cracked line uses 2/4, so the
        // two can be told apart.
        var eiLine = SeriesFactory.ReferenceLine(
            chartTheme,
            [],
            "EI₀",
            1.5f,
            [4f, 4f]);
        var eiCrLine = SeriesFactory.ReferenceLine(
            chartTheme,
            [],
            "EI_cr",
            1.5f,
            [2f, 4f]);

        // Order fixes the indices used throughout: curve 0, EI₀ 1, EI_cr 2, milestones 3 to 5,
        // pinned 6, hovered 7.
        var chartSeries = new ObservableCollection<ISeries>
        {
            lineSeries,
            eiLine,
            eiCrLine,
            // Milestones (Cracking, Yield, Ultimate), pinned, hovered.
            CreateMilestone(
                "Cracking",
                DataLabelsPosition.End,
                new LvcPoint(MilestoneClearance, MilestoneDrop)),
            CreateMilestone(
                "Yield",
                DataLabelsPosition.End,
                new LvcPoint(MilestoneClearance, 1.5f)),
            CreateMilestone("Ultimate", DataLabelsPosition.Start, new LvcPoint(-MilestoneClearance, -MilestoneLift)),
            CreatePinnedScatter(),
            CreateHoveredScatter()
        };
        ChartSeries = chartSeries;

        // Axis names use a math markup string that is rendered by the math-capable axis type.
        var xAxes = new[] { BuildAxis(chartTheme, "$\\kappa_\\theta$ (1/m)", FormatKappaLabel) };
        var yAxes = new[] { BuildAxis(chartTheme, "$M$ (kNm)", FormatMomentLabel) };
        yAxes[0].UseSparseTicks();
        XAxes = xAxes;
        YAxes = yAxes;

        // --- Compute ---

        var sectionStream = _sectionProvider.CappedUlsSection
            .Select(c => c.Ghost)
            .DistinctUntilChanged();

        // Drops load-case updates that LoadCaseForceComparer judges equal, so a change it treats
        // as equal starts no recompute.
        var loadCaseStream = this.WhenAnyValue(x => x.SelectedLoadCase)
            .DistinctUntilChanged(LoadCaseForceComparer.Instance);

        // Waits 250 ms after the last input change before running. Both streams must have emitted
        // once before CombineLatest produces any input.
        var resultsStream = ComputePipeline.From(
                sectionStream.CombineLatest(loadCaseStream, (section, lc) => (section, lc)),
                TimeSpan.FromMilliseconds(250),
                async (input, ct) =>
                {
                    // Returns null without calling the service when an input is missing or there
                    // are no lumped bars. This null still flows to Results, which clears the
                    // chart.
                    if (input.section is null || input.lc is null || input.section.LumpedReinforcementGeometries.Count == 0)
                        return null;
                    // The bending axis comes from the load's moment direction, and the axial force
                    // N is held at the load case's value during the analysis.
                    var physicalAngle = ComputeBendingAxisFromLoadCase(input.lc);
                    var N = input.lc.N_kN;
                    // The token is passed through so the pipeline can cancel a superseded request.
                    return await _analysisService.GetMomentCurvatureAsync(input.section, physicalAngle, N, ct);
                })
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Publish()
            .RefCount();

        _resultsHelper = resultsStream
            .Select(c => c.Ghost)
            .ToProperty(this, x => x.Results);
        _subscriptions.Add(_resultsHelper);

        // Each pipeline emission updates IsComputing from its InFlight flag.
        resultsStream
            .Subscribe(c => IsComputing = c.InFlight)
            .DisposeWith(_subscriptions);

        // --- HasCurve ---

        _hasCurveHelper = this.WhenAnyValue(x => x.Results)
            .Select(r => r is not null && r.Points.Length > 1)
            .ToProperty(this, x => x.HasCurve);
        _subscriptions.Add(_hasCurveHelper);

        // Flags a section that has bonded reinforcement but zero lumped geometries, and pairs that
        // flag with the result's WhyNoCurve text. For example, bonded reinforcement with an empty
        // list gives true; a null list gives false.
        _emptyStateHelper = sectionStream
            .Select(section => section is { HasBondedReinforcement: true, LumpedReinforcementGeometries: not null }
                               && section.LumpedReinforcementGeometries.Count == 0)
            .CombineLatest(this.WhenAnyValue(x => x.Results).Select(results => results?.WhyNoCurve),
                MomentCurvatureEmptyState.For)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.EmptyState, MomentCurvatureEmptyState.For(false, null))
            .DisposeWith(_subscriptions);

        // Derived from the projected Results, which also updates for a geometry
        // without bonded bars — where IsComputing never turns on (its projection
        // returns null without starting a compute).
        _analysisNoteHelper = this.WhenAnyValue(
                x => x.Results,
                x => x.HasCurve,
                x => x.ShowStiffnessRefLines,
                x => x.ShowUltimate,
                BuildAnalysisNote)
            .ToProperty(this, x => x.AnalysisNote);
        _subscriptions.Add(_analysisNoteHelper);

        // The chart series rebuild is display-only: trailing throttle so the
        // handle drag lands on the latest value without rebuilding per event.
        this.WhenAnyValue(
                x => x.Results,
                x => x.ShowCracking, x => x.ShowYield, x => x.ShowUltimate,
                x => x.ShowStiffnessRefLines, x => x.SelectedKappa,
                (a, b, c, d, e, f) => (a, b, c, d, e, f))
            .Throttle(TimeSpan.FromMilliseconds(20))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => RebuildChartSeries())
            .DisposeWith(_subscriptions);

        // Re-interpolates the pin whenever either a new result or a new kappa arrives, so a pin
        // kept across a recompute is read from the new curve.
        _pinnedStateHelper = this.WhenAnyValue(x => x.Results, x => x.SelectedKappa, (results, kappa) =>
            results is not null && kappa.HasValue
                ? InterpolatePoint(results, kappa.Value)
                : null)
            .ToProperty(this, x => x.PinnedState);
        _subscriptions.Add(_pinnedStateHelper);

        // StartWith seeds the current in-flight value of the section, so IsInFlight has both
        // inputs before the section provider emits again.
        sectionProvider.Section
            .Select(c => c.InFlight)
            .StartWith(sectionProvider.CurrentSection.InFlight)
            .CombineInFlight(this.WhenAnyValue(x => x.IsComputing))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(v => IsInFlight = v)
            .DisposeWith(_subscriptions);

        // Status text follows the combined in-flight flag, covering section work as well as the
        // M-κ compute.
        this.WhenAnyValue(x => x.IsInFlight)
            .Select(c => c ? "Computing M-κ..." : "Ready")
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(s => StatusMessage = s)
            .DisposeWith(_subscriptions);

        // A theme change recolors the existing paints first, then rebuilds, which recreates the
        // curve fill and reference lines with the current theme.
        _chartTheme.ThemeChanged
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ =>
            {
                RepaintAxes();
                RebuildChartSeries();
            })
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Recolors the curve, axes and markers after a theme change.
    /// </summary>
    private void RepaintAxes()
    {
        // The curve series is tested twice: once for its stroke and once for its fill. Each paint
        // is recolored in place only if it is a solid paint.
        if (ChartSeries[0] is LineSeries<ObservablePoint> line && line.Stroke is SolidColorPaint curveStroke)
            curveStroke.Color = MomentHue.CreateSeriesStrokePaint(1.8f).Color;
        if (ChartSeries[0] is LineSeries<ObservablePoint> area && area.Fill is SolidColorPaint curveFill)
            curveFill.Color = MomentHue.CreateSeriesFillPaint().Color;
        var labels = _chartTheme.AxisLabelColor;
        var zeroLine = _chartTheme.CreateZeroLinePaint().Color;
        foreach (var axis in XAxes.Concat(YAxes))
        {
            if (axis.LabelsPaint is SolidColorPaint l) l.Color = labels;
            if (axis.NamePaint is SolidColorPaint n) n.Color = labels;
            if (axis.ZeroPaint is SolidColorPaint z) z.Color = zeroLine;
        }
        // Skip(3).Take(3) selects indices 3 to 5, the three milestones.
        foreach (var milestone in ChartSeries.Skip(3).Take(3).OfType<Milestone>())
        {
            if (milestone.Fill is SolidColorPaint fill) fill.Color = MilestoneColor;
        }
        // Index 6 is the pinned marker: its fill takes the accent color and its ring takes the
        // halo color.
        if (ChartSeries[6] is ScatterSeries<MomentCurvatureMarker> pinned
            && pinned.Fill is SolidColorPaint pinFill
            && pinned.Stroke is SolidColorPaint pinStroke)
        {
            pinFill.Color = PinnedColor;
            pinStroke.Color = Halo;
        }

        // ReadingLabelGeometry.Plate is static, so this one assignment recolors the label plate of
        // every reading label.
        var readingPlate = Section.WPF.Theming.SectionChartTheme.ReadingPlate(_chartTheme.IsDarkTheme);
        ReadingLabelGeometry.Plate = new LvcColor(readingPlate.Red, readingPlate.Green, readingPlate.Blue, readingPlate.Alpha);
        // Index 7 is the hovered ring, which has only a stroke.
        if (ChartSeries[7] is ScatterSeries<MomentCurvatureMarker> hovered
            && hovered.Stroke is SolidColorPaint hoverStroke)
        {
            hoverStroke.Color = Section.WPF.Theming.SectionChartTheme.PrimaryInk(_chartTheme.IsDarkTheme);
        }
    }

    /// <summary>
    /// A milestone whose reading sits beyond <see cref="LabelTurnsLeftPast"/> of the
    /// curvature range turns its label back toward the plot; otherwise it keeps its
    /// own side and offset.
    /// </summary>
    private void PlaceMilestones()
    {
        // A null MaxLimit becomes 0, which disables flipping until FitAxesToData has set a range.
        var maxKappa = XAxes[0].MaxLimit ?? 0;
        foreach (var milestone in ChartSeries.Skip(3).Take(3).OfType<Milestone>())
        {
            var values = milestone.Values as ObservableCollection<MomentCurvatureMarker>;
            // An empty milestone reads kappa 0, so it never flips.
            var kappa = values is { Count: > 0 } ? values[0].Kappa : 0;
            // For example, with maxKappa 0.05 and kappa 0.04, the test 0.04 > 0.03 is true, so the
            // label moves to Start with offset (-0.12, -0.9); otherwise the stored Side and Offset
            // return.
            var turning = maxKappa > 0 && kappa > maxKappa * LabelTurnsLeftPast;
            milestone.DataLabelsPosition = turning ? DataLabelsPosition.Start : milestone.Side;
            milestone.DataLabelsTranslate = turning
                ? new LvcPoint(-MilestoneClearance, -MilestoneLift)
                : milestone.Offset;
        }
    }

    /// <summary>
    /// The stored Side and Offset are the defaults that PlaceMilestones restores. Each milestone
    /// holds at most one marker, whose Label is the displayed reading.
    /// </summary>
    private Milestone CreateMilestone(
        string name, DataLabelsPosition side, LvcPoint translate)
    {
        var readingPlate = Section.WPF.Theming.SectionChartTheme.ReadingPlate(_chartTheme.IsDarkTheme);
        // Sets the shared static plate color so labels created now match the current theme before
        // any repaint.
        ReadingLabelGeometry.Plate = new LvcColor(readingPlate.Red, readingPlate.Green, readingPlate.Blue, readingPlate.Alpha);
        return new Milestone
        {
            Name = name,
            GeometrySize = MilestoneSize,
            Fill = new SolidColorPaint(MilestoneColor),
            Stroke = null,
            Mapping = (m, _) => new Coordinate(m.Kappa, m.M_kNm),
            Values = new ObservableCollection<MomentCurvatureMarker>(),
            DataLabelsPaint = _chartTheme.CreateReadingLabelPaint(),
            DataLabelsSize = 12,
            DataLabelsPadding = ChartSpecPresenter.LabelPadding,
            Side = side,
            Offset = translate,
            DataLabelsPosition = side,
            DataLabelsTranslate = translate,
            DataLabelsFormatter = point => point.Model?.Label ?? string.Empty,
            ClippingMode = ClipMode.None,
            IsHoverable = false,
            ZIndex = MilestoneLayer,
            AnimationsSpeed = TimeSpan.Zero,
        };
    }

    /// <summary>
    /// Builds the reading text shown beside a milestone: the name, then the moment formatted with 1
    /// passed to the table formatter, then kNm.
    /// </summary>
    private static string Reading(string name, double moment_kNm) =>
        $"{name}: {DisplayFormat.AsTableValue(moment_kNm, 1)} kNm";

    /// <summary>
    /// Filled accent marker with a halo ring, drawn at the pinned curvature and moment.
    /// </summary>
    private ScatterSeries<MomentCurvatureMarker> CreatePinnedScatter()
    {
        return new ScatterSeries<MomentCurvatureMarker>
        {
            Name = "Pinned",
            GeometrySize = 14,
            Fill = new SolidColorPaint(PinnedColor),
            Stroke = new SolidColorPaint(Halo) { StrokeThickness = 1 },
            Mapping = (m, _) => new Coordinate(m.Kappa, m.M_kNm),
            Values = new ObservableCollection<MomentCurvatureMarker>(),
            AnimationsSpeed = TimeSpan.Zero
        };
    }

    /// <summary>
    /// Hollow ring (no fill) that SetHovered moves along the curve.
    /// </summary>
    private ScatterSeries<MomentCurvatureMarker> CreateHoveredScatter()
    {
        return new ScatterSeries<MomentCurvatureMarker>
        {
            Name = "Hovered",
            GeometrySize = 12,
            Fill = null,
            Stroke = new SolidColorPaint(Section.WPF.Theming.SectionChartTheme.PrimaryInk(_chartTheme.IsDarkTheme)) { StrokeThickness = 1 },
            Mapping = (m, _) => new Coordinate(m.Kappa, m.M_kNm),
            Values = new ObservableCollection<MomentCurvatureMarker>(),
            AnimationsSpeed = TimeSpan.Zero
        };
    }

    // --- Chart updates ---

    private void RebuildChartSeries()
    {
        // Reads Results once, so the whole rebuild uses a single snapshot.
        var results = Results;
        // Detects a new result by reference; a rebuild caused only by a toggle or pin sees the
        // same instance, so the axes are left as they are.
        var isNewResult = !ReferenceEquals(_lastRebuiltResults, results);
        _lastRebuiltResults = results;

        var lineSeries = (LineSeries<ObservablePoint>)ChartSeries[0];

        // A null or empty result clears the curve but still runs the steps below, which clear the
        // markers and reference lines too.
        if (results is null || results.Points.Length == 0)
        {
            lineSeries.Values = new List<ObservablePoint>();
        }
        else
        {
            var values = new List<ObservablePoint>(results.Points.Length);
            for (var i = 0; i < results.Points.Length; i++)
            {
                var p = results.Points[i];
                // Plots curvature against the moment signed about the bending axis, converted to
                // kNm.
                values.Add(new ObservablePoint(p.Kappa, results.SignedMomentAboutTheta(p).KilonewtonMeters));
            }
            lineSeries.Values = values;
        }

        var eiLine = (LineSeries<ObservablePoint>)ChartSeries[1];
        var eiCrLine = (LineSeries<ObservablePoint>)ChartSeries[2];
        // Reference lines are drawn only when enabled and a positive curvature range exists. The
        // projector's target moment is 1.1 times the peak; for example, a 200 kNm peak gives 220.
        if (ShowStiffnessRefLines && results is not null && results.KappaMax > 0
            && EIReferenceLineProjector.ProjectFromZeroCurvatureMoment(
                results,
                ComputeMaxMomentKNm(results) * 1.1) is { } envelopes)
        {
            var (eiEnvelope, eiCrEnvelope) = envelopes;
            eiLine.Values = ToChartPoints(eiEnvelope);
            // A result without a cracked envelope leaves EI_cr empty while EI₀ is still drawn.
            eiCrLine.Values = eiCrEnvelope is null ? [] : ToChartPoints(eiCrEnvelope.Value);
        }
        else
        {
            eiLine.Values = new List<ObservablePoint>();
            eiCrLine.Values = new List<ObservablePoint>();
        }

        // The Cracking marker uses the cracking moment M_cr stored on CrackingPoint rather than
        // the signed moment about the axis.
        var milestonesOwner = ChartSeries[3];
        SetMarker(milestonesOwner,
            ShowCracking && results?.CrackingPoint is { } crPoint
                ? new MomentCurvatureMarker(
                    crPoint.Kappa,
                    crPoint.M_cr.KilonewtonMeters,
                    Reading("Cracking", crPoint.M_cr.KilonewtonMeters))
                : null);
        // The Yield series is labeled "First yield" in its reading text, although its series name
        // is "Yield".
        SetMilestone(ChartSeries[4], results,
            ShowYield ? results?.YieldPoint : null, "First yield");
        SetMilestone(ChartSeries[5], results,
            ShowUltimate ? results?.UltimatePoint : null, "Ultimate");
        // The pin goes through the four-argument overload, which labels it "Pin" and uses the
        // signed moment.
        SetMarker(ChartSeries[6], results, PinnedState, "Pin");

        // Only a new result reframes the ranges — a display toggle or a pin must not
        // clamp the axes against any user zoom carried by the view.
        if (isNewResult && results is { Points.Length: > 0 })
            FitAxesToData(results);

        // Fill is created only for two or more points, because a single point encloses no area.
        lineSeries.Fill = results is { Points.Length: > 1 } ? MomentHue.CreateSeriesFillPaint() : null;
        // Runs after FitAxesToData, so label flipping uses the freshly set MaxLimit.
        PlaceMilestones();
    }

    private void FitAxesToData(MomentCurvatureResults results)
    {
        // Both extremes include 0, so the origin always falls within the fitted y range.
        double maxMoment_kNm = ComputeMaxMomentKNm(results);
        double minMoment_kNm = ComputeMinMomentKNm(results);

        // Curvature starts at 0 and gets 5% headroom; moments get 15% on each side. For example,
        // moments from -20 to 180 give y limits from -23 to 207.
        XAxes[0].MinLimit = 0;
        XAxes[0].MaxLimit = results.KappaMax * 1.05;
        YAxes[0].MinLimit = minMoment_kNm * 1.15;
        YAxes[0].MaxLimit = maxMoment_kNm * 1.15;
    }

    private static ObservablePoint[] ToChartPoints(EIReferenceLineProjector.Line line) =>
    [
        new(line.Start.Kappa, line.Start.M_kNm),
        new(line.End.Kappa, line.End.M_kNm)
    ];

    /// <summary>
    /// Append(0) keeps the sequence non-empty and makes the maximum at least zero.
    /// </summary>
    private static double ComputeMaxMomentKNm(MomentCurvatureResults results) =>
        results.Points.Select(p => results.SignedMomentAboutTheta(p).KilonewtonMeters).Append(0).Max();

    /// <summary>
    /// Append(0) makes the minimum at most zero, so an all-positive curve gets a lower limit of 0.
    /// </summary>
    private static double ComputeMinMomentKNm(MomentCurvatureResults results) =>
        results.Points.Select(p => results.SignedMomentAboutTheta(p).KilonewtonMeters).Append(0).Min();

    /// <summary>
    /// Clears the series when either the point or the results are missing; otherwise it places one
    /// marker at the signed moment.
    /// </summary>
    private static void SetMarker(LiveChartsCore.ISeries seriesObj, MomentCurvatureResults results, MomentCurvaturePoint point, string label) =>
        SetMarker(seriesObj, point is null || results is null
            ? null
            : new MomentCurvatureMarker(
                point.Kappa, results.SignedMomentAboutTheta(point).KilonewtonMeters, label));

    /// <summary>
    /// Like the pin overload, but labels the marker with its reading: the name and the signed
    /// moment.
    /// </summary>
    private static void SetMilestone(
        LiveChartsCore.ISeries seriesObj, MomentCurvatureResults results,
        MomentCurvaturePoint point, string name)
    {
        if (point is null || results is null)
        {
            SetMarker(seriesObj, marker: null);
            return;
        }

        var moment = results.SignedMomentAboutTheta(point).KilonewtonMeters;
        SetMarker(seriesObj, new MomentCurvatureMarker(
            point.Kappa, moment, Reading(name, moment)));
    }

    /// <summary>
    /// Leaves any series whose values are not a marker collection untouched. Clearing before adding
    /// keeps each marker series at no more than one point.
    /// </summary>
    private static void SetMarker(
        LiveChartsCore.ISeries seriesObj, MomentCurvatureMarker marker)
    {
        if (seriesObj.Values is not ObservableCollection<MomentCurvatureMarker> values) return;
        values.Clear();
        if (marker is not null) values.Add(marker);
    }

    /// <summary>
    /// Relies on points ordered by rising kappa. Queries below the first point or above the last
    /// are clamped to the end points.
    /// </summary>
    private static MomentCurvaturePoint InterpolatePoint(MomentCurvatureResults results, double kappa)
    {
        if (results.Points.Length == 0) return null;
        if (kappa <= results.Points[0].Kappa) return results.Points[0];
        if (kappa >= results.Points[^1].Kappa) return results.Points[^1];

        for (var i = 1; i < results.Points.Length; i++)
        {
            // Any earlier index with kappa at or above the query would already have returned, so
            // right.Kappa is greater than left.Kappa here and the divisor is never zero. For
            // example, points at 0.01 and 0.02 with a query of 0.015 give t = 0.5.
            if (kappa <= results.Points[i].Kappa)
            {
                var left = results.Points[i - 1];
                var right = results.Points[i];
                var t = (kappa - left.Kappa) / (right.Kappa - left.Kappa);
                return Lerp(left, right, t);
            }
        }

        return results.Points[^1];
    }

    /// <summary>
    /// Blends each numeric field linearly with weight t, converting unit quantities through their
    /// SI values. Convergence keeps the larger of the two, and Phase takes the nearer end, so t =
    /// 0.5 already takes b's phase.
    /// </summary>
    private static MomentCurvaturePoint Lerp(MomentCurvaturePoint a, MomentCurvaturePoint b, double t)
    {
        double L(double x, double y) => x + (y - x) * t;
        UnitsNet.Force LF(UnitsNet.Force x, UnitsNet.Force y) =>
            UnitsNet.Force.FromNewtons(L(x.Newtons, y.Newtons));
        UnitsNet.Torque LT(UnitsNet.Torque x, UnitsNet.Torque y) =>
            UnitsNet.Torque.FromNewtonMeters(L(x.NewtonMeters, y.NewtonMeters));
        UnitsNet.Pressure LP(UnitsNet.Pressure x, UnitsNet.Pressure y) =>
            UnitsNet.Pressure.FromPascals(L(x.Pascals, y.Pascals));
        // An unbounded depth on either side returns the unbounded depth (UnitsNet refuses infinity),
        // because blending through it would give a meaningless finite depth.
        UnitsNet.Length LL(UnitsNet.Length x, UnitsNet.Length y)
        {
            if (UnboundedDepth.IsUnbounded_m(x.Meters) || UnboundedDepth.IsUnbounded_m(y.Meters))
                return UnitsNet.Length.FromMeters(UnboundedDepth.Meters);
            return UnitsNet.Length.FromMeters(L(x.Meters, y.Meters));
        }

        return new MomentCurvaturePoint(
            L(a.Kappa, b.Kappa),
            L(a.KappaAcrossTheta, b.KappaAcrossTheta),
            LF(a.N, b.N),
            LT(a.M_x, b.M_x),
            LT(a.M_y, b.M_y),
            LT(a.M_xy, b.M_xy),
            L(a.EpsR, b.EpsR),
            LL(a.DepthNA, b.DepthNA),
            L(a.EpsTopFibre, b.EpsTopFibre),
            L(a.EpsBottomFibre, b.EpsBottomFibre),
            LP(a.SigmaTopConcrete, b.SigmaTopConcrete),
            LP(a.SigmaSteelMaxStrained, b.SigmaSteelMaxStrained),
            Math.Max(a.Convergence, b.Convergence),
            t < 0.5 ? a.Phase : b.Phase);
    }

    /// <summary>
    /// Returns angle 0 when both moments are below 1e-9 kNm, so pure axial load still has a defined
    /// bending axis.
    /// </summary>
    private static double ComputeBendingAxisFromLoadCase(LoadCombinationState lc)
    {
        if (Math.Abs(lc.Mx_kNm) < 1e-9 && Math.Abs(lc.My_kNm) < 1e-9) return 0;
        return UlsFailureStateResolver.BendingAxisFromLoads(
            UnitsNet.Torque.FromKilonewtonMeters(lc.Mx_kNm),
            UnitsNet.Torque.FromKilonewtonMeters(lc.My_kNm)).Radians;
    }

    /// <summary>
    /// Clears the ring first. A point is drawn only when Results exists, but HoveredPoint is always
    /// updated so bindings see the hover.
    /// </summary>
    public void SetHovered(MomentCurvaturePoint point)
    {
        if (ChartSeries[7] is not ScatterSeries<MomentCurvatureMarker> scatter) return;
        var values = (ObservableCollection<MomentCurvatureMarker>)scatter.Values;
        values.Clear();
        if (point is null)
        {
            HoveredPoint = point;
            return;
        }

        var results = Results;
        if (results is not null)
            values.Add(new MomentCurvatureMarker(point.Kappa, results.SignedMomentAboutTheta(point).KilonewtonMeters, "Hover"));
        HoveredPoint = point;
    }

    /// <summary>
    /// Snaps to the computed point with the nearest kappa, keeping the first on ties. Selecting the
    /// already-pinned point again unpins it. For example, with points at 0, 0.01 and 0.02, a
    /// candidate of 0.012 pins 0.01, and a second click near 0.01 clears the pin.
    /// </summary>
    public void TogglePinAtKappa(double kappaCandidate)
    {
        if (Results is null || Results.Points.Length == 0) return;
        var bestIndex = 0;
        var bestDistance = double.MaxValue;
        for (var i = 0; i < Results.Points.Length; i++)
        {
            var d = Math.Abs(Results.Points[i].Kappa - kappaCandidate);
            if (d < bestDistance) { bestDistance = d; bestIndex = i; }
        }
        var snapped = Results.Points[bestIndex].Kappa;
        if (SelectedKappa is not null && Math.Abs(SelectedKappa.Value - snapped) < 1e-9)
            SelectedKappa = null;
        else
            SelectedKappa = snapped;
    }

    /// <summary>
    /// Refits to the data when a curve exists; otherwise it falls back to the axes' own zoom reset.
    /// </summary>
    public void ResetZoom()
    {
        var results = Results;
        if (results is { Points.Length: > 0 })
            FitAxesToData(results);
        else
        {
            XAxes[0].ResetZoom();
            YAxes[0].ResetZoom();
        }
    }

    /// <summary>
    /// Disposes everything gathered in _subscriptions, which stops recomputes and chart rebuilds.
    /// </summary>
    public void Dispose() => _subscriptions.Dispose();
}
