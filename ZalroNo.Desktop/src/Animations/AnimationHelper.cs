using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ZalroNo.Desktop.Animations;

/// <summary>
/// Every factory here collapses to zero duration when reduced motion is on, so callers get the end
/// state at once.
/// </summary>
public static class AnimationHelper
{
    /// <summary>Instant state change: micro-interactions like hover/press feedback.</summary>
    public static readonly TimeSpan Fast = TimeSpan.FromMilliseconds(100);

    /// <summary>Standard short transitions: fades, slides, small reveals.</summary>
    public static readonly TimeSpan Normal = TimeSpan.FromMilliseconds(150);

    /// <summary>Full-size reveals where travel distance matters: expanders, dialogs, tips.</summary>
    public static readonly TimeSpan Slow = TimeSpan.FromMilliseconds(200);

    /// <summary>Element size reveals: height / width expansion.</summary>
    public static readonly TimeSpan Expand = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// These easing instances are shared by every animation built here. Changing one affects them
    /// all.
    /// </summary>
    private static readonly CubicEase EaseOut = new() { EasingMode = EasingMode.EaseOut };
    private static readonly CubicEase EaseIn = new() { EasingMode = EasingMode.EaseIn };

    /// <summary>True when Windows' "Reduce Animation" accessibility setting is on.</summary>
    public static bool IsReducedMotion => !SystemParameters.ClientAreaAnimation;

    /// <summary>Animates 0 to 1. Applied to <c>UIElement.OpacityProperty</c>.</summary>
    public static DoubleAnimation FadeIn(TimeSpan? duration = null)
    {
        // A zero-length animation jumps to its end value. By default it then holds that value over
        // the element's base value.
        var length = IsReducedMotion ? TimeSpan.Zero : duration ?? Normal;
        return new DoubleAnimation(0, 1, new Duration(length)) { EasingFunction = EaseOut };
    }

    /// <summary>Animates 1 to 0. Applied to <c>UIElement.OpacityProperty</c>.</summary>
    public static DoubleAnimation FadeOut(TimeSpan? duration = null)
    {
        // After completion the animation holds opacity at 0 even though the base Opacity is
        // unchanged.
        var length = IsReducedMotion ? TimeSpan.Zero : duration ?? Normal;
        return new DoubleAnimation(1, 0, new Duration(length)) { EasingFunction = EaseIn };
    }

    /// <summary>Animates Y from <paramref name="fromY"/> to 0. Applied to a TranslateTransform.Y.</summary>
    public static DoubleAnimation SlideIn(double fromY = 6, TimeSpan? duration = null)
    {
        var length = IsReducedMotion ? TimeSpan.Zero : duration ?? Normal;
        return new DoubleAnimation(fromY, 0, new Duration(length)) { EasingFunction = EaseOut };
    }

    /// <summary>
    /// Animates scale from <paramref name="from"/> to 1. Applied to a ScaleTransform.ScaleX and
    /// ScaleY via two calls of this method.
    /// </summary>
    public static DoubleAnimation ScaleIn(double from = 0, TimeSpan? duration = null, IEasingFunction? easing = null)
    {
        var length = IsReducedMotion ? TimeSpan.Zero : duration ?? Normal;
        return new DoubleAnimation(from, 1, new Duration(length))
        {
            EasingFunction = easing ?? EaseOut,
        };
    }

    /// <summary>Animates width from 0 to <paramref name="toWidth"/>. Applied to FrameworkElement.WidthProperty.</summary>
    public static DoubleAnimation WidthExpand(double toWidth, TimeSpan? duration = null)
    {
        // Width reveals default to Slow (200 ms) rather than Normal.
        var length = IsReducedMotion ? TimeSpan.Zero : duration ?? Slow;
        return new DoubleAnimation(0, toWidth, new Duration(length)) { EasingFunction = EaseOut };
    }

    /// <summary>
    /// Plays a fade-in plus a short vertical slide on the element, optionally after a delay.
    /// </summary>
    public static void PlayEntrance(UIElement element, double fromY = 6, TimeSpan? duration = null, TimeSpan? delay = null)
    {
        if (IsReducedMotion)
        {
            // Forces full opacity in case the caller preset 0 for the animated path.
            element.Opacity = 1;
            return;
        }
        var length = duration ?? Normal;
        var fade = FadeIn(length);
        var slide = SlideIn(fromY, length);
        if (delay is { } d)
        {
            fade.BeginTime = d;
            slide.BeginTime = d;
            element.Opacity = 0; // Hold the base value hidden until the delayed start fires.
        }
        // An existing TranslateTransform is reused. Any other render transform is replaced and
        // lost.
        if (element.RenderTransform is not TranslateTransform)
        {
            element.RenderTransform = new TranslateTransform();
        }
        element.BeginAnimation(UIElement.OpacityProperty, fade);
        ((TranslateTransform)element.RenderTransform).BeginAnimation(TranslateTransform.YProperty, slide);
    }

    /// <summary>
    /// Plays a fade-out plus a short vertical slide. Returns the duration the caller should wait
    /// before removing the element from the visual tree (0 under reduced-motion).
    /// </summary>
    public static TimeSpan PlayExit(UIElement element, double toY = -6, TimeSpan? duration = null)
    {
        if (IsReducedMotion)
        {
            element.Opacity = 0;
            return TimeSpan.Zero;
        }
        // Exits default to Fast (100 ms), shorter than the Normal entrance.
        var length = duration ?? Fast;
        var fade = FadeOut(length);
        var slide = new DoubleAnimation(0, toY, new Duration(length)) { EasingFunction = EaseIn };
        if (element.RenderTransform is not TranslateTransform)
        {
            element.RenderTransform = new TranslateTransform();
        }
        element.BeginAnimation(UIElement.OpacityProperty, fade);
        ((TranslateTransform)element.RenderTransform).BeginAnimation(TranslateTransform.YProperty, slide);
        // Callers should wait this long before removing the element, or the exit is cut short.
        return length;
    }
}
