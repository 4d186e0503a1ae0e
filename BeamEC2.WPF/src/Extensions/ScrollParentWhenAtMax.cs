/*
 * A behavior that passes mouse-wheel scrolling on to outer elements when the first ScrollViewer
 * inside the attached element cannot scroll any further in the wheel's direction.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BeamEC2.WPF.Extensions;

public class ScrollParentWhenAtMax : Behavior<FrameworkElement>
{
	protected override void OnAttached()
	{
		base.OnAttached();
		AssociatedObject.PreviewMouseWheel += PreviewMouseWheel;
	}

	protected override void OnDetaching()
	{
		AssociatedObject.PreviewMouseWheel -= PreviewMouseWheel;
		base.OnDetaching();
	}

	private void PreviewMouseWheel(object? sender, MouseWheelEventArgs e)
	{
		var scrollViewer = GetVisualChild<ScrollViewer>(AssociatedObject);
		if (scrollViewer == null)
			return;

		var offset = scrollViewer.ContentVerticalOffset;
		// A negative Delta means scrolling down. Two cases hand the scroll on: offset equals
		// ScrollableHeight while scrolling down, or offset is 0 while scrolling up. In either case
		// the preview event is marked handled, and a new MouseWheel event is raised from the
		// attached element so that it bubbles to its ancestors.
		if (offset == scrollViewer.ScrollableHeight && e.Delta < 0 ||
			offset == 0 && e.Delta > 0)
		{
			e.Handled = true;
			var e2 =
				new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
				{
					RoutedEvent = UIElement.MouseWheelEvent
				};
			AssociatedObject.RaiseEvent(e2);
		}
	}

	private static T? GetVisualChild<T>(DependencyObject parent) where T : Visual
	{
		T? child = default;
		if (parent == null)
			return child;

		var visualChildren = VisualTreeHelper.GetChildrenCount(parent);
		for (var i = 0; i < visualChildren; ++i)
		{
			var current = (Visual)VisualTreeHelper.GetChild(parent, i);
			child = current as T ?? GetVisualChild<T>(current);
			if (child != null)
				break;
		}

		return child;
	}
}
