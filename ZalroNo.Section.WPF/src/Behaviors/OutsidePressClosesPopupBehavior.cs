using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ZalroNo.Desktop.Animations;

namespace ZalroNo.Section.WPF.Behaviors;

/// <summary>
/// Closes a popup when the user presses anywhere outside it and outside the toggle that opened it. A press on the owning window's frame,
/// moving or resizing the owning window, and the application losing activation close it too. When the owning window is deactivated, the
/// popup closes unless it still holds the pointer or the keyboard. The popup's content fades in on open unless reduced motion is on.
/// </summary>
public static class OutsidePressClosesPopupBehavior
{
    public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
        "IsEnabled", typeof(bool), typeof(OutsidePressClosesPopupBehavior),
        new PropertyMetadata(false, OnIsEnabledChanged));

    /// <summary>
    /// The popup's own watch, held against it so closing it releases every registration the watch made.
    /// </summary>
    private static readonly DependencyProperty OwnerWatchProperty = DependencyProperty.RegisterAttached(
        "OwnerWatch", typeof(OwnerWatch), typeof(OutsidePressClosesPopupBehavior));

    private static readonly Duration FadeIn = new(TimeSpan.FromMilliseconds(150));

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

        popup.Opened -= OnOpened;
        popup.Closed -= OnClosed;
        // Any earlier watch is dropped first, so re-enabling never leaves two sets of
        // registrations on the owner.
        StopWatching(popup);

        if (e.NewValue is not true)
        {
            return;
        }

        // Closing is handled here rather than by WPF's own StaysOpen handling.
        popup.StaysOpen = true;

        // The content's own fade below replaces WPF's popup animation.
        popup.PopupAnimation = PopupAnimation.None;

        popup.Opened += OnOpened;
        popup.Closed += OnClosed;

        // A popup that is already open starts being watched at once.
        if (popup.IsOpen)
        {
            OnOpened(popup, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Starts watching the window the popup belongs to, and fades the popup's content in.
    /// </summary>
    private static void OnOpened(object? sender, EventArgs e)
    {
        if (sender is not Popup popup)
        {
            return;
        }

        // An Opened with no Closed in between replaces the existing watch instead of stacking a
        // second one.
        StopWatching(popup);

        // With no owning window no watch is made, and then only the popup's own closing applies.
        if (Window.GetWindow(popup.PlacementTarget ?? popup) is { } owner)
        {
            popup.SetValue(OwnerWatchProperty, new OwnerWatch(popup, owner));
        }

        // Skipped when reduced motion is on; the animation is removed once done so the opacity returns to its own value.
        if (popup.Child is not { } content || AnimationHelper.IsReducedMotion)
        {
            return;
        }

        var fade = new DoubleAnimation(0, 1, FadeIn);
        fade.Completed += (_, _) => content.BeginAnimation(UIElement.OpacityProperty, null);
        content.BeginAnimation(UIElement.OpacityProperty, fade);
    }

    private static void OnClosed(object? sender, EventArgs e)
    {
        // Reopening rebuilds the watch, so only a close that stays shut releases it.
        if (sender is Popup { IsOpen: false } popup)
        {
            StopWatching(popup);
        }
    }

    private static void StopWatching(Popup popup)
    {
        (popup.GetValue(OwnerWatchProperty) as OwnerWatch)?.Stop();
        // Cleared so a later stop on the same popup finds nothing and does nothing.
        popup.ClearValue(OwnerWatchProperty);
    }

    /// <summary>
    /// Whether a press at this element belongs to the popup or to the toggle that opens it.
    /// </summary>
    internal static bool IsInsideOrOnItsToggle(Popup popup, DependencyObject pressed)
    {
        foreach (var element in Helpers.ElementTree.SelfAndAncestors(pressed))
        {
            // The pressed element and each of its ancestors are tested; reaching the popup or its
            // content root means the press was inside.
            if (ReferenceEquals(element, popup) || ReferenceEquals(element, popup.Child))
            {
                return true;
            }

            // A press on the toggle tied to this popup is left to the toggle's own handling, so
            // the watch does not close the popup from under it.
            if (element is ToggleButton toggle
                && (ReferenceEquals(toggle, popup.PlacementTarget) || ReferenceEquals(PressClosesItsPopupBehavior.GetPopup(toggle), popup)))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Closes every open popover in the window, including nested ones, and unchecks the toggle each one is placed on, before a dialog opens over it.
    /// </summary>
    public static void ADialogOpensOver(Window window)
    {
        // Materialized before closing them, so closing does not change the tree while it is being walked.
        foreach (var popup in OpenPopovers(window).ToList())
        {
            Close(popup);
        }
    }

    private static IEnumerable<Popup> OpenPopovers(DependencyObject node)
    {
        // Only popovers are closed; an open popup that is none of these kinds is left alone.
        if (node is Popup popup && popup.IsOpen && IsPopover(popup))
        {
            yield return popup;
        }

        // A popup's content is not among its visual children, so the walk follows the child separately.
        if (node is Popup { Child: { } content })
        {
            foreach (var nested in OpenPopovers(content))
            {
                yield return nested;
            }
        }

        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
        {
            foreach (var found in OpenPopovers(VisualTreeHelper.GetChild(node, i)))
            {
                yield return found;
            }
        }
    }

    /// <summary>
    /// A popover is one this behavior handles, one that closes itself on outside clicks, or one
    /// placed on a toggle.
    /// </summary>
    private static bool IsPopover(Popup popup)
        => GetIsEnabled(popup) || !popup.StaysOpen || popup.PlacementTarget is ToggleButton;

    private static void Close(Popup popup)
    {
        // The toggle it is placed on is unchecked too, so it does not hold the popup open.
        if (popup.IsOpen)
        {
            // SetCurrentValue changes the value without replacing a binding set on IsOpen.
            popup.SetCurrentValue(Popup.IsOpenProperty, false);
        }

        if (popup.PlacementTarget is ToggleButton { IsChecked: true } toggle)
        {
            // Same here: the toggle's IsChecked binding stays in place.
            toggle.SetCurrentValue(ToggleButton.IsCheckedProperty, false);
        }
    }

    /// <summary>
    /// One popup's registrations against its owning window, held against it so Stop drops exactly what was taken.
    /// </summary>
    private sealed class OwnerWatch
    {
        private const int NonClientLeftDown = 161;
        private const int NonClientRightDown = 164;
        private const int NonClientMiddleDown = 167;

        private readonly Popup _popup;
        private readonly Window _owner;
        private readonly MouseButtonEventHandler _pressed;
        private readonly HwndSource? _source;

        public OwnerWatch(Popup popup, Window owner)
        {
            _popup = popup;
            _owner = owner;
            // Kept in a field so Stop removes the same handler that was added.
            _pressed = OnPressed;

            // handledEventsToo, so a press already handled by a control in the window still closes
            // the popup.
            owner.AddHandler(UIElement.PreviewMouseDownEvent, _pressed, handledEventsToo: true);
            owner.Deactivated += OnOwnerDeactivated;
            owner.LocationChanged += OnOwnerMoved;
            owner.SizeChanged += OnOwnerResized;

            // Without a current Application there is no app-wide deactivation to watch.
            if (Application.Current is { } application)
            {
                application.Deactivated += OnAppDeactivated;
            }

            // The window has no HwndSource until it is shown; then there is no hook, and presses
            // on the frame do not close the popup.
            _source = PresentationSource.FromVisual(owner) as HwndSource;
            _source?.AddHook(OnMessage);
        }

        public void Stop()
        {
            _source?.RemoveHook(OnMessage);
            _owner.RemoveHandler(UIElement.PreviewMouseDownEvent, _pressed);
            _owner.Deactivated -= OnOwnerDeactivated;
            _owner.LocationChanged -= OnOwnerMoved;
            _owner.SizeChanged -= OnOwnerResized;

            if (Application.Current is { } application)
            {
                application.Deactivated -= OnAppDeactivated;
            }
        }

        private void OnPressed(object sender, MouseButtonEventArgs e)
        {
            // A press whose source is not a DependencyObject cannot be placed, so it counts as
            // outside and closes the popup.
            if (e.OriginalSource is DependencyObject pressed && IsInsideOrOnItsToggle(_popup, pressed))
            {
                return;
            }

            Close(_popup);
        }

        /// <summary>
        /// A press on the window's frame (title bar or border) never reaches the preview handler, so the non-client button-down
        /// messages close the popup instead.
        /// </summary>
        private nint OnMessage(nint hwnd, int message, nint wParam, nint lParam, ref bool handled)
        {
            if (message is NonClientLeftDown or NonClientRightDown or NonClientMiddleDown)
            {
                Close(_popup);
            }

            // handled is left untouched and zero returned, so the frame press still goes on to
            // move or resize the window.
            return IntPtr.Zero;
        }

        private void OnAppDeactivated(object? sender, EventArgs e) => Close(_popup);

        private void OnOwnerMoved(object? sender, EventArgs e) => Close(_popup);

        private void OnOwnerResized(object? sender, SizeChangedEventArgs e) => Close(_popup);

        /// <summary>
        /// The owner's deactivation is checked at background priority, after the input that caused it has been handled: the popup stays open
        /// while it still holds the pointer or the keyboard, and closes otherwise.
        /// </summary>
        private void OnOwnerDeactivated(object? sender, EventArgs e)
            => _popup.Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
            {
                if (StillHoldsThePointerOrTheKeyboard())
                {
                    return;
                }

                Close(_popup);
            });

        /// <summary>
        /// True while the open popup's content has the pointer over it or the keyboard inside it, or while the mouse is captured by the popup
        /// or its toggle.
        /// </summary>
        private bool StillHoldsThePointerOrTheKeyboard()
        {
            if (_popup is { IsOpen: true, Child: { } content })
            {
                if (!content.IsMouseOver && !content.IsKeyboardFocusWithin)
                {
                    // With neither pointer nor keyboard in the content, mouse capture by the popup
                    // or its toggle still keeps it open.
                    return Mouse.Captured is DependencyObject captured && OutsidePressClosesPopupBehavior.IsInsideOrOnItsToggle(_popup, captured);
                }

                return true;
            }

            return false;
        }
    }
}
