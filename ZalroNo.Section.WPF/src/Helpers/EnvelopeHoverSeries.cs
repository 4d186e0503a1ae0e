using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.WPF.Theming;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.Kernel.Sketches;
using SkiaSharp;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// The bundled Capacity Envelope's hover snap to the nearest converged-branch point, styled and
/// shared by both the standalone Envelope tab and the Structure Capacity editor's Envelope
/// pane. Appended last so the indicator draws above every curve and the strain tint; the cursor
/// crosshair stays above even it.
/// </summary>
internal static class EnvelopeHoverSeries
{
    /// <summary>Stays stable so <see cref="Find"/> can pick the indicator out of a chart's series.</summary>
    private const string SeriesName = "EnvelopeHoverSnap";

    /// <summary>The indicator dot's size, in DIPs.</summary>
    internal const float IndicatorSize = 10f;

    /// <summary>
    /// Read from AccentRamp.Current on every access, so each paint built or recoloured picks up the
    /// accent live at that moment.
    /// </summary>
    private static SKColor IndicatorColor => AccentRamp.Current.Stroke.AsSkColor();
    private static SKColor IndicatorHalo => SectionChartTheme.SecondaryInk(AccentRamp.IsDark);

    /// <summary>
    /// The indicator's brush, for WPF chrome that must echo the dot - the moment tab's synced
    /// hover marker. Frozen, and built from <see cref="AccentRamp.Current"/> on each read.
    /// </summary>
    public static Brush IndicatorBrush => Frozen(new SolidColorBrush(AccentRamp.Current.Stroke));

    /// <summary>The indicator dot's outline, for the matching WPF chrome pen.</summary>
    public static Pen IndicatorPen => Frozen(new Pen(Frozen(new SolidColorBrush(
        Color.FromArgb(IndicatorHalo.Alpha, IndicatorHalo.Red, IndicatorHalo.Green, IndicatorHalo.Blue))), 1));

    /// <summary>
    /// Returns the same instance it froze, so a brush or pen can be frozen inside the expression
    /// that builds it.
    /// </summary>
    private static T Frozen<T>(T freezable) where T : Freezable
    {
        freezable.Freeze();
        return freezable;
    }
    /// <summary>
    /// Recolours whatever indicator each chart already holds when the accent changes - the
    /// session cache restores one before the host window ever shows, so it must follow the
    /// theme's ramp the same way the marker and the drag reference line do.
    /// </summary>
    public static void RepaintForTheme(params IEnumerable<ISeries>[] charts)
    {
        foreach (var series in charts)
        {
            // A chart that holds no indicator is skipped.
            if (Find(series) is not { } scatter) continue;

            // Only solid paints are recoloured; any other paint type keeps its colour.
            if (scatter.Fill is SolidColorPaint fill) fill.Color = IndicatorColor;
            if (scatter.Stroke is SolidColorPaint halo) halo.Color = IndicatorHalo;
        }
    }

    /// <summary>Appends a fresh, empty indicator to each chart.</summary>
    public static void Append(params ObservableCollection<ISeries>[] charts)
    {
        foreach (var chart in charts) chart.Add(Create());
    }

    /// <summary>
    /// Snaps the pointer to whichever branch point is nearest and reports it in the same screen
    /// pixels the chart measures its tooltips with - that reach, not a data-space distance, is
    /// what keeps the snap forgiving even on a sub-millimetre moment and tie scale. Maps through
    /// the chart's own scaler, because LiveCharts draws with the Y axis inverted.
    /// </summary>
    public static EnvelopeHoverHit? TryHover(
        ICartesianChartView chart, System.Windows.Point pointer, IReadOnlyList<EnvelopeCurvePoint> curve)
    {
        // An empty curve gives no hit, and so does a pointer the scaler cannot map. The second
        // probe, one pixel right and down, measures how much data one pixel spans on each axis.
        if (curve.Count == 0
            || ChartScale.PixelsToData(chart, new(pointer.X, pointer.Y)) is not { } data
            || ChartScale.PixelsToData(chart, new(pointer.X + 1, pointer.Y + 1)) is not { } unit)
        {
            return null;
        }

        // The spans are taken as absolute because the Y axis is inverted, so unit.Y - data.Y comes
        // out negative; -0.5 per pixel is passed as 0.5.
        return EnvelopeHoverSnap.Snap(curve, data.X, data.Y,
            Math.Abs(unit.X - data.X), Math.Abs(unit.Y - data.Y), 24d);
    }

    /// <summary>Moves the indicator to <paramref name="point"/>.</summary>
    public static void Indicate(ObservableCollection<ISeries> series, EnvelopeCurvePoint point) =>
        Indicate(series, [(point.X, point.Y)]);

    /// <summary>Shows the indicator at each of <paramref name="points"/>.</summary>
    /// <remarks>
    /// Mutated in place rather than replaced, so LiveCharts repaints without relaying the
    /// collection change - and skipped at zero difference outright, which is what keeps a still
    /// cursor from invalidating the chart every pass.
    /// </remarks>
    public static void Indicate(IEnumerable<ISeries> series, IReadOnlyList<(double X, double Y)> points)
    {
        // Without an indicator backed by an observable collection, nothing happens, not even the
        // recolour below.
        if (Find(series) is not { } scatter
            || scatter.Values is not ObservableCollection<ObservablePoint> values) return;

        // Tracks the live accent so a cached session chart's indicator recolours on load, too.
        if (scatter.Fill is SolidColorPaint fill) fill.Color = IndicatorColor;
        // ObservablePoint holds nullable coordinates, hence the casts. Order counts: the same
        // points in a different order are treated as a change.
        if (values.Count == points.Count
            && values.Select(value => (value.X, value.Y)).SequenceEqual(points.Select(p => ((double?)p.X, (double?)p.Y)))) return;

        // Clearing and re-adding raises one collection notification per step.
        values.Clear();
        foreach (var point in points) values.Add(new(point.X, point.Y));
    }

    /// <summary>Clears every chart's indicator, the pointer having left the plot.</summary>
    public static void ClearIndicators(params IEnumerable<ISeries>[] charts)
    {
        // Only a non-empty indicator is cleared, so pointer moves off the plot raise no
        // notifications once it is empty.
        foreach (var series in charts)
            if (Find(series) is { } scatter
                && scatter.Values is ObservableCollection<ObservablePoint> values
                && values.Count > 0)
            {
                values.Clear();
            }
    }

    /// <summary>
    /// Matched by name, first match only; any later series with the same name is ignored.
    /// </summary>
    private static ScatterSeries<ObservablePoint>? Find(IEnumerable<ISeries> series) =>
        series.OfType<ScatterSeries<ObservablePoint>>().FirstOrDefault(s => s.Name == SeriesName);

    /// <summary>Builds the indicator series. Shared so both charts style it identically.</summary>
    public static ScatterSeries<ObservablePoint> Create() => new()
    {
        Name = SeriesName,
        Values = new ObservableCollection<ObservablePoint>(),
        GeometrySize = IndicatorSize,
        // LiveCharts paints with SkiaSharp, so the accent is carried over by value. A solid
        // paint is what the indicator methods above look for when recolouring.
        Fill = new SolidColorPaint(IndicatorColor),
        // A theme-toned halo keeps the dot distinct wherever it lands on a same-hued curve.
        Stroke = new SolidColorPaint(IndicatorHalo) { StrokeThickness = 1f },
        IsHoverable = false,
        IsVisibleAtLegend = false,
        // No easing, so a still cursor needs no frames.
        AnimationsSpeed = TimeSpan.Zero,
    };
}
