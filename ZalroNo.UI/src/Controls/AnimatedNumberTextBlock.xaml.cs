/*
 * Shows a number that counts up from zero to TargetValue each time that value changes, writing
 * every intermediate value into PART_TextBlock through the private animated CurrentValue property.
 * RenderFormatted produces the text for both the animation frames and the end state, using Format
 * (or "F0") plus Suffix in the current culture. When the animation completes, or at once when
 * client-area animation is off or the duration is zero, FinalText replaces the number if it is
 * set. PART_GhostTextBlock always receives the longer of the formatted target and FinalText.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ZalroNo.UI.Controls;

public partial class AnimatedNumberTextBlock : UserControl
{
    public static readonly DependencyProperty TargetValueProperty =
        DependencyProperty.Register(
            nameof(TargetValue),
            typeof(double),
            typeof(AnimatedNumberTextBlock),
            new PropertyMetadata(0.0, OnTargetValueChanged));

    public static readonly DependencyProperty FormatProperty =
        DependencyProperty.Register(
            nameof(Format),
            typeof(string),
            typeof(AnimatedNumberTextBlock),
            new PropertyMetadata("F0"));

    public static readonly DependencyProperty SuffixProperty =
        DependencyProperty.Register(
            nameof(Suffix),
            typeof(string),
            typeof(AnimatedNumberTextBlock),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty FinalTextProperty =
        DependencyProperty.Register(
            nameof(FinalText),
            typeof(string),
            typeof(AnimatedNumberTextBlock),
            new PropertyMetadata(null, OnFinalTextChanged));

    public static readonly DependencyProperty AnimationDurationProperty =
        DependencyProperty.Register(
            nameof(AnimationDuration),
            typeof(Duration),
            typeof(AnimatedNumberTextBlock),
            new PropertyMetadata(new Duration(TimeSpan.FromMilliseconds(300))));

    /// <summary>
    /// Private and used only as the animation target; its change callback renders each frame into
    /// PART_TextBlock.
    /// </summary>
    private static readonly DependencyProperty CurrentValueProperty =
        DependencyProperty.Register(
            nameof(CurrentValue),
            typeof(double),
            typeof(AnimatedNumberTextBlock),
            new PropertyMetadata(0.0, OnCurrentValueChanged));

    public double TargetValue
    {
        get => (double)GetValue(TargetValueProperty);
        set => SetValue(TargetValueProperty, value);
    }

    public string Format
    {
        get => (string)GetValue(FormatProperty);
        set => SetValue(FormatProperty, value);
    }

    public string Suffix
    {
        get => (string)GetValue(SuffixProperty);
        set => SetValue(SuffixProperty, value);
    }

    public string FinalText
    {
        get => (string)GetValue(FinalTextProperty);
        set => SetValue(FinalTextProperty, value);
    }

    public Duration AnimationDuration
    {
        get => (Duration)GetValue(AnimationDurationProperty);
        set => SetValue(AnimationDurationProperty, value);
    }

    private double CurrentValue
    {
        get => (double)GetValue(CurrentValueProperty);
        set => SetValue(CurrentValueProperty, value);
    }

    /// <summary>
    /// True when the Windows client-area animation setting is off; the new value is then shown
    /// without a count-up.
    /// </summary>
    private static bool IsReducedMotion => !SystemParameters.ClientAreaAnimation;

    public AnimatedNumberTextBlock()
    {
        InitializeComponent();
    }

    private static void OnTargetValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not AnimatedNumberTextBlock atb)
            return;
        // The ghost text is recomputed before the animation starts, so it already matches the new
        // target.
        atb.UpdateGhost();
        atb.StartAnimation((double)e.NewValue);
    }

    private static void OnFinalTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not AnimatedNumberTextBlock atb)
            return;
        atb.UpdateGhost();
        // The null check covers calls made before InitializeComponent has assigned the named
        // parts.
        if (atb.PART_TextBlock is not null)
            atb.PART_TextBlock.Text = e.NewValue as string
                ?? atb.RenderFormatted(atb.CurrentValue);
    }

    private static void OnCurrentValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not AnimatedNumberTextBlock atb || atb.PART_TextBlock is null)
            return;
        atb.PART_TextBlock.Text = atb.RenderFormatted((double)e.NewValue);
    }

    private void UpdateGhost()
    {
        if (PART_GhostTextBlock is null)
            return;

        var computed = RenderFormatted(TargetValue);
        var final = FinalText ?? computed;

        // With a computed value of "1,234 ms" (8 characters) and FinalText "Done" (4), the ghost
        // shows "1,234 ms"; on equal length FinalText wins.
        PART_GhostTextBlock.Text = final.Length >= computed.Length
            ? final
            : computed;
    }

    private void StartAnimation(double target)
    {
        // Passing null removes any running or held animation, so the base value assigned in the
        // instant branch is not masked by an old HoldEnd value.
        BeginAnimation(CurrentValueProperty, null);

        // && binds tighter than ||; Automatic and Forever durations have no TimeSpan and so fall
        // through to the animated path.
        if (IsReducedMotion || AnimationDuration.HasTimeSpan && AnimationDuration.TimeSpan == TimeSpan.Zero)
        {
            // Assigning CurrentValue renders the formatted number through its callback, and
            // ApplyFinalText then overwrites it when FinalText is set.
            CurrentValue = target;
            ApplyFinalText();
            return;
        }

        // Every change starts again from 0, not from the previous value: a new target of 50 counts
        // 0 to 50 over the default 300 ms, easing out.
        var anim = new DoubleAnimation(0, target, AnimationDuration)
        {
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
            FillBehavior = FillBehavior.HoldEnd
        };

        // A new animation and handler are created per change; the handler swaps in the final text
        // once the count reaches its end.
        anim.Completed += (_, _) => ApplyFinalText();
        BeginAnimation(CurrentValueProperty, anim);
    }

    private void ApplyFinalText()
    {
        if (PART_TextBlock is null)
            return;

        // Uses TargetValue rather than CurrentValue, so the end text is exact even if the last
        // eased frame was not.
        PART_TextBlock.Text = FinalText ?? RenderFormatted(TargetValue);
    }

    private string RenderFormatted(double value)
    {
        // An empty or null Format falls back to "F0"; with Suffix " ms", 12.6 renders as "13 ms".
        var fmt = string.IsNullOrEmpty(Format) ? "F0" : Format;
        return value.ToString(fmt, CultureInfo.CurrentCulture) + (Suffix ?? string.Empty);
    }
}
