using System.Collections.ObjectModel;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.WPF.Theming;
using ZalroNo.UI.Visualization;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

namespace ZalroNo.Section.WPF.ViewModels.Visualization;

/// <summary>
/// The six MSS control-point sub-series layered onto a section interaction chart.
/// Each
/// takes the current accent ramp's stroke as its core fill with a thin
/// <b><see cref="SectionChartTheme.SecondaryInk">secondary-ink</see></b> outline,
/// and points + labels stay in the chart (the interaction chart carries no
/// show/hide toggles, so these markers are always in view).
///
/// One type shared by the strength (Missing K) and demand (Missing ρ) charts — both
/// answer the same control-point question off an <see cref="InteractionCurves"/>
/// result. The strength view model keeps
/// <see cref="Series"/> to splat into its collection; the demand view model instead
/// <see cref="Append">appends</see> onto its own, which already owns the
/// mini-graph — so neither re-implements the layering.
///</summary>
internal sealed class ControlPointMarkerLayer
{
    /// <summary>
    /// This order sets the order of the sub-series in Append, and Set walks the same list. A kind
    /// left out here gets neither a series nor markers.
    /// </summary>
    public static readonly EnvelopeControlPointKind[] Kinds =
    [
        EnvelopeControlPointKind.CompressionTip,
        EnvelopeControlPointKind.TruncationExtreme,
        EnvelopeControlPointKind.TendonDecompression,
        EnvelopeControlPointKind.Balanced,
        EnvelopeControlPointKind.PureBending,
        EnvelopeControlPointKind.TensionTip,
    ];

    /// <summary>
    /// Every paint handed to a series is kept here so RepaintForTheme can recolour it in place.
    /// Each Append call adds six more of each.
    /// </summary>
    private readonly List<SolidColorPaint> _coreFills = [];
    private readonly List<SolidColorPaint> _halos = [];
    private ISectionChartTheme _theme;

    public ControlPointMarkerLayer(ISectionChartTheme theme) => _theme = theme;

    /// <summary>The plotted sub-series' <c>Name</c> — "ControlPoint" + the kind, never
    /// localized. A view model excludes these names from its field-bound series
    /// maintenance.</summary>
    public static string SeriesName(EnvelopeControlPointKind kind) => $"ControlPoint{kind}";

    /// <summary>Adds the six (initially empty) sub-series to
    /// <paramref name="series"/>.</summary>
    public void Append(ObservableCollection<ISeries> series)
    {
        // Calling this twice on one collection adds a second set with the same names. Set then
        // feeds only the first series of each name.
        foreach (var kind in Kinds) series.Add(Create(kind));
    }

    /// <summary>Projects the curves' six control points into the three axial
    /// drawings and splices them onto the sub-series already in them.</summary>
    /// <param name="axes">Which bending axes the drawings show and in what order. A
    /// view plotting axes other than M3/M2 must pass matching axes, or the markers
    /// land in the wrong places (or off the chart) —
    /// <see cref="InteractionChartAxes.Default"/> is the M-N drawing's natural system,
    /// not an assumption the drawings share it.</param>
    public static void Draw(
        ObservableCollection<ISeries> mxn, ObservableCollection<ISeries> myn,
        ObservableCollection<ISeries> mxmy, InteractionCurves? curves,
        InteractionChartAxes axes)
    {
        // Null curves give every sub-series an empty list, so the previous markers never stay on
        // screen.
        Set(mxn, curves is null
            ? []
            : ControlPointMarkerProjection.ForMxN(curves, axes));
        Set(myn, curves is null
            ? []
            : ControlPointMarkerProjection.ForMyN(curves, axes));
        // The M-M projection of the curves takes no axes, so here the axes choice affects only the
        // two M-N drawings.
        Set(mxmy, curves is null
            ? []
            : ControlPointMarkerProjection.ForMxMy(curves));
    }

    /// <summary>
    /// Projects one SLS <paramref name="slice"/>'s six SLS-specific control points into the
    /// three axial drawings and splices them onto the sub-series already in them — the SLS
    /// counterpart of <see cref="Draw(ObservableCollection{ISeries}, ObservableCollection{ISeries}, ObservableCollection{ISeries}, InteractionCurves?, InteractionChartAxes)"/>, fed by the SLS slice's own ribbon instead of the
    /// bundled ULS curves.
    /// </summary>
    public static void Draw(
        ObservableCollection<ISeries> mxn, ObservableCollection<ISeries> myn,
        ObservableCollection<ISeries> mxmy, LoadCaseSlice? slice,
        InteractionChartAxes axes)
    {
        // A null slice empties the markers in all three drawings. Unlike the curves overload, the
        // M-M projection here also takes the axes.
        Set(mxn, slice is null ? [] : ControlPointMarkerProjection.ForMxN(slice, axes));
        Set(myn, slice is null ? [] : ControlPointMarkerProjection.ForMyN(slice, axes));
        Set(mxmy, slice is null ? [] : ControlPointMarkerProjection.ForMxMy(slice, axes));
    }

    /// <summary>
    /// Routes each marker to the sub-series named for its kind. A collection lacking that name, or
    /// holding it with another point type, is skipped without error. A kind with no marker gets an
    /// empty list, which hides its point.
    /// </summary>
    private static void Set(ObservableCollection<ISeries> series,
        IReadOnlyList<ControlPointMarker> markers)
    {
        foreach (var kind in Kinds)
        {
            var name = SeriesName(kind);
            // Each draw assigns a new list, replacing the ObservableCollection the series started
            // with.
            if (series.FirstOrDefault(s => s.Name == name) is ISeries<ControlPointMarker> sub)
                sub.Values = markers.Where(m => m.Kind == kind).ToList();
        }
    }

    /// <summary>
    /// Rebuilds the marker colours from the current accent ramp's stroke and the theme's
    /// secondary-ink outline —
    /// <see cref="Create"/> captured both at construction, and LiveCharts paints never
    /// refresh on their own. Both paints are owned by this layer, so they are repainted
    /// in place.
    /// </summary>
    public void RepaintForTheme()
    {
        // The ramp is read once per repaint. Paints created later by Create take whatever ramp is
        // current at that time.
        var core = CoreColor;
        foreach (var paint in _coreFills) paint.Color = core;
        var halo = SectionChartTheme.SecondaryInk(_theme.IsDarkTheme);
        foreach (var paint in _halos) paint.Color = halo;
    }

    private static SKColor CoreColor => AccentRamp.Current.Stroke.AsSkColor();

    private ScatterSeries<ControlPointMarker, CircleGeometry, LabelGeometry> Create(EnvelopeControlPointKind kind)
    {
        var core = new SolidColorPaint(CoreColor);
        _coreFills.Add(core);
        var halo = new SolidColorPaint(SectionChartTheme.SecondaryInk(_theme.IsDarkTheme)) { StrokeThickness = 1 };
        _halos.Add(halo);
        // Animations are off, so markers jump straight to new values. Mapping plots the marker's
        // own X and Y. Balanced and KCompressionTensionTransition labels sit centred on the point;
        // the other four sit to its right.
        var series = new ScatterSeries<ControlPointMarker, CircleGeometry, LabelGeometry>
        {
            Name = SeriesName(kind),
            Values = new ObservableCollection<ControlPointMarker>(),
            // CODES line thickness * 2 for points.
            GeometrySize = 10,
            Fill = core,
            Stroke = halo,
            IsVisibleAtLegend = false,
            AnimationsSpeed = TimeSpan.Zero,
            Mapping = (p, _) => new Coordinate(p.X, p.Y),
            DataLabelsSize = ChartLabelPlate.TextSize,
            DataLabelsPaint = _theme.CreateReadingLabelPaint(),
            DataLabelsPadding = ChartLabelPlate.Padding,
            DataLabelsPosition = kind is
                EnvelopeControlPointKind.Balanced
                or EnvelopeControlPointKind.PureBending
                ? DataLabelsPosition.Middle
                : DataLabelsPosition.Right,
            DataLabelsFormatter = p => p.Model!.Name,
        };
        // CODES label plate, same halo as the section charts.
        series.PointMeasured += point =>
        {
            // This runs on every measure, so the plate picks up the theme's current chart fill
            // without a separate repaint.
            if (point.Label is { } label) ChartLabelPlate.Apply(label, _theme);
        };
        // Registers the labels with the declutter solve, so their placement is settled there
        // rather than fixed by DataLabelsPosition alone.
        ChartLabelDeclutter.Track(series, LabelMobility.Anchored, 0, ChartLabelRole.Free);
        return series;
    }
}
