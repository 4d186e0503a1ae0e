using System.Windows;
using System.Windows.Controls.Primitives;

namespace ZalroNo.Section.WPF.Behaviors;

/// <summary>
/// A popup whose content is wider than its placement target can hang off one side of the window when the target sits near
/// the opposite one. An overflowing popup is shifted just far enough to clear the right edge, but never so far that its
/// left edge passes the left margin, so a menu wider than the window keeps its left end readable.
/// The anchor is found in screen coordinates and mapped into the window content's own space, so the content's scale
/// does not take part in the comparison.
/// </summary>
public static class KeepPopupInWindowBehavior
{
    private static readonly DependencyProperty BaseHorizontalOffsetProperty = DependencyProperty.RegisterAttached(
        "BaseHorizontalOffset", typeof(double?), typeof(KeepPopupInWindowBehavior));

    /// <summary>
    /// The gap kept between the popup and each edge.
    /// </summary>
    internal const double EdgeMargin = 12;

    /// <summary>
    /// Turns the keep-it-inside behavior on or off for a popup.
    /// </summary>
    public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
        "IsEnabled", typeof(bool), typeof(KeepPopupInWindowBehavior), new PropertyMetadata(false, OnIsEnabledChanged));

    public static bool GetIsEnabled(DependencyObject obj)
        => (bool)obj.GetValue(IsEnabledProperty);

    public static void SetIsEnabled(DependencyObject obj, bool value)
        => obj.SetValue(IsEnabledProperty, value);

    private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Popup popup)
        {
            return;
        }

        // Removed first, so enabling twice still leaves one handler and disabling leaves none.
        popup.Opened -= OnOpened;

        if (e.NewValue is true)
        {
            popup.Opened += OnOpened;
        }
    }

    private static void OnOpened(object? sender, EventArgs e)
    {
        if (sender is not Popup popup)
        {
            return;
        }

        // The offset the popup was built with, captured once, so later clamps always start from it.
        if (popup.GetValue(BaseHorizontalOffsetProperty) is null)
        {
            popup.SetValue(BaseHorizontalOffsetProperty, popup.HorizontalOffset);
        }

        // Fits on open and again whenever the popup changes size.
        PopupRefit.FitOnOpenAndResize(popup, Fit);
    }

    private static void Fit(Popup popup)
    {
        if (!popup.IsOpen)
        {
            return;
        }

        if (popup.PlacementTarget is not FrameworkElement target)
        {
            return;
        }

        // Before the content has been measured it has no width, so there is nothing to fit yet.
        if (popup.Child is not FrameworkElement content || content.ActualWidth <= 0)
        {
            return;
        }

        // Fitted against the window's content rather than the window itself, so both sides use the same coordinates.
        if (Window.GetWindow(target)?.Content is not FrameworkElement surface
            || surface.ActualWidth <= 0)
        {
            return;
        }

        // Both visuals must be connected to a presentation source before points can be mapped through the screen.
        if (PresentationSource.FromVisual(target) is null || PresentationSource.FromVisual(surface) is null)
        {
            return;
        }

        // A missing base offset counts as zero.
        var baseOffset = (double?)popup.GetValue(BaseHorizontalOffsetProperty) ?? 0;
        // The target's left edge in the surface's own coordinates, taken through the screen so
        // both sides use the same space.
        var anchorLeft = surface.PointFromScreen(target.PointToScreen(new Point(0, 0))).X;

        PopupRefit.SetHorizontalOffset(popup, HorizontalOffset(anchorLeft, baseOffset, content.ActualWidth, surface.ActualWidth));
    }

    /// <summary>
    /// The offset that clamps an overflowing popup against the right edge. The shift is capped so the popup's left edge
    /// never passes the left margin: a menu wider than the window pins its left edge instead.
    /// </summary>
    internal static double HorizontalOffset(double anchorLeft, double baseOffset, double bodyWidth, double surfaceWidth)
    {
        var anchored = anchorLeft + baseOffset;
        // Shift = overflow past the right margin, floored at 0 and capped at the room left of the
        // margin. Anchor 500, body 400, surface 800: overflow 500+400-788 = 112, cap 488, shift
        // 112. Body 1000: overflow 712 is capped to 488, so the left edge sits at 12.
        var offset = Math.Clamp(anchored + bodyWidth - (surfaceWidth - EdgeMargin), 0, Math.Max(0, anchored - EdgeMargin));
        // The shift is subtracted from the captured base, never from a previously clamped offset,
        // so repeated fits do not accumulate.
        return baseOffset - offset;
    }
}
