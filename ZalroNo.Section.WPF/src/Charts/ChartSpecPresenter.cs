using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ZalroNo.Section.Core.Charts;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.Theming;
using ZalroNo.UI.Charts.Factories;
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.WPF;
using ReactiveUI;
using LineSeries = LiveChartsCore.SkiaSharpView.LineSeries<LiveChartsCore.Defaults.ObservablePoint>;
using Point = System.Windows.Point;

namespace ZalroNo.Section.WPF.Charts;

/// <summary>
///     Draws one <see cref="ChartSpec" /> onto one WPF chart, and keeps it drawn: it repaints whenever the theme or
///     the spec changes, and re-places the labels whenever the plot changes size.
///     <para>
///         Everything that has to look different on a dark plate lives in <see cref="SectionChartTheme" /> and
///         <see cref="HuedChartTheme" />.
///     </para>
/// </summary>
public static class ChartSpecPresenter
{
    private const float LiftStep = 0.25f;
    private const int LiftSteps = 24;
    internal const float CursorDotSize = 9f;
    internal const float CursorDotRing = 2f;
    private const double TickLabelGap = 6d;
    private const double TickLabelSpacing = 18d;
    private const int MostIntervalsHeld = 3;
    private const double LeastPlotHeight = 40d;
    private const double LabelHeight = 16.5;
    private const double LabelGap = 2d;
    private const double CursorClearance = 8d;
    private const double PushSlack = 1d;
    private const double StackedShareOfWidth = 0.35;
    private const double RightOverhang = 20d;
    private const double MostLabelRoomShare = 0.4;
    private const byte GradientFullAlpha = 120;
    private const byte GradientFaintAlpha = 10;
    internal const float GuideThickness = 1f;
    private const double RightHalf = 0.6;
    private const float CentredLift = 0.9848485f;
    private const double PlateHalfHeights = 0.6;
    private const double ReadingMaxWidth = 480d;
    private const double PlateShareOfWidthPerCharacter = 0.012;
    private const double PlateShareOfWidthPadding = 0.02;
    private const double PlotHeightInPlates = 4.5;
    private const double MostExtraDrop = 3d;
    internal const float DotSize = 10f;
    internal const float PeakRingThickness = 1.8f;
    private const double PeakLabelGap = 3d;
    internal const double ReadingSize = 12d;
    internal const double PeakSize = 10.5;
    private const int ReadingLayer = 10;
    private const float ReadingDrop = 1.2f;
    private const float ReadingClearance = 0.15f;

    /// <summary>
    ///     Binds <paramref name="specs" /> to <paramref name="chart" />: each spec is drawn onto the chart in full, as
    ///     axes, series, limit lines and point labels.
    ///     <para>Disposing the returned handle stops drawing and releases the subscriptions.</para>
    /// </summary>
    public static IDisposable Bind(CartesianChart chart, IObservable<ChartSpec> specs, ISectionChartTheme theme)
    {
        return Bound(chart, specs: specs, readings: null, theme);
    }

    /// <summary>
    ///     As <see cref="Bind(CartesianChart, IObservable{ChartSpec}, ISectionChartTheme)" />, with a cursor dot that
    ///     shows the latest of <paramref name="readings" /> on the same scale as the curve, labelled beside it.
    /// </summary>
    public static IDisposable Bind(
        CartesianChart chart,
        IObservable<ChartSpec> specs,
        IObservable<CurveSeriesData?> readings,
        ISectionChartTheme theme)
    {
        return Bound(chart, specs, readings, theme);
    }

    /// <summary>
    ///     The shared body of the <see cref="Bind" /> overloads, which differ only in whether there is a reading.
    /// </summary>
    private static IDisposable Bound(
        CartesianChart chart,
        IObservable<ChartSpec> specs,
        IObservable<CurveSeriesData?>? readings,
        ISectionChartTheme theme)
    {
        var subscriptions = new CompositeDisposable();

        var currentSpec = ChartSpec.Empty;
        CurveSeriesData? currentReading = null;

        var drawnAxis = ChartSpec.Empty.YAxis;
        var drawnCurve = ImmutableArray<CurvePoint>.Empty;
        LiveChartsCore.SkiaSharpView.LineSeries<LiveChartsCore.Defaults.ObservablePoint, LiveChartsCore.SkiaSharpView.Drawing.Geometries.CircleGeometry, ReadingLabelGeometry>? cursor = null;

        // The labels are placed against the plot's size: they are laid out when drawn, then again every time the
        // plot changes size.
        var cursorPaint = null as SolidColorPaint;
        var latestPlotWidth = 0d;
        var latestPlotHeight = 0d;
        var placedPlotHeight = 0d;
        var placedPlotWidth = 0d;
        AxisSpec? drawnXAxis = null;
        var drawnPlaces = ImmutableDictionary<int, Place>.Empty;
        var plotted = Array.Empty<ISeries>();

        // UpdateFinished reports the plot size the chart actually used; SizeChanged only gives an
        // estimate from ActualWidth and ActualHeight.
        chart.UpdateFinished += OnUpdateFinished;
        subscriptions.Add(Disposable.Create(() => chart.UpdateFinished -= OnUpdateFinished));
        chart.SizeChanged += OnSizeChanged;
        subscriptions.Add(Disposable.Create(() => chart.SizeChanged -= OnSizeChanged));

        // All drawing touches the chart, so each stream is moved onto the UI thread. Specs equal
        // to the last one are skipped.
        subscriptions.Add(specs.DistinctUntilChanged().ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(Draw));

        if (readings is not null)
        {
            subscriptions.Add(readings.ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(WriteReading));
        }

        // A theme change redraws the current spec; before any spec arrives, that is the empty one.
        subscriptions.Add(theme.ThemeChanged.ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => Draw(currentSpec)));

        return subscriptions;

        void Draw(ChartSpec spec)
        {
            // Set before Placed, which reads currentSpec and drawnCurve.
            currentSpec = spec;

            // One slot per spec series, then the cursor when there are readings, and the hover
            // series always last. lines[^2] and lines[^1] rely on this order.
            var lines = new ISeries[spec.Series.Length + (readings is not null ? 1 : 0) + 1];

            drawnCurve = spec.Series.FirstOrDefault(series => series.Role == CurveRole.Primary)?.Points ??
                         ImmutableArray<CurvePoint>.Empty;
            (drawnAxis, drawnPlaces) = Placed(
                latestPlotWidth > 0 ? latestPlotWidth : PlotWidth(chart),
                latestPlotHeight > 0 ? latestPlotHeight : PlotHeight(chart));

            for (var i = 0; i < spec.Series.Length; i++)
            {
                lines[i] = BuildSeries(theme, spec.Series[i], drawnAxis, drawnPlaces.GetValueOrDefault(i));
            }

            if (readings is not null)
            {
                cursor = Dot(theme,
                    Array.Empty<LiveChartsCore.Defaults.ObservablePoint>(),
                    AccentRamp.Current.Stroke.AsSkColor(),
                    null,
                    0,
                    DataLabelsPosition.Right,
                    ReadingClearance);
                cursorPaint = SectionChartTheme.CursorReadingPaint(AccentRamp.Current.Stroke.AsSkColor());
                // PlaceReading pulls the label in by CursorDotSize / 2.
                cursor.GeometrySize = CursorDotSize;
                cursor.GeometryFill = new SolidColorPaint(AccentRamp.Current.Stroke.AsSkColor());
                cursor.GeometryStroke = new SolidColorPaint(SectionChartTheme.ReadingPlate(theme.IsDarkTheme), CursorDotRing);
                // No animation, so the dot jumps to each new reading instead of trailing behind
                // it.
                cursor.AnimationsSpeed = TimeSpan.Zero;
                // The cursor series is rebuilt on every draw, so the last reading is written onto
                // the new one.
                WriteReading(currentReading);
                lines[^2] = cursor;
            }

            lines[^1] = EnvelopeHoverSeries.Create();
            plotted = lines;

            chart.Series = plotted;
            // Uses the width Placed has just stored.
            DrawXAxis(Staggered(spec.XAxis, placedPlotWidth));
            chart.YAxes = [BuildAxis(theme, drawnAxis, false)];
        }

        (AxisSpec?, ImmutableDictionary<int, Place>) Placed(double plotWidth, double plotHeight)
        {
            // Remembered so that a redraw at an unchanged size can be told apart from one at a new size.
            placedPlotHeight = plotHeight;
            placedPlotWidth = plotWidth;

            return ChartSpecPresenter.Placed(currentSpec, drawnCurve, plotHeight, plotWidth);
        }

        void DrawXAxis(AxisSpec axis)
        {
            drawnXAxis = axis;
            chart.XAxes = [BuildAxis(theme, axis, true)];
        }

        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            latestPlotWidth = PlotWidth(chart);
            latestPlotHeight = PlotHeight(chart);
            Replace(latestPlotWidth, latestPlotHeight);
        }

        void OnUpdateFinished(IChartView view)
        {
            latestPlotWidth = view.CoreChart.DrawMarginSize.Width;
            latestPlotHeight = view.CoreChart.DrawMarginSize.Height;
            Replace(latestPlotWidth, latestPlotHeight);
        }

        // Called on every redraw, many times during a resize. Placing the labels does a full layout, so it only
        // runs when the size actually changed by more than half a pixel.
        void Replace(double plotWidth, double plotHeight)
        {
            // Nothing is placed before the first Draw, which sets drawnXAxis, nor for an
            // unmeasured plot.
            if (drawnXAxis is null ||
                plotWidth <= 0 ||
                plotHeight <= 0 ||
                (Math.Abs(plotHeight - placedPlotHeight) <= 0.5 && Math.Abs(plotWidth - placedPlotWidth) <= 0.5))
            {
                return;
            }

            var (axis, placed) = Placed(plotWidth, plotHeight);

            // The series are updated in place rather than by assigning .Series again: assigning the collection
            // rebuilds the chart and forces a full re-measure.
            foreach (var (index, spot) in placed)
            {
                // Place is a record, so an unchanged spot compares equal and the series is left
                // alone.
                if (spot == drawnPlaces.GetValueOrDefault(index))
                {
                    continue;
                }

                // placed only holds indices of labelled series, so index is valid in
                // currentSpec.Series.
                var curve = currentSpec.Series[index];
                var label = curve.Label;
                if (plotted[index] is LiveChartsCore.SkiaSharpView.LineSeries<LiveChartsCore.Defaults.ObservablePoint, LiveChartsCore.SkiaSharpView.Drawing.Geometries.CircleGeometry, MathLabelGeometry> line)
                {
                    ChartSpecPresenter.Replace(line, spot, label!, theme);
                }
                else
                {
                    ChartSpecPresenter.Replace((LiveChartsCore.SkiaSharpView.LineSeries<LiveChartsCore.Defaults.ObservablePoint, LiveChartsCore.SkiaSharpView.Drawing.Geometries.CircleGeometry, ReadingLabelGeometry>)plotted[index], spot, label!, theme);
                }
            }

            drawnPlaces = placed;

            var ticks = Staggered(currentSpec.XAxis, plotWidth);
            // Assigning XAxes rebuilds the axis, so it is done only when the staggered labels
            // change.
            if (!ticks.SafeCustomTicks.SequenceEqual(drawnXAxis.SafeCustomTicks))
            {
                DrawXAxis(ticks);
            }

            // New y limits change the gradient's scale, so graded curves are refilled in place
            // before the axis is replaced.
            if (!(axis.MinLimit == drawnAxis.MinLimit &&
                  axis.MaxLimit == drawnAxis.MaxLimit &&
                  axis.SafeCustomTicks.SequenceEqual(drawnAxis.SafeCustomTicks)))
            {
                drawnAxis = axis;
                for (var i = 0; i < currentSpec.Series.Length; i++)
                {
                    if (currentSpec.Series[i].Role == CurveRole.Primary && plotted[i] is LineSeries line)
                    {
                        Graded(theme, currentSpec.Series[i], axis, line);
                    }
                }

                chart.YAxes = [BuildAxis(theme, axis, false)];
            }

            // The reading avoids the end labels and the curve as now drawn, so it is placed after
            // them.
            PlaceReading(currentReading);
        }

        void WriteReading(CurveSeriesData? reading)
        {
            currentReading = reading;

            if (cursor is null)
            {
                return;
            }

            var label = reading?.Label ?? string.Empty;
            // No paint hides the label when the reading has no text.
            cursor.DataLabelsPaint = string.IsNullOrEmpty(label) ? null : cursorPaint;
            cursor.DataLabelsFormatter = _ => label;
            cursor.Values = ToObservablePoints(reading?.Points ?? ImmutableArray<CurvePoint>.Empty);
            PlaceReading(reading);
        }

        // Puts the reading's label on the side and at the drop where it is clear of the curve and of the end
        // labels already standing in the plot.
        void PlaceReading(CurveSeriesData? reading)
        {
            if (cursor is null)
            {
                return;
            }

            // Without a reading the label goes right of the dot with no drop.
            var (side, drop) = reading is null
                ? (DataLabelsPosition.Right, 0f)
                : ReadingSpot(chart, currentSpec, drawnAxis, drawnCurve, reading);

            var width = reading is null ? 0 : Width(reading.Label);
            // A side label normally starts DotSize / 2 = 5 px from the dot centre. Touching(60, 9)
            // gives −0.075 widths, pulling it in 4.5 px, so the label starts 0.5 px from the
            // centre of the 9 px cursor dot.
            var inset = reading is null ? 0f : Touching(width, CursorDotSize);
            cursor.DataLabelsPosition = side;
            // Span measures Shift away from the dot on either side, but the chart translates in
            // screen x, so a left label's shift is negated.
            cursor.DataLabelsTranslate = new LvcPoint(side == DataLabelsPosition.Left ? -inset : inset, drop);
        }
    }

    private static double PlotHeight(CartesianChart chart)
    {
        return chart.ActualHeight - (chart.DrawMargin?.Top ?? 0f) - (chart.DrawMargin?.Bottom ?? 0f);
    }

    private static double PlotWidth(CartesianChart chart)
    {
        return chart.ActualWidth - (chart.DrawMargin?.Left ?? 0f) - (chart.DrawMargin?.Right ?? 0f);
    }

    /// <summary>
    ///     The height the plot needs: room for the y ticks to read, up to <see cref="MostIntervalsHeld" /> intervals,
    ///     plus the room the end labels above and below the curve ask for, with a row more for each label stacked
    ///     over a close neighbour.
    /// </summary>
    public static double MinimumPlotHeight(ChartSpec spec)
    {
        ArgumentNullException.ThrowIfNull(spec);

        var primary = spec.Series.FirstOrDefault(series => series.Role == CurveRole.Primary)?.Points ??
                      ImmutableArray<CurvePoint>.Empty;
        var intervals = Math.Max(0, spec.YAxis.SafeCustomTicks.Length - 1);
        var labels = Labels(spec, primary);
        // Without usable x limits the span is 1, so closeness is judged in raw x units.
        var span = spec.XAxis is { MinLimit: { } left, MaxLimit: { } right } && right > left ? right - left : 1d;

        var room = new[] { true, false }.Sum(high =>
        {
            var row = labels.Where(label => label.High == high)
                .OrderBy(label => label.Point.X)
                .ToList();

            if (row.Count == 0)
            {
                return 0d;
            }

            var stacked = row.Zip(row.Skip(1),
                    (first, second) => second.Point.X - first.Point.X < StackedShareOfWidth * span)
                .Count(near => near);

            // 24.5 px for the first label of a row, plus 18.5 px (LabelHeight + LabelGap) for each
            // label within 35% of the x span of the one before it.
            return LabelRoom(CentredLift) + stacked * (LabelHeight + LabelGap);
        });

        // Ticks count for at most 3 intervals of 18 px. With two close high labels that is 54 +
        // 24.5 + 18.5 = 97 px, and never less than 40.
        return Math.Max(LeastPlotHeight, Math.Min(intervals, MostIntervalsHeld) * TickLabelSpacing + room);
    }

    /// <summary>
    ///     Where the shown end labels of <paramref name="spec" /> stand in <paramref name="chart" />, in chart
    ///     coordinates.
    /// </summary>
    public static ImmutableArray<Rect> ExtremeLabels(CartesianChart chart, ChartSpec spec)
    {
        ArgumentNullException.ThrowIfNull(chart);
        ArgumentNullException.ThrowIfNull(spec);

        return
        [
            .. Placements(chart, spec).Where(placed => placed.Shown)
                .Select(placed => new Rect(placed.Left,
                    placed.Middle - LabelHeight / 2,
                    placed.Right - placed.Left,
                    LabelHeight))
        ];
    }

    /// <summary>
    ///     Where every end label in <paramref name="spec" /> will stand once placed, offset by the chart's draw margin.
    /// </summary>
    private static ImmutableArray<Placement> Placements(CartesianChart chart, ChartSpec spec)
    {
        var primary = spec.Series.FirstOrDefault(series => series.Role == CurveRole.Primary)?.Points ??
                      ImmutableArray<CurvePoint>.Empty;
        var plotHeight = PlotHeight(chart);
        var plotWidth = PlotWidth(chart);
        var (axis, places) = Placed(spec, primary, plotHeight, plotWidth);

        if (axis is null || axis.MinLimit is not { } low || axis.MaxLimit is not { } high || high <= low ||
            spec.XAxis is not { MinLimit: { } left, MaxLimit: { } right } || right <= left || plotHeight <= 0 ||
            plotWidth <= 0)
        {
            // An invalid axis or an unmeasured plot gives no placements.
            return ImmutableArray<Placement>.Empty;
        }

        var marginLeft = (float)(chart.DrawMargin?.Left ?? 0);
        var marginTop = (float)(chart.DrawMargin?.Top ?? 0);

        return
        [
            .. Labels(spec, primary).Select(label =>
            {
                var place = places[label.Series];
                var anchor = (label.Point.X - left) / (right - left) * plotWidth;
                var (spanLeft, spanRight) = Span(place, anchor, Width(label.Text));
                var middle = (axis.Inverted ? label.Point.Y - low : high - label.Point.Y) / (high - low) *
                             plotHeight +
                             place.Lift * LabelHeight;

                return new Placement(spanLeft + marginLeft, spanRight + marginLeft, middle + marginTop,
                    place.Shown);
            })
        ];
    }

    /// <summary>
    ///     Moves one end label to its new place, and hides or shows it.
    /// </summary>
    private static void Replace<TLabel>(LiveChartsCore.SkiaSharpView.LineSeries<LiveChartsCore.Defaults.ObservablePoint, LiveChartsCore.SkiaSharpView.Drawing.Geometries.CircleGeometry, TLabel> marker, Place place, string label, ISectionChartTheme theme) where TLabel : MathLabelGeometry, new()
    {
        if (!place.Shown)
        {
            // No paint hides the label. A label shown again gets a new paint and its text.
            marker.DataLabelsPaint = null;
        }
        else if (marker.DataLabelsPaint is null)
        {
            marker.DataLabelsPaint = theme.CreateReadingLabelPaint();
            marker.DataLabelsFormatter = _ => label;
        }

        marker.DataLabelsPosition = place.Side;
        marker.DataLabelsTranslate = new LvcPoint(place.Side == DataLabelsPosition.Left ? -place.Shift : place.Shift,
            place.Lift);
    }

    /// <summary>
    ///     The end labels of a spec, one per labelled point series that has a point, in series order. A label is high
    ///     when its point is at or above the top of the primary curve.
    /// </summary>
    private static ImmutableArray<Label> Labels(ChartSpec spec, ImmutableArray<CurvePoint> primary)
    {
        // An empty curve counts its top as 0. High means the label's first point is at or above
        // the curve's largest value; only the first point of a label series is used.
        var top = primary.Select(point => point.Y)
            .DefaultIfEmpty(0)
            .Max();

        return
        [
            .. spec.Series
                .Select((series, index) => (series, index))
                .Where(entry => entry.series.Role is CurveRole.GoverningPeak or CurveRole.Peak &&
                                !entry.series.Points.IsEmpty &&
                                !string.IsNullOrEmpty(entry.series.Label))
                .Select(entry => new Label(entry.index, entry.series.Points[0], entry.series.Label!,
                    entry.series.Points[0].Y >= top))
        ];
    }

    /// <summary>
    ///     The y axis widened to give the end labels room, and the place of each end label, moved clear of the plot
    ///     edges, the marked x, each other and the curves. In a plot too short for them, every label is hidden.
    /// </summary>
    private static (AxisSpec? Axis, ImmutableDictionary<int, Place> Places) Placed(
        ChartSpec spec,
        ImmutableArray<CurvePoint> primary,
        double plotHeight,
        double plotWidth)
    {
        var labels = Labels(spec, primary);
        // Every label has an entry from the start, so places[label.Series] never misses for a
        // label from Labels.
        var places = labels.ToImmutableDictionary(label => label.Series,
            label => new Place(label.High != spec.YAxis.Inverted ? -CentredLift : CentredLift, 0,
                DataLabelsPosition.Middle, true));

        // Without a curve or usable y limits the labels stay shown at their default places, and
        // the axis is returned unwidened and unthinned.
        if (labels.IsEmpty || primary.IsEmpty ||
            spec.YAxis is not { MinLimit: { } low, MaxLimit: { } high } || high <= low)
        {
            return (spec.YAxis, places);
        }

        // A plot whose label room would take more than its share of the height shows no end labels.
        if (!(plotHeight > 0) || LabelRoom(CentredLift) / plotHeight > MostLabelRoomShare)
        {
            return (Thinned(spec.YAxis, plotHeight),
                places.ToImmutableDictionary(entry => entry.Key, entry => entry.Value with { Shown = false }));
        }

        var axis = WithRoom(spec.YAxis, labels, places, plotHeight);

        if (plotWidth > 0 &&
            spec.XAxis is { MinLimit: { } left, MaxLimit: { } right } &&
            right > left)
        {
            // Order matters: keep centred labels inside the plot, then move them off the marked x,
            // then unstack, and only then check against limits and curves, against the axis as
            // widened for the lifts by then.
            places = labels.Aggregate(places, (placed, label) => placed.SetItem(label.Series,
                Inside(placed[label.Series], x(label.Point.X), Width(label.Text), plotWidth)));

            if (spec.MarkedX is { } marker)
            {
                places = labels.Aggregate(places, (placed, label) => placed.SetItem(label.Series,
                    ClearOfCursor(placed[label.Series],
                        x(label.Point.X), x(marker),
                        Width(label.Text), plotWidth)));
            }

            double x(double value)
            {
                return (value - left) / (right - left) * plotWidth;
            }

            // Two passes: moving one label out of a stack can put it onto another.
            for (var pass = 0; pass < 2; pass++)
            {
                // Each pass widens the axis for the lifts found so far, because widening moves
                // every point on screen.
                places = Unstacked(labels, places, WithRoom(spec.YAxis, labels, places, plotHeight), x,
                    plotHeight);
            }

            axis = WithRoom(spec.YAxis, labels, places, plotHeight);
            places = Uncrossed(spec, primary, labels, places, axis, x, plotHeight, plotWidth);
        }

        // Thinned last, so that tick spacing is measured on the widened range.
        return (Thinned(axis, plotHeight), places);
    }

    /// <summary>
    ///     Every shown end label that leaves the plot or crosses a limit line is moved, by lift and, for a centred
    ///     one, by shift, to the nearest spot clear of the plot edges, the limits, the curve, its own dot and the
    ///     other labels. A label with no such spot stays where it was.
    /// </summary>
    private static ImmutableDictionary<int, Place> Uncrossed(ChartSpec spec,
        ImmutableArray<CurvePoint> primary,
        ImmutableArray<Label> labels,
        ImmutableDictionary<int, Place> places,
        AxisSpec? axis,
        Func<double, double> x,
        double plotHeight,
        double plotWidth)
    {
        if (axis is not { MinLimit: { } low, MaxLimit: { } high } || high <= low)
        {
            return places;
        }

        var limits = spec.Series.Where(series => series.Role is CurveRole.Envelope or CurveRole.Resistance)
            .Select(series => Plotted(series.Points))
            .ToImmutableArray();

        var curve = Plotted(primary);

        double y(double value)
        {
            return (axis.Inverted ? value - low : high - value) / (high - low) * plotHeight;
        }

        ImmutableArray<Point> Plotted(IEnumerable<CurvePoint> points)
        {
            return [.. points.Select(point => new Point(x(point.X), y(point.Y)))];
        }

        Rect Plate(Label label, Place place)
        {
            var (left, right) = Span(place, x(label.Point.X), Width(label.Text));

            return new Rect(left, y(label.Point.Y) + place.Lift * LabelHeight - LabelHeight / 2, right - left,
                LabelHeight);
        }

        Rect Box(Label other)
        {
            return Plate(other, places[other.Series]);
        }

        bool InsidePlotArea(Rect plate)
        {
            return plate.Left >= 0 &&
                   plate.Right <= plotWidth &&
                   plate.Top >= 0 &&
                   plate.Bottom <= plotHeight;
        }

        bool ClearOfLimit(Rect plate)
        {
            return InsidePlotArea(plate) && !limits.Any(limit => Crosses(limit, plate));
        }

        foreach (var label in labels)
        {
            if (places[label.Series] is not { Shown: true } place || ClearOfLimit(Plate(label, place)))
            {
                continue;
            }

            var width = Width(label.Text);

            // The 10 × 10 box is the dot as drawn: DotSize, and GeometrySize in Dot.
            var dot = new Rect(x(label.Point.X) - DotSize / 2, y(label.Point.Y) - DotSize / 2, DotSize, DotSize);

            // The other boxes are read from the places as updated so far, so a label moved earlier
            // in this loop is avoided at its new spot.
            var others = labels.Where(other => other != label && places[other.Series].Shown)
                .Select(Box)
                .ToList();

            // A centred label may also be nudged sideways, by a little more than half its width.
            var nudge = (float)(7 / width + 0.5);
            var shifts = place.Side == DataLabelsPosition.Middle
                ? new[] { place.Shift, nudge, -nudge }
                : new[] { place.Shift };

            // Candidates are tried nearest first: the current lift, then ±0.25, ±0.5 and so on up
            // to ±6 label heights (24 steps), and at each lift the current shift before right and
            // left nudges. That is 49 lifts × up to 3 shifts. FirstOrDefault gives null when none
            // is clear, and the label then stays put.
            var settled = Enumerable.Range(1, LiftSteps)
                .SelectMany<int, float>(step => [place.Lift + step * LiftStep, place.Lift - step * LiftStep])
                .Prepend(place.Lift)
                .SelectMany(lift => shifts.Select(shift => place with { Lift = lift, Shift = shift }))
                .FirstOrDefault(spot =>
                {
                    var plate = Plate(label, spot);

                    return ClearOfLimit(plate) &&
                           !Crosses(curve, plate) &&
                           !plate.IntersectsWith(dot) &&
                           !others.Any(other => Touches(other, plate));
                });

            if (settled is not null)
            {
                places = places.SetItem(label.Series, settled);
            }
        }

        return places;
    }

    private static bool Touches(Rect other, Rect box)
    {
        // Boxes within 2 px of each other count as touching.
        return Rect.Inflate(other, 2, 2).IntersectsWith(box);
    }

    /// <summary>
    ///     A centred place slid sideways until its label of <paramref name="width" /> sits at least two pixels inside a
    ///     <paramref name="plotWidth" />-wide plot.
    /// </summary>
    private static Place Inside(Place place, double dot, double width, double plotWidth)
    {
        if (place.Side != DataLabelsPosition.Middle)
        {
            return place;
        }

        var (left, right) = Span(place, dot, width);

        if (left < 2)
        {
            // For a 50 px label whose left edge is at −8, the shift grows by 0.2, bringing the
            // edge to 2. If a label is wider than the plot, the left edge wins.
            return place with { Shift = place.Shift + (float)((2 - left) / width) };
        }

        return right > plotWidth - 2
            ? place with { Shift = place.Shift - (float)((right - plotWidth + 2) / width) }
            : place;
    }

    /// <summary>
    ///     The axis widened so each end label's room, up to <see cref="MostLabelRoomShare" /> of the plot, fits between
    ///     its point and the axis end: a high label raises the top, a low one lowers the bottom.
    /// </summary>
    private static AxisSpec? WithRoom(AxisSpec? axis,
        ImmutableArray<Label> labels,
        ImmutableDictionary<int, Place> places,
        double plotHeight)
    {
        if (axis is not { MinLimit: { } low, MaxLimit: { } high })
        {
            return axis;
        }

        // Three passes, because raising the top changes the room a low label needs at the bottom,
        // and the other way round. Limits only ever widen. The share is capped at 0.4, so the
        // divisor never drops below 0.6.
        for (var pass = 0; pass < 3; pass++)
        {
            foreach (var label in labels)
            {
                // Lift is taken as its size only: a label needs the same room whichever side of
                // its point it stands.
                var share = Math.Min(MostLabelRoomShare,
                    LabelRoom(Math.Abs(places[label.Series].Lift)) / plotHeight);

                if (label.High)
                {
                    // Solves for the top that leaves the label's share of the range between its
                    // point and the top. With low 0, high 100, a high point at 100 and a 200 px
                    // plot, the share is 24.5 / 200 = 0.1225, so high becomes 100 / 0.8775 ≈
                    // 113.96. The bottom is found the same way for low labels.
                    high = Math.Max(high, (label.Point.Y - low * share) / (1 - share));
                }
                else
                {
                    low = Math.Min(low, (label.Point.Y - high * share) / (1 - share));
                }
            }
        }

        return axis with { MinLimit = low, MaxLimit = high };
    }

    /// <summary>
    ///     Each label that overlaps an earlier one is lifted past it, above or below as its own lift points.
    /// </summary>
    private static ImmutableDictionary<int, Place> Unstacked(ImmutableArray<Label> labels,
        ImmutableDictionary<int, Place> places,
        AxisSpec? axis,
        Func<double, double> x,
        double plotHeight)
    {
        if (axis is not { MinLimit: { } low, MaxLimit: { } high } || high <= low)
        {
            return places;
        }

        for (var i = 0; i < labels.Length; i++)
        {
            for (var j = 0; j < i; j++)
            {
                var earlier = Box(labels[j], places[labels[j].Series]);
                // Recomputed for each earlier label, so a move past one label is seen when testing
                // the next.
                var current = Box(labels[i], places[labels[i].Series]);

                // Labels closer than LabelGap (2 px) on every side count as overlapping.
                if (current.Left >= earlier.Right + LabelGap ||
                    earlier.Left >= current.Right + LabelGap ||
                    current.Top >= earlier.Bottom + LabelGap ||
                    earlier.Top >= current.Bottom + LabelGap)
                {
                    continue;
                }

                var place = places[labels[i].Series];
                // A label lifted upwards goes just above the earlier one, any other just below it,
                // with a 2 px gap. Only the lift changes; the result is turned back into label
                // heights from the label's own point.
                var middle = place.Lift < 0
                    ? earlier.Top - LabelGap - LabelHeight / 2
                    : earlier.Bottom + LabelGap + LabelHeight / 2;

                places = places.SetItem(labels[i].Series,
                    place with { Lift = (float)((middle - y(labels[i].Point.Y)) / LabelHeight) });
            }
        }

        return places;

        double y(double value)
        {
            return (axis.Inverted ? value - low : high - value) / (high - low) * plotHeight;
        }

        (double Left, double Right, double Top, double Bottom) Box(Label label, Place place)
        {
            var (left, right) = Span(place, x(label.Point.X), Width(label.Text));
            var middle = y(label.Point.Y) + place.Lift * LabelHeight;

            return (left, right, middle - LabelHeight / 2, middle + LabelHeight / 2);
        }
    }

    /// <summary>
    ///     The side and drop for the reading's label: the first of the reading steps, on its own side or across, above
    ///     or below, where the label stays inside the plot, clear of the end labels and of the curve. Failing that,
    ///     the preferred side and drop.
    /// </summary>
    private static (DataLabelsPosition Side, float Drop) ReadingSpot(CartesianChart chart,
        ChartSpec spec,
        AxisSpec? axis,
        ImmutableArray<CurvePoint> primary,
        CurveSeriesData reading)
    {
        var side = Beside(reading.Points, spec.XAxis);
        var drop = ClearOfCurve(reading, primary, side, spec.XAxis, axis);
        var plotHeight = PlotHeight(chart);
        var plotWidth = PlotWidth(chart);

        if (reading.Points.IsEmpty ||
            axis is not { MinLimit: { } low, MaxLimit: { } high } || high <= low ||
            spec.XAxis is not { MinLimit: { } left, MaxLimit: { } right } || right <= left ||
            !(plotHeight > 0) || !(plotWidth > 0))
        {
            return (side, drop);
        }

        var taken = ExtremeLabels(chart, spec);
        var marginLeft = chart.DrawMargin?.Left ?? 0f;
        var marginTop = chart.DrawMargin?.Top ?? 0f;

        var point = reading.Points[0];
        var dot = (point.X - left) / (right - left) * plotWidth;
        var width = Width(reading.Label);
        var tall = Height(reading.Label);
        var level = y(point.Y);
        var drawn = primary
            .Select(curvePoint => new Point((curvePoint.X - left) / (right - left) * plotWidth, y(curvePoint.Y)))
            .ToImmutableArray();
        var across = side == DataLabelsPosition.Left ? DataLabelsPosition.Right : DataLabelsPosition.Left;

        // Each drop multiple is tried on the preferred side, then across, then mirrored above or
        // below. The first spot that fits wins, else the preferred spot.
        return ReadingSteps
            .SelectMany(step => new[]
            {
                (side, drop * step),
                (across, drop * step),
                (side, -drop * step),
                (across, -drop * step),
            })
            .Where(Fits)
            .DefaultIfEmpty((side, drop))
            .First();

        double y(double value)
        {
            return (axis.Inverted ? value - low : high - value) / (high - low) * plotHeight;
        }

        bool Fits((DataLabelsPosition Side, float Drop) spot)
        {
            var (spanLeft, spanRight) = Span(new Place(spot.Drop, Touching(width, CursorDotSize), spot.Side, true),
                dot, width);
            // The reading's drop is in its own label height, not LabelHeight.
            var middle = level + spot.Drop * tall;
            var plate = new Rect(spanLeft, middle - tall / 2, spanRight - spanLeft, tall);
            // The end label boxes are in chart coordinates, so the plate is offset by the draw
            // margin before testing them. Bounds and curve use plot coordinates.
            var box = new Rect(spanLeft + marginLeft, middle - tall / 2 + marginTop, spanRight - spanLeft, tall);

            return plate.Top >= 0 &&
                   plate.Bottom <= plotHeight &&
                   plate.Left >= 0 &&
                   plate.Right <= plotWidth &&
                   !taken.Any(label => Touches(label, box)) &&
                   !Crosses(drawn, plate);
        }
    }

    /// <summary>
    ///     The shift, in label widths, that brings a side label's edge back onto the dot's edge.
    /// </summary>
    private static float Touching(double width, double dotSize)
    {
        if (!(width > 0))
        {
            return 0f;
        }

        // Negative: it pulls the label back towards the dot by half the dot's size, in widths of
        // the label. A zero, negative or NaN width gives no shift.
        return (float)(-dotSize / 2 / width);
    }

    private static bool Crosses(ImmutableArray<Point> curve, Rect plate)
    {
        // A curve of fewer than two points has no segments and never crosses.
        return curve.Zip(curve.Skip(1)).Any(segment => Crosses(segment.First, segment.Second, plate));
    }

    private static bool Crosses(Point from, Point to, Rect plate)
    {
        double At(double x)
        {
            return to.X != from.X ? from.Y + (to.Y - from.Y) * (x - from.X) / (to.X - from.X) : from.Y;
        }

        var left = Math.Max(Math.Min(from.X, to.X), plate.Left);
        var right = Math.Min(Math.Max(from.X, to.X), plate.Right);

        if (left > right)
        {
            return false;
        }

        // A segment is straight, so over the clipped x range its extremes lie at the range ends. A
        // vertical segment uses its own y range.
        var (lowest, highest) = to.X != from.X
            ? (Math.Min(At(left), At(right)), Math.Max(At(left), At(right)))
            : (Math.Min(from.Y, to.Y), Math.Max(from.Y, to.Y));

        // Touching an edge counts as crossing.
        return lowest <= plate.Bottom && highest >= plate.Top;
    }

    /// <summary>
    ///     The left and right edge of a label of <paramref name="width" /> placed at <paramref name="place" /> beside a
    ///     dot at <paramref name="dot" />.
    /// </summary>
    private static (double Left, double Right) Span(Place place, double dot, double width)
    {
        // A centred label spans ±0.5 widths around the dot, moved right by Shift widths. A side
        // label starts 5 px (DotSize / 2) from the dot and is moved further out by Shift widths.
        // For a 40 px label on the right with shift 0, it spans dot + 5 to dot + 45.
        return place.Side switch
        {
            DataLabelsPosition.Middle => (dot + (place.Shift - 0.5) * width, dot + (place.Shift + 0.5) * width),
            DataLabelsPosition.Left => (dot - DotSize / 2 - (place.Shift + 1f) * width,
                dot - DotSize / 2 - place.Shift * width),
            _ => (dot + DotSize / 2 + place.Shift * width, dot + DotSize / 2 + (place.Shift + 1f) * width),
        };
    }

    /// <summary>
    ///     A place moved so its label keeps <see cref="CursorClearance" /> from the marked x: a centred label slides to
    ///     the nearer side that stays inside the plot, a side label flips across or is pushed past the mark.
    /// </summary>
    private static Place ClearOfCursor(Place place, double dot, double cursor, double width, double plotWidth)
    {
        if (Clear(Span(place, dot, width)))
        {
            return place;
        }

        if (place.Side == DataLabelsPosition.Middle)
        {
            var (left, right) = Span(place, dot, width);
            var pushedRight = place with
            {
                Shift = place.Shift + (float)((cursor + CursorClearance + PushSlack - left) / width),
            };
            var pushedLeft = place with
            {
                Shift = place.Shift - (float)((right - (cursor - CursorClearance - PushSlack)) / width),
            };

            // Only slides that stay 2 px inside the plot count. Of those, the smaller move wins.
            // With neither, the place is unchanged.
            return new[] { pushedRight, pushedLeft }
                .Where(slid =>
                {
                    var (slidLeft, slidRight) = Span(slid, dot, width);
                    return slidLeft >= 2 && slidRight <= plotWidth - 2;
                })
                .OrderBy(slid => Math.Abs(slid.Shift - place.Shift))
                .FirstOrDefault() ?? place;
        }

        // A flipped label takes ReadingClearance, 0.15 widths, away from the dot on the other
        // side.
        var flipped = place with
        {
            Side = place.Side == DataLabelsPosition.Left ? DataLabelsPosition.Right : DataLabelsPosition.Left,
            Shift = ReadingClearance,
        };

        if (Fits(Span(flipped, dot, width)))
        {
            return flipped;
        }

        // Pushes a side label past the mark: the left label's right edge, or the right label's
        // left edge, ends 9 px beyond the cursor.
        var pushed = place with
        {
            Shift = (float)(place.Side == DataLabelsPosition.Left
                ? (dot - DotSize / 2 - (cursor - CursorClearance - PushSlack)) / width
                : (cursor + CursorClearance + PushSlack - dot - DotSize / 2) / width),
        };

        return Fits(Span(pushed, dot, width)) ? pushed : place;

        bool Clear((double Left, double Right) span)
        {
            return cursor <= span.Left - CursorClearance || cursor >= span.Right + CursorClearance;
        }

        bool Fits((double Left, double Right) span)
        {
            // A label may reach RightOverhang (20 px) past the right edge, since series are drawn
            // unclipped, but never past the left.
            return span.Left >= 0 && span.Right <= plotWidth + RightOverhang && Clear(span);
        }
    }

    private static double Width(string text)
    {
        return MathLabelLayout.Create(text, (float)ReadingSize, LabelPadding, SectionChartTheme.FigureTypeface,
            SectionChartTheme.SymbolTypeface).Size.Width;
    }

    private static double Height(string text)
    {
        return MathLabelLayout.Create(text, (float)ReadingSize, LabelPadding, SectionChartTheme.FigureTypeface,
            SectionChartTheme.SymbolTypeface).Size.Height;
    }

    /// <summary>
    /// Distance from a point to the far edge of its label when lifted lift heights. (0.98 + 0.5) ×
    /// 16.5 ≈ 24.5 px.
    /// </summary>
    private static double LabelRoom(double lift)
    {
        return (lift + 0.5) * LabelHeight;
    }

    /// <summary>
    ///     The axis with only every n-th tick kept, where the ticks would otherwise stand closer than
    ///     <see cref="TickLabelSpacing" />.
    /// </summary>
    private static AxisSpec? Thinned(AxisSpec? axis, double plotHeight)
    {
        var ticks = axis!.SafeCustomTicks;

        // With fewer than three ticks there is nothing to thin.
        if (ticks.Length < 3 || axis is not { MinLimit: { } low, MaxLimit: { } high } || high <= low)
        {
            return axis;
        }

        // The spacing of the first two ticks is taken as the step for all of them.
        var step = Math.Abs(ticks[1].Value - ticks[0].Value);
        var spacing = plotHeight * step / (high - low);

        if (spacing >= TickLabelSpacing)
        {
            return axis;
        }

        // For a 100 px plot over 0..100 with ticks every 10, ticks stand 10 px apart, so every = 2
        // and 0, 20, 40 … are kept. Kept ticks are multiples of every × step counted from zero,
        // not from the first tick.
        var every = (int)Math.Ceiling(TickLabelSpacing / spacing);

        return axis with
        {
            CustomTicks = [.. ticks.Where(tick => Math.Abs(Math.Round(tick.Value / step)) % every == 0)],
        };
    }

    /// <summary>
    ///     The x axis with every tick label that would run into the last kept one moved down a line.
    /// </summary>
    private static AxisSpec Staggered(AxisSpec x, double plot)
    {
        var ticks = x.SafeCustomTicks;

        if (ticks.Length < 2 || x is not { MinLimit: { } low, MaxLimit: { } high } || high <= low || !(plot > 0))
        {
            return x;
        }

        var widths = ticks.Select(tick => Width(tick.Label)).ToArray();
        var labels = ticks.Select(tick => tick.Label).ToArray();
        var kept = 0;

        for (var i = 1; i < ticks.Length; i++)
        {
            // Each label is tested against the last label left on the upper row, not its
            // neighbour. One that would come within 6 px of it moves down a line.
            if (At(i) - widths[i] / 2 >= At(kept) + widths[kept] / 2 + TickLabelGap)
            {
                kept = i;
            }
            else
            {
                labels[i] = "\n" + labels[i];
            }
        }

        // When any label counts as dropped, every label that does not gets a trailing line break.
        if (labels.Any(MathLabelLayout.IsDropped))
        {
            labels = labels.Select(label => MathLabelLayout.IsDropped(label) ? label : label + "\n").ToArray();
        }

        return x with { CustomTicks = [.. ticks.Select((tick, i) => tick with { Label = labels[i] })] };

        double At(int i)
        {
            // The tick's pixel distance from the plot's left edge.
            return (ticks[i].Value - low) / (high - low) * plot;
        }
    }

    /// <summary>
    ///     The chart series for one curve of the spec, styled by its role.
    /// </summary>
    private static ISeries BuildSeries(ISectionChartTheme theme, CurveSeriesData curve, AxisSpec? yAxis, Place? place)
    {
        var points = ToObservablePoints(curve.Points);

        float[]? dash = curve.Style switch
        {
            CurveStyle.Dashed => new[] { 4f, 4f },
            CurveStyle.Dotted => new[] { 1f, 3f },
            _ => null,
        };

        return curve.Role switch
        {
            CurveRole.Cursor => Cursor(theme, points, curve.StrokeThickness ?? 1f, dash),
            CurveRole.GoverningPeak or CurveRole.Peak => Dot<MathLabelGeometry>(theme,
                points,
                theme.CreateSeriesStrokePaint(PeakRingThickness).Color,
                place is { Shown: true } ? curve.Label : null,
                place?.Lift ?? 0f,
                place?.Side ?? DataLabelsPosition.Middle,
                place?.Shift ?? 0f),
            CurveRole.Note => Note(theme, points, curve.Label!),
            CurveRole.Resistance => Limit(theme,
                SeriesFactory.Line(theme, points, curve.Label, curve.StrokeThickness ?? 1.5f, false, dash)),
            CurveRole.ResistanceArea => Area(theme, SeriesFactory.Line(theme, points, null, PeakRingThickness, true, null)),
            CurveRole.Envelope or CurveRole.Reference => Guide(theme,
                SeriesFactory.ReferenceLine(theme, points, curve.Label, curve.StrokeThickness ?? GuideThickness, dash)),
            _ => Graded(theme, curve, yAxis,
                SeriesFactory.Line(theme, points, curve.Label, curve.StrokeThickness ?? PeakRingThickness,
                    curve.Filled, dash)),
        };
    }

    /// <summary>
    ///     A filled graph curve given a gradient fill on the axis' value scale, where the theme grades curve areas.
    /// </summary>
    private static ISeries Graded(ISectionChartTheme theme, CurveSeriesData curve, AxisSpec? yAxis, LineSeries line)
    {
        if (!theme.GradesCurveArea ||
            curve is not { Role: CurveRole.Primary, Filled: true } ||
            curve.Points.IsEmpty ||
            yAxis is not { MinLimit: { } low, MaxLimit: { } high } ||
            high <= low)
        {
            return line;
        }

        var gradient = GradedFill(theme.CreateSeriesStrokePaint(PeakRingThickness).Color,
            low, high,
            yAxis.Inverted,
            curve.Points.Max(point => point.Y),
            curve.Points.Min(point => point.Y));

        if (gradient is null)
        {
            return line;
        }

        line.Fill = gradient;
        return line;
    }

    /// <summary>
    ///     A vertical gradient on the value scale: <paramref name="hue" /> at <see cref="GradientFaintAlpha" /> at zero,
    ///     rising to <see cref="GradientFullAlpha" /> at the curve's largest and smallest values.
    ///     <see langword="null" /> for a curve with nothing to grade by, which keeps the flat fill.
    /// </summary>
    internal static LinearGradientPaint? GradedFill(SkiaSharp.SKColor hue,
        double low,
        double high,
        bool inverted,
        double most,
        double least)
    {
        // How far down the plot a value falls, as a fraction of it: 0 at the top.
        float At(double value)
        {
            return (float)Math.Clamp((inverted ? value - low : high - value) / (high - low), 0, 1);
        }

        if (high <= low)
        {
            return null;
        }

        // Example: low −50, high 150, not inverted, curve from −20 to 100. Zero sits at 0.75
        // (faint), 100 at 0.25 (full), −20 at 0.85 (full). Values outside the axis pin to its
        // edge.
        var stops = new List<(float At, SkiaSharp.SKColor Color)>
        {
            (At(0), hue.WithAlpha(GradientFaintAlpha)),
        };

        if (most > 0)
        {
            stops.Add((At(most), hue.WithAlpha(GradientFullAlpha)));
        }

        if (least < 0)
        {
            stops.Add((At(least), hue.WithAlpha(GradientFullAlpha)));
        }

        // A curve that never leaves zero has only the faint stop, and keeps the flat fill.
        if (stops.Count < 2)
        {
            return null;
        }

        // Sorting is needed because on an inverted axis the largest value lies lower down, and
        // gradient offsets must rise.
        stops.Sort((left, right) => left.At.CompareTo(right.At));

        return new LinearGradientPaint(
            [..stops.Select(stop => stop.Color)],
            new SkiaSharp.SKPoint(0.5f, 0),
            new SkiaSharp.SKPoint(0.5f, 1),
            [..stops.Select(stop => stop.At)]);
    }

    private static ISeries Limit(ISectionChartTheme theme, LineSeries line)
    {
        if (line.Stroke is SolidColorPaint stroke)
        {
            stroke.Color = ResistanceColor(theme);
        }

        // A limit line is never filled.
        line.Fill = null;

        return line;
    }

    /// <summary>
    ///     A reference line drawn in the theme's secondary ink.
    /// </summary>
    internal static LineSeries Guide(ISectionChartTheme theme, LineSeries line)
    {
        if (line.Stroke is SolidColorPaint stroke)
        {
            stroke.Color = SectionChartTheme.SecondaryInk(theme.IsDarkTheme);
        }

        return line;
    }

    private static ISeries Area(ISectionChartTheme theme, LineSeries line)
    {
        line.Stroke = null;

        // Non-hued themes fill with the axis ink at alpha 36.
        line.Fill = new SolidColorPaint(theme is HuedChartTheme huedTheme
            ? huedTheme.ResistanceAreaColor
            : theme.AxisLabelColor.WithAlpha(36));

        // No dots and no smoothing, so the area keeps straight edges.
        line.GeometrySize = 0;
        line.LineSmoothness = 0;
        return line;
    }

    /// <summary>
    ///     The resistance colour of a hued theme, and the axis ink of any other.
    /// </summary>
    private static SkiaSharp.SKColor ResistanceColor(ISectionChartTheme theme)
    {
        return theme is HuedChartTheme huedTheme
            ? huedTheme.ResistanceColor
            : theme.AxisLabelColor;
    }

    private static ISeries Cursor(ISectionChartTheme theme,
        IReadOnlyCollection<LiveChartsCore.Defaults.ObservablePoint> points,
        float thickness,
        float[]? dash)
    {
        var line = SeriesFactory.Line(theme, points, null, thickness, false, dash);

        if (line.Stroke is SolidColorPaint stroke)
        {
            stroke.Color = AccentRamp.Current.Stroke.AsSkColor();
        }

        return line;
    }

    /// <summary>
    ///     The side of a point a reading is to go on: left of a point in the right part of the x axis, right otherwise.
    /// </summary>
    private static DataLabelsPosition Beside(CurvePoint point, AxisSpec? xAxis)
    {
        if (xAxis is { MinLimit: { } left, MaxLimit: { } right } && right > left &&
            (point.X - left) / (right - left) > RightHalf)
        {
            return DataLabelsPosition.Left;
        }

        return DataLabelsPosition.Right;
    }

    /// <inheritdoc cref="Beside(CurvePoint, AxisSpec)" />
    private static DataLabelsPosition Beside(ImmutableArray<CurvePoint> points, AxisSpec? xAxis)
    {
        return points.IsEmpty ? DataLabelsPosition.Right : Beside(points[0], xAxis);
    }

    /// <summary>
    ///     The drop, in label heights, that lifts the reading clear of where the curve rises beside it on its labelled
    ///     side, as far as the headroom in the plot allows and by at most <see cref="MostExtraDrop" /> more.
    /// </summary>
    private static float ClearOfCurve(CurveSeriesData reading,
        ImmutableArray<CurvePoint> primary,
        DataLabelsPosition side,
        AxisSpec? xAxis,
        AxisSpec? yAxis)
    {
        var above = InsidePlot(reading.Points, yAxis);

        if (reading.Points.IsEmpty || primary.IsEmpty ||
            xAxis is not { MinLimit: { } left, MaxLimit: { } right } || right <= left ||
            yAxis is not { MinLimit: { } low, MaxLimit: { } high } || high <= low)
        {
            return above;
        }

        var dot = reading.Points[0];

        // How far along the x axis the label reaches, from its length.
        var reach = (right - left) * (PlateShareOfWidthPerCharacter * reading.Label.Length + PlateShareOfWidthPadding);

        // How far the curve rises towards the label, as a share of the plot, within the label's reach.
        var screenDown = yAxis.Inverted ? 1d : -1d;
        var below = above > 0 ? 1d : -1d;
        // Rise is the curve's largest excursion towards the label's side within its reach, as a
        // share of the y range. Negative rises are floored at zero.
        var rise = Math.Max(primary
                .Where(point => side == DataLabelsPosition.Left
                    ? point.X < dot.X && point.X >= dot.X - reach
                    : point.X > dot.X && point.X <= dot.X + reach)
                .Select(point => (point.Y - dot.Y) / (high - low) * screenDown * below)
                .DefaultIfEmpty(0)
                .Max(),
            0);

        if (rise <= 0)
        {
            return above;
        }

        // How far down the plot this point is, 0 at the top, and how much room is left on the label's side.
        var measure = (dot.Y - low) / (high - low);
        var up = yAxis.Inverted ? measure : 1 - measure;
        // Room on the label's side in plate heights, with the plot counted as 4.5 plates, less
        // half a plate. A point 30% down from the top, labelled below, has 0.7 × 4.5 − 0.6 = 2.55.
        var headroom = (below > 0 ? 1 - up : up) * PlotHeightInPlates - PlateHalfHeights;

        var barely = Math.Min(rise * PlotHeightInPlates, MostExtraDrop);

        // The drop is never less than the default, and grows by up to rise × 4.5 (at most 3) only
        // as far as the headroom allows. The sign keeps the default's direction.
        return (float)(below * Math.Max(Math.Abs(above), Math.Min(Math.Abs(above) + barely, headroom)));
    }

    /// <summary>
    ///     The reading's default drop: above a point in the lower half of the plot, below one in the upper half, so
    ///     the label stays inside the plot.
    /// </summary>
    private static float InsidePlot(ImmutableArray<CurvePoint> points, AxisSpec? yAxis)
    {
        if (points.IsEmpty || yAxis is not { MinLimit: { } low, MaxLimit: { } high } || high <= low)
        {
            return ReadingDrop;
        }

        var position = (points[0].Y - low) / (high - low);
        // Negative drop lifts the label, so a point in the lower half of the plot is labelled
        // above and one in the upper half below.
        var towards = yAxis.Inverted ? position > 0.5 : position < 0.5;

        return towards ? -ReadingDrop : ReadingDrop;
    }

    /// <summary>
    ///     A labelled dot drawn with a <see cref="ReadingLabelGeometry" />.
    /// </summary>
    private static LiveChartsCore.SkiaSharpView.LineSeries<LiveChartsCore.Defaults.ObservablePoint, LiveChartsCore.SkiaSharpView.Drawing.Geometries.CircleGeometry, ReadingLabelGeometry> Dot(ISectionChartTheme theme, IReadOnlyCollection<LiveChartsCore.Defaults.ObservablePoint> points, SkiaSharp.SKColor? ring, string? label, float drop, DataLabelsPosition side, float shift)
    {
        return Dot<ReadingLabelGeometry>(theme, points, ring, label, drop, side, shift);
    }

    /// <summary>
    ///     A series of dots with no line, ringed in <paramref name="ring" /> if given, and labelled with
    ///     <paramref name="label" /> on the reading plate.
    /// </summary>
    private static LiveChartsCore.SkiaSharpView.LineSeries<LiveChartsCore.Defaults.ObservablePoint, LiveChartsCore.SkiaSharpView.Drawing.Geometries.CircleGeometry, TLabel> Dot<TLabel>(ISectionChartTheme theme, IReadOnlyCollection<LiveChartsCore.Defaults.ObservablePoint> points, SkiaSharp.SKColor? ring, string? label, float drop, DataLabelsPosition side, float shift) where TLabel : MathLabelGeometry, new()
    {
        // Set before the series is built, so the label is measured against it.
        var chip = SectionChartTheme.ReadingChip(theme.IsDarkTheme);
        // Plate is set on the type, not on the series, so every reading label shares it. It is set
        // again on each call, so a theme redraw picks up the new chip colour.
        ReadingLabelGeometry.Plate = new LvcColor(chip.Red, chip.Green, chip.Blue, chip.Alpha);

        return new LiveChartsCore.SkiaSharpView.LineSeries<LiveChartsCore.Defaults.ObservablePoint, LiveChartsCore.SkiaSharpView.Drawing.Geometries.CircleGeometry, TLabel>
        {
            Values = points,
            Stroke = null,
            Fill = null,
            GeometrySize = DotSize,
            GeometryFill = ring is null ? null : new SolidColorPaint(SectionChartTheme.Plate(theme.IsDarkTheme)),
            GeometryStroke = ring is { } color ? new SolidColorPaint(color, PeakRingThickness) : null,
            DataLabelsPaint = string.IsNullOrEmpty(label) ? null : theme.CreateReadingLabelPaint(),
            DataLabelsSize = typeof(TLabel) == typeof(ReadingLabelGeometry) ? ReadingSize : PeakSize,
            DataLabelsPadding = LabelPadding,
            DataLabelsPosition = side,
            DataLabelsTranslate = new LvcPoint(side == DataLabelsPosition.Left ? -shift : shift, drop),
            DataLabelsMaxWidth = ReadingMaxWidth,
            DataLabelsFormatter = _ => label ?? string.Empty,
            IsHoverable = false,
            ClippingMode = ClipMode.None,
            ZIndex = ReadingLayer,
        };
    }

    /// <summary>
    ///     A labelled point with no ring, its label to the right and a little below.
    /// </summary>
    private static ISeries Note(ISectionChartTheme theme, IReadOnlyCollection<LiveChartsCore.Defaults.ObservablePoint> points, string label)
    {
        return Dot(theme, points, null, label, 0.6212121f, DataLabelsPosition.Right, 0);
    }

    /// <summary>
    ///     An axis as the spec describes it, with its custom ticks labelled.
    /// </summary>
    private static MathAxis BuildAxis(ISectionChartTheme theme, AxisSpec spec, bool isXAxis)
    {
        var axis = MathAxisFactory.Create(
            theme,
            string.IsNullOrEmpty(spec.Name) ? null : spec.Name,
            spec.ShowSeparators,
            spec.MinLimit,
            spec.MaxLimit,
            ReadingSize);

        if (!isXAxis)
        {
            // The y axis always sits at the start edge.
            axis.Position = AxisPosition.Start;
        }

        axis.IsInverted = spec.Inverted;

        if (spec.HidesLabels)
        {
            axis.LabelsPaint = null;
        }

        var ticks = spec.SafeCustomTicks;

        if (!ticks.IsEmpty)
        {
            axis.CustomSeparators = [..ticks.Select(tick => tick.Value)];
            // The labeler keeps the ticks from when the axis was built.
            var snapshot = ticks;

            axis.Labeler = value =>
            {
                var text = string.Empty;
                var closest = double.MaxValue;

                foreach (var tick in snapshot)
                {
                    var distance = Math.Abs(value - tick.Value);

                    if (distance < closest)
                    {
                        (closest, text) = (distance, tick.Label);
                    }
                }

                // Values not within 1e-6 of a tick get no label.
                return closest < 1e-6 ? text : string.Empty;
            };
        }

        return axis;
    }

    /// <summary>
    ///     The curve as chart points, one per point.
    /// </summary>
    private static IReadOnlyCollection<LiveChartsCore.Defaults.ObservablePoint> ToObservablePoints(ImmutableArray<CurvePoint> points)
    {
        var result = new LiveChartsCore.Defaults.ObservablePoint[points.Length];

        for (var i = 0; i < points.Length; i++)
        {
            result[i] = new LiveChartsCore.Defaults.ObservablePoint(points[i].X, points[i].Y);
        }

        return result;
    }

    /// <summary>
    ///     The multiples of the reading's drop that are tried, in order, when placing its label.
    /// </summary>
    private static readonly float[] ReadingSteps = [1, 1.6f, 2.2f, 2.8f];

    /// <summary>
    ///     The padding around every label.
    /// </summary>
    internal static readonly Padding LabelPadding = new(4, 1);

    /// <summary>
    /// Series is the index into the spec's series, and the key into places.
    /// </summary>
    private sealed record Label(int Series, CurvePoint Point, string Text, bool High);

    private sealed record Placement(double Left, double Right, double Middle, bool Shown);

    /// <summary>
    /// Lift is in label heights from the point, negative upwards. Shift is in label widths: away
    /// from the dot for side labels, rightwards for centred ones.
    /// </summary>
    private sealed record Place(float Lift, float Shift, DataLabelsPosition Side, bool Shown);
}
