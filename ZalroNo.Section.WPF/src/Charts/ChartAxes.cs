/*
 * Hides all of a chart's X and Y axes unless it has a curve; a null axis list counts as empty.
 */
using LiveChartsCore.Kernel.Sketches;

namespace ZalroNo.Section.WPF.Charts;

public static class ChartAxes
{
    public static void ShowOnlyWithACurve(ICartesianChartView chart, bool hasACurve)
    {
        foreach (var axis in (chart.XAxes ?? []).Concat(chart.YAxes ?? []))
        {
            axis.IsVisible = hasACurve;
        }
    }
}
