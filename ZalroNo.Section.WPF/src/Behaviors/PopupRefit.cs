using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace ZalroNo.Section.WPF.Behaviors;

/// <summary>
/// Runs a popup's fit once it has opened and again whenever its content changes size.
/// </summary>
internal static class PopupRefit
{
    /// <summary>
    /// The fit to run for a popup.
    /// </summary>
    private static readonly DependencyProperty FitProperty =
        DependencyProperty.RegisterAttached("Fit", typeof(Action<Popup>), typeof(PopupRefit));

    /// <summary>
    /// The popup a content element belongs to.
    /// </summary>
    private static readonly DependencyProperty OwnerPopupProperty =
        DependencyProperty.RegisterAttached("OwnerPopup", typeof(Popup), typeof(PopupRefit));

    /// <summary>
    /// Refits once the popup has been laid out, and again whenever the content's size changes
    /// afterwards.
    /// </summary>
    /// <remarks>
    /// The first fit is deferred to <see cref="DispatcherPriority.Loaded"/>, after the layout pass.
    /// Only the body's own size is watched.
    /// </remarks>
    public static void FitOnOpenAndResize(Popup popup, Action<Popup> fit)
    {
        // Kept on the popup so the shared SizeChanged handler can find it. A later call replaces
        // the fit.
        popup.SetValue(FitProperty, fit);

        // A child that is not a FrameworkElement is fitted once after opening and never on resize.
        if (popup.Child is FrameworkElement body)
        {
            body.SetValue(OwnerPopupProperty, popup);
            // Removed before adding so that reopening the same popup never runs the fit twice per
            // resize.
            body.SizeChanged -= OnBodyResized;
            body.SizeChanged += OnBodyResized;
        }

        // Loaded priority runs after layout, so the fit sees the body's measured ActualHeight.
        popup.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => fit(popup)));
    }

    /// <summary>
    /// Sets the popup's horizontal offset so that it is repositioned even when the new value is
    /// within half a unit of the old one: the offset is nudged first, then set.
    /// </summary>
    public static void SetHorizontalOffset(Popup popup, double offset)
    {
        // With an old offset of 40.2 and a new one of 40, the popup is set to 41 and then to 40.
        if (Math.Abs(popup.HorizontalOffset - offset) < 0.5)
            popup.HorizontalOffset = offset + 1;

        popup.HorizontalOffset = offset;
    }

    /// <summary>
    /// Sets the popup's vertical offset so that it is repositioned even when the new value is
    /// within half a unit of the old one: the offset is nudged first, then set.
    /// </summary>
    public static void SetVerticalOffset(Popup popup, double offset)
    {
        if (Math.Abs(popup.VerticalOffset - offset) < 0.5)
            popup.VerticalOffset = offset + 1;

        popup.VerticalOffset = offset;
    }

    private static void OnBodyResized(object sender, SizeChangedEventArgs e)
    {
        // A body whose popup has no fit stored is ignored.
        if (sender is FrameworkElement body
            && body.GetValue(OwnerPopupProperty) is Popup popup
            && popup.GetValue(FitProperty) is Action<Popup> fit)
            fit(popup);
    }
}
