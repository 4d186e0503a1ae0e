using LiveChartsCore.Drawing;
using LiveChartsCore.SkiaSharpView.WPF;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Pointer hit-tests for the chart helpers: GetPointsAt(..., CompareAll,
/// HoverEvent) then each point's Context.DataSource.
/// </summary>
internal static class ChartHits
{
    /// <summary>DataSource of the series hits under a chart-space point.</summary>
    public static IReadOnlyList<object> Under(CartesianChart chart, LvcPointD at) =>
        [.. chart.GetPointsAt(at,
                LiveChartsCore.Measure.FindingStrategy.CompareAll,
                LiveChartsCore.Measure.FindPointFor.HoverEvent)
            .Select(point => point.Context.DataSource)];
}
