using System.Collections.ObjectModel;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.WPF.Theming;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using SkiaSharp;
using ZalroNo.Section.WPF.ViewModels.Visualization;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// The owner of the capacity-plane cartesian layer: the sampled capacity arcs of the held cut
/// (Mx-N / My-N / Mx-My) drawn as thin dashed lines in the <c>Neutral</c> context colour, the
/// capacity-point tooltip labels set on the series collections through
/// <see cref="InteractionMarkerSeries.SetCapacityLabel"/>, and the theme repaint. Each line's
/// series is reused across frames so no update allocates a new chart object.
/// </summary>
internal sealed class CapacityPlaneLayer
{
    private const float StrokeWidth = 1.5f;

    /// <summary>The dashed <c>Neutral</c> plane colour — read live so a theme switch repaints it.</summary>
    private static SKColor ContextColor => UtilizationPalette.Neutral.AsSkColor();

    /// <summary>
    /// Binds the three plane lines into the host's series collections — the three capacity planes
    /// (Mx-N / My-N / Mx-My) — and remembers the collections for their tooltip labels.
    /// </summary>
    public void Append(ObservableCollection<ISeries> mxN, ObservableCollection<ISeries> myN, ObservableCollection<ISeries> mxMy)
    {
        // These collections are kept so Relabel can write tooltip labels. Until Append runs they
        // are null.
        _mxNSeries = mxN;
        _myNSeries = myN;
        _mxMySeries = mxMy;
        // Each call adds the same three series objects, so this runs once per host.
        mxN.Add(_mxN.Series);
        myN.Add(_myN.Series);
        mxMy.Add(_mxMy.Series);
    }

    /// <summary>Feeds each plane's capacity-arc points (empty when absent) and its own tooltip label.</summary>
    public void Apply(LoadCaseSlice? slice)
    {
        // A missing slice or plane clears that line to no points rather than leaving the previous
        // cut's arc on the chart.
        _mxN.Set(slice?.MxNAtCapacity is { } mxN ? ChartSeriesData.Arcs(mxN.Arcs, p => p.M_kNm, p => p.N_kN) : null);
        _myN.Set(slice?.MyNAtCapacity is { } myN ? ChartSeriesData.Arcs(myN.Arcs, p => p.M_kNm, p => p.N_kN) : null);
        _mxMy.Set(slice?.MxMyAtCapacity is { } mxMy ? ChartSeriesData.Arcs(mxMy.Arcs, p => p.Mx_kNm, p => p.My_kNm) : null);
        // The slice must be stored before Relabel, which reads _slice.
        _slice = slice;
        Relabel();
    }

    /// <summary>
    /// Rewrites all three plane tooltip labels from the current slice. Called by <see cref="Apply"/>
    /// on each new slice; the host may also call it with the slice unchanged so every tooltip tracks
    /// the current axis labels.
    /// </summary>
    public void Relabel()
    {
        // The slice is read once so all three labels come from the same slice.
        var slice = _slice;
        InteractionMarkerSeries.SetCapacityLabel(_mxNSeries, Label(slice?.MxNAtCapacity, AxisLabels.FormatSliceMhN_Math));
        InteractionMarkerSeries.SetCapacityLabel(_myNSeries, Label(slice?.MyNAtCapacity, AxisLabels.FormatSliceMvN_Math));
        InteractionMarkerSeries.SetCapacityLabel(_mxMySeries, Label(slice?.MxMyAtCapacity, AxisLabels.FormatSliceMhMv_Math));
    }

    /// <summary>
    /// Without a plane there is no held value to show, only the bare label.
    /// </summary>
    private static string Label<TPoint>(CapacityPlane<TPoint>? plane, Func<double, string> at) =>
        plane is not null ? $"Capacity point ({at(plane.Held_kN_kNm)})" : "Capacity point";

    /// <summary>Repaints the plane's dash colour from the current theme (a lightweight swap, not a rebuild).</summary>
    public void RepaintForTheme()
    {
        _mxN.Repaint();
        _myN.Repaint();
        _mxMy.Repaint();
    }

    /// <summary>
    /// One straight dashed-<c>Neutral</c> plane series, reused across frames: only its values
    /// change. The series is registered with <see cref="ChartLabelDeclutter.ObstructContour"/>.
    /// </summary>
    private sealed class Line
    {
        public LineSeries<ObservablePoint> Series { get; }

        /// <summary>
        /// This one collection is the series' Values for its whole life. Set clears and refills it,
        /// so the chart keeps the same series object.
        /// </summary>
        private readonly ObservableCollection<ObservablePoint> _values = [];

        public Line()
        {
            Series = new LineSeries<ObservablePoint>
            {
                Name = "CapacityPlane",
                Values = _values,
                Stroke = new SolidColorPaint(ContextColor) { StrokeThickness = StrokeWidth, PathEffect = new DashEffect([6, 4]) },
                Fill = null,
                GeometrySize = 0,
                GeometryStroke = null,
                GeometryFill = null,
                LineSmoothness = 0,
                IsHoverable = false,
                IsVisibleAtLegend = false,
                AnimationsSpeed = TimeSpan.Zero,
            };
            // Registered once per series, when the line is constructed.
            ChartLabelDeclutter.ObstructContour(Series);
        }

        public void Set(List<ObservablePoint>? points)
        {
            // Clearing first means a null or empty point list leaves the line with nothing drawn.
            _values.Clear();
            if (points is not null)
            {
                foreach (var point in points)
                {
                    _values.Add(point);
                }
            }
            // Repainting here lets each update also pick up a theme change made since the last
            // one.
            Repaint();
        }

        public void Repaint()
        {
            // The colour is swapped in place only while Stroke is still a SolidColorPaint; any
            // other paint is left untouched.
            if (Series.Stroke is SolidColorPaint paint)
            {
                paint.Color = ContextColor;
            }
        }
    }

    private readonly Line _mxN = new();
    private readonly Line _myN = new();
    private readonly Line _mxMy = new();
    private ObservableCollection<ISeries>? _mxNSeries;
    private ObservableCollection<ISeries>? _myNSeries;
    private ObservableCollection<ISeries>? _mxMySeries;
    private LoadCaseSlice? _slice;
}
