using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using LiveChartsCore.SkiaSharpView.Painting;

using SkiaSharp;

namespace ZalroNo.UI.Charts.Theming;

/// <summary>
/// Live light/dark chart theme: every palette member has a light and a dark variant, and the
/// theme can be captured once and repainted imperatively (no binding machinery per paint).
/// </summary>
public sealed class ChartThemeService : IChartThemeService
{
	/// <summary>Brand purple for series and indicator strokes.</summary>
	public static readonly SKColor BrandPurple = SKColor.Parse("#800080");

	/// <summary>Brand purple at 15% alpha for filled area series.</summary>
	public static readonly SKColor FillPurple = SKColor.Parse("#26800080");

	/// <summary>Shared amber reference-line color (threshold / target lines).</summary>
	public static readonly SKColor ReferenceLineAmber = new(0xF5, 0x9E, 0x0B);
	/// <summary>
	/// Only data label paints are tracked for repaint; every other Create method returns an
	/// untracked paint that its owner must rebuild on ThemeChanged.
	/// </summary>
	private readonly DataLabelPaints _dataLabelPaints = new();
	/// <summary>
	/// Evaluated on every read, so each color comes from the theme at call time, not at
	/// construction.
	/// </summary>
	private readonly Func<bool> _isDarkTheme;
	/// <summary>
	/// Exposed through AsObservable so subscribers cannot push notifications themselves.
	/// </summary>
	private readonly Subject<Unit> _themeChanged = new();

	public ChartThemeService(Func<bool> isDarkTheme)
	{
		// There is no null check, so a null delegate throws only when a color or IsDarkTheme is
		// first read.
		_isDarkTheme = isDarkTheme;
	}

	/// <inheritdoc />
	public bool IsDarkTheme => _isDarkTheme();

	/// <inheritdoc />
	/// <remarks>Black in light mode, white in dark mode.</remarks>
	public SKColor AxisLabelColor => IsDarkTheme ? SKColors.White : SKColors.Black;

	/// <inheritdoc />
	/// <remarks>White in light mode, subtle light-gray in dark mode.</remarks>
	public SKColor ChartAreaFillColor => IsDarkTheme ? SKColors.White.WithAlpha(0x08) : SKColors.White;

	/// <inheritdoc />
	public IObservable<Unit> ThemeChanged => _themeChanged.AsObservable();

	/// <inheritdoc />
	public SolidColorPaint CreateDataLabelPaint() => _dataLabelPaints.Track(new SolidColorPaint(AxisLabelColor));

	/// <inheritdoc />
	public SolidColorPaint CreateAxisLabelPaint() => new(AxisLabelColor);

	/// <inheritdoc />
	public SolidColorPaint CreateAxisNamePaint() => new(AxisLabelColor);

	/// <inheritdoc />
	public SolidColorPaint CreateZeroLinePaint() => new(AxisLabelColor.WithAlpha(0x50)) { StrokeThickness = 1f };

	/// <inheritdoc />
	public SolidColorPaint CreateSeparatorPaint() => new(IsDarkTheme ? SKColors.White.WithAlpha(0x1E) : SKColors.Black.WithAlpha(0x32)) { StrokeThickness = 1f };

	/// <inheritdoc />
	/// <remarks>Brand purple stroke.</remarks>
	public SolidColorPaint CreateSeriesStrokePaint(float strokeThickness = 1.8f) => new(BrandPurple, strokeThickness);

	/// <inheritdoc />
	public SolidColorPaint CreateSeriesFillPaint() => new(FillPurple);

	/// <inheritdoc />
	/// <remarks>Shared amber stroke (indicator lines, goals, thresholds) across all charts.</remarks>
	public SolidColorPaint CreateReferenceLinePaint(float strokeThickness = 1.5f) => new(ReferenceLineAmber) { StrokeThickness = strokeThickness };

	/// <inheritdoc />
	public SolidColorPaint CreateFrameStrokePaint() => new(AxisLabelColor.WithAlpha(0x64)) { StrokeThickness = 1f };

	/// <inheritdoc />
	public SolidColorPaint CreateChartAreaFillPaint() => new(ChartAreaFillColor);

	/// <summary>Notifies all bound charts that the theme changed so they repaint their own paints.</summary>
	public void RaiseThemeChanged()
	{
		// Keep the tracked data label paints in sync with the new theme before notifying.
		_dataLabelPaints.Repaint(AxisLabelColor);
		// Fires after the repaint and synchronously on the caller's thread, so subscribers already
		// see data labels in the new color.
		_themeChanged.OnNext(Unit.Default);
	}
}

/// <summary>
/// Weak registry of data label paints so they can be repainted imperatively on a theme
/// change without pinning collected chart models to the shared theme.
/// </summary>
public sealed class DataLabelPaints
{
	/// <summary>
	/// Guards the list because Track and Repaint may be called from different threads.
	/// </summary>
	private readonly Lock _gate = new();
	/// <summary>
	/// Weak references keep tracked paints from holding charts alive, but entries pile up until the
	/// next Repaint prunes them.
	/// </summary>
	private readonly List<WeakReference<SolidColorPaint>> _paints = [];

	/// <summary>Tracks a paint and returns it unchanged.</summary>
	public SolidColorPaint Track(SolidColorPaint paint)
	{
		using (_gate.EnterScope())
		{
			_paints.Add(new WeakReference<SolidColorPaint>(paint));
		}
		return paint;
	}

	/// <summary>Repaints all live paints to the given color and drops dead references.</summary>
	public void Repaint(SKColor color)
	{
		using (_gate.EnterScope())
		{
			// Prune first so dead entries do not accumulate across theme changes.
			_paints.RemoveAll(reference => !reference.TryGetTarget(out _));
			foreach (WeakReference<SolidColorPaint> reference in _paints)
			{
				// A paint can still be collected after pruning, so each target is checked again.
				if (reference.TryGetTarget(out SolidColorPaint? paint))
				{
					// Only the color changes; stroke thickness and other settings keep their
					// values.
					paint.Color = color;
				}
			}
		}
	}
}
