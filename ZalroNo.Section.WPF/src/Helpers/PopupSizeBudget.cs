using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using ZalroNo.Section.WPF.Behaviors;
using ZalroNo.UI.Controls;

namespace ZalroNo.Section.WPF.Helpers;

// Measures the room a popup has against the content of the window it opens
// over, keeping a 24 px margin on either side.
public static class PopupSizeBudget {
	private const double EdgeMargin = 24;

	public const double MinimumWidth = 900;
	public const double MinimumHeight = 500;

	// When the popup belongs to a toggle, the width is limited to the room left
	// of the toggle's anchor if that room holds the side-by-side minimum, or if
	// the surface is narrower than that minimum anyway.
	public static Size Available(FrameworkElement popupRoot, double minimumWidthForSideBySide = 0) {
		var surface = HostSurface(popupRoot);
		// No window, or content not laid out yet, so the minimums are returned.
		if (surface == null) return new Size(Math.Max(MinimumWidth, minimumWidthForSideBySide), MinimumHeight);
		// The width floor is 400, not MinimumWidth. A 1000 px wide surface gives 952.
		double width = Math.Max(400, surface.ActualWidth - EdgeMargin * 2);
		double height = Math.Max(MinimumHeight, surface.ActualHeight - EdgeMargin * 2);
		if (LogicalTreeHelper.GetParent(popupRoot) is TogglePopupButton toggle
			&& WindowCenteredPopup.LeftAnchorOf(toggle, surface) is { } anchor
			&& anchor.TransformToAncestor(surface) is { } to
			&& to.Transform(new Point()) is { X: var left }) {
			// Room left of the anchor, less the margin and a 12 px gap, never below 1. An anchor
			// at x = 500 gives 464.
			double beside = Math.Max(1, left - EdgeMargin - WindowCenteredPopup.RowClearanceGap);
			if (minimumWidthForSideBySide <= beside || width < minimumWidthForSideBySide)
				width = Math.Min(width, beside);
		}
		return new Size(width, height);
	}

	private static FrameworkElement? HostSurface(FrameworkElement popupRoot) {
		var window = Window.GetWindow(popupRoot);
		// A popped-out popup is its window's own content, so it is measured against the owner
		// window.
		if (window != null && window.Content == popupRoot) window = window.Owner;
		return (window as ContentControl)?.Content as FrameworkElement is { ActualWidth: > 0, ActualHeight: > 0 } root ? root : null;
	}
}
