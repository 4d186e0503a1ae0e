using System.Windows;
using System.Windows.Media;
using ZalroNo.Desktop.Services;
using Exceptions = XamlMath.Exceptions;
using WpfMath.Controls;
using WpfMath.Parsers;
using WpfMath.Rendering;
using TexFormula = XamlMath.TexFormula;
using TexFormulaParser = XamlMath.TexFormulaParser;

namespace ZalroNo.Desktop.Controls;

/// <summary>The <see cref="FormulaControl"/> a "$$ … $$" block lays out into.
/// This control lays out its formula inside <c>MeasureOverride</c> and paints the result in
/// <c>OnRender</c>; the layout is kept until a property that affects the rendering or the DPI
/// changes, so later layout passes simply re-measure/re-paint it.
/// </summary>
internal sealed class FormulaBlockLine : FormulaControl
{
	private static readonly TexFormulaParser Parser = WpfTeXFormulaParser.Instance;
	private Drawing? _laidOut;
	private Size _laidOutSize;

	/// <summary>
	/// FormulaControl's default style would not apply to this subclass otherwise, because implicit
	/// styles are looked up by the exact type.
	/// </summary>
	public FormulaBlockLine() =>
		// FormulaControl's implicit style is keyed by its type; pick it up explicitly.
		SetResourceReference(StyleProperty, typeof(FormulaControl));

	protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
	{
		base.OnPropertyChanged(e);
		// These properties feed the parse or the RenderTo call, so a change drops the cached
		// drawing. Any other property change reuses it.
		if (ReferenceEquals(e.Property, FormulaProperty)
			|| ReferenceEquals(e.Property, ScaleProperty)
			|| ReferenceEquals(e.Property, SystemTextFontNameProperty)
			|| ReferenceEquals(e.Property, SyntheticWeightProperty)
			|| ReferenceEquals(e.Property, ForegroundProperty))
			_laidOut = null;
	}

	protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
	{
		// Pixels per dip is baked into the drawing, so the cache is cleared before the base
		// handler runs any layout at the new DPI.
		_laidOut = null;
		base.OnDpiChanged(oldDpi, newDpi);
	}

	/// <summary>
	/// With no formula, an error, or a parse failure, the control takes no space.
	/// </summary>
	protected override Size MeasureOverride(Size constraint) =>
		LayOutOnce() is null ? default : _laidOutSize;

	protected override void OnRender(DrawingContext drawingContext)
	{
		Drawing? laidOut = LayOutOnce();
		if (laidOut is not null)
			drawingContext.DrawDrawing(laidOut);
	}

	private Drawing? LayOutOnce()
	{
		if (_laidOut is not null || HasError || string.IsNullOrEmpty(Formula))
			return _laidOut;
		TexFormula formula;
		try
		{
			formula = Parser.Parse(Formula);
		}
		catch (Exceptions.TexException)
		{
			// Only TeX parse errors are swallowed. Nothing is cached, so the parse is tried again
			// on the next measure or render.
			return null;
		}

		DrawingGroup layout = new();
		using (DrawingContext drawing = layout.Open())
			_laidOutSize = formula.RenderTo(drawing,
				TexEnvironments.FreshCopyWithCachedFonts(Scale, SystemTextFontName, Foreground),
				Scale, 0, 0, PixelsPerDip(), SyntheticWeight);
		return _laidOut = layout;
	}

	private double PixelsPerDip()
	{
		double dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
		// A non-positive reading falls back to 1, which is 96 DPI.
		return dpi > 0 ? dpi : 1;
	}
}
