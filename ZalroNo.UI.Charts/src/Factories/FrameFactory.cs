using LiveChartsCore.SkiaSharpView;

using ZalroNo.UI.Charts.Theming;

namespace ZalroNo.UI.Charts.Factories;

/// <summary>
/// Creates themed chart plot-area frames (border and faint fill).
/// </summary>
public static class FrameFactory
{
	/// <summary>
	/// Creates the standard theme-aware draw-margin frame. The fill is a faint wash so the
	/// plot readably separates from the surrounding surface in both themes.
	/// </summary>
	public static DrawMarginFrame Create(IChartThemeService theme)
	{
		DrawMarginFrame frame = new();
		// Both paints take the current theme colors once and are untracked, so call Create again
		// after ThemeChanged.
		frame.Stroke = theme.CreateFrameStrokePaint();
		frame.Fill = theme.CreateChartAreaFillPaint();
		return frame;
	}
}
