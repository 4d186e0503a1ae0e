/*
 * Attached behavior that sets a FrameworkElement's left and top margins to minus half its rendered
 * width and height, so the element is drawn centered on the point where layout would otherwise put
 * its top-left corner. Turning IsEnabled on subscribes to SizeChanged and applies the margin at
 * once. Turning it off only unsubscribes and leaves the last margin in place. Objects that are not
 * FrameworkElements are ignored.
 */
using System.Windows;

namespace ZalroNo.UI.Behaviors;

public static class CanvasCenterBehavior
{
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
        if (d is not FrameworkElement element)
        {
            return;
        }

        if ((bool)e.NewValue)
        {
            element.SizeChanged += OnSizeChanged;
            // Applied immediately as well as on resize; before the first layout pass ActualWidth
            // and ActualHeight are 0, so the margin stays zero until SizeChanged reports a real
            // size.
            UpdateMargin(element);
        }
        else
        {
            element.SizeChanged -= OnSizeChanged;
        }
    }

    private static void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        UpdateMargin((FrameworkElement)sender);
    }

    private static void UpdateMargin(FrameworkElement element)
    {
        // Example: a 100 x 40 element gets Margin(-50, -20, 0, 0), shifting it half its size up
        // and to the left; the right and bottom margins are always reset to 0.
        element.Margin = new Thickness(
            -element.ActualWidth / 2.0,
            -element.ActualHeight / 2.0,
            0.0,
            0.0);
    }
}
