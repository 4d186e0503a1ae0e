using System.Collections.ObjectModel;

using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel;
using LiveChartsCore.SkiaSharpView;

using ZalroNo.UI.Visualization;
using ZalroNo.Section.WPF.Charts;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ZalroNo.Section.WPF.Theming;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// The numeric value of the contour being drawn, raised at the bottom of that
/// contour so it sits with the other contour labels.
/// </summary>
/// <remarks>
/// The curve's own numbers thin themselves out along it so they never collide;
/// this one is the single figure that states WHICH level the drawn line is,
/// stated once rather than repeated on every label.
/// </remarks>
internal sealed class SliceContourLabel
{
    /// <summary>
    /// Holds at most one point, since Set clears it before adding.
    /// </summary>
    private readonly ObservableCollection<ContourLabelPoint> _values = [];

    private readonly Func<double, string> _format;
    private readonly bool _yInverted;

    /// <summary>
    /// The last inputs are kept so Reformat can redraw without being given them again.
    /// </summary>
    private IReadOnlyList<ObservablePoint>? _contour;
    private double? _sliceValue;

    public SliceContourLabel(ISectionChartTheme theme, Func<double, string> format, bool yAxisInverted)
    {
        _format = format;
        _yInverted = yAxisInverted;

        Series = new ScatterSeries<
            ContourLabelPoint,
            LiveChartsCore.SkiaSharpView.Drawing.Geometries.CircleGeometry,
            MathLabelGeometry>
        {
            Name = nameof(SliceContourLabel),

            Values = _values,
            GeometrySize = 0D,

            //No marker; only the label is drawn.
            Fill = null,
            Stroke = null,

            IsHoverable = false,
            IsVisibleAtLegend = false,
            AnimationsSpeed = TimeSpan.Zero,

            DataLabelsSize = ChartLabelPlate.TextSize,

            //The same paint the other readings use, so it follows the theme.
            DataLabelsPaint = theme.CreateReadingLabelPaint(),

            DataLabelsPadding = ChartLabelPlate.Padding,
            DataLabelsPosition = LiveChartsCore.Measure.DataLabelsPosition.Middle,

            Mapping = (point, _) => new Coordinate(point.X, point.Y),
            DataLabelsFormatter = p => p.Model!.Text,
        };

        // The plate is reapplied on every measure, so labels rebuilt by the chart keep it.
        Series.PointMeasured += point =>
        {
            //The label is put on the same plate the other readings use.
            if (point.Label is { } label)
            {
                ChartLabelPlate.Apply(label, theme);
            }
        };

        ChartLabelDeclutter.Track(Series, LabelMobility.Mobile, 0, ChartLabelRole.Free);
    }

    public ScatterSeries<ContourLabelPoint,
        LiveChartsCore.SkiaSharpView.Drawing.Geometries.CircleGeometry, MathLabelGeometry> Series { get; }

    /// <summary>Reformats the current value without being given it again, so a scale change re-reads it.</summary>
    public void Reformat() => Set(_contour, _sliceValue);

    public void Set(IReadOnlyList<ObservablePoint>? contour, double? sliceValue)
    {
        _contour = contour;
        _sliceValue = sliceValue;

        // Cleared first, so null or gap-only input also removes the previous label.
        _values.Clear();

        if (contour is null || sliceValue is not { } value)
        {
            //not shown, rather than a label with nothing to say
            return;
        }

        // Points missing X or Y are gaps in the contour and are skipped.
        var segment = contour.Where(p => p.X.HasValue && p.Y.HasValue).ToList();
        if (segment.Count == 0)
        {
            return;
        }

        //The label sits at the contour's lowest point on screen; with the
        //Y axis inverted that is the point with the largest Y.
        var anchor = _yInverted ? segment.MaxBy(p => p.Y!.Value)! : segment.MinBy(p => p.Y!.Value)!;
        // For Y values 2, 5 and 9 the anchor is 9 with the axis inverted and 2 otherwise; MinBy
        // and MaxBy take the first of equal values. The text is fixed here, so a new format needs
        // Reformat.
        _values.Add(new ContourLabelPoint(anchor.X!.Value, anchor.Y!.Value, _format(value)));
    }
}

internal sealed record ContourLabelPoint(double X, double Y, string Text);
