using System;
using System.Windows;
using System.Windows.Media.Animation;

using ZalroNo.Desktop.Animations;

using Easing = System.Windows.Media.Animation.QuadraticEase;

namespace ZalroNo.Section.WPF.Behaviors;

/// <summary>
/// Read-only value boxes that stand out once, when the value they show changes.
/// </summary>
/// <remarks>
/// Reacts to <see cref="StampProperty"/>, not to <c>Text</c> itself. The element's opacity is set
/// to one, held, then eased to zero; with reduced motion it drops to zero at the end without easing.
/// </remarks>
public static class ValueChangeFade
{
    /// <summary>
    /// Together with Fade this is 1700 ms: 500 at full opacity, then 1200 of fading.
    /// </summary>
    private static readonly TimeSpan Hold = TimeSpan.FromMilliseconds(500);
    private static readonly TimeSpan Fade = TimeSpan.FromMilliseconds(1200);

    /// <summary>Bumping this replays the fade.</summary>
    public static readonly DependencyProperty StampProperty =
        DependencyProperty.RegisterAttached("Stamp", typeof(int), typeof(ValueChangeFade),
            new PropertyMetadata(0, OnStampChanged));

    /// <inheritdoc cref="StampProperty"/>
    public static int GetStamp(DependencyObject obj) => (int)obj.GetValue(StampProperty);

    /// <inheritdoc cref="StampProperty"/>
    public static void SetStamp(DependencyObject obj, int value) => obj.SetValue(StampProperty, value);

    private static void OnStampChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The first value a box receives is no change from anything.
        if (d is not UIElement element || (int)e.NewValue == 0 || !element.IsVisible)
            return;

        TimeSpan total = Hold + Fade;

        var animation = new DoubleAnimationUsingKeyFrames();
        // Starts from 1 whatever the current opacity, so a bump during a fade restarts it from
        // full.
        animation.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.Zero)));

        // With reduced motion the element stays at 1 for the full 1700 ms, then drops to 0.
        if (AnimationHelper.IsReducedMotion)
            animation.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(total)));
        else
        {
            // A discrete hold at full opacity, then the fade.
            animation.KeyFrames.Add(new DiscreteDoubleKeyFrame(1, KeyTime.FromTimeSpan(Hold)));
            // Quadratic ease-in starts slowly. Halfway through the fade, 600 ms in, opacity is
            // 0.75.
            animation.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromTimeSpan(total),
                new Easing { EasingMode = EasingMode.EaseIn }));
        }

        // Replaces any running opacity animation. The element then holds 0 until the next bump.
        element.BeginAnimation(UIElement.OpacityProperty, animation);
    }
}
