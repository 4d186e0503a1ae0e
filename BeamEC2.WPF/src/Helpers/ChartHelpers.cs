/*
 * Builds LiveCharts line series, axes and fixed-size off-screen Skia charts for rendering beam
 * results. GetSeries hands styling to ConstructSeries and then attaches the points.
 * GetSnapshotChart takes one snapshot from a view model and passes its series, axes and visual
 * elements to GetChart. Each call creates new paint objects, so no styling is shared between
 * charts.
 */
using LiveChartsCore;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using LiveChartsCore.SkiaSharpView.SKCharts;
using SkiaSharp;
using System.Collections.Generic;

namespace BeamEC2.WPF.Helpers;

public static class ChartHelpers
{
	public static LineSeries<DataPoint> GetSeries
		(string name, ICollection<DataPoint> points,
		string stroke, double opacity = .15, bool fill = true,
		(float, float, float, float)? strokeDashArray = default)
	{
		// The series is always visible with ZIndex 10, so it draws above series built with a lower
		// ZIndex. Opacity is the fill alpha fraction in 0 to 1.
		var series = ConstructSeries(new SeriesInput(name, stroke, fill, true, strokeDashArray, opacity, 10));
		// ToList copies the points into a new list, so later changes to the caller's collection do
		// not reach the series.
		series.Values = points.ToList();
		return series;
	}
	/// <summary>
	/// Returns a one-element array. Labels are hidden by leaving LabelsPaint null. The default
	/// labeler rounds to one decimal, so 2.36 shows as "2.4".
	/// </summary>
	public static Axis[] GetAxis(AxisInput input) => [
		new()
		{
			Name = input.Name,
			NameTextSize = 12,
			TextSize = 11,
			LabelsPaint = input.ShowLabels ? new SolidColorPaint { Color = SKColors.Black } : null,
			Labeler = input.Labeler ?? (static value => value.ToString("0.0")),
			IsInverted = input.IsInverted,
			ShowSeparatorLines = false,
			ZeroPaint = new SolidColorPaint(SKColor.Parse("#000000").WithAlpha(80)) { StrokeThickness = 1 },
			TicksPaint = null
		}
	];
	public static LineSeries<DataPoint> ConstructSeries(SeriesInput input)
	{
		// SKColor.Parse throws on a string that is not a valid colour.
		var skColor = SKColor.Parse(input.Stroke);
		// Dash segment lengths are multiples of this thickness. For example, a dash array of (4,
		// 2, 1, 2) becomes 7.2, 3.6, 1.8 and 3.6 pixels.
		var thickness = 1.8f;
		// The fill alpha is 255 times Opacity, truncated to a byte. For example, 0.15 gives 38.
		return new LineSeries<DataPoint>
		{
			Name = input.Name,
			IsVisible = input.IsVisible,
			LineSmoothness = 0,
			ZIndex = input.ZIndex,
			Stroke = !input.StrokeDashArray.HasValue
				? new SolidColorPaint(skColor) { StrokeThickness = thickness }
				: new SolidColorPaint(skColor)
				{
					StrokeThickness = thickness,
					StrokeCap = SKStrokeCap.Round,
					PathEffect = new DashEffect(
					[
						thickness * input.StrokeDashArray .Value.Item1,
						thickness * input.StrokeDashArray .Value.Item2,
						thickness * input.StrokeDashArray .Value.Item3,
						thickness * input.StrokeDashArray .Value.Item4
					])
				},
			Fill = input.Fill ?
				new SolidColorPaint(skColor.WithAlpha((byte)(255 * input.Opacity))) : null,
			GeometryStroke = null,
			GeometryFill = null,
			ClippingMode = ClipMode.None
		};
	}
	/// <summary>
	/// The returned snapshot is the one the chart was built from, so its series and elements belong
	/// to that chart.
	/// </summary>
	public static (SKCartesianChart Chart, ChartSnapshot Snapshot) GetSnapshotChart(ChartViewModel chartViewModel)
	{
		ChartSnapshot snapshot = chartViewModel.TakeSnapshot();
		var chart = GetChart(snapshot.Series, snapshot.XAxes, snapshot.YAxes, snapshot.VisualElements);
		return (chart, snapshot);
	}
	/// <summary>
	/// The size is fixed at 810 by 300 regardless of the data.
	/// </summary>
	public static SKCartesianChart GetChart(IEnumerable<ISeries> series,
		IEnumerable<ICartesianAxis> xAxes, IEnumerable<ICartesianAxis> yAxes,
		   IEnumerable<ChartElement>? visualElements = null)
		=> new()
		{
			Width = 810,
			Height = 300,
			Series = series,
			LegendPosition = LegendPosition.Right,
			VisualElements = visualElements,
			XAxes = xAxes,
			YAxes = yAxes,
			Legend = null
		};
}
