using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.UI.Controls;

namespace ZalroNo.Section.WPF.Behaviors;

/// <summary>
/// Lets a <see cref="TogglePopupButton"/> break out of the mouse capture that otherwise wedges it
/// closed while its popup is open.
/// </summary>
/// <remarks>
/// <list type="bullet">
///   <item><description>The popup is held open (<c>StaysOpen="True"</c>); dismissal is handled
///   by this behavior instead.</description></item>
///   <item><description>While the popup is open the toggle button is forced back to
///   <c>IsHitTestVisible="True"</c>.</description></item>
///   <item><description>The owner window's <c>PreviewMouseDown</c> closes the popup when a press
///   lands outside both the toggle and the popup content; the hook is only present while the
///   popup is open.</description></item>
///   <item><description>When the owner window deactivates, the popup is closed unless the mouse
///   or keyboard focus is inside its content.</description></item>
/// </list>
/// </remarks>
public static class CaptureFreeTogglePopupBehavior
{
    /// <summary>Attached bool. Set <c>true</c> on a <see cref="TogglePopupButton"/> to opt in.</summary>
    public static readonly DependencyProperty EnableProperty = DependencyProperty.RegisterAttached(
        "Enable",
        typeof(bool),
        typeof(CaptureFreeTogglePopupBehavior),
        new PropertyMetadata(false, OnEnableChanged));

    public static bool GetEnable(DependencyObject obj) => (bool)obj.GetValue(EnableProperty);
    public static void SetEnable(DependencyObject obj, bool value) => obj.SetValue(EnableProperty, value);

    /// <summary>
    /// Holds the per-button PatchState so the shared static Loaded and Unloaded handlers can find
    /// the instance belonging to their sender.
    /// </summary>
    private static readonly DependencyProperty StateProperty = DependencyProperty.RegisterAttached(
        "State", typeof(PatchState), typeof(CaptureFreeTogglePopupBehavior));

    private static void OnEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only TogglePopupButton is patched; setting Enable on any other element does nothing.
        if (d is not TogglePopupButton button)
            return;

        if ((bool)e.NewValue)
        {
            var state = new PatchState(button);
            d.SetValue(StateProperty, state);
            button.Loaded += OnLoaded;
            button.Unloaded += OnUnloaded;
            // A button that is already loaded will not raise Loaded again, so attach now. If the
            // template parts are not there yet, Attach returns false and the next Loaded retries.
            if (button.IsLoaded)
                state.Attach();
        }
        else
        {
            // Turning the behavior off removes the static handlers first, so a later Loaded cannot
            // re-attach a state that is about to be cleared.
            button.Loaded -= OnLoaded;
            button.Unloaded -= OnUnloaded;
            (d.GetValue(StateProperty) as PatchState)?.Detach();
            d.ClearValue(StateProperty);
        }
    }

    private static void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is TogglePopupButton button && button.GetValue(StateProperty) is PatchState state)
            state.Attach();
    }

    /// <summary>
    /// Detach clears _popup, so the next Loaded re-resolves the template parts and wires them
    /// again.
    /// </summary>
    private static void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (sender is TogglePopupButton button && button.GetValue(StateProperty) is PatchState state)
            state.Detach();
    }

    /// <summary>
    /// Per-button patch. Owns the popup wiring and the owner-window hook, restoring the toggle's
    /// hit-testing while the popup is open and detaching the hook on close.
    /// </summary>
    private sealed class PatchState
    {
        private readonly TogglePopupButton _button;
        private Popup? _popup;
        private ToggleButton? _toggle;
        private Window? _window;

        public PatchState(TogglePopupButton owner)
        {
            _button = owner;
        }

        public bool Attach()
        {
            // Forces the template so FindName can resolve the parts before the first layout pass.
            _button.ApplyTemplate();
            var popup = _button.Template?.FindName("PART_Popup", _button) as Popup;
            var toggle = _button.Template?.FindName("PART_ToggleButton", _button) as ToggleButton;

            if (popup is null || toggle is null)
                return false;

            // Same popup already wired, for example on a repeat Loaded. Returning here keeps
            // Opened and Closed from being subscribed twice.
            if (ReferenceEquals(popup, _popup))
                return true;

            // The template changed. Drop the old popup's handlers and the window hook before
            // taking the new parts.
            Detach();
            _popup = popup;
            _toggle = toggle;

            // Hold the popup open; outside presses are closed from the owner window instead.
            _popup.StaysOpen = true;
            _popup.Opened += OnPopupOpened;
            _popup.Closed += OnPopupClosed;

            // If the popup is already open when the behavior attaches.
            if (_popup.IsOpen)
                OnPopupOpened(_popup, EventArgs.Empty);

            return true;
        }

        public void Detach()
        {
            UnhookWindow();

            if (_popup is not null)
            {
                _popup.Opened -= OnPopupOpened;
                _popup.Closed -= OnPopupClosed;
            }

            _popup = null;
            _toggle = null;
        }

        private void OnPopupOpened(object? sender, EventArgs e)
        {
            // Make the toggle button hit-testable again while the popup is open.
            _toggle?.SetCurrentValue(UIElement.IsHitTestVisibleProperty, true);

            // Hook the owner window's PreviewMouseDown for outside-click dismissal while open.
            HookWindow();
        }

        private void OnPopupClosed(object? sender, EventArgs e)
        {
            UnhookWindow();
        }

        private void HookWindow()
        {
            var window = Window.GetWindow(_button);
            // Re-opening inside the same window keeps the existing hook instead of subscribing
            // twice.
            if (ReferenceEquals(window, _window))
                return;

            UnhookWindow();
            _window = window;
            // A button that is not hosted in a Window gets no outside-click or deactivation
            // dismissal.
            if (_window is null)
                return;

            _window.PreviewMouseDown += OnWindowPreviewMouseDown;
            _window.Deactivated += OnWindowDeactivated;
        }

        private void UnhookWindow()
        {
            if (_window is null)
                return;
            _window.PreviewMouseDown -= OnWindowPreviewMouseDown;
            _window.Deactivated -= OnWindowDeactivated;
            _window = null;
        }

        /// <summary>
        /// Window-level preview handler. Closes the popup only when the press is
        /// outside both the toggle and the popup; clicks on popup content are left to flow.
        /// </summary>
        private void OnWindowPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A source that is not a DependencyObject cannot be placed in the tree, so it counts
            // as an outside press.
            if (e.OriginalSource is DependencyObject source)
            {
                // Presses on the toggle are left to the toggle's own handling, so the popup is not
                // closed here and then reopened by the same click.
                if (_toggle is not null && IsAncestorOrSelf(_toggle, source))
                    return;
                if (_popup?.Child is DependencyObject child && IsAncestorOrSelf(child, source))
                    return;
            }

            // SetCurrentValue changes the value without replacing any binding or style setter on
            // IsPopupOpen.
            _button.SetCurrentValue(TogglePopupButton.IsPopupOpenProperty, false);
        }

        private void OnWindowDeactivated(object? sender, EventArgs e)
        {
            // Defer to Background priority so pending input and focus moves settle first, then
            // close the popup unless the mouse or keyboard focus is inside its content.
            _button.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // By the time this deferred work runs, the popup may already have closed by
                // another route.
                if (_popup?.IsOpen != true)
                    return;
                if (_popup.Child is UIElement child)
                {
                    if (child.IsMouseOver || child.IsKeyboardFocusWithin)
                        return;
                }
                _button.SetCurrentValue(TogglePopupButton.IsPopupOpenProperty, false);
            }));
        }

        private static bool IsAncestorOrSelf(DependencyObject ancestor, DependencyObject candidate)
        {
            for (DependencyObject? current = candidate; current is not null; current = ElementTree.ParentOf(current))
            {
                if (ReferenceEquals(ancestor, current))
                    return true;
            }
            return false;
        }
    }
}
