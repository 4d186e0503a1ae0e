using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ZalroNo.Section.WPF.Behaviors;

/// <summary>
/// Makes a press on a toggle button close the popup it opened, instead of closing and reopening it.
/// </summary>
/// <remarks>
/// A press while the popup is open unchecks the toggle, closes the popup and is handled. When the
/// popup closed itself during the press, the release gives up the button's mouse capture and is
/// handled.
/// </remarks>
public static class PressClosesItsPopupBehavior
{
    /// <summary>
    /// The popup the toggle button opens.
    /// </summary>
    public static readonly DependencyProperty PopupProperty =
        DependencyProperty.RegisterAttached("Popup", typeof(Popup), typeof(PressClosesItsPopupBehavior), new PropertyMetadata(null, OnPopupChanged));

    /// <summary>
    /// Keyed weakly by popup, so an entry is dropped together with its popup.
    /// </summary>
    private static readonly ConditionalWeakTable<Popup, Press> Presses = new();

    /// <summary>
    /// Held in one field so that <c>RemoveHandler</c> removes the same delegate that was added.
    /// </summary>
    private static readonly MouseButtonEventHandler PressBubbled = OnPressBubbled;

    /// <inheritdoc cref="PopupProperty"/>
    public static Popup? GetPopup(DependencyObject obj) => (Popup?)obj.GetValue(PopupProperty);

    /// <inheritdoc cref="PopupProperty"/>
    public static void SetPopup(DependencyObject obj, Popup? value) => obj.SetValue(PopupProperty, value);

    /// <summary>
    /// Removes the handlers of the old popup and attaches them for the new one.
    /// </summary>
    private static void OnPopupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ToggleButton toggle)
            return;

        // Every handler is removed first, so changing the popup never attaches twice and a null
        // popup leaves the toggle unhooked.
        toggle.PreviewMouseLeftButtonDown -= OnPressed;
        toggle.RemoveHandler(UIElement.MouseLeftButtonDownEvent, PressBubbled);
        toggle.PreviewMouseLeftButtonUp -= OnReleased;
        toggle.Unchecked -= OnUnchecked;

        // The old popup's closes no longer stamp.
        if (e.OldValue is Popup oldPopup)
            oldPopup.Closed -= OnClosed;

        if (e.NewValue is not Popup popup)
            return;

        popup.Closed += OnClosed;
        toggle.Unchecked += OnUnchecked;
        toggle.PreviewMouseLeftButtonDown += OnPressed;

        // Also for presses the toggle has already marked handled.
        toggle.AddHandler(UIElement.MouseLeftButtonDownEvent, PressBubbled, handledEventsToo: true);

        toggle.PreviewMouseLeftButtonUp += OnReleased;
    }

    /// <summary>
    /// Stamps a close the popup made of itself.
    /// </summary>
    private static void OnClosed(object? sender, EventArgs e)
    {
        if (sender is Popup popup)
            Stamp(popup);
    }

    private static void OnUnchecked(object? sender, RoutedEventArgs e)
    {
        if (sender is ToggleButton { } toggle && GetPopup(toggle) is { } popup)
            Stamp(popup);
    }

    /// <summary>
    /// Environment.TickCount counts milliseconds and wraps past int.MaxValue.
    /// </summary>
    private static void Stamp(Popup popup) =>
        Presses.GetOrCreateValue(popup).ClosedAt = Environment.TickCount;

    /// <summary>
    /// Closes an open popup on a press of its toggle and handles the press.
    /// </summary>
    private static void OnPressed(object? sender, MouseButtonEventArgs e)
    {
        // A press while the popup is closed is left to the toggle, which opens it.
        if (sender is not ToggleButton { } toggle
            || GetPopup(toggle) is not { IsOpen: true } popup)
            return;

        // Unchecking raises Unchecked, which stamps the close.
        toggle.IsChecked = false;
        popup.IsOpen = false;
        // Handling the preview keeps the toggle's own press handling from running for this press.
        e.Handled = true;
    }

    /// <summary>
    /// Notes whether the popup is closed and was closed at or after the time of this press.
    /// </summary>
    private static void OnPressBubbled(object? sender, MouseButtonEventArgs e)
    {
        if (sender is not ToggleButton { } toggle || GetPopup(toggle) is not { } popup)
            return;

        Press press = Presses.GetOrCreateValue(popup);
        // Comparing by subtraction keeps the order right across the tick-count wrap. For example,
        // a close stamped at 1000 for a press at 995 gives 5, so this press closed the popup; a
        // close stamped at 900 gives -95, an earlier close.
        press.ClosedItsPopup = !popup.IsOpen
            && press.ClosedAt is { } closedAt
            && closedAt - e.Timestamp >= 0;
    }

    /// <summary>
    /// For a press that closed its popup, releases the toggle's mouse capture and handles the release.
    /// </summary>
    private static void OnReleased(object? sender, MouseButtonEventArgs e)
    {
        // A release after any other kind of press is left untouched.
        if (sender is not ToggleButton { } toggle || GetPopup(toggle) is not { } popup
            || !Presses.TryGetValue(popup, out Press? press) || !press.ClosedItsPopup)
            return;

        // Cleared so that only the one release following this press is handled.
        press.ClosedItsPopup = false;

        // The handled release never reaches the toggle's own release handling, so its capture from
        // the press is given up here.
        toggle.ReleaseMouseCapture();
        e.Handled = true;
    }

    /// <summary>
    /// Per popup: when it last closed, and whether the current press closed it.
    /// </summary>
    private sealed class Press
    {
        /// <summary>Tick count of the last close, <c>null</c> from the start.</summary>
        public int? ClosedAt;

        /// <summary>
        /// Set by <see cref="OnPressBubbled"/> and consumed by <see cref="OnReleased"/>.
        /// </summary>
        public bool ClosedItsPopup;
    }
}
