using System;
using System.Collections.ObjectModel;

using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.WPF.Charts;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.Theming;
using ZalroNo.UI.Visualization;

using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Painting.Effects;

namespace ZalroNo.Section.WPF.ViewModels.Visualization;

/// <summary>
/// Series factory for the interaction-diagram markers: the ray line pair, the
/// capacity-point series, the governing ring and the SLS context overlay.
/// </summary>
internal static class InteractionMarkerSeries
{
    private const double RaySolidStrokeWidth = 2.0;

    /// <summary>
    /// The dashed ray runs at 1.5 px, thinner than the solid ray's
    /// <see cref="RaySolidStrokeWidth"/>.
    /// </summary>
    private const double RayDashedStrokeWidth = 1.5;

    /// <summary>
    /// Appends the ray: the solid piece (green <see cref="AnalysisChartsViewModel.SafeGreen"/>),
    /// the dashed piece (1.5 px), and the dedicated CapacityPoint scatter.
    /// </summary>
    public static void AppendRay(
        ObservableCollection<ISeries> series, ISectionChartTheme theme)
    {
        // Keep this order: solid ray, dashed ray, capacity point. SetCapacityLabel depends on the
        // capacity point's index.
        series.Add(RayLine(dashed: false));
        series.Add(RayLine(dashed: true));
        series.Add(CapacityPoint(theme));
    }

    /// <summary>
    /// Appends the Governing marker series.
    /// </summary>
    public static void AppendGoverning(ObservableCollection<ISeries> series)
    {
        series.Add(Governing());
    }

    /// <summary>
    /// Appends the SLS context-point overlay. <paramref name="stroke"/> is the ring's stroke paint.
    /// </summary>
    public static void AppendSlsContext(
        ObservableCollection<ISeries> series, SolidColorPaint stroke)
    {
        ScatterSeries<SlsContextPoint> observablePoints = SlsContext();
        // SlsContext sets no stroke, so the ring outline comes only from the caller's paint.
        observablePoints.Stroke = stroke;
        series.Add(observablePoints);
    }

    /// <summary>
    /// The SLS context overlay's ring: 8 px, <see cref="AnalysisChartsViewModel.SlsContextGrey"/>.
    /// Internal for the round-pin test.
    /// </summary>
    internal static ScatterSeries<SlsContextPoint> SlsContext()
    {
        return new ScatterSeries<SlsContextPoint>
        {
            Name = "SLS",
            Values = new ObservableCollection<SlsContextPoint>(),
            GeometrySize = 8.0,
            Fill = new SolidColorPaint(AnalysisChartsViewModel.SlsContextGrey),
            DataLabelsPaint = null,
            Mapping = (point, _) => new Coordinate(point.X, point.Y),
            AnimationsSpeed = TimeSpan.Zero,
            YToolTipLabelFormatter = (p) => AxisLabels.FormatContextTooltip(
                p.Model!.Name, p.Model.N_kN, p.Model.Mx_kNm, p.Model.My_kNm,
                p.Model.LimitState.DisplayName()),
        };
    }

    /// <summary>
    /// The Governing point: a 17 px ring with no fill, kept out of the legend, with a
    /// load-case tooltip.
    /// </summary>
    private static ScatterSeries<LoadCasePoint> Governing()
    {
        return new ScatterSeries<LoadCasePoint>
        {
            Name = "Governing",
            Values = new ObservableCollection<LoadCasePoint>(),
            GeometrySize = 17.0,
            Fill = null,
            Stroke = new SolidColorPaint(AnalysisChartsViewModel.CapacityPointColor) { StrokeThickness = 2.5f },
            IsVisibleAtLegend = false,
            AnimationsSpeed = TimeSpan.Zero,
            Mapping = (point, _) => new Coordinate(point.X, point.Y),
            YToolTipLabelFormatter = (point) => AxisLabels.FormatTooltip(
                point.Model!.Name, point.Model.N_kN, point.Model.Mx_kNm, point.Model.My_kNm,
                point.Model.UtilizationPercent),
        };
    }

    /// <summary>
    /// The capacity-point series with its label plate applied on measure and registered
    /// with the label declutter.
    /// </summary>
    private static ScatterSeries<ObservablePoint, XMarkGeometry, MathLabelGeometry> CapacityPoint(
        ISectionChartTheme theme)
    {
        ScatterSeries<ObservablePoint, XMarkGeometry, MathLabelGeometry> series = CapacityPointSeries(theme);
        // The plate is reapplied on every measure pass, and only to points that have a label.
        series.PointMeasured += point => { if (point.Label is { } label) ChartLabelPlate.Apply(label, theme); };
        // Each call registers a new series, so each AppendRay call adds another tracked entry.
        ChartLabelDeclutter.Track(series, LabelMobility.Mobile, 1, ChartLabelRole.CapacityPoint);
        return series;
    }

    /// <summary>
    /// Replaces the capacity-point series' data-label formatter with a pre-formatted
    /// <paramref name="label"/>. Does nothing when the series at position 8 is not the
    /// capacity-point series.
    /// </summary>
    public static void SetCapacityLabel(
        ObservableCollection<ISeries>? series, string? label)
    {
        // The capacity-point series is found by position, not by name, so index 8 must hold it.
        // AppendRay adds it two places after the solid ray, which means changing that order or the
        // series added earlier breaks this lookup. A null collection, eight or fewer series, or a
        // different series type at index 8 makes this method return silently.
        if (series is not { Count: > 8 } || series[8] is not ScatterSeries<ObservablePoint, XMarkGeometry, MathLabelGeometry> capacitySeries)
        {
            return;
        }
        // The formatter ignores its point, so every point in this series shows the same text,
        // replacing the default "Capacity point".
        capacitySeries.DataLabelsFormatter = _ => label;
    }

    /// <summary>
    /// The dedicated capacity-marker series: a 13 px X-mark with no fill, kept out of the
    /// legend, with a centred data label.
    /// </summary>
    private static ScatterSeries<ObservablePoint, XMarkGeometry, MathLabelGeometry> CapacityPointSeries(
        ISectionChartTheme theme) => new()
        {
            Name = "CapacityPoint",
            Values = new ObservableCollection<ObservablePoint>(),
            GeometrySize = 13.0,
            Fill = null,
            Stroke = new SolidColorPaint(AnalysisChartsViewModel.CapacityPointColor) { StrokeThickness = 2.5f },
            IsVisibleAtLegend = false,
            AnimationsSpeed = TimeSpan.Zero,
            DataLabelsSize = ChartLabelPlate.TextSize,
            DataLabelsPaint = theme.CreateReadingLabelPaint(),
            YToolTipLabelFormatter = (p) => "Capacity point",
            DataLabelsFormatter = (p) => "Capacity point",
            DataLabelsPadding = ChartLabelPlate.Padding,
            DataLabelsPosition = DataLabelsPosition.Middle,
        };

    /// <summary>
    /// One ray piece. <paramref name="dashed"/> selects the dashed stroke at
    /// <see cref="RayDashedStrokeWidth"/> (1.5 px); otherwise the solid 2 px stroke.
    /// </summary>
    private static LineSeries<ObservablePoint> RayLine(bool dashed)
    {
        SolidColorPaint strokePaint = new(AnalysisChartsViewModel.SafeGreen)
        {
            StrokeThickness = (float)(dashed ? RayDashedStrokeWidth : RaySolidStrokeWidth),
        };
        if (dashed)
        {
            // The dash pattern is 4 px drawn and 3 px gap from phase 0, so it repeats every 7 px.
            strokePaint.PathEffect = new DashEffect([4f, 3f], 0f);
        }
        return new LineSeries<ObservablePoint>
        {
            Name = dashed ? "RayDashed" : "RaySolid",
            Values = new ObservableCollection<ObservablePoint>(),
            Stroke = strokePaint,
            Fill = null,
            GeometrySize = 0,
            GeometryStroke = null,
            GeometryFill = null,
            // Straight ray, not Bezier.
            LineSmoothness = 0,
            IsHoverable = false,
            IsVisibleAtLegend = false,
            AnimationsSpeed = TimeSpan.Zero,
        };
    }
}
