using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using ZalroNo.Section.WPF.Helpers;

namespace ZalroNo.Section.WPF.Behaviors;

/// <summary>
/// Drives a chip's popup on BOTH hover and click:
/// <list type="bullet">
///   <item><description><c>MouseEnter</c> on the chip opens it
///   (sets <c>IsChecked = true</c>); <c>MouseLeave</c> starts a brief deferred
///   close (cancellable) that fires unless the cursor returned to the chip or
///   moved into the popup root. Net result: hovering the chip shows the popup
///   immediately; moving the cursor off the chip and into the popup keeps it
///   open; moving off both closes it after a small grace window.</description></item>
///   <item><description>A click landing on the chip locks the popup open
///   (<c>_isPinnedByClick = true</c>): subsequent <c>MouseLeave</c> events are
///   ignored until an outside <c>PreviewMouseDown</c> closes it. Clicking the
///   chip while it is already click-pinned closes it and clears the pin, so
///   the chip ends up in the same closed-and-unpinned state that a fresh
///   launch has.</description></item>
/// </list>
/// </summary>
public static class ChipHoverPopupBehavior
{
    /// <summary>
    /// Attached popup target. Treated as opaque — the behavior drives the named
    /// <see cref="System.Windows.Controls.Primitives.Popup"/> via its events and
    /// the chip's <c>IsChecked</c>.
    /// </summary>
    public static readonly DependencyProperty PopupProperty = DependencyProperty.RegisterAttached(
        "Popup",
        typeof(Popup),
        typeof(ChipHoverPopupBehavior),
        new PropertyMetadata(null, OnPopupChanged));

    /// <summary>
    /// One BehaviorState per chip; OnPopupChanged replaces it whenever the Popup target changes.
    /// </summary>
    private static readonly DependencyProperty StateProperty = DependencyProperty.RegisterAttached(
        "State", typeof(BehaviorState), typeof(ChipHoverPopupBehavior), new PropertyMetadata(null));

    /// <summary>
    /// Grace window for crossing the gap between the chip and the popup without the close firing.
    /// </summary>
    private static readonly TimeSpan CloseDelay = TimeSpan.FromMilliseconds(120);

    /// <summary>Gets the attached popup target.</summary>
    public static Popup? GetPopup(DependencyObject obj) => (Popup?)obj.GetValue(PopupProperty);

    /// <summary>Sets the attached popup target.</summary>
    public static void SetPopup(DependencyObject obj, Popup? value) => obj.SetValue(PopupProperty, value);

    private static void OnPopupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ToggleButton chip)
            return;

        // Tear down any existing state BEFORE wiring a new one, so two parallel
        // state instances never both react to chip events.
        if (d.GetValue(StateProperty) is BehaviorState existing)
        {
            existing.Detach();
            d.ClearValue(StateProperty);
        }

        // A null new value only tears down, leaving the chip unwired.
        if (e.NewValue is Popup popup)
        {
            var state = new BehaviorState(chip, popup);
            d.SetValue(StateProperty, state);
            state.Attach();
        }
    }

    private sealed class BehaviorState
    {
        private readonly ToggleButton _chip;
        private readonly Popup _popup;
        private readonly DispatcherTimer _closeTimer;
        private FrameworkElement? _popupRoot;
        private Window? _ownerWindow;
        private bool _isPinnedByClick;
        private bool _outsideClickHooked;

        // Captured on chip PreviewMouseDown so the post-Click state check can
        // distinguish "click opened the popup" from "click closed the popup".
        // MouseEnter already forces IsChecked=true, so by the time Click runs
        // IsChecked alone cannot tell the two apart.
        private bool _wasOpenAtMouseDown;
        private bool _wasPinnedAtMouseDown;

        public BehaviorState(ToggleButton chip, Popup popup)
        {
            _chip = chip;
            _popup = popup;
            // DispatcherTimer ticks on the UI thread, the same thread as the mouse handlers, so
            // the flags need no locking.
            _closeTimer = new DispatcherTimer { Interval = CloseDelay };
            _closeTimer.Tick += OnCloseTimerTick;
        }

        public void Attach()
        {
            // With StaysOpen true the popup does not close itself on outside presses; the window
            // hook and the timer decide instead.
            _popup.StaysOpen = true;

            _chip.MouseEnter += OnChipMouseEnter;
            _chip.MouseLeave += OnChipMouseLeave;
            _chip.PreviewMouseLeftButtonDown += OnChipPreviewMouseDown;
            _chip.Click += OnChipClick;

            _popup.Opened += OnPopupOpened;
            _popup.Closed += OnPopupClosed;
        }

        public void Detach()
        {
            _closeTimer.Stop();
            _closeTimer.Tick -= OnCloseTimerTick;

            _chip.MouseEnter -= OnChipMouseEnter;
            _chip.MouseLeave -= OnChipMouseLeave;
            _chip.PreviewMouseLeftButtonDown -= OnChipPreviewMouseDown;
            _chip.Click -= OnChipClick;

            _popup.Opened -= OnPopupOpened;
            _popup.Closed -= OnPopupClosed;

            DetachPopupRoot();
            UnhookOutsideClick();
        }

        private void OnChipMouseEnter(object sender, MouseEventArgs e)
        {
            // Returning to the chip inside the grace window cancels the pending close.
            CancelClose();
            // Hover-open if not already open.
            if (_chip.IsChecked != true)
                _chip.IsChecked = true;
        }

        private void OnChipMouseLeave(object sender, MouseEventArgs e)
        {
            if (_isPinnedByClick)
                return;
            ScheduleClose();
        }

        /// <summary>
        /// Snapshot chip state on PreviewMouseDown so the post-Click handler
        /// can map (was-open, was-pinned) → after-state. MouseEnter may have
        /// already set IsChecked=true, so reading _chip.IsChecked at Click time
        /// can't disambiguate "click opens" from "click closes".
        /// </summary>
        private void OnChipPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _wasOpenAtMouseDown = _chip.IsChecked == true;
            _wasPinnedAtMouseDown = _isPinnedByClick;
            CancelClose();
        }

        /// <summary>
        /// Resolve the click against the snapshot. Three cases:
        /// <list type="bullet">
        /// <item><description>Closed → click opens: pin (ignore subsequent MouseLeave until outside click).</description></item>
        /// <item><description>Open, unpinned (hover-open) → click pins: keep it open and set the pin so a later outside click is the only close.</description></item>
        /// <item><description>Open and pinned → closed && unpinned: back to the fresh-launch state.</description></item>
        /// </list>
        /// </summary>
        private void OnChipClick(object sender, RoutedEventArgs e)
        {
            // Hover-opened and unpinned. By the time Click is raised the ToggleButton has already
            // toggled IsChecked to false, so it is forced back to true and pinned.
            if (_wasOpenAtMouseDown && !_wasPinnedAtMouseDown)
            {
                _isPinnedByClick = true;
                if (_chip.IsChecked != true)
                    _chip.IsChecked = true;
                CancelClose();
                return;
            }

            // Pinned and open: the toggle has already unchecked the chip, so only the pin is
            // cleared. OnPopupClosed clears it as well.
            if (_wasOpenAtMouseDown && _wasPinnedAtMouseDown)
            {
                _isPinnedByClick = false;
                return;
            }

            _isPinnedByClick = true;
            CancelClose();
        }

        private void OnPopupOpened(object? sender, EventArgs e)
        {
            // Rebinds on every open, because the popup's Child may differ between openings.
            DetachPopupRoot();
            if (_popup.Child is FrameworkElement root)
            {
                _popupRoot = root;
                root.MouseEnter += OnPopupRootMouseEnter;
                root.MouseLeave += OnPopupRootMouseLeave;
            }
            HookOutsideClick();
        }

        private void OnPopupClosed(object? sender, EventArgs e)
        {
            DetachPopupRoot();
            UnhookOutsideClick();
            CancelClose();
            // Every close, by any route, clears the pin, so the next hover starts from the
            // unpinned state.
            _isPinnedByClick = false;
        }

        private void OnPopupRootMouseEnter(object sender, MouseEventArgs e)
        {
            CancelClose();
        }

        private void OnPopupRootMouseLeave(object sender, MouseEventArgs e)
        {
            if (_isPinnedByClick)
                return;
            ScheduleClose();
        }

        private void OnCloseTimerTick(object? sender, EventArgs e)
        {
            _closeTimer.Stop();
            // State is re-checked at tick time, because the pin or the cursor position may have
            // changed during the delay.
            if (_isPinnedByClick)
                return;
            if (_chip.IsMouseOver)
                return;
            if (_popupRoot is not null && _popupRoot.IsMouseOver)
                return;
            _chip.IsChecked = false;
        }

        private void ScheduleClose()
        {
            // Stop then Start restarts the full 120 ms interval instead of keeping the remainder.
            _closeTimer.Stop();
            _closeTimer.Start();
        }

        private void CancelClose()
        {
            _closeTimer.Stop();
        }

        private void DetachPopupRoot()
        {
            if (_popupRoot is null)
                return;
            _popupRoot.MouseEnter -= OnPopupRootMouseEnter;
            _popupRoot.MouseLeave -= OnPopupRootMouseLeave;
            _popupRoot = null;
        }

        private void HookOutsideClick()
        {
            // Guards against hooking the window twice when Opened is raised again before Closed.
            if (_outsideClickHooked)
                return;
            _ownerWindow = Window.GetWindow(_chip);
            // A chip that is not hosted in a Window gets no outside-press dismissal.
            if (_ownerWindow is null)
                return;
            _ownerWindow.PreviewMouseDown += OnWindowPreviewMouseDown;
            _outsideClickHooked = true;
        }

        private void UnhookOutsideClick()
        {
            if (!_outsideClickHooked || _ownerWindow is null)
                return;
            _ownerWindow.PreviewMouseDown -= OnWindowPreviewMouseDown;
            _outsideClickHooked = false;
        }

        private void OnWindowPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is not DependencyObject source)
                return;

            // Presses on the chip are resolved by OnChipClick against the mouse-down snapshot.
            if (IsAncestorOrSelf(_chip, source))
                return;

            // Close on any press outside the chip.
            _chip.IsChecked = false;
        }

        private static bool IsAncestorOrSelf(DependencyObject ancestor, DependencyObject candidate)
        {
            for (DependencyObject? current = candidate; current is not null; current = ElementTree.ParentOf(current))
            {
                if (ReferenceEquals(current, ancestor))
                    return true;
            }
            return false;
        }
    }
}
