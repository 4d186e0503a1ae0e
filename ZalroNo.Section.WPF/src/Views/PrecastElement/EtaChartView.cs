/*
 * Draws the utilisation curve of the member drawing found on the nearest ancestor whose
 * DataContext is a MemberTabViewModel, and redraws when that drawing's Elevation changes or any of
 * its own properties is set. Heights map through Y, whose scale Top depends on the curve's largest
 * ratio, and positions along the span map through the same MemberAxis as the elevation above.
 * HoverAt turns a pointer x back into metres and picks the nearest point. OnRender records where
 * it drew the limit label, so CursorBreaks only reports it after a render that reached the label.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.ViewModels.PrecastElement;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>
/// The utilisation η along the span: one line over the member axis, the limit η = 1 dashed, the marked point
/// ringed. Reading near a point gives that point's hover card.
/// </summary>
public sealed class EtaChartView : FrameworkElement
{
    /// <summary>
    /// Room above and below the plot, in device-independent pixels; ChartPlot subtracts both from
    /// the element's height.
    /// </summary>
    private const double PlotTop = 8;
    private const double PlotBottom = 12;
    private MemberDrawingViewModel? _drawing;

    /// <summary>
    /// Each of these is registered through Drawn as an object-typed property with AffectsRender, so
    /// setting any of them schedules a redraw.
    /// </summary>
    public static readonly DependencyProperty ReadsProperty = Drawn(nameof(Reads));
    public static readonly DependencyProperty ProjectProperty = Drawn(nameof(Project));
    public static readonly DependencyProperty SelectionColourProperty = Drawn(nameof(SelectionColour));
    public static readonly DependencyProperty ChartProperty = Drawn(nameof(Chart));
    public static readonly DependencyProperty DividerProperty = Drawn(nameof(Divider));
    public static readonly DependencyProperty DepartureMarkersProperty = Drawn(nameof(DepartureMarkers));
    public static readonly DependencyProperty ArrivalMarkersProperty = Drawn(nameof(ArrivalMarkers));
    public static readonly DependencyProperty ComponentSpansProperty = Drawn(nameof(ComponentSpans));
    public static readonly DependencyProperty FormulasProperty = Drawn(nameof(Formulas));
    public static readonly DependencyProperty PickedOffsetProperty = Drawn(nameof(PickedOffset));
    public static readonly DependencyProperty MarkedProperty = DependencyProperty.Register(nameof(Marked), typeof(EtaPoint),
        typeof(EtaChartView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public object? Reads { get => GetValue(ReadsProperty); set => SetValue(ReadsProperty, value); }
    public object? Project { get => GetValue(ProjectProperty); set => SetValue(ProjectProperty, value); }
    public object? SelectionColour { get => GetValue(SelectionColourProperty); set => SetValue(SelectionColourProperty, value); }
    public object? Chart { get => GetValue(ChartProperty); set => SetValue(ChartProperty, value); }
    public object? Divider { get => GetValue(DividerProperty); set => SetValue(DividerProperty, value); }
    public object? DepartureMarkers { get => GetValue(DepartureMarkersProperty); set => SetValue(DepartureMarkersProperty, value); }
    public object? ArrivalMarkers { get => GetValue(ArrivalMarkersProperty); set => SetValue(ArrivalMarkersProperty, value); }
    public object? ComponentSpans { get => GetValue(ComponentSpansProperty); set => SetValue(ComponentSpansProperty, value); }
    public object? Formulas { get => GetValue(FormulasProperty); set => SetValue(FormulasProperty, value); }
    public object? PickedOffset { get => GetValue(PickedOffsetProperty); set => SetValue(PickedOffsetProperty, value); }

    /// <summary>The point ringed on the curve, the one whose card shows.</summary>
    public EtaPoint? Marked { get => (EtaPoint?)GetValue(MarkedProperty); set => SetValue(MarkedProperty, value); }

    /// <summary>The plot's own height, the most the plot stack lets this chart grow to.</summary>
    public double ChartPlot => Math.Max(0, ActualHeight - PlotTop - PlotBottom);

    /// <summary>The labels the cursor line breaks around: the limit's label.</summary>
    public IEnumerable<Rect> CursorBreaks => _limitLabel is { } label ? [label] : [];

    /// <summary>
    /// Set during OnRender and cleared at its start, so it stays null before the first render and
    /// after a render that drew nothing.
    /// </summary>
    private Rect? _limitLabel;

    public EtaChartView()
    {
        MinHeight = 60;
        // FindDrawing walks parents that only exist once the element is in the tree, so Loaded
        // repeats the lookup; Follow ignores it when the same drawing comes back.
        DataContextChanged += (_, _) => Follow(FindDrawing());
        Loaded += (_, _) => Follow(FindDrawing());
    }

    private MemberDrawingViewModel? FindDrawing()
    {
        // Starts at this element itself and falls back to the logical parent where there is no
        // visual parent; the first MemberTabViewModel found wins.
        for (DependencyObject? node = this; node is not null; node = VisualTreeHelper.GetParent(node) ?? (node as FrameworkElement)?.Parent)
            if (node is FrameworkElement { DataContext: MemberTabViewModel tab }) return tab.Drawing;
        return null;
    }

    /// <summary>
    /// A missing drawing or elevation, or a curve whose IsDefault is true, all read as an empty
    /// curve.
    /// </summary>
    private IReadOnlyList<EtaPoint> Curve => _drawing?.Elevation?.EtaCurve is { IsDefault: false } curve ? curve : [];

    private MemberAxis? Axis => _drawing?.Elevation is { } elevation ? MemberAxis.Of(this, elevation.Length_m) : null;

    /// <summary>
    /// At least 1.5 and otherwise 10% above the highest ratio, so the η = 1 line always lies inside
    /// the plot: a peak of 0.8 gives 1.5, a peak of 2.0 gives 2.2, and an empty curve gives 1.5.
    /// </summary>
    private double Top => Math.Max(1.5, Curve.Select(p => p.Ratio).DefaultIfEmpty(1).Max() * 1.1);

    /// <summary>
    /// Ratio 0 lands at the plot's bottom and Top at PlotTop; with a height of 120 (plot 100) and
    /// Top 1.5, ratio 1 lands at 8 + (1 − 0.667) × 100 ≈ 41.3.
    /// </summary>
    private double Y(double ratio) => PlotTop + (1 - ratio / Top) * ChartPlot;

    /// <summary>The curve point nearest <paramref name="at"/> along the span, with its card; none off the plot.</summary>
    public (EnvelopeHoverCard Card, EtaPoint Point)? HoverAt(Point at)
    {
        // No card without an axis, without points, or for a pointer left of Left or right of
        // Right.
        if (Axis is not { } axis || Curve.Count == 0 || at.X < axis.Left || at.X > axis.Right) return null;
        var x_m = axis.MetresAt(at.X);
        // Nearest by absolute distance in metres; on a tie the earlier point in the curve wins,
        // and the count check above makes the result non-null.
        var point = Curve.MinBy(p => Math.Abs(p.X_m - x_m))!;
        var rows = new List<EnvelopeHoverRow>
        {
            new("Utilisation, $\\eta$", point.Eta),
            new("Check", point.Check),
            new("Position", point.X_m.ToString("0.00", CultureInfo.CurrentCulture), "m"),
        };
        return (new EnvelopeHoverCard(point.Fails ? "Fails" : "Holds", rows), point);
    }

    private void Follow(MemberDrawingViewModel? drawing)
    {
        // Returning early keeps a repeat call from adding a second handler to the same drawing.
        if (ReferenceEquals(drawing, _drawing)) return;
        // Unhooking the previous drawing means only the current one's changes redraw this view.
        if (_drawing is not null) _drawing.PropertyChanged -= OnDrawingChanged;
        _drawing = drawing;
        if (_drawing is not null) _drawing.PropertyChanged += OnDrawingChanged;
        InvalidateVisual();
    }

    private void OnDrawingChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only an Elevation change redraws; the curve is read from it on every render.
        if (e.PropertyName is nameof(MemberDrawingViewModel.Elevation)) InvalidateVisual();
    }

    private static DependencyProperty Drawn(string name) => DependencyProperty.Register(name, typeof(object), typeof(EtaChartView),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    protected override void OnRender(DrawingContext context)
    {
        _limitLabel = null;
        // With no axis or no height left for the plot nothing is drawn, and CursorBreaks stays
        // empty.
        if (Axis is not { } axis || ChartPlot <= 0) return;
        var ink = TryFindResource("TextFillColorSecondaryBrush") as Brush ?? Brushes.Gray;
        var line = TryFindResource("AccentFillColorDefaultBrush") as Brush ?? Brushes.SteelBlue;
        var limit = new Pen(ink, 1) { DashStyle = DashStyles.Dash };
        context.DrawLine(limit, new Point(axis.Left, Y(1)), new Point(axis.Right, Y(1)));
        var label = new FormattedText("η = 1", CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 10, ink,
            VisualTreeHelper.GetDpi(this).PixelsPerDip);
        // Right-aligned 4 px left of the axis start and centred on the limit line, so it sits in
        // the margin outside the span.
        var labelAt = new Point(axis.Left - label.Width - 4, Y(1) - label.Height / 2);
        context.DrawText(label, labelAt);
        _limitLabel = new Rect(labelAt, new Size(label.Width, label.Height));

        // Sorted by position so the line runs left to right whatever order the curve holds.
        var points = Curve.OrderBy(p => p.X_m).Select(p => new Point(axis.XAt(p.X_m), Y(p.Ratio))).ToList();
        // A single point makes no line; at most the ring below is drawn.
        if (points.Count > 1)
        {
            var curve = new StreamGeometry();
            using (var figure = curve.Open())
            {
                // Unfilled and open, so the polyline is only stroked.
                figure.BeginFigure(points[0], false, false);
                figure.PolyLineTo(points.Skip(1).ToList(), true, false);
            }
            context.DrawGeometry(null, new Pen(line, 1.5), curve);
        }

        // The ring is drawn at the marked point's own position and ratio, whether or not that
        // point lies in the current curve.
        if (Marked is { } marked)
            context.DrawEllipse(null, new Pen(line, 1.5), new Point(axis.XAt(marked.X_m), Y(marked.Ratio)), 5, 5);
    }
}
