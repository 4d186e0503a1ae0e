using System.Windows;

namespace ZalroNo.UI.Behaviors
{
    /// <summary>
    /// Centers a FrameworkElement on its layout anchor point (e.g., a path point on a Canvas).
    /// Subscribes to SizeChanged so the margin updates after the first layout pass,
    /// keeping the element centered regardless of whether ActualWidth/ActualHeight are
    /// known in OnLoaded vs. OnSizeChanged.
    /// </summary>
    public static class CanvasCenterBehavior
    {
        /// <summary>
        /// Has effect only on a FrameworkElement. The callback runs only when the value actually
        /// changes, so setting true twice does not subscribe twice.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached(
                "IsEnabled",
                typeof(bool),
                typeof(CanvasCenterBehavior),
                new PropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(DependencyObject obj) => (bool)obj.GetValue(IsEnabledProperty);
        public static void SetIsEnabled(DependencyObject obj, bool value) => obj.SetValue(IsEnabledProperty, value);

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not FrameworkElement element) return;

            if ((bool)e.NewValue)
            {
                element.SizeChanged += OnSizeChanged;
                // Applied at once as well. Before the first layout the actual size is 0, which
                // gives a zero margin until SizeChanged corrects it.
                UpdateMargin(element);
            }
            else
            {
                // Turning this off keeps the last computed margin.
                element.SizeChanged -= OnSizeChanged;
            }
        }

        private static void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateMargin((FrameworkElement)sender);
        }

        private static void UpdateMargin(FrameworkElement element)
        {
            // For example, a 40×20 element gets a margin of (-20,-10,0,0), which puts its centre
            // on its Canvas.Left/Top point.
            element.Margin = new Thickness(
                -element.ActualWidth / 2,
                -element.ActualHeight / 2,
                0, 0);
        }
    }
}
