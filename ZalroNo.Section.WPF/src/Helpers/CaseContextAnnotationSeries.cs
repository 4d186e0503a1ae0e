using System.Collections.ObjectModel;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.WPF.Theming;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ZalroNo.UI.Charts.Theming;
using ZalroNo.UI.Visualization;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using SkiaSharp;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// The outside-design-zone context reference on a series-owned M–N chart -- the
/// dashed minimum-eccentricity floor -- projected from the CURRENT case's flat
/// pieces (never derived from the capacity envelope). One series carries the
/// floor; a missing piece is simply absent (nothing guessed).
/// </summary>
internal static class CaseContextAnnotationSeries
{
    internal const string EccentricityFloorSeriesName = "EccentricityFloor";

    private const int FloorSampleCount = 24;
    private const float FloorStrokeWidth = 1.5f;

    /// <summary>
    /// The overlay's one context color: the Utilization palette's neutral token,
    /// so the wall can't read as an interactive affordance.
    /// </summary>
    private static SKColor ContextColor
        => UtilizationPalette.Neutral.AsSkColor();

    /// <summary>
    /// Adds the floor wall series (registered as a "Free" decoration, labeled
    /// "Minimum moment"), empty until an <see cref="Apply"/> pass writes it --
    /// so the series order is stable from construction.
    /// </summary>
    public static void Append(
        ObservableCollection<ISeries> series,
        IChartThemeService theme)
    {
        // Label index 23 is the last sample, so the label sits at the (M2, N2) end. The dash
        // pattern is 6 on and 4 off.
        series.Add(CreateLine(
            EccentricityFloorSeriesName, FloorStrokeWidth, [6f, 4f],
            theme, labelIndex: FloorSampleCount - 1, label: "Minimum moment"));
    }

    /// <summary>
    /// Reprojects the floor wall of both planes from the CURRENT case's actions
    /// and the planes' data extents, labeled once on its last sample. Returns the
    /// projected annotations.
    /// </summary>
    public static CaseContextAnnotations Apply(
        ObservableCollection<ISeries> mxN,
        ObservableCollection<ISeries> myN,
        UlsDesignActions? actions,
        MinimumMomentSense? reportedSense,
        string? minimumEccentricityClause)
    {
        // The extents come from the plane series only, so the floor written below never feeds back
        // into them.
        var annotations = CaseContextAnnotationProjection.For(
            actions, reportedSense,
            ExtentOf(mxN), ExtentOf(myN), minimumEccentricityClause);
        ApplyPlane(mxN, annotations.MxN);
        ApplyPlane(myN, annotations.MyN);
        return annotations;
    }

    /// <summary>
    /// True when the chart input is over the floor wall's own geometry -- how the
    /// host recognizes "this IS the outside design-zone context reference".
    /// </summary>
    public static bool IsOverFloor(
        ICartesianChartView chart,
        System.Windows.Point pointer,
        ObservableCollection<ISeries> series)
    {
        var floor = Find(series);
        // A plane without a floor series answers false without hit-testing. Hits on any other
        // series, including another plane's floor, don't count.
        return floor != null
            && chart.GetPointsAt(
                    new LvcPointD(pointer.X, pointer.Y),
                    FindingStrategy.CompareAll,
                    FindPointFor.HoverEvent)
                .Any(p => ReferenceEquals(p.Context.Series, floor));
    }

    /// <summary>
    /// The live plane series' current (N, M) data extent -- the projection's only
    /// input. No data reads as MNPlaneExtent.None.
    /// </summary>
    internal static MNPlaneExtent ExtentOf(ObservableCollection<ISeries> series)
    {
        // Only the first series is read as the plane data, so the plane line must stay at index 0
        // with the floor after it.
        if (series.Count == 0
            || series[0] is not LineSeries<ObservablePoint> plane
            || plane.Values is not { } points)
        {
            return MNPlaneExtent.None;
        }

        double minX = double.MaxValue, maxX = double.MinValue;
        double minY = double.MaxValue, maxY = double.MinValue;
        foreach (var point in points)
        {
            // Points missing X or Y don't widen the extent.
            if (point.X is not { } x || point.Y is not { } y) continue;
            minX = Math.Min(minX, x); maxX = Math.Max(maxX, x);
            minY = Math.Min(minY, y); maxY = Math.Max(maxY, y);
        }
        // When no point had both coordinates, minX is still double.MaxValue and maxX
        // double.MinValue, so the extent reads as None. A single point gives a zero-width extent,
        // not None.
        return !(minX > maxX)
            ? new MNPlaneExtent(minX, maxX, minY, maxY)
            : MNPlaneExtent.None;
    }

    private static void ApplyPlane(
        ObservableCollection<ISeries> series,
        MNPlaneAnnotations annotations)
    {
        // A collection that never had Append run on it is left unchanged.
        if (Find(series) is not { } floor) return;
        // A case without a floor writes an empty list. This clears the previous case's line
        // instead of leaving it drawn.
        SetLine(floor, annotations.EccentricityFloor is { } f ? Sample(f)! : []);
    }

    private static LineSeries<ObservablePoint>? Find(ObservableCollection<ISeries> series)
        => series.OfType<LineSeries<ObservablePoint>>()
            .FirstOrDefault(s => s.Name == EccentricityFloorSeriesName);

    private static void SetLine(ISeries series, List<ObservablePoint> points)
    {
        if (series is not LineSeries<ObservablePoint> line
            || line.Values is not ObservableCollection<ObservablePoint> values)
            return;
        // The chart keeps the Values collection it was built with; only its contents are replaced.
        // Values of any other collection type are left untouched.
        values.Clear();
        foreach (var p in points) values.Add(p);
        // The neutral token is re-read and re-applied on every pass.
        if (line.Stroke is SolidColorPaint paint)
            paint.Color = ContextColor;
    }

    private static List<ObservablePoint> Sample(MNChartLine line)
    {
        var points = new List<ObservablePoint>(FloorSampleCount);
        for (int i = 0; i < FloorSampleCount; i++)
        {
            // t runs from 0 to 1 inclusive in steps of 1/23 for 24 samples. Sample 0 is exactly
            // (M1, N1) and sample 23 is (M2, N2). X carries the moment and Y the axial force. The
            // count must stay at 2 or more, or this divides by zero.
            double t = i / (double)(FloorSampleCount - 1);
            points.Add(new ObservablePoint(
                line.M1_kNm + t * (line.M2_kNm - line.M1_kNm),
                line.N1_kN + t * (line.N2_kN - line.N1_kN)));
        }
        return points;
    }

    /// <summary>
    /// Builds the context-wall line and registers it with the label-declutter
    /// tracker as a "Free" decoration. Painted in the neutral context color with a
    /// thin dashed stroke and labeled only on the sample at the label index.
    /// </summary>
    private static LineSeries<ObservablePoint> CreateLine(
        string name,
        float strokeWidth,
        float[] dash,
        IChartThemeService theme,
        int labelIndex,
        string label)
    {
        var series = CreateLineSeries(name, strokeWidth, dash, theme, labelIndex, label);
        ChartLabelDeclutter.Track<ObservablePoint, CircleGeometry, LabelGeometry>(
            series, LabelMobility.Mobile, 0, ChartLabelRole.Free);
        return series;
    }

    private static LineSeries<ObservablePoint> CreateLineSeries(
        string name,
        float strokeWidth,
        float[] dash,
        IChartThemeService theme,
        int labelIndex,
        string label)
    {
        return new LineSeries<ObservablePoint>
        {
            Name = name,
            Values = new ObservableCollection<ObservablePoint>(),
            Stroke = new SolidColorPaint(ContextColor)
            {
                StrokeThickness = strokeWidth,
                PathEffect = new DashEffect(dash)
            },
            Fill = null,
            GeometrySize = 0, // pure line -- no point markers
            GeometryStroke = null,
            GeometryFill = null,
            LineSmoothness = 0,
            IsHoverable = true,
            IsVisibleAtLegend = false,
            AnimationsSpeed = TimeSpan.Zero,
            DataLabelsSize = 12,
            DataLabelsPaint = theme.CreateDataLabelPaint(),
            DataLabelsPosition = DataLabelsPosition.Right,
            DataLabelsFormatter = point =>
                point.Index == labelIndex ? label : ""
        };
    }
}
