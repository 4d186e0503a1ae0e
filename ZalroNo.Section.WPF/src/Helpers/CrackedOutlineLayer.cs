/*
 * Keeps a dashed "Once cracked" outline drawn on three charts: moment against axial force about x,
 * the same about y, and Mx against My. Each chart gets one private Line, which owns a LineSeries
 * and the point collection it is bound to. Append must run first, so that each series sits in its
 * chart's series collection. After that, Apply replaces the points on all three lines, and
 * RepaintForTheme resets their colours. ContextColor is read again on every access, so each
 * repaint uses the palette's current neutral colour.
 */
using System.Collections.ObjectModel;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ZalroNo.Section.WPF.Theming;
using ZalroNo.UI.Visualization;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Painting.Effects;

namespace ZalroNo.Section.WPF.Helpers;

internal sealed class CrackedOutlineLayer
{
    /// <summary>
    /// One line per chart, created once and reused; later Apply calls only swap the points inside.
    /// </summary>
    private readonly Line _mxN = new(); 
    private readonly Line _myN = new(); 
    private readonly Line _mxMy = new();

    private static SkiaSharp.SKColor ContextColor
        => UtilizationPalette.Neutral.AsSkColor();
    
    /// <summary>
    /// Each call adds the three series again, so call it once per set of chart collections.
    /// </summary>
    public void Append(ObservableCollection<ISeries> mxN, ObservableCollection<ISeries> myN,
        ObservableCollection<ISeries> mxMy)
    {
        mxN.Add(_mxN.Series); myN.Add(_myN.Series); mxMy.Add(_mxMy.Series);
    }

    /// <summary>
    /// A null outline clears all three lines. Each curve goes through ChartSeriesData.Arcs, with M
    /// as X and N as Y on the interaction charts, and Mx as X and My as Y on the third chart.
    /// </summary>
    public void Apply(CrackedOutline? outline)
    {
        // Dashed contextual outline labelled "Once cracked".
        _mxN.Set(outline == null ? null 
            : ChartSeriesData.Arcs(outline.MxN, p => p.M_kNm, p => p.N_kN));
        _myN.Set(outline == null ? null 
            : ChartSeriesData.Arcs(outline.MyN, p => p.M_kNm, p => p.N_kN));
        _mxMy.Set(outline == null ? null 
            : ChartSeriesData.Arcs(outline.MxMy, p => p.Mx_kNm, p => p.My_kNm));
    }

    /// <summary>
    /// Only the colours are changed here; the points and the label index stay as they are.
    /// </summary>
    public void RepaintForTheme()
    {
        _mxN.Repaint(); 
        _myN.Repaint(); 
        _mxMy.Repaint();
    }

    /// <summary>
    /// Owns one series and its backing collection, and tracks which point carries the single text
    /// label.
    /// </summary>
    private sealed class Line
    {
        private readonly ObservableCollection<ObservablePoint> _values = new();
        /// <summary>
        /// A value of -1 means no point matches, so the formatter gives an empty label to every
        /// point.
        /// </summary>
        private int _labelIndex = -1; // apex (max M) gets the "Once cracked" label

        public LineSeries<ObservablePoint> Series { get; }

        /// <summary>
        /// The settings make the series a plain dashed polyline: no markers, no fill, no hover, no
        /// legend entry and no animation. Every data label is blank except the one at _labelIndex.
        /// </summary>
        public Line()
        {
            Series = new LineSeries<ObservablePoint>
            {
                Name = "CrackedOutline",
                Values = _values,
                Fill = null,
                Stroke = new SolidColorPaint(ContextColor) { StrokeThickness = 1.5f,
                    PathEffect = new DashEffect([6f, 4f]) },
                GeometrySize = 0, GeometryStroke = null, GeometryFill = null, LineSmoothness = 0,
                IsHoverable = false, IsVisibleAtLegend = false,
                AnimationsSpeed = TimeSpan.Zero,
                DataLabelsSize = ChartLabelPlate.TextSize,
                DataLabelsPaint = new SolidColorPaint(ContextColor),
                DataLabelsPadding = ChartLabelPlate.Padding,
                DataLabelsPosition = LiveChartsCore.Measure.DataLabelsPosition.Start,
                DataLabelsFormatter = p => p.Index == _labelIndex ? "Once cracked" : ""
            };
            // Registers the series with ChartLabelDeclutter as soon as it is built, so each Line
            // is tracked before any points arrive.
            ChartLabelDeclutter.Track(Series, LabelMobility.Pinned, 0, ChartLabelRole.Free);
        }

        public void Set(System.Collections.Generic.List<ObservablePoint>? points)
        {
            // The collection is cleared and refilled instead of replaced, because the series stays
            // bound to this same instance.
            _values.Clear();
            _labelIndex = -1;
            if (points != null)
            {
                foreach (var p in points) _values.Add(p);
                // Picks the point with the largest non-null X. For X values [10, 35, null, 20]
                // this gives index 1. If every X is null or the list is empty, DefaultIfEmpty
                // supplies -1 and no label is shown.
                _labelIndex = points.Select((p, i) => (X: p.X, i)).Where(t => t.X != null)
                    .DefaultIfEmpty((X: null, i: -1)).MaxBy(t => t.X ?? double.MinValue).i;
            }
            // Refreshes the colours so that newly set data uses the current theme.
            Repaint();
        }

        public void Repaint()
        {
            if (Series.Stroke is SolidColorPaint stroke) stroke.Color = ContextColor;
            if (Series.DataLabelsPaint is SolidColorPaint label) label.Color = ContextColor;
        }
    }
}
