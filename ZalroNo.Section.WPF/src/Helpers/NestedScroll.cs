using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Lets a nested <see cref="ScrollViewer"/> hand the mouse wheel on to its parent when it
/// is already scrolled to the end in the wheel's direction. Set on the scroll viewer itself
/// or on the control whose template holds it.
/// </summary>
public static class NestedScroll {
	/// <summary>
	/// This class handler sees every ScrollViewer in the process once the type is first used.
	/// Propagates filters it down to the ones that opted in.
	/// </summary>
	static NestedScroll() => EventManager.RegisterClassHandler(typeof(ScrollViewer), UIElement.MouseWheelEvent, new MouseWheelEventHandler(OnWheel));

	public static readonly DependencyProperty PropagatesAtEndsProperty = DependencyProperty.RegisterAttached("PropagatesAtEnds", typeof(bool), typeof(NestedScroll), new PropertyMetadata(false));

	public static bool GetPropagatesAtEnds(DependencyObject element) => (bool)element.GetValue(PropagatesAtEndsProperty);

	public static void SetPropagatesAtEnds(DependencyObject element, bool value) => element.SetValue(PropagatesAtEndsProperty, value);

	private static void OnWheel(object sender, MouseWheelEventArgs e) {
		var scroller = (ScrollViewer)sender;
		if (!Propagates(scroller) || !AtTheEnd(scroller, e.Delta)) return;
		if (ElementTree.ParentOf(scroller) is not UIElement parent) return;
		e.Handled = true;
		// The original event is marked handled so the inner viewer stops there, and a fresh event
		// with the same delta and timestamp is raised on the parent.
		parent.RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = UIElement.MouseWheelEvent });
	}

	/// <summary>
	/// The flag may sit on the viewer itself or on the templated control that owns it.
	/// </summary>
	private static bool Propagates(ScrollViewer scroller) => GetPropagatesAtEnds(scroller) || scroller.TemplatedParent is { } owner && GetPropagatesAtEnds(owner);

	/// <summary>
	/// A positive delta is wheel-up, so the top counts as the end. Zero or negative deltas are
	/// checked against the bottom.
	/// </summary>
	private static bool AtTheEnd(ScrollViewer scroller, int delta) => delta > 0
		? scroller.VerticalOffset <= 0
		: scroller.VerticalOffset >= scroller.ScrollableHeight;
}
