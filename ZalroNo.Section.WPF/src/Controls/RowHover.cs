using System.Windows;
using System.Windows.Input;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Attached properties that mark a row host and track whether the pointer is over it; the hover state
/// is inherited by the host's content.
/// </summary>
public static class RowHover
{
	/// <summary>
	/// Whether the element is a hover host.
	/// </summary>
	public static readonly DependencyProperty IsHostProperty = DependencyProperty.RegisterAttached(
		"IsHost",
		typeof(bool),
		typeof(RowHover),
		new PropertyMetadata(false, OnIsHostChanged));

	/// <summary>
	/// Whether the pointer is over the host.
	/// </summary>
	public static readonly DependencyProperty IsHoveredProperty = DependencyProperty.RegisterAttached(
		"IsHovered",
		typeof(bool),
		typeof(RowHover),
		new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));
	/// <summary>
	/// Gets whether the element is a hover host.
	/// </summary>
	public static bool GetIsHost(DependencyObject element) => (bool)element.GetValue(IsHostProperty);

	/// <summary>
	/// Sets whether the element is a hover host.
	/// </summary>
	public static void SetIsHost(DependencyObject element, bool value) => element.SetValue(IsHostProperty, value);

	/// <summary>
	/// Gets whether the pointer is over the host.
	/// </summary>
	public static bool GetIsHovered(DependencyObject element) => (bool)element.GetValue(IsHoveredProperty);

	/// <summary>
	/// Sets whether the pointer is over the host.
	/// </summary>
	public static void SetIsHovered(DependencyObject element, bool value) => element.SetValue(IsHoveredProperty, value);

	/// <summary>
	/// Hooks or unhooks the pointer edge handlers as the element becomes or stops being a host.
	/// </summary>
	private static void OnIsHostChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		// Non-UIElements can carry the flag, but their hover state is never tracked.
		if (d is not UIElement element)
		{
			return;
		}

		// Unhooking first keeps a repeated true from attaching the handlers twice; removing a
		// handler that is absent does nothing.
		element.MouseEnter -= OnHostMouseEdge;
		element.MouseLeave -= OnHostMouseEdge;

		if ((bool)e.NewValue)
		{
			// One handler serves both edges, because it reads IsMouseOver rather than assuming
			// which edge fired.
			element.MouseEnter += OnHostMouseEdge;
			element.MouseLeave += OnHostMouseEdge;

			// reflect where the pointer already is
			SetIsHovered(element, element.IsMouseOver);
		}
		else
		{
			// ClearValue rather than false, so the element goes back to inheriting hover state
			// from its own ancestors.
			element.ClearValue(IsHoveredProperty);
		}
	}

	/// <summary>
	/// Updates the hover state as the pointer enters or leaves the host.
	/// </summary>
	private static void OnHostMouseEdge(object sender, MouseEventArgs e)
	{
		var element = (UIElement)sender;

		// Content under the host inherits this value unless it sets its own.
		SetIsHovered(element, element.IsMouseOver);
	}
}
