/*
 * Builds short opacity, slide, scale and width animations and plays paired fade-and-slide
 * entrances and exits on elements. Each factory takes an optional duration, falls back to a preset
 * span, and collapses to zero length when Windows client-area animation is off. PlayEntrance and
 * PlayExit compose the factories, give the element a TranslateTransform to move, and start both
 * animations together.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ZalroNo.Desktop.Animations;

/// <summary>
/// Centralized animation helpers. All animations automatically suppress when the user
/// has enabled "Reduce motion" / "Animation effects" off in Windows accessibility settings.
/// </summary>
public static class AnimationHelper
{
    /// <summary>
    /// Normal is the default for fade, slide and scale, Slow for width expansion, and Fast for
    /// exits.
    /// </summary>
    public static readonly TimeSpan Fast = TimeSpan.FromMilliseconds(100);
    public static readonly TimeSpan Normal = TimeSpan.FromMilliseconds(150);
    public static readonly TimeSpan Slow = TimeSpan.FromMilliseconds(200);
    public static readonly TimeSpan Expand = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// Shared by every animation here: ease-out for arrivals, ease-in for departures.
    /// </summary>
    private static readonly CubicEase EaseOut = new()
    {
        EasingMode = EasingMode.EaseOut,
    };

    private static readonly CubicEase EaseIn = new()
    {
        EasingMode = EasingMode.EaseIn,
    };

    /// <summary>
    /// When client-area animation is off, each factory yields a zero-length animation that jumps
    /// straight to its end value.
    /// </summary>
    public static bool IsReducedMotion => !SystemParameters.ClientAreaAnimation;

    // ── Reusable animation factories ────────────────────────

    /// <summary>Fade-in: opacity 0 → 1.</summary>
    public static DoubleAnimation FadeIn(TimeSpan? duration = null) => new(0, 1, new Duration(IsReducedMotion ? TimeSpan.Zero : duration ?? Normal))
    {
        EasingFunction = EaseOut,
    };

    /// <summary>Fade-out: opacity 1 → 0.</summary>
    public static DoubleAnimation FadeOut(TimeSpan? duration = null) => new(1, 0, new Duration(IsReducedMotion ? TimeSpan.Zero : duration ?? Normal))
    {
        EasingFunction = EaseIn,
    };

    /// <summary>Slide entrance (upward): from fromY → 0.</summary>
    public static DoubleAnimation SlideIn(double fromY = 6, TimeSpan? duration = null) => new(fromY, 0, new Duration(IsReducedMotion ? TimeSpan.Zero : duration ?? Normal))
    {
        EasingFunction = EaseOut,
    };

    /// <summary>Scale-in: from → 1.</summary>
    public static DoubleAnimation ScaleIn(double from = 0, TimeSpan? duration = null, IEasingFunction? easing = null) => new(from, 1, new Duration(IsReducedMotion ? TimeSpan.Zero : duration ?? Normal))
    {
        EasingFunction = easing ?? EaseOut,
    };

    /// <summary>Width expansion: 0 → target width.</summary>
    public static DoubleAnimation WidthExpand(double toWidth, TimeSpan? duration = null) => new(0, toWidth, new Duration(IsReducedMotion ? TimeSpan.Zero : duration ?? Slow))
    {
        EasingFunction = EaseOut,
    };

    // ── Quick apply helpers ─────────────────────────────────

    /// <summary>Plays a combined fade-in + slide-in on a UIElement.</summary>
    public static void PlayEntrance(UIElement element, double fromY = 6, TimeSpan? duration = null, TimeSpan? delay = null)
    {
        // Reduced motion skips animation entirely: the element is made fully visible and its
        // transform is left as is.
        if (IsReducedMotion)
        {
            element.Opacity = 1;
            return;
        }

        TimeSpan d = duration ?? Normal;

        DoubleAnimation fadeIn = FadeIn(d);
        DoubleAnimation slideIn = SlideIn(fromY, d);

        if (delay.HasValue)
        {
            fadeIn.BeginTime = delay.Value;
            slideIn.BeginTime = delay.Value;
            // The fade does not start until the delay ends, so opacity is set to 0 to keep the
            // element hidden until then.
            element.Opacity = 0;
        }

        // Bind to existing TranslateTransform if present
        if (element.RenderTransform is not TranslateTransform)
        {
            // Any other transform, including the default, is replaced because the Y animation
            // needs a TranslateTransform.
            element.RenderTransform = new TranslateTransform();
        }

        element.BeginAnimation(UIElement.OpacityProperty, fadeIn);
        element.RenderTransform.BeginAnimation(TranslateTransform.YProperty, slideIn);
    }

    /// <summary>Plays a combined fade-out + slide-out on a UIElement. Returns total animation time.</summary>
    public static TimeSpan PlayExit(UIElement element, double toY = -6, TimeSpan? duration = null)
    {
        if (IsReducedMotion)
        {
            element.Opacity = 0;
            return TimeSpan.Zero;
        }

        // Exits default to Fast, e.g. a 100 ms slide from 0 to -6 alongside the fade.
        TimeSpan d = duration ?? Fast;

        DoubleAnimation fadeOut = FadeOut(d);
        DoubleAnimation slideOut = new(0, toY, new Duration(d))
        {
            EasingFunction = EaseIn,
        };

        if (element.RenderTransform is not TranslateTransform)
        {
            element.RenderTransform = new TranslateTransform();
        }

        element.BeginAnimation(UIElement.OpacityProperty, fadeOut);
        element.RenderTransform.BeginAnimation(TranslateTransform.YProperty, slideOut);

        // Callers can wait this long before removing the element; it is zero on the reduced-motion
        // path.
        return d;
    }
}
