using System.Windows;

namespace ZalroNo.UI.Styles;

/// <summary>
/// Attached corner radius for the buttons that opt into the Ochre
/// focus-ring chrome treatment.
///
/// <para>A keyboard-focus ring adds a 2px stroke plus a 2px inset outside
/// the control's own edge — 4px of reach, beyond the visual tree (an
/// <c>AdornerDecorator.Default</c> or <c>OverflowAdornerHost</c>
/// ancestor would otherwise clip it). The
/// <see cref="CornerRadiusProperty"/> template pattern EMBEDS the padding
/// inside the button control: the ring sits in the reserved band, still
/// inside the layout box, and <see cref="RingCornerRadiusProperty"/> is
/// the control's own <c>CornerRadius</c> grown by
/// <see cref="RingReach"/>, so the ring reads concentric across the
/// Square, Default and Round button shapes.</para>
///
/// <para>The band is 2px of padding every time the button paints, not
/// only while focused — one corner clamp on a 24px action-list row, for
/// every consumer that opts in. Reserved for controls whose own render
/// produces the ring so the token's no-clip rule holds everywhere else.</para>
/// </summary>
public static class ButtonChrome
{
    /// <summary>
    /// The focus-ring band's reach outside the control edge: 2px stroke +
    /// 2px gap, matching <c>#FocusOutlineBorder</c> in <c>Ochre.xaml</c>.
    /// </summary>
    public const double RingReach = 4d;

    /// <summary>
    /// The control's corner radius. Button owns <c>CornerRadius</c>
    /// (render-frame atoms Square=0, Default=2, Round=4) and it paints
    /// the background, so the button publishes the shape here and the
    /// chrome fills it. 0 = sharp (the default — every other control
    /// keeps its own radius untouched).
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty =
        DependencyProperty.RegisterAttached(
            "CornerRadius",
            typeof(CornerRadius),
            typeof(ButtonChrome),
            new PropertyMetadata(default(CornerRadius),
                static (d, e) => SetRingCornerRadius(d, Grown((CornerRadius)e.NewValue))));

    /// <summary>Gets the attached <see cref="CornerRadiusProperty"/> value.</summary>
    public static CornerRadius GetCornerRadius(DependencyObject element)
        => (CornerRadius)element.GetValue(CornerRadiusProperty);

    /// <summary>Sets the attached <see cref="CornerRadiusProperty"/> value.</summary>
    public static void SetCornerRadius(DependencyObject element, CornerRadius value)
        => element.SetValue(CornerRadiusProperty, value);

    /// <summary>
    /// Read-only key so only the CornerRadius change callback writes the ring radius. The default
    /// metadata is already Grown(default), 4 on every corner, because the callback never fires for
    /// an element whose CornerRadius stays at its default 0.
    /// </summary>
    private static readonly DependencyPropertyKey RingCornerRadiusKey =
        DependencyProperty.RegisterAttachedReadOnly(
            "RingCornerRadius",
            typeof(CornerRadius),
            typeof(ButtonChrome),
            new PropertyMetadata(Grown(default)));

    /// <summary>
    /// The focus ring's own corner radii — the content corner grown by
    /// <see cref="RingReach"/> per side, so a border's outer edge mirrors
    /// its inner corners (concentric nesting). Read-only.
    /// </summary>
    public static readonly DependencyProperty RingCornerRadiusProperty =
        RingCornerRadiusKey.DependencyProperty;

    /// <summary>Gets the attached <see cref="RingCornerRadiusProperty"/> value.</summary>
    public static CornerRadius GetRingCornerRadius(DependencyObject element)
        => (CornerRadius)element.GetValue(RingCornerRadiusProperty);

    /// <summary>
    /// The only write path to the ring radius, reached solely from the CornerRadius change
    /// callback.
    /// </summary>
    private static void SetRingCornerRadius(DependencyObject element, CornerRadius value)
        => element.SetValue(RingCornerRadiusKey, value);

    /// <summary>
    /// Grows each corner on its own, so uneven radii stay concentric. Square 0 becomes 4, Default 2
    /// becomes 6, Round 4 becomes 8.
    /// </summary>
    private static CornerRadius Grown(CornerRadius r) => new(
        r.TopLeft + RingReach,
        r.TopRight + RingReach,
        r.BottomRight + RingReach,
        r.BottomLeft + RingReach);
}
