/*
 * A busy overlay that shows or hides itself and forwards caption, ring size and corner radius
 * straight into its named parts. Each property-changed callback writes its new value directly into
 * the matching element. The caption's opacity pulse runs only while both IsBusy and Pulse are
 * true, so a change to either one re-evaluates the animation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Wpf.Ui.Controls;

namespace ZalroNo.UI.Controls;

public partial class LoadingOverlay : UserControl
{
    public static readonly DependencyProperty IsBusyProperty =
        DependencyProperty.Register(
            nameof(IsBusy),
            typeof(bool),
            typeof(LoadingOverlay),
            new PropertyMetadata(false, OnIsBusyChanged));

    public static readonly DependencyProperty CaptionProperty =
        DependencyProperty.Register(
            nameof(Caption),
            typeof(string),
            typeof(LoadingOverlay),
            new PropertyMetadata(null, OnCaptionChanged));

    /// <summary>
    /// A dependency-property callback runs only when the value changes. Until RingSize is set to
    /// something other than 48, the ring keeps the size given in markup.
    /// </summary>
    public static readonly DependencyProperty RingSizeProperty =
        DependencyProperty.Register(
            nameof(RingSize),
            typeof(double),
            typeof(LoadingOverlay),
            new PropertyMetadata(48.0, OnRingSizeChanged));

    public static readonly DependencyProperty CornerRadiusProperty =
        DependencyProperty.Register(
            nameof(CornerRadius),
            typeof(CornerRadius),
            typeof(LoadingOverlay),
            new PropertyMetadata(default(CornerRadius), OnCornerRadiusChanged));

    public static readonly DependencyProperty PulseProperty =
        DependencyProperty.Register(
            nameof(Pulse),
            typeof(bool),
            typeof(LoadingOverlay),
            new PropertyMetadata(true, OnPulseChanged));

    public LoadingOverlay()
    {
        InitializeComponent();
    }

    public bool IsBusy
    {
        get => (bool)GetValue(IsBusyProperty);
        set => SetValue(IsBusyProperty, value);
    }

    public string? Caption
    {
        get => (string?)GetValue(CaptionProperty);
        set => SetValue(CaptionProperty, value);
    }

    public double RingSize
    {
        get => (double)GetValue(RingSizeProperty);
        set => SetValue(RingSizeProperty, value);
    }

    public CornerRadius CornerRadius
    {
        get => (CornerRadius)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    public bool Pulse
    {
        get => (bool)GetValue(PulseProperty);
        set => SetValue(PulseProperty, value);
    }

    private static void OnIsBusyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not LoadingOverlay overlay)
            return;

        var isBusy = (bool)e.NewValue;
        // Visibility is set only by this callback, so the overlay's look before the first IsBusy
        // change comes from markup.
        overlay.Visibility = isBusy ? Visibility.Visible : Visibility.Collapsed;
        overlay.UpdatePulseAnimation();
    }

    private static void OnCaptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not LoadingOverlay overlay)
            return;

        var newCaption = e.NewValue as string;
        overlay.CaptionText.Text = newCaption ?? string.Empty;
        // A null or empty caption collapses the text block, so it takes no space.
        overlay.CaptionText.Visibility = string.IsNullOrEmpty(newCaption) ? Visibility.Collapsed : Visibility.Visible;
    }

    private static void OnRingSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not LoadingOverlay overlay)
            return;

        var size = (double)e.NewValue;
        overlay.Ring.Width = size;
        overlay.Ring.Height = size;
    }

    private static void OnCornerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not LoadingOverlay overlay)
            return;

        overlay.OverlayBorder.CornerRadius = (CornerRadius)e.NewValue;
    }

    private static void OnPulseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not LoadingOverlay overlay)
            return;

        overlay.UpdatePulseAnimation();
    }

    private void UpdatePulseAnimation()
    {
        // Opacity moves from 0.6 to 1.0 over 750 ms and then back, giving one full pulse every 1.5
        // seconds, repeated until stopped.
        if (IsBusy && Pulse)
        {
            var animation = new DoubleAnimation
            {
                From = 0.6,
                To = 1.0,
                Duration = new Duration(System.TimeSpan.FromMilliseconds(750)),
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever
            };
            CaptionText.BeginAnimation(OpacityProperty, animation);
        }
        else
        {
            // Passing null removes the running animation. Opacity is then fixed at 1.0 so the
            // caption is fully visible rather than left at a faded value.
            CaptionText.BeginAnimation(OpacityProperty, null);
            CaptionText.Opacity = 1.0;
        }
    }
}
