using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace ZalroNo.UI.Controls
{
    /// <summary>
    /// A ContentControl containing a ToggleButton toggle and a Popup Child.
    /// The ToggleButton has a specified button content.
    /// The Popup has contents supplied by authors via Popup content and styling methods.
    /// </summary>
    [SuppressMessage("Design", "CA1506:Avoid excessive class coupling", Justification = "This component inherently needs info from many namespaces")]
    public class TogglePopupButton : ContentControl
    {
        private ToggleButton _toggleButton;
        private Popup _popup;
        private Window _ownerWindow;
        private IInputElement _focusBeforeOpen;

        /// <summary>
        /// No initializer: a ThreadStatic initializer runs on one thread only, so OpenInOrder
        /// creates each thread's list on first use.
        /// </summary>
        [ThreadStatic]
        private static List<TogglePopupButton> s_openInOrder;

        /// <summary>
        /// The handlers of currently open popups, in the order in which they were opened on this thread.
        /// </summary>
        /// <remarks>
        /// All popups live on the UI thread, including popup roots, which WPF keeps associated with their
        /// owner element. Hence the thread static (one list per thread).
        /// </remarks>
        private static List<TogglePopupButton> OpenInOrder => s_openInOrder ??= [];

        /// <summary>
        /// Instantiate control
        /// </summary>
        public TogglePopupButton()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Raised when the popup of any instance changes from closed to open.
        /// </summary>
        public static event EventHandler<PopupOpenedEventArgs>? PopupOpened;

        #region DependencyProperties

        /// <summary>Identifies the ButtonContent dependency property.</summary>
        public static readonly DependencyProperty ButtonContentProperty =
            DependencyProperty.Register(nameof(ButtonContent), typeof(object), typeof(TogglePopupButton), new(null));

        /// <summary>Identifies the ButtonStyle dependency property.</summary>
        public static readonly DependencyProperty ButtonStyleProperty =
            DependencyProperty.Register(nameof(ButtonStyle), typeof(Style), typeof(TogglePopupButton), new(null));

        /// <summary>Identifies the PopupPlacement dependency property.</summary>
        public static readonly DependencyProperty PopupPlacementProperty =
            DependencyProperty.Register(nameof(PopupPlacement), typeof(PlacementMode), typeof(TogglePopupButton), new(PlacementMode.Bottom));

        /// <summary>Identifies the PopupAnimation dependency property.</summary>
        public static readonly DependencyProperty PopupAnimationProperty =
            DependencyProperty.Register(nameof(PopupAnimation), typeof(PopupAnimation), typeof(TogglePopupButton), new(PopupAnimation.Fade));

        /// <summary>Identifies the <see cref="IsPopupOpen"/> dependency property.</summary>
        public static readonly DependencyProperty IsPopupOpenProperty =
            DependencyProperty.Register(nameof(IsPopupOpen), typeof(bool), typeof(TogglePopupButton),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsPopupOpenChanged));

        /// <summary>Identifies the SuppressHoverScale attached property, which suppresses hover scaling.</summary>
        public static readonly DependencyProperty SuppressHoverScaleProperty =
            DependencyProperty.RegisterAttached("SuppressHoverScale", typeof(bool), typeof(TogglePopupButton), new FrameworkPropertyMetadata(false));

        #endregion

        /// <summary>Gets or sets the content displayed on the toggle button.</summary>
        public object ButtonContent
        {
            get => GetValue(ButtonContentProperty);
            set => SetValue(ButtonContentProperty, value);
        }

        /// <summary>Gets or sets the style of the button.</summary>
        public Style ButtonStyle
        {
            get => (Style)GetValue(ButtonStyleProperty);
            set => SetValue(ButtonStyleProperty, value);
        }

        /// <summary>Gets or sets the placement of the popup.</summary>
        public PlacementMode PopupPlacement
        {
            get => (PlacementMode)GetValue(PopupPlacementProperty);
            set => SetValue(PopupPlacementProperty, value);
        }

        /// <summary>Gets or sets the animation performed when the popup opens.</summary>
        public PopupAnimation PopupAnimation
        {
            get => (PopupAnimation)GetValue(PopupAnimationProperty);
            set => SetValue(PopupAnimationProperty, value);
        }

        /// <summary>Gets or sets whether the popup is currently shown.</summary>
        public bool IsPopupOpen
        {
            get => (bool)GetValue(IsPopupOpenProperty);
            set => SetValue(IsPopupOpenProperty, value);
        }

        private static void OnIsPopupOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TogglePopupButton control)
                return;

            // Null before the template is applied; OnApplyTemplate copies the state once the part
            // exists.
            if (control._toggleButton is not null)
                control._toggleButton.IsChecked = (bool)e.NewValue;

            // FromElement returns only an existing peer, so nothing is raised until an automation
            // client has created one.
            if (UIElementAutomationPeer.FromElement(control) is TogglePopupButtonAutomationPeer peer)
                peer.RaiseExpandCollapseChanged((bool)e.OldValue, (bool)e.NewValue);

            if (e.OldValue is false && e.NewValue is true)
            {
                // Remove before Add keeps each control in the list at most once and puts the
                // latest opened at the end, where IsTopmostOpenIn starts reading.
                OpenInOrder.Remove(control);
                OpenInOrder.Add(control);
                // Taken at open time, before popup content can take focus, so Dismiss has a target
                // to return to.
                control._focusBeforeOpen = Keyboard.FocusedElement;
                // Raised after the list and focus snapshot are updated, so handlers already see
                // this popup as topmost.
                PopupOpened?.Invoke(control, new PopupOpenedEventArgs(control.Content, control.DataContext));
            }
            else if (e.OldValue is true && e.NewValue is false)
            {
                OpenInOrder.Remove(control);
                control._focusBeforeOpen = null;
            }
        }

        #region Attached Properties

        /// <summary>Gets the value indicating whether the element suppresses the default button size variant hover scaling.</summary>
        public static bool GetSuppressHoverScale(DependencyObject obj) => (bool)obj.GetValue(SuppressHoverScaleProperty);

        /// <summary>Sets a value indicating whether the element suppresses the default button size variant hover scaling.</summary>
        public static void SetSuppressHoverScale(DependencyObject obj, bool value) => obj.SetValue(SuppressHoverScaleProperty, value);

        #endregion

        static TogglePopupButton() => DefaultStyleKeyProperty.OverrideMetadata(typeof(TogglePopupButton), new FrameworkPropertyMetadata(typeof(TogglePopupButton)));

        protected override AutomationPeer OnCreateAutomationPeer() => new TogglePopupButtonAutomationPeer(this);

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Detaches from the parts of a previous template, so re-templating leaves no handlers
            // on old parts and attaches none twice.
            if (_toggleButton is not null)
                _toggleButton.MouseLeave -= OnToggleButtonMouseLeave;

            if (_popup is not null)
            {
                _popup.Opened -= OnPopupStateChanged;
                _popup.Closed -= OnPopupStateChanged;
            }

            _toggleButton = GetTemplateChild("PART_ToggleButton") as ToggleButton;
            _popup = GetTemplateChild("PART_Popup") as Popup;

            if (_toggleButton is not null)
                _toggleButton.MouseLeave += OnToggleButtonMouseLeave;

            if (_popup is not null)
            {
                _popup.Opened += OnPopupStateChanged;
                _popup.Closed += OnPopupStateChanged;
            }

            // Covers IsPopupOpen having been set to true before the template was applied.
            if (IsPopupOpen is true && _toggleButton is not null)
                _toggleButton.IsChecked = true;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Opening before the control was in a window found no window to hook, so hooking is
            // retried here.
            if (IsPopupOpen is true)
                HookLightDismiss();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Closing on unload takes the control out of the thread-wide open list and detaches
            // the window handlers.
            IsPopupOpen = false;
            UnhookLightDismiss();
        }

        private void OnToggleButtonMouseLeave(object sender, MouseEventArgs e)
        {
            if (_toggleButton is not null)
                SetSuppressHoverScale(_toggleButton, false);
        }

        private void OnPopupStateChanged(object? sender, EventArgs e)
        {
            // Both events share this handler, so it reads the popup's actual state instead of
            // relying on which event fired.
            bool open = _popup?.IsOpen ?? false;
            IsPopupOpen = open;

            if (open)
                HookLightDismiss();
            else
                UnhookLightDismiss();
        }

        /// <summary>
        /// Hooks the owner window so that the popup closes on a click outside it, on window deactivation and on the Escape key, and so that scroll keys reach its content.
        /// </summary>
        /// <remarks>
        /// The window hooks are installed while the popup is open and removed when it closes, so consumers that never open their popups attach no window level handlers.
        /// </remarks>
        private void HookLightDismiss()
        {
            var window = Window.GetWindow(this);
            // Skips re-subscribing to the window already hooked. A different window means the old
            // one is unhooked first.
            if (window == _ownerWindow)
                return;

            UnhookLightDismiss();
            _ownerWindow = window;

            // Not in a window yet; OnLoaded hooks later.
            if (_ownerWindow is null)
                return;

            _ownerWindow.PreviewMouseDown += OnOwnerWindowPreviewMouseDown;
            _ownerWindow.Deactivated += OnOwnerWindowDeactivated;
            _ownerWindow.KeyDown += OnOwnerWindowKeyDown;
            _ownerWindow.PreviewKeyDown += OnOwnerWindowPreviewKeyDown;
        }

        private void UnhookLightDismiss()
        {
            if (_ownerWindow is null)
                return;

            _ownerWindow.PreviewMouseDown -= OnOwnerWindowPreviewMouseDown;
            _ownerWindow.Deactivated -= OnOwnerWindowDeactivated;
            _ownerWindow.KeyDown -= OnOwnerWindowKeyDown;
            _ownerWindow.PreviewKeyDown -= OnOwnerWindowPreviewKeyDown;
            _ownerWindow = null;
        }

        private void OnOwnerWindowPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A source outside the element trees counts as an outside click.
            if (e.OriginalSource is not DependencyObject source)
            {
                IsPopupOpen = false;
                return;
            }

            var popupChild = _popup?.Child;
            if (popupChild is not null)
            {
                // A press while an element inside the popup holds mouse capture also counts as
                // inside, even if its source lies outside the popup.
                if (IsAncestorOrSelf(popupChild, source) || IsCapturedWithin(popupChild))
                    return;
            }

            // Presses on the toggle button are left to the button itself.
            if (_toggleButton is not null && IsAncestorOrSelf(_toggleButton, source))
                return;

            IsPopupOpen = false;
        }

        /// <summary>
        /// Dismisses the popup on Escape unless the key was already handled or another popup in the same window was opened later.
        /// </summary>
        private void OnOwnerWindowKeyDown(object sender, KeyEventArgs e)
        {
            // Bubbling KeyDown lets content inside the popup handle Escape first. Only the most
            // recently opened popup in this window reacts. Marking the key handled matters:
            // Dismiss removes this control from the open list, so the next popup down becomes
            // topmost, and its handler for the same press would otherwise close it too.
            if (e.Key is Key.Escape && !e.Handled && IsPopupOpen is true && IsTopmostOpenIn(_ownerWindow))
            {
                e.Handled = true;
                Dismiss();
            }
        }

        /// <summary>
        /// Dismisses the popup and, when focus was within the popup or nowhere, returns focus to the element that had it when the popup was opened.
        /// </summary>
        internal void Dismiss()
        {
            // Read before closing, because closing takes focus out of the popup content. Focus is
            // restored only when it was inside the popup or nowhere, so focus the user moved
            // elsewhere stays put.
            var ownsFocus = Keyboard.FocusedElement is null
                || _popup?.Child is { IsKeyboardFocusWithin: true };
            // Copied first, because setting IsPopupOpen to false clears _focusBeforeOpen in the
            // change callback.
            IInputElement? restoreTarget = _focusBeforeOpen;

            IsPopupOpen = false;

            // Focus is returned only to a visible element.
            if (ownsFocus && restoreTarget is UIElement { IsVisible: true } element)
                element.Focus();
        }

        /// <summary>
        /// Sends page, line, Home and End keys to the largest vertically scrollable viewer in the popup when focus is outside the popup
        /// or on a viewer within it that cannot scroll, unless a text input has focus.
        /// </summary>
        private void OnOwnerWindowPreviewKeyDown(object sender, KeyEventArgs e)
        {
            Action<ScrollViewer>? scroll = e.Key switch
            {
                Key.PageDown => viewer => viewer.PageDown(),
                Key.PageUp => viewer => viewer.PageUp(),
                Key.Down => viewer => viewer.LineDown(),
                Key.Up => viewer => viewer.LineUp(),
                Key.Home => viewer => viewer.ScrollToHome(),
                Key.End => viewer => viewer.ScrollToEnd(),
                _ => null
            };

            // Preview phase, so the key reaches the popup before a focused element in the window
            // can use it to scroll itself. Only the topmost open popup in this window takes it.
            if (scroll is null || e.Handled || IsPopupOpen is not true || !IsTopmostOpenIn(_ownerWindow))
                return;

            var popupChild = _popup?.Child;
            // With focus inside the popup, the focused element keeps the key, unless it is a
            // ScrollViewer with nothing to scroll.
            if (popupChild is null || (popupChild.IsKeyboardFocusWithin &&
                Keyboard.FocusedElement is not ScrollViewer { ScrollableHeight: <= 0 }))
                return;

            // Text inputs keep these keys for caret movement, whether or not they are inside the
            // popup.
            if (Keyboard.FocusedElement is TextBoxBase or PasswordBox)
                return;

            // With no scrollable viewer, the key stays unhandled and continues on.
            if (LargestVerticallyScrollableViewerIn(popupChild) is not { } target)
                return;

            scroll(target);
            e.Handled = true;
        }

        /// <summary>Gets the vertically scrollable viewer with the largest viewport area in the visual tree below the given root.</summary>
        private static ScrollViewer? LargestVerticallyScrollableViewerIn(DependencyObject root)
        {
            // Ranks by viewport area. For example, a 300 by 400 viewer (120000) beats a 200 by 100
            // one (20000).
            double Area(ScrollViewer viewer) => viewer.ViewportWidth * viewer.ViewportHeight;

            ScrollViewer? largest = null;
            var pending = new Stack<DependencyObject>();
            pending.Push(root);
            while (pending.Count > 0)
            {
                var current = pending.Pop();
                if (current is ScrollViewer { ScrollableHeight: > 0 } viewer &&
                    (largest is null || Area(viewer) > Area(largest)))
                    largest = viewer;

                // Children are pushed in reverse so they pop in tree order. With the strict
                // comparison above, the first of equally sized viewers wins.
                for (int i = VisualTreeHelper.GetChildrenCount(current) - 1; i >= 0; i--)
                    pending.Push(VisualTreeHelper.GetChild(current, i));
            }

            return largest;
        }

        /// <summary>
        /// Scans from the most recent entry. The first open popup in the given window decides, and
        /// popups in other windows are skipped. Returns false when this control is not listed.
        /// </summary>
        private bool IsTopmostOpenIn(Window? window)
        {
            for (int i = OpenInOrder.Count - 1; i >= 0; i--)
            {
                var other = OpenInOrder[i];
                if (other.IsPopupOpen is true && Window.GetWindow(other) == window)
                    return other == this;
            }

            return false;
        }

        private void OnOwnerWindowDeactivated(object? sender, EventArgs e)
        {
            // Deferred so the window activation state has settled and a click within the popup window is observed before the popup is closed.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
            {
                // The popup may have closed while this was queued.
                if (_popup?.IsOpen is not true)
                    return;

                var popupChild = _popup.Child;
                // Stays open while pointer, focus or mouse capture is inside the popup.
                if (popupChild is not null && (popupChild.IsMouseOver || popupChild.IsKeyboardFocusWithin || IsCapturedWithin(popupChild)))
                    return;

                IsPopupOpen = false;
            });
        }

        /// <summary>
        /// False when nothing holds capture.
        /// </summary>
        private static bool IsCapturedWithin(DependencyObject popupChild) =>
            Mouse.Captured is DependencyObject captured && IsAncestorOrSelf(popupChild, captured);

        private static bool IsAncestorOrSelf(DependencyObject ancestor, DependencyObject? candidate)
        {
            for (; candidate is not null; candidate = ParentOf(candidate))
            {
                if (ReferenceEquals(candidate, ancestor))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the visual parent and falls back to the logical parent where the visual chain ends.
        /// Non-visual elements have only a logical parent.
        /// </summary>
        private static DependencyObject? ParentOf(DependencyObject candidate) =>
            candidate is Visual or Visual3D
                ? VisualTreeHelper.GetParent(candidate) ?? LogicalTreeHelper.GetParent(candidate)
                : LogicalTreeHelper.GetParent(candidate);
    }

    /// <summary>Carries the content and data context of the control whose popup was opened.</summary>
    public sealed class PopupOpenedEventArgs(object? content, object? dataContext) : EventArgs
    {
        /// <summary>The content of the control.</summary>
        public object? Content { get; } = content;

        /// <summary>The data context of the control.</summary>
        public object? DataContext { get; } = dataContext;
    }

    /// <summary>Automation peer for <see cref="TogglePopupButton"/>, with expand/collapse and invoke patterns mapped to its popup open state.</summary>
    public sealed class TogglePopupButtonAutomationPeer
        : FrameworkElementAutomationPeer, System.Windows.Automation.Provider.IExpandCollapseProvider, System.Windows.Automation.Provider.IInvokeProvider
    {
        public TogglePopupButtonAutomationPeer(TogglePopupButton owner) : base(owner) { }

        private TogglePopupButton Toggle => (TogglePopupButton)Owner;

        /// <summary>
        /// Null until the template is applied.
        /// </summary>
        private ToggleButton? Button => Toggle.Template?.FindName("PART_ToggleButton", Toggle) as ToggleButton;

        /// <summary>Gets the toggle button's peer, with this peer set as its events source.</summary>
        private AutomationPeer? ButtonPeer
        {
            get
            {
                if (Button is not { } button)
                    return null;
                var peer = UIElementAutomationPeer.CreatePeerForElement(button);
                if (peer is null)
                    return null;

                // Events of the inner button are reported from this peer, so automation clients
                // see one element.
                peer.EventsSource = this;
                return peer;
            }
        }

        protected override string GetClassNameCore() => nameof(TogglePopupButton);

        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Button;

        public override object? GetPattern(PatternInterface patternInterface) =>
            patternInterface is PatternInterface.ExpandCollapse or PatternInterface.Invoke ? this : base.GetPattern(patternInterface);

        /// <summary>
        /// Exposes the button's children directly, so the button does not appear as a separate
        /// child.
        /// </summary>
        protected override List<AutomationPeer> GetChildrenCore() => ButtonPeer is { } peer ? peer.GetChildren() : base.GetChildrenCore();

        protected override string GetNameCore()
        {
            string name = base.GetNameCore();
            // Falls back to the button's name when the control has none of its own.
            return string.IsNullOrEmpty(name) ? ButtonPeer?.GetName() ?? string.Empty : name;
        }

        protected override string GetHelpTextCore()
        {
            string text = base.GetHelpTextCore();
            return string.IsNullOrEmpty(text) ? ButtonPeer?.GetHelpText() ?? string.Empty : text;
        }

        protected override bool IsKeyboardFocusableCore() =>
            Button is { } button ? button.Focusable && button.IsEnabled : base.IsKeyboardFocusableCore();

        protected override bool HasKeyboardFocusCore() => Button?.IsKeyboardFocused ?? base.HasKeyboardFocusCore();

        protected override void SetFocusCore()
        {
            if (Button is { } button)
                button.Focus();
            else
                base.SetFocusCore();
        }

        #region IExpandCollapseProvider

        public ExpandCollapseState ExpandCollapseState => Toggle.IsPopupOpen ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed;

        public void Expand() => SetOpen(true);

        public void Collapse() => SetOpen(false);

        #endregion

        #region IInvokeProvider

        /// <summary>
        /// Invoke toggles the open state.
        /// </summary>
        void System.Windows.Automation.Provider.IInvokeProvider.Invoke() => SetOpen(!Toggle.IsPopupOpen);

        #endregion

        private void SetOpen(bool open)
        {
            // Automation callers expect this exception when the control is disabled.
            if (!IsEnabled())
                throw new ElementNotEnabledException();

            // SetCurrentValue keeps any binding on IsPopupOpen in place.
            Toggle.SetCurrentValue(TogglePopupButton.IsPopupOpenProperty, open);
        }

        internal void RaiseExpandCollapseChanged(bool wasOpen, bool isOpen) =>
            RaisePropertyChangedEvent(
                ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty,
                wasOpen ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed,
                isOpen ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed);
    }
}
