using ZalroNo.UI.Visualization;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

namespace ZalroNo.Section.WPF.ViewModels.Visualization;

/// <summary>
/// Pushes freshly built series data into an already-placed chart series.
/// The ViewModels re-assign `Values` on their
/// existing `ISeries` instances rather than recreating and reassigning the series
/// collection — recreating it would animate the chart from scratch. The oscillator's
/// `ObservablePoint` series and the resultant's `LoadCasePoint` series take separate
/// overloads: their points carry different state, so they cannot share one `Values` type.
/// </summary>
internal static class ChartSeriesData
{
    /// <summary>
    /// Only line and scatter series of ObservablePoint are updated. Any other series type is left
    /// unchanged, with no error.
    /// </summary>
    public static void UpdateSeriesData(ISeries series, List<ObservablePoint> points)
    {
        switch (series)
        {
            case LineSeries<ObservablePoint> l:
                l.Values = points;
                break;
            case ScatterSeries<ObservablePoint> s:
                s.Values = points;
                break;
        }
    }

    /// <summary>
    /// Flattens several arcs into one point list, with an empty (null, null) point between arcs so
    /// the line breaks instead of joining one arc's end to the next's start. Example: arcs [[a, b],
    /// [c]] give a, b, gap, c. No arcs give an empty list.
    /// </summary>
    public static List<ObservablePoint> Arcs<T>(
        IReadOnlyList<IReadOnlyList<T>> arcs, Func<T, double> x, Func<T, double> y)
    {
        var points = new List<ObservablePoint>();
        foreach (var arc in arcs)
        {
            // The gap is skipped while the list is still empty, so leading empty arcs add nothing.
            // An empty arc later on still adds its own gap, so gaps can repeat.
            if (points.Count > 0) points.Add(new(null, null));
            foreach (var item in arc) points.Add(new(x(item), y(item)));
        }
        return points;
    }

    /// <summary>
    /// Pushes a resultant's <see cref="LoadCasePoint"/>s into its <see cref="ScatterSeries{LoadCasePoint}"/>.
    /// A resultant series carries <see cref="LoadCasePoint"/>, not the <see cref="ObservablePoint"/>
    /// the envelope series carry — its tooltip and data label read the resultant's own numbers, which
    /// no bare <see cref="ObservablePoint"/> could hold — so the two cannot share
    /// one <c>UpdateSeriesData</c>.
    /// </summary>
    public static void UpdateSeriesData(ISeries series, List<LoadCasePoint> points)
    {
        if (series is ScatterSeries<LoadCasePoint> s) s.Values = points;
    }

    /// <summary>
    /// Pushes one SLS context's <see cref="SlsContextPoint"/>s into its
    /// <see cref="ScatterSeries{SlsContextPoint}"/> — the same contract
    /// <see cref="UpdateSeriesData(ISeries, List{LoadCasePoint})"/> keeps for a resultant sample
    /// (Mx/My reversals are scatter samples for the selected SLS context).
    /// Its own overload for the same reason: the resultant and the SLS family carry different
    /// point types, so they cannot share one <c>Values</c> collection.
    /// </summary>
    public static void UpdateSeriesData(ISeries series, List<SlsContextPoint> points)
    {
        if (series is ScatterSeries<SlsContextPoint> s) s.Values = points;
    }

    /// <summary>
    /// Setting Values to null clears the plotted points but keeps the series at its place in the
    /// collection. Other series types are ignored.
    /// </summary>
    public static void ClearSeriesData(ISeries series)
    {
        switch (series)
        {
            case LineSeries<ObservablePoint> l:
                l.Values = null;
                break;
            case ScatterSeries<ObservablePoint> s:
                s.Values = null;
                break;
        }
    }

    /// <summary>
    /// Covers both the resultant and the SLS scatter series. ObservablePoint series are not cleared
    /// here; ClearSeriesData handles them.
    /// </summary>
    public static void ClearSeriesDataLoadCase(ISeries series)
    {
        switch (series)
        {
            case ScatterSeries<LoadCasePoint> s:
                s.Values = null;
                break;
            case ScatterSeries<SlsContextPoint> s:
                s.Values = null;
                break;
        }
    }

    /// <summary>
    /// Recolours the SELECTED resultant's series to <paramref name="color"/> — the
    /// selected LOAD CASE light-blue, or the selected load-combination family green
    /// on the M-M chart. A series' `Fill` is captured when its
    /// `Paint` is constructed, so changing the selected load case — or the
    /// combination family an SLS case answers to — never recolours it in place —
    /// this is how it follows the selection without recreating the series (which
    /// would animate the chart from scratch).
    /// </summary>
    public static void UpdateSelectedSeriesFill(ISeries series, SKColor color)
    {
        // A new paint is built on every call. Series of any other type keep their fill.
        if (series is ScatterSeries<LoadCasePoint> s)
            s.Fill = new SolidColorPaint(color);
    }
}
