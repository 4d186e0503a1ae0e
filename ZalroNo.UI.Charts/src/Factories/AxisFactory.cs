using LiveChartsCore.SkiaSharpView;

using ZalroNo.UI.Charts.Theming;

namespace ZalroNo.UI.Charts.Factories;

/// <summary>
/// Creates themed LiveCharts axes for every analytic screen.
/// </summary>
public static class AxisFactory
{
	/// <summary>
	/// Creates an axis wired to the theme's label, separator, and zero-line paints.
	/// </summary>
	/// <param name="theme">The active chart theme.</param>
	/// <param name="name">Optional axis title; the name paint is only set when a title is given.</param>
	/// <param name="showSeparators">Whether grid separators are shown along this axis.</param>
	/// <param name="minLimit">Optional fixed minimum limit.</param>
	/// <param name="maxLimit">Optional fixed maximum limit.</param>
	/// <param name="textSize">Label, title, and name text size in DIPs.</param>
	public static Axis Create(IChartThemeService theme, string? name = null, bool showSeparators = false, double? minLimit = null, double? maxLimit = null, double textSize = 10)
	{
		// Every call builds fresh paints, so axes share no paint instances and must be rebuilt
		// after ThemeChanged. Ticks are never drawn. With no title the name paint stays null, and
		// null limits leave the axis auto-scaled.
		return new Axis
		{
			Name = name ?? string.Empty,
			TextSize = textSize,
			NameTextSize = textSize,
			NamePaint = name is null ? null : theme.CreateAxisNamePaint(),
			LabelsPaint = theme.CreateAxisLabelPaint(),
			ZeroPaint = theme.CreateZeroLinePaint(),
			SeparatorsPaint = showSeparators ? theme.CreateSeparatorPaint() : null,
			ShowSeparatorLines = showSeparators,
			TicksPaint = null,
			MinLimit = minLimit,
			MaxLimit = maxLimit
		};
	}
}
