using System.Windows;
using LiveChartsCore;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Drawing;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Cartesian pixel ⇄ data conversions on a LiveCharts chart, using its first X axis and
/// its first Y axis. Returns null when the chart has no X or Y axes yet.
/// </summary>
internal static class ChartScale
{
	/// <summary>
	/// A point on the chart's canvas → the data it points at: X along the chart's first
	/// X axis, Y along the first Y axis.
	/// </summary>
	public static LvcPointD? PixelsToData(ICartesianChartView chart, LvcPointD at) =>
		chart.CoreChart is CartesianChartEngine engine
			&& engine.XAxes is { Length: > 0 }
			&& engine.YAxes is { Length: > 0 }
		? chart.ScalePixelsToData(at, 0, 0)
		: null;

	/// <summary>
	/// A data point → where it draws on this chart's canvas: X along the chart's first
	/// X axis, Y along the first Y axis.
	/// </summary>
	public static LvcPointD? DataToPixels(ICartesianChartView chart, LvcPointD at) =>
		chart.CoreChart is CartesianChartEngine engine
			&& engine.XAxes is { Length: > 0 }
			&& engine.YAxes is { Length: > 0 }
		? chart.ScaleDataToPixels(at, 0, 0)
		: null;
}
