/*
 * When enabled on an element, this watches the preview mouse wheel event and checks the
 * ScrollViewer returned by FindDescendant for that element. If that viewer is already at its
 * bottom and the wheel turns down, or at its top and the wheel turns up, the original event is
 * marked handled. A new bubbling MouseWheel event is then raised from the element so that its
 * ancestors can scroll instead. Wheel input over a ComboBox is left untouched while
 * ScrollWheelSettings allows scroll-to-change and ComboBoxScrollBehavior reports its hover check
 * as met.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalroNo.UI.Helpers;

namespace ZalroNo.UI.Behaviors
{
    public static class ScrollParentWhenAtMaxBehavior
    {
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached(
                "Enabled",
                typeof(bool),
                typeof(ScrollParentWhenAtMaxBehavior),
                new PropertyMetadata(false, OnEnabledChanged));

        public static bool GetEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnabledProperty);
        }

        public static void SetEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }

        private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not FrameworkElement element) return;

            if ((bool)e.NewValue)
            {
                element.PreviewMouseWheel += OnPreviewMouseWheel;
            }
            else
            {
                element.PreviewMouseWheel -= OnPreviewMouseWheel;
            }
        }

        private static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is not FrameworkElement element) return;

            // Leave the wheel to a hovered ComboBox when scroll-to-change applies to it
            if (e.OriginalSource is DependencyObject source &&
                source.FindAncestor<ComboBox>() is { } comboBox &&
                ScrollWheelSettings.IsScrollToChangeEnabled &&
                ComboBoxScrollBehavior.IsHoverTimeoutMet(comboBox))
            {
                return;
            }

            var scrollViewer = element.FindDescendant<ScrollViewer>();
            if (scrollViewer == null) return;

            // Exact comparisons, so the forwarding starts only once the viewer sits exactly at an
            // end.
            var atBottom = scrollViewer.ContentVerticalOffset == scrollViewer.ScrollableHeight;
            var atTop = scrollViewer.ContentVerticalOffset == 0;

            // A negative Delta means the wheel turned toward the user (down). For example, Delta
            // -120 at the bottom is forwarded, while +120 at the bottom scrolls the inner viewer
            // normally.
            if ((atBottom && e.Delta < 0) || (atTop && e.Delta > 0))
            {
                e.Handled = true;

                // A plain MouseWheel event raised on the element bubbles from there to its
                // ancestors, so the inner ScrollViewer, being a descendant, never sees it.
                var parentArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = UIElement.MouseWheelEvent,
                };
                element.RaiseEvent(parentArgs);
            }
        }
    }
}
