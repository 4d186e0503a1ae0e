using System.Windows;
using System.Windows.Media.Animation;
using ZalroNo.Section.WPF.Controls;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>Reveals a utilisation meter's fill from nothing to its value, after a delay, easing out.</summary>
public static class UtilizationSweep
{
    public static void Play(UtilisationMeter meter, TimeSpan delay, Duration duration)
    {
        var sweep = new DoubleAnimation(0, 1, duration)
        {
            BeginTime = delay,
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
        };
        meter.BeginAnimation(UtilisationMeter.RevealProperty, sweep);
    }
}
