using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ZalroNo.UI.Controls;

/// <summary>
/// Covers its parent with a translucent surface and a keyed loading caption
/// while a window is busy, so the wait is explained instead of blank.
/// </summary>
public partial class LoadingOverlay : UserControl
{
    /// <summary>
    /// Identifies the <see cref="IsBusy"/> dependency property. Setting it shows
    /// or hides the overlay and drives the ring and caption animations.
    /// </summary>
    /// <example>Bind IsBusy to a view-model flag so the overlay clears when work
    /// completes.</example>
    public static readonly DependencyProperty IsBusyProperty =
        DependencyProperty.Register(
            nameof(IsBusy),
            typeof(bool),
            typeof(LoadingOverlay),
            new PropertyMetadata(false, OnIsBusyChanged));

    /// <summary>
    /// Identifies the <see cref="Caption"/> dependency property. Hidden while
    /// the bound value is empty.
    /// </summary>
    public static readonly DependencyProperty CaptionProperty =
        DependencyProperty.Register(
            nameof(Caption),
            typeof(string),
            typeof(LoadingOverlay),
            new PropertyMetadata(null, OnCaptionChanged));

    /// <summary>
    /// Identifies the <see cref="RingSize"/> dependency property. The ring is a
    /// square, so this is both its width and height.
    /// </summary>
    public static readonly DependencyProperty RingSizeProperty =
        DependencyProperty.Register(
            nameof(RingSize),
            typeof(double),
            typeof(LoadingOverlay),
            new PropertyMetadata(48.0, OnRingSizeChanged));

    /// <summary>
    /// Identifies the <see cref="CornerRadius"/> dependency property. Match the
    /// corner radius of the window the overlay covers so it does not overhang.
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty =
        DependencyProperty.Register(
            nameof(CornerRadius),
            typeof(CornerRadius),
            typeof(LoadingOverlay),
            new PropertyMetadata(default(CornerRadius), OnCornerRadiusChanged));

    /// <summary>
    /// Identifies the <see cref="Pulse"/> dependency property. The caption pulses
    /// only while this is true.
    /// </summary>
    public static readonly DependencyProperty PulseProperty =
        DependencyProperty.Register(
            nameof(Pulse),
            typeof(bool),
            typeof(LoadingOverlay),
            new PropertyMetadata(true, OnPulseChanged));

    /// <example>Bind to a view model's IsLoading property.</example>
    public bool IsBusy
    {
        get => (bool)GetValue(IsBusyProperty);
        set => SetValue(IsBusyProperty, value);
    }

    /// <example>Caption = "Calculating payroll…".</example>
    public string? Caption
    {
        get => (string?)GetValue(CaptionProperty);
        set => SetValue(CaptionProperty, value);
    }

    /// <example>RingSize = 64.</example>
    public double RingSize
    {
        get => (double)GetValue(RingSizeProperty);
        set => SetValue(RingSizeProperty, value);
    }

    /// <example>CornerRadius = new CornerRadius(10).</example>
    public CornerRadius CornerRadius
    {
        get => (CornerRadius)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    /// <example>Pulse = false for a static caption on reduced-motion preference.</example>
    public bool Pulse
    {
        get => (bool)GetValue(PulseProperty);
        set => SetValue(PulseProperty, value);
    }

    /// <summary>
    /// Change callbacks do not run for default values, so the XAML must already match them:
    /// collapsed for IsBusy false, a 48 by 48 ring for RingSize 48, and a collapsed caption for a
    /// null Caption.
    /// </summary>
    public LoadingOverlay() => InitializeComponent();

    private static void OnIsBusyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not LoadingOverlay overlay)
        {
            return;
        }

        var isBusy = (bool)e.NewValue;

        // While visible, the filled border takes the clicks meant for what lies under it.
        // Collapsing the overlay when idle gives those clicks back.
        overlay.Visibility = isBusy ? Visibility.Visible : Visibility.Collapsed;
        overlay.UpdateAnimations();
    }

    private static void OnCaptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not LoadingOverlay overlay)
        {
            return;
        }

        var caption = e.NewValue as string;
        // Null and empty both collapse the caption, which also drops its 12 px top margin so the
        // ring stays centred on its own.
        overlay.CaptionText.Text = caption ?? string.Empty;
        overlay.CaptionText.Visibility = string.IsNullOrEmpty(caption)
            ? Visibility.Collapsed
            : Visibility.Visible;
    }

    private static void OnRingSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not LoadingOverlay overlay)
        {
            return;
        }

        var size = (double)e.NewValue;
        // The Viewbox scales the 48-unit ellipse, stroke included, so RingSize 64 draws a stroke
        // of 4 × 64 / 48 ≈ 5.3.
        overlay.Ring.Width = size;
        overlay.Ring.Height = size;
    }

    private static void OnCornerRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is LoadingOverlay overlay)
        {
            overlay.OverlayBorder.CornerRadius = (CornerRadius)e.NewValue;
        }
    }

    private static void OnPulseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is LoadingOverlay overlay)
        {
            // Reached whether or not the overlay is busy. When idle, both animations are simply
            // cleared.
            overlay.UpdateAnimations();
        }
    }

    /// <example>When <see cref="IsBusy"/> becomes true with <see cref="Pulse"/>
    /// enabled, the ring rotates forever and the caption fades between 60 and 100
    /// percent opacity.</example>
    private void UpdateAnimations()
    {
        // Every call starts a fresh spin from 0 degrees, so a Pulse change while busy also
        // restarts the ring. Null removes the animation and the angle falls back to 0.
        var spin = IsBusy
            ? new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1))
            {
                RepeatBehavior = RepeatBehavior.Forever
            }
            : null;

        RingSpin.BeginAnimation(RotateTransform.AngleProperty, spin);

        if (IsBusy && Pulse)
        {
            // 750 ms each way with AutoReverse, so one dim-and-brighten cycle takes 1.5 s.
            var fade = new DoubleAnimation
            {
                From = 0.6,
                To = 1.0,
                Duration = new Duration(TimeSpan.FromMilliseconds(750)),
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
            };

            CaptionText.BeginAnimation(OpacityProperty, fade);
        }
        else
        {
            // Clearing the animation returns Opacity to its base value, which is then set to 1.0
            // so a caption that no longer pulses is fully opaque.
            CaptionText.BeginAnimation(OpacityProperty, null);
            CaptionText.Opacity = 1.0;
        }
    }
}
