using System;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.UI.Controls;
using ZalroNo.UI.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ZalroNo.Section.WPF.Behaviors
{
    /// Positions an opted-in <see cref="TogglePopupButton"/>'s popup. A button nested under an
    /// element marked with <see cref="AnchorAtLeftEdgeProperty"/> opens its popup to the left of
    /// that element, its left edge kept clear of the window surface's edge; every other enabled
    /// button centres its popup over the owning window's surface and, once open, nudges it clear
    /// of the rows host it sits in. The attached <see cref="EnableProperty"/> defaults false, so
    /// only an explicitly enabled button leaves the stock template placement.
    public static class WindowCenteredPopup
    {
        /// The popup content host inside TogglePopupButton's template.
        private const string PopupPart = "PART_Popup";
        /// <summary>
        /// The template's toggle button, which becomes the popup's placement target again whenever
        /// this placement is switched off.
        /// </summary>
        private const string ToggleButtonPart = "PART_ToggleButton";

        /// Breathing room kept between a popup body and the rows or label cell it clears.
        internal const double RowClearanceGap = 12d;

        /// Margin kept between a popup body and the window surface's edge.
        private const double RightEdgeMargin = 24d;

        /// <summary>
        /// Set on the popup, not the button, so the Opened handler can find the rows to clear. Only
        /// the centred path sets it, and reverting clears it.
        /// </summary>
        private static readonly DependencyProperty AnchorButtonProperty =
            DependencyProperty.RegisterAttached(
                "AnchorButton",
                typeof(TogglePopupButton),
                typeof(WindowCenteredPopup));

        /// <summary>
        /// Changing this value moves an already-loaded button's popup at once. A button that is not
        /// loaded yet gets its placement when it loads.
        /// </summary>
        public static readonly DependencyProperty EnableProperty =
            DependencyProperty.RegisterAttached(
                "Enable",
                typeof(bool),
                typeof(WindowCenteredPopup),
                new PropertyMetadata(false, OnEnableChanged));

        public static bool GetEnable(DependencyObject o) => (bool)o.GetValue(EnableProperty);
        public static void SetEnable(DependencyObject o, bool value) => o.SetValue(EnableProperty, value);

        /// Marks a framework element as the cell whose left edge a nested button's popup opens
        /// left of. True is opt-in: enabled TogglePopupButtons nested under the marked element
        /// then take the left-of-anchor placement.
        public static readonly DependencyProperty AnchorAtLeftEdgeProperty =
            DependencyProperty.RegisterAttached(
                "AnchorAtLeftEdge",
                typeof(bool),
                typeof(WindowCenteredPopup),
                new PropertyMetadata(false));

        public static bool GetAnchorAtLeftEdge(DependencyObject o) => (bool)o.GetValue(AnchorAtLeftEdgeProperty);
        public static void SetAnchorAtLeftEdge(DependencyObject o, bool value) => o.SetValue(AnchorAtLeftEdgeProperty, value);

        /// <returns>The nearest marked ancestor element, or <c>null</c>.</returns>
        internal static FrameworkElement? LeftAnchorOf(FrameworkElement button, UIElement surface)
        {
            // The walk stops at the surface, so the surface itself never counts as a marker. The
            // IsAncestorOf check keeps any returned marker measurable against the surface.
            for (var a = ElementTree.ParentOf(button); a is not null && a != surface; a = ElementTree.ParentOf(a))
            {
                if (a is FrameworkElement marker
                    && GetAnchorAtLeftEdge(marker)
                    && surface.IsAncestorOf(marker))
                    return marker;
            }
            return null;
        }

        private static void OnEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TogglePopupButton button) return;

            // Unsubscribe first so that setting true twice never attaches two handlers, and
            // setting false leaves none.
            button.Loaded -= OnButtonLoaded;
            if ((bool)e.NewValue)
                button.Loaded += OnButtonLoaded;

            // A button that is already loaded raises no Loaded event for this change, so apply
            // now. This also restores stock placement when the value becomes false.
            if (button.IsLoaded)
                ApplyPlacement(button);
        }

        private static void OnButtonLoaded(object sender, RoutedEventArgs e)
            => ApplyPlacement((TogglePopupButton)sender);

        private static void ApplyPlacement(TogglePopupButton button)
        {
            // Forces the template so its parts can be found before the first layout. Without
            // PART_Popup nothing changes.
            button.ApplyTemplate();
            if (button.Template?.FindName(PopupPart, button) is not Popup popup)
                return;

            if (GetEnable(button))
            {
                var window = Window.GetWindow(button);
                if (window?.Content is UIElement surface)
                {
                    if (button.Content is InfoPopupContainer pinnable && pinnable.Pinnable)
                        PopupPinTracker.RememberOwner(pinnable, window);
                    // The owning window's own surface — a popup opened from a child window
                    // must measure against that window, not whatever main window is active.
                    if (LeftAnchorOf(button, surface) is { } anchor)
                    {
                        // The anchor branch never nudges. So the Opened handler comes off, and
                        // HorizontalOffset resets to drop any offset left over from the centred
                        // mode.
                        popup.PlacementTarget = anchor;
                        popup.Placement = PlacementMode.Custom;
                        popup.CustomPopupPlacementCallback = (popupSize, panelSize, _) =>
                            LeftOfPanel(popupSize, panelSize, anchor, surface);
                        popup.HorizontalOffset = 0;
                        popup.Opened -= OnPopupOpened;
                    }
                    else
                    {
                        popup.PlacementTarget = surface;
                        popup.Placement = PlacementMode.Center;
                        popup.CustomPopupPlacementCallback = null;
                        popup.SetValue(AnchorButtonProperty, button);
                        // Remove, then add, so repeated loads or re-enables keep exactly one
                        // Opened handler.
                        popup.Opened -= OnPopupOpened;
                        popup.Opened += OnPopupOpened;
                    }
                    // Return so the stock-placement revert below never undoes the placement just
                    // set.
                    return;
                }
            }

            // Not enabled — or no window surface to centre against — so the stock template
            // placement stands, and any per-popup state of this opt-in is released.
            popup.PlacementTarget = button.Template.FindName(ToggleButtonPart, button) as UIElement;
            // Returns to the button's own placement, clearing the custom callback, the Opened
            // handler, the recorded button and any nudge.
            popup.Placement = button.PopupPlacement;
            popup.CustomPopupPlacementCallback = null;
            popup.Opened -= OnPopupOpened;
            popup.ClearValue(AnchorButtonProperty);
            popup.HorizontalOffset = 0;
        }

        /// <summary>
        /// The offsets are relative to the anchor's top-left corner, and a negative x lies left of
        /// it. With the anchor's left edge at 300 on the surface and a popup 400 wide, x =
        /// max(-276, -412) = -276. That keeps the popup 24 clear of the surface edge. With the edge
        /// at 600, x = max(-576, -412) = -412, so the popup ends 12 left of the anchor. An anchor
        /// outside the surface gives an infinite edge, so the plain -width-12 wins. The y value
        /// centres the popup on the anchor and is clamped at 0, so a taller popup starts at the
        /// anchor's top.
        /// </summary>
        private static CustomPopupPlacement[] LeftOfPanel(Size popup, Size panel, FrameworkElement anchor, UIElement surface)
        {
            var leftEdge = surface.IsAncestorOf(anchor)
                ? anchor.TransformToAncestor(surface).Transform(new Point(0, 0)).X
                : double.PositiveInfinity;
            var x = Math.Max(-leftEdge + RightEdgeMargin, -popup.Width - RowClearanceGap);
            return [new CustomPopupPlacement(new Point(x, Math.Max(0, (panel.Height - popup.Height) / 2)), PopupPrimaryAxis.Vertical)];
        }

        private static void OnPopupOpened(object? sender, EventArgs e)
        {
            if (sender is not Popup loaded) return;
            // The refit recomputes the horizontal placement at open and after every resize.
            PopupRefit.FitOnOpenAndResize(loaded, NudgeClearOfRows);
        }

        /// Shifts a just-opened, centred body to the right so that its left edge clears the rows
        /// host its button sits in, as far as the window surface's right margin allows.
        private static void NudgeClearOfRows(Popup popup)
        {
            // No change while the popup is closed, while the target is not a laid-out element, or
            // while the body is unmeasured. Zero widths would give a meaningless offset.
            if (!popup.IsOpen) return;
            if (popup.PlacementTarget is not FrameworkElement surface || surface.ActualWidth <= 0) return;
            if (popup.Child is not FrameworkElement body || body.ActualWidth <= 0) return;

            PopupRefit.SetHorizontalOffset(popup, ClearanceOffset(surface, body, RowRegionOf(popup)));
        }

        /// The shift that places a centred body's left edge <see cref="RowClearanceGap"/> clear of
        /// the rows region's right edge but never past the surface's right margin, and never
        /// negative — 0 when there are no rows to clear or the body already clears them. The
        /// rows' right edge is measured in the surface's own coordinates.
        internal static double ClearanceOffset(FrameworkElement surface, FrameworkElement body, FrameworkElement? rows)
        {
            // Rows that are missing, zero-width or outside this surface give no shift, because
            // their edge cannot be measured in the surface's coordinates.
            if (rows is null || rows.ActualWidth <= 0 || !surface.IsAncestorOf(rows)) return 0d;
            var rowsRight = rows.TransformToAncestor(surface)
                .Transform(new Point(rows.ActualWidth, 0d)).X;
            // Example with a surface 1200 wide, a body 500 wide and the rows' right edge at 400.
            // The current left is 350 and the right limit is 676, so the desired left is min(412,
            // 676) = 412 and the offset is 62. With the rows ending at 900 the offset is 676 - 350
            // = 326. With the rows ending at 200 the desired left of 212 gives 0.
            var currentLeft = (surface.ActualWidth - body.ActualWidth) / 2d;
            var windowRightLimit = surface.ActualWidth - RightEdgeMargin - body.ActualWidth;
            var desiredLeft = Math.Min(rowsRight + RowClearanceGap, windowRightLimit);
            return Math.Max(0d, desiredLeft - currentLeft);
        }

        /// The nearest items host above the popup's button, or <c>null</c> when the popup has
        /// no recorded button or its ancestry holds no items host.
        private static FrameworkElement? RowRegionOf(Popup popup)
        {
            // Only the centred branch records a button, so in every other state this finds no
            // rows.
            if (popup.GetValue(AnchorButtonProperty) is not TogglePopupButton button)
                return null;
            return button.FindAncestor<ItemsControl>();
        }
    }
}
