/*
 * Attached properties that colour a Shape by limit state or load type. Each change callback casts
 * the element through Fill and points its Fill at a resource key picked by the matching brush-key
 * switch. SetResourceReference makes the dot follow the brush resource when that resource is
 * replaced, such as on a theme switch. Both properties write the same Fill, so the one set last
 * decides the colour.
 */
using System.Windows;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// "Colour this dot by its classification" as attached properties: setting one points the
/// element's <see cref="System.Windows.Shapes.Shape.Fill"/> at the theme brush resource for
/// that classification; null picks the neutral brush.
///
/// The element must be a Shape such as an <c>&lt;Ellipse&gt;</c> or <c>&lt;Rectangle&gt;</c>;
/// putting it on anything else throws <see cref="InvalidOperationException"/>.
/// </summary>
public static class ClassificationDot
{
	public static readonly DependencyProperty LimitStateProperty =
		DependencyProperty.RegisterAttached(
			"LimitState", typeof(LimitState?), typeof(ClassificationDot),
			new PropertyMetadata(null, OnLimitStateChanged));

	public static readonly DependencyProperty LoadTypeProperty =
		DependencyProperty.RegisterAttached(
			"LoadType", typeof(LoadType?), typeof(ClassificationDot),
			new PropertyMetadata(null, OnLoadTypeChanged));

	public static LimitState? GetLimitState(DependencyObject obj) => (LimitState?)obj.GetValue(LimitStateProperty);

	public static void SetLimitState(DependencyObject obj, LimitState? value) =>
		obj.SetValue(LimitStateProperty, value);

	public static LoadType? GetLoadType(DependencyObject obj) => (LoadType?)obj.GetValue(LoadTypeProperty);

	public static void SetLoadType(DependencyObject obj, LoadType? value) =>
		obj.SetValue(LoadTypeProperty, value);

	/// <summary>
	/// Runs only when the value actually changes, so setting null on a fresh element leaves Fill
	/// untouched rather than applying the neutral brush.
	/// </summary>
	private static void OnLimitStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
		Fill(d).SetResourceReference(System.Windows.Shapes.Shape.FillProperty, LimitStateBrushKey((LimitState?)e.NewValue));

	private static void OnLoadTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
		Fill(d).SetResourceReference(System.Windows.Shapes.Shape.FillProperty, LoadTypeBrushKey((LoadType?)e.NewValue));

	/// <summary>
	/// Throws rather than ignoring a non-Shape, so a misplaced property fails loudly at the point
	/// it is set.
	/// </summary>
	private static System.Windows.Shapes.Shape Fill(DependencyObject d) =>
		d as System.Windows.Shapes.Shape ??
		throw new InvalidOperationException(
			$"ClassificationDot colours a Shape's Fill; put it on the Ellipse/Rectangle itself, not on a {d.GetType().Name}.");

	/// <summary>
	/// Each of the three SLS variants shares one brush, so SLS_Characteristic and
	/// SLS_QuasiPermanent both give "LimitStateSlsBrush". With no default arm, an undefined enum
	/// value throws SwitchExpressionException.
	/// </summary>
	internal static string LimitStateBrushKey(LimitState? state) => state switch
	{
		null => "LimitStateNeutralBrush",
		LimitState.ULS => "LimitStateUlsBrush",
		LimitState.EQU => "LimitStateEquBrush",
		LimitState.ACC => "LimitStateAccBrush",
		LimitState.SLS_Frequent or LimitState.SLS_Characteristic or LimitState.SLS_QuasiPermanent => "LimitStateSlsBrush",
	};

	/// <summary>
	/// Like LimitStateBrushKey, a value outside the listed cases throws SwitchExpressionException.
	/// </summary>
	internal static string LoadTypeBrushKey(LoadType? type) => type switch
	{
		null => "LoadTypeNeutralBrush",
		LoadType.G => "LoadTypePermanentBrush",
		LoadType.Q => "LoadTypeVariableBrush",
		LoadType.W => "LoadTypeWindBrush",
		LoadType.S => "LoadTypeSnowBrush",
		LoadType.T => "LoadTypeTemperatureBrush",
		LoadType.A => "LoadTypeAccidentalBrush",
	};
}
