using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using ZalroNo.UI.Controls;

namespace ZalroNo.Section.WPF.Behaviors;

/// <summary>
/// Keeps a <see cref="TogglePopupButton"/>'s popup inside its window's content: the popup's body is
/// limited to the content's height less the margins, and the popup is shifted up when it would
/// overhang the content's bottom edge. The fit is run through <see cref="PopupRefit"/>.
/// </summary>
public static class WindowBoundedPopup
{
    public static readonly DependencyProperty EnableProperty =
        DependencyProperty.RegisterAttached("Enable", typeof(bool), typeof(WindowBoundedPopup),
            new PropertyMetadata(false, OnEnableChanged));

    public static bool GetEnable(DependencyObject o) => (bool)o.GetValue(EnableProperty);

    public static void SetEnable(DependencyObject o, bool value) => o.SetValue(EnableProperty, value);

    /// <summary>
    /// The margin left between a popup and the window content's edges.
    /// </summary>
    internal const double EdgeMargin = 12;

    /// <summary>
    /// The popup part's name in the button's template.
    /// </summary>
    private const string PopupPart = "PART_Popup";

    private static void OnEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TogglePopupButton button)
            return;

        // Removed first so repeated enabling adds one handler.
        button.Loaded -= OnButtonLoaded;

        if ((bool)e.NewValue == true)
            button.Loaded += OnButtonLoaded;

        // A button that is already loaded is hooked or unhooked at once.
        if (button.IsLoaded)
            Hook(button);
    }

    private static void OnButtonLoaded(object sender, RoutedEventArgs e) => Hook((TogglePopupButton)sender);

    /// <summary>
    /// Hook also unhooks: Opened is always removed and re-added only while Enable is true.
    /// </summary>
    private static void Hook(TogglePopupButton button)
    {
        // The popup is a part of the template, so it is looked up in the template's name scope.
        button.ApplyTemplate();

        // Without a template or a part of that name, nothing is hooked.
        if (button.Template?.FindName(PopupPart, button) is not Popup popup)
            return;

        popup.Opened -= OnPopupOpened;

        if (GetEnable(button))
            popup.Opened += OnPopupOpened;
    }

    private static void OnPopupOpened(object? sender, EventArgs e)
    {
        if (sender is not Popup popup || popup.Child is not FrameworkElement body)
            return;

        if (Window.GetWindow(popup.PlacementTarget)?.Content is not FrameworkElement surface)
            return;

        // Recomputed on every open from the surface's current height; a surface 700 tall gives
        // 676. Resizing the surface while the popup is open does not update it.
        body.MaxHeight = MaxBodyHeight(surface.ActualHeight);
        PopupRefit.FitOnOpenAndResize(popup, Fit);
    }

    private static void Fit(Popup popup)
    {
        // The deferred first fit can run after the popup has already closed.
        if (!popup.IsOpen)
            return;

        if (popup.PlacementTarget is not FrameworkElement anchor)
            return;

        // Zero height means the body has not been laid out yet.
        if (popup.Child is not FrameworkElement body || body.ActualHeight <= 0)
            return;

        if (Window.GetWindow(anchor)?.Content is not FrameworkElement surface)
            return;

        if (OffsetWithin(surface, anchor, popup.Placement, body.ActualHeight) is not { } offset)
            return;

        PopupRefit.SetVerticalOffset(popup, offset);
    }

    /// <summary>
    /// The vertical offset that keeps a body of the given height inside the surface, or <c>null</c>
    /// while the anchor or the surface is not shown.
    /// </summary>
    internal static double? OffsetWithin(FrameworkElement surface, FrameworkElement anchor, PlacementMode placement, double bodyHeight)
    {
        if (PresentationSource.FromVisual(anchor) is null || PresentationSource.FromVisual(surface) is null)
            return null;

        // The anchor's top is converted into surface coordinates by way of the screen.
        double anchorTop = surface.PointFromScreen(anchor.PointToScreen(new Point())).Y;

        // With a surface 600 tall, a popup top at 400 and a body 300 tall, the overhang is 112 and
        // the offset is -112. A body 700 tall is capped at -388, which puts its top at 12. A body
        // that fits gets 0.
        return VerticalOffset(PopupTop(placement, anchorTop, anchor.ActualHeight), bodyHeight, surface.ActualHeight);
    }

    /// <summary>
    /// Where the popup's top sits: below the anchor for <see cref="PlacementMode.Bottom"/>, at the
    /// anchor's top otherwise.
    /// </summary>
    internal static double PopupTop(PlacementMode placement, double anchorTop, double anchorHeight)
    {
        if (placement != PlacementMode.Bottom)
            return anchorTop;

        // Below the anchor: its top plus its height.
        return anchorTop + anchorHeight;
    }

    /// <summary>
    /// The tallest body that fits the surface with a margin at both edges.
    /// </summary>
    internal static double MaxBodyHeight(double surfaceHeight) =>
        Math.Max(0, surfaceHeight - 2 * EdgeMargin);

    /// <summary>
    /// How far up the popup is moved so its bottom stays a margin above the surface's bottom,
    /// without moving its top above the top margin.
    /// </summary>
    internal static double VerticalOffset(double popupTop, double bodyHeight, double surfaceHeight) =>
        -Math.Clamp(popupTop + bodyHeight - (surfaceHeight - EdgeMargin), 0, Math.Max(0, popupTop - EdgeMargin));
}
