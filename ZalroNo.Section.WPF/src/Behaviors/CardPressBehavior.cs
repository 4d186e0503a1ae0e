using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ZalroNo.Desktop.Animations;

namespace ZalroNo.Section.WPF.Behaviors;

/// <summary>
/// Subtle scale-down press animation for clickable card elements.
/// Attaches to FrameworkElement and scales to 0.97 on mouse-down, back to 1.0 on release.
/// </summary>
public static class CardPressBehavior
{
    /// <summary>
    /// Attached property controlling the press animation.
    /// </summary>
    public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
        "IsEnabled",
        typeof(bool),
        typeof(CardPressBehavior),
        new PropertyMetadata(false, OnIsEnabledChanged));

    /// <summary>
    /// Gets the IsEnabled value.
    /// </summary>
    public static bool GetIsEnabled(DependencyObject obj) => (bool)obj.GetValue(IsEnabledProperty);

    /// <summary>
    /// Sets the IsEnabled value.
    /// </summary>
    public static void SetIsEnabled(DependencyObject obj, bool value) => obj.SetValue(IsEnabledProperty, value);

    /// <summary>
    /// Disabling removes the handlers but leaves the origin and the ScaleTransform in place.
    /// </summary>
    private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement element)
            return;

        if ((bool)e.NewValue)
        {
            // Scales around the centre; the default origin (0,0) would shrink the card toward its
            // top-left corner.
            element.RenderTransformOrigin = new Point(0.5, 0.5);
            // An existing ScaleTransform is reused. Any other RenderTransform is replaced, because
            // the animations below only act on a ScaleTransform.
            if (element.RenderTransform is not ScaleTransform)
            {
                element.RenderTransform = new ScaleTransform(1.0, 1.0);
            }
            element.PreviewMouseLeftButtonDown += OnMouseDown;
            element.PreviewMouseLeftButtonUp += OnMouseUp;
            element.MouseLeave += OnMouseLeave;
        }
        else
        {
            element.PreviewMouseLeftButtonDown -= OnMouseDown;
            element.PreviewMouseLeftButtonUp -= OnMouseUp;
            element.MouseLeave -= OnMouseLeave;
        }
    }

    private static void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Reduced-motion: stay at full scale instead of dipping to 0.97 on press.
        if (AnimationHelper.IsReducedMotion) return;
        if (sender is not FrameworkElement element)
            return;

        // A fast 30 ms dip to 0.97 is a 3% shrink, for example a 200 px card to 194 px.
        var animation = new DoubleAnimation(1.0, 0.97, new Duration(TimeSpan.FromMilliseconds(30)))
        {
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };

        // If the transform was swapped for another type after enabling, the press is silently not
        // animated.
        if (element.RenderTransform is ScaleTransform transform)
        {
            transform.BeginAnimation(ScaleTransform.ScaleXProperty, animation);
            transform.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
        }
    }

    private static void OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        ScaleBack(sender);
    }

    /// <summary>
    /// Leaving while the button is held restores full scale, so a press dragged off the card does
    /// not stay shrunk.
    /// </summary>
    private static void OnMouseLeave(object sender, MouseEventArgs e)
    {
        ScaleBack(sender);
    }

    private static void ScaleBack(object sender)
    {
        // Mirror the reduced-motion short-circuit in OnMouseDown so the
        // press/release pair stays at full scale.
        if (AnimationHelper.IsReducedMotion) return;
        if (sender is not FrameworkElement element)
            return;

        var animation = new DoubleAnimation(1.0, new Duration(AnimationHelper.Fast))
        {
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };

        if (element.RenderTransform is ScaleTransform transform)
        {
            transform.BeginAnimation(ScaleTransform.ScaleXProperty, animation);
            transform.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
        }
    }
}
