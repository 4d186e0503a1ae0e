using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using SkiaSharp;

using ZalroNo.UI.Charts.Theming;

namespace ZalroNo.UI.Charts.Factories;

/// <summary>
/// Creates themed LiveCharts line series: brand-stroked data lines, no point geometries,
/// optionally filled, plus shared amber reference lines.
/// </summary>
public static class SeriesFactory
{
	/// <summary>
	/// Creates a brand-stroked, point-free line series.
	/// </summary>
	/// <param name="theme">The active chart theme.</param>
	/// <param name="points">The plotted points.</param>
	/// <param name="name">Optional legend/tooltip name.</param>
	/// <param name="strokeThickness">Stroke width in DIPs.</param>
	/// <param name="filled">Whether to fill beneath the line with the brand tint.</param>
	/// <param name="dashArray">Optional dash pattern.</param>
	public static LineSeries<ObservablePoint> Line(IChartThemeService theme, IReadOnlyCollection<ObservablePoint> points, string? name = null, float strokeThickness = 1.8f, bool filled = false, float[]? dashArray = null)
	{
		// A fresh paint per series, so attaching a dash effect here never changes other series.
		SolidColorPaint stroke = theme.CreateSeriesStrokePaint(strokeThickness);
		if (dashArray is not null)
		{
			// The array alternates dash and gap lengths; for example { 4f, 2f } draws 4-unit
			// dashes with 2-unit gaps.
			stroke.PathEffect = new DashEffect(dashArray);
		}

		// GeometrySize 0 with null geometry paints draws no point markers, and LineSmoothness 0
		// joins points with straight segments.
		return new LineSeries<ObservablePoint>
		{
			Name = name ?? string.Empty,
			Values = points,
			Stroke = stroke,
			Fill = filled ? theme.CreateSeriesFillPaint() : null,
			GeometrySize = 0,
			GeometryStroke = null,
			GeometryFill = null,
			LineSmoothness = 0
		};
	}

	/// <summary>
	/// Creates a themed shared amber reference line (indicator, target, or threshold).
	/// </summary>
	/// <param name="theme">The active chart theme.</param>
	/// <param name="points">The plotted points (typically two spanning the axis range).</param>
	/// <param name="name">Optional legend/tooltip name.</param>
	/// <param name="strokeThickness">Stroke width in DIPs.</param>
	/// <param name="dashArray">Optional dash pattern.</param>
	public static LineSeries<ObservablePoint> ReferenceLine(IChartThemeService theme, IReadOnlyCollection<ObservablePoint> points, string? name = null, float strokeThickness = 1.5f, float[]? dashArray = null)
	{
		// Amber does not depend on the theme, so reference lines look the same in light and dark
		// mode.
		SolidColorPaint stroke = theme.CreateReferenceLinePaint(strokeThickness);
		if (dashArray is not null)
		{
			stroke.PathEffect = new DashEffect(dashArray);
		}

		// Fill is always null so a reference line never shades the area beneath it.
		return new LineSeries<ObservablePoint>
		{
			Name = name ?? string.Empty,
			Values = points,
			Stroke = stroke,
			Fill = null,
			GeometrySize = 0,
			GeometryStroke = null,
			GeometryFill = null,
			LineSmoothness = 0
		};
	}
}
