using System.Reactive;

using LiveChartsCore.SkiaSharpView.Painting;

using SkiaSharp;

namespace ZalroNo.UI.Charts.Theming;

/// <summary>
/// Supplies single-source, live-resource-resolved chart paints so every analytic screen
/// chart renders identically in light and dark themes.
/// </summary>
public interface IChartThemeService
{
	/// <summary>Gets a value indicating whether the active theme is dark.</summary>
	bool IsDarkTheme { get; }

	/// <summary>Gets the axis label/tick color (black in light mode, white in dark mode).</summary>
	SKColor AxisLabelColor { get; }

	/// <summary>Gets the plot-area fill color (white in light mode, subtle light-gray in dark mode).</summary>
	SKColor ChartAreaFillColor { get; }

	/// <summary>Gets the observable that fires whenever the theme changes. Charts rebind to it.</summary>
	IObservable<Unit> ThemeChanged { get; }

	/// <summary>Creates a theme-aware data-label paint.</summary>
	SolidColorPaint CreateDataLabelPaint();

	/// <summary>Creates a theme-aware axis label/tick paint.</summary>
	SolidColorPaint CreateAxisLabelPaint();

	/// <summary>Creates a theme-aware axis title paint.</summary>
	SolidColorPaint CreateAxisNamePaint();

	/// <summary>Creates a theme-aware zero-line paint.</summary>
	SolidColorPaint CreateZeroLinePaint();

	/// <summary>Creates a theme-aware grid/separator paint.</summary>
	SolidColorPaint CreateSeparatorPaint();

	/// <summary>Creates the brand-stroked data-series paint.</summary>
	SolidColorPaint CreateSeriesStrokePaint(float strokeThickness = 1.8f);

	/// <summary>Creates the faint brand fill for filled area series.</summary>
	SolidColorPaint CreateSeriesFillPaint();

	/// <summary>Creates the shared amber reference-line paint (indicator lines, goals, thresholds).</summary>
	SolidColorPaint CreateReferenceLinePaint(float strokeThickness = 1.5f);

	/// <summary>Creates the plot-border stroke paint.</summary>
	SolidColorPaint CreateFrameStrokePaint();

	/// <summary>Creates the plot-area fill paint.</summary>
	SolidColorPaint CreateChartAreaFillPaint();

	/// <summary>
	/// Notifies subscribers that the theme changed so they rebuild paints and axes from
	/// the current resource values (no live binding machinery).
	/// </summary>
	void RaiseThemeChanged();
}
