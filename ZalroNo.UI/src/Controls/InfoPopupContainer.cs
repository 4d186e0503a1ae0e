/*
 * Provides a templated, non-focusable frame for information popups with a title, a subtitle,
 * header slots and optional pin and close buttons. The template's PART_PinButton and
 * PART_CloseButton are wired in OnApplyTemplate. Their clicks either raise PinRequested,
 * UnpinRequested or CloseRequested for an outside host, or close the Popup or TogglePopupButton
 * found among the container's ancestors. IsPinned and IsAnchored are read-only to callers:
 * IsAnchored is computed on Loaded, and IsPinned changes only through SetIsPinned. Turning
 * Pinnable or OpenPinned on registers the container once with PinnedPopupHost, and unhandled mouse
 * wheel input is redirected to an inner scrollable ScrollViewer.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ZalroNo.UI.Helpers;

namespace ZalroNo.UI.Controls
{
    public class InfoPopupContainer : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title),
            typeof(string),
            typeof(InfoPopupContainer),
            new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty SubtitleProperty = DependencyProperty.Register(
            nameof(Subtitle),
            typeof(string),
            typeof(InfoPopupContainer),
            new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty TitleSuffixContentProperty = DependencyProperty.Register(
            nameof(TitleSuffixContent),
            typeof(object),
            typeof(InfoPopupContainer),
            new PropertyMetadata(null));

        public static readonly DependencyProperty HeaderActionsProperty = DependencyProperty.Register(
            nameof(HeaderActions),
            typeof(object),
            typeof(InfoPopupContainer),
            new PropertyMetadata(null));

        /// <summary>
        /// Only a change from false to true has an effect, which is to register the container with
        /// PinnedPopupHost; setting it back to false does not undo that.
        /// </summary>
        public static readonly DependencyProperty PinnableProperty = DependencyProperty.Register(
            nameof(Pinnable),
            typeof(bool),
            typeof(InfoPopupContainer),
            new PropertyMetadata(false, OnPinnableChanged));

        /// <summary>
        /// Handled like Pinnable: a change from false to true also leads to EnsureHostAttached.
        /// </summary>
        public static readonly DependencyProperty OpenPinnedProperty = DependencyProperty.Register(
            nameof(OpenPinned),
            typeof(bool),
            typeof(InfoPopupContainer),
            new PropertyMetadata(false, OnOpenPinnedChanged));

        /// <summary>
        /// The key stays private, so only this class can change IsPinned; others read it through
        /// IsPinnedProperty.
        /// </summary>
        private static readonly DependencyPropertyKey IsPinnedPropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(IsPinned),
                typeof(bool),
                typeof(InfoPopupContainer),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsPinnedProperty = IsPinnedPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey IsAnchoredPropertyKey =
            DependencyProperty.RegisterReadOnly(
                nameof(IsAnchored),
                typeof(bool),
                typeof(InfoPopupContainer),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsAnchoredProperty = IsAnchoredPropertyKey.DependencyProperty;

        /// <summary>
        /// Points the control at its default theme style and removes the container itself from
        /// focus and tab order; elements inside its template keep their own settings.
        /// </summary>
        static InfoPopupContainer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InfoPopupContainer),
                new FrameworkPropertyMetadata(typeof(InfoPopupContainer)));
            UIElement.FocusableProperty.OverrideMetadata(typeof(InfoPopupContainer),
                new FrameworkPropertyMetadata(false));
            Control.IsTabStopProperty.OverrideMetadata(typeof(InfoPopupContainer),
                new FrameworkPropertyMetadata(false));
        }

        protected override AutomationPeer OnCreateAutomationPeer() => new InfoPopupContainerAutomationPeer(this);

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Subtitle
        {
            get => (string)GetValue(SubtitleProperty);
            set => SetValue(SubtitleProperty, value);
        }

        public object TitleSuffixContent
        {
            get => GetValue(TitleSuffixContentProperty);
            set => SetValue(TitleSuffixContentProperty, value);
        }

        public object HeaderActions
        {
            get => GetValue(HeaderActionsProperty);
            set => SetValue(HeaderActionsProperty, value);
        }

        public bool Pinnable
        {
            get => (bool)GetValue(PinnableProperty);
            set => SetValue(PinnableProperty, value);
        }

        private static void OnPinnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var container = d as InfoPopupContainer;

            if (container is { } && (bool)e.NewValue && !(bool)e.OldValue)
                container.EnsureHostAttached();
        }

        public bool OpenPinned
        {
            get => (bool)GetValue(OpenPinnedProperty);
            set => SetValue(OpenPinnedProperty, value);
        }

        private static void OnOpenPinnedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var container = d as InfoPopupContainer;

            if (container is { } && (bool)e.NewValue && !(bool)e.OldValue)
                container.EnsureHostAttached();
        }

        /// <summary>
        /// Set once and never cleared, so PinnedPopupHost.Attach runs at most once per instance,
        /// even if Pinnable and OpenPinned both turn on or are toggled repeatedly.
        /// </summary>
        private bool _hostAttached;

        private void EnsureHostAttached()
        {
            if (_hostAttached)
                return;
            _hostAttached = true;
            PinnedPopupHost.Attach(this);
        }

        public bool IsPinned
        {
            get => (bool)GetValue(IsPinnedProperty);
            private set => SetValue(IsPinnedPropertyKey, value);
        }

        public bool IsAnchored
        {
            get => (bool)GetValue(IsAnchoredProperty);
            private set => SetValue(IsAnchoredPropertyKey, value);
        }

        public InfoPopupContainer()
        {
            // Evaluated on every Loaded, so a container moved into or out of a popup gets an
            // updated IsAnchored at its next load.
            Loaded += (_, _) => IsAnchored = AnchoredHost() != null;
        }

        // Resolves the popup that hosts this container, walking logical
        // parents first and falling back to visual parents.
        private DependencyObject? AnchoredHost()
        {
            // Returns the nearest TogglePopupButton or Popup, or null once a node with no parent
            // is reached.
            for (DependencyObject? node = ParentOf(this); node != null; node = ParentOf(node))
                if (node is TogglePopupButton or Popup)
                    return node;
            return null;
        }

        /// <summary>
        /// Only Visual nodes are passed to VisualTreeHelper, so a non-visual element with no
        /// logical parent ends the walk.
        /// </summary>
        private static DependencyObject? ParentOf(DependencyObject node) =>
            LogicalTreeHelper.GetParent(node)
            ?? (node is Visual ? VisualTreeHelper.GetParent(node) : null);

        private void CloseAnchoredHost()
        {
            // With no anchoring ancestor, neither case matches and nothing is closed.
            switch (AnchoredHost())
            {
                case TogglePopupButton button:
                    button.Dismiss();
                    break;
                case Popup popup:
                    popup.IsOpen = false;
                    break;
            }
        }

        public event EventHandler? PinRequested;
        public event EventHandler? UnpinRequested;
        public event EventHandler? CloseRequested;

        internal void RaisePinRequested() => PinRequested?.Invoke(this, EventArgs.Empty);

        internal void RaiseUnpinRequested() => UnpinRequested?.Invoke(this, EventArgs.Empty);

        internal void RaiseCloseRequested() => CloseRequested?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// The only way IsPinned changes; the pin button only raises requests and relies on the
        /// host to report the new state here.
        /// </summary>
        internal void SetIsPinned(bool value) => IsPinned = value;

        private System.Windows.Controls.Primitives.ToggleButton? _pinButton;
        private Button? _closeButton;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Handlers on the previous template parts are removed first, so a new template neither
            // leaves old buttons wired nor wires the same ones twice.
            if (_pinButton is not null)
                _pinButton.Click -= OnPinClick;
            if (_closeButton is not null)
                _closeButton.Click -= OnCloseClick;

            // A missing or wrongly typed part yields null, and that button is left unwired.
            _pinButton = GetTemplateChild("PART_PinButton") as System.Windows.Controls.Primitives.ToggleButton;
            _closeButton = GetTemplateChild("PART_CloseButton") as Button;

            if (_pinButton is not null)
                _pinButton.Click += OnPinClick;

            if (_closeButton is not null)
                _closeButton.Click += OnCloseClick;
        }

        private void OnPinClick(object sender, RoutedEventArgs e)
        {
            // The request follows the current IsPinned, not the toggle button's own checked state.
            if (IsPinned) RaiseUnpinRequested();
            else RaisePinRequested();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            // A pinned container asks its host to close it; an unpinned one closes its anchoring
            // popup directly.
            if (IsPinned) RaiseCloseRequested();
            else CloseAnchoredHost();
        }

        /// <summary>
        /// Guards against re-entry while a forwarded wheel event is routed back through this
        /// control.
        /// </summary>
        private bool _isForwardingWheel;

        // A wheel that reaches this handler unhandled is forwarded once to the
        // first inner ScrollViewer that can scroll vertically.
        protected override void OnMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e.Handled || _isForwardingWheel)
                return;

            // ScrollableHeight > 0 means the content is taller than the viewport. When no such
            // viewer is found, the event stays unhandled and keeps bubbling.
            var scrollViewer = this.FindDescendants<ScrollViewer>().FirstOrDefault(sv => sv.ScrollableHeight > 0);
            if (scrollViewer is null)
                return;

            // The original event is marked handled before forwarding, so ancestors do not scroll
            // as well.
            e.Handled = true;
            _isForwardingWheel = true;
            try
            {
                // A fresh event with the same device, timestamp and delta is raised on the
                // ScrollViewer. It bubbles back up through this container, where
                // _isForwardingWheel makes this override return early.
                scrollViewer.RaiseEvent(new System.Windows.Input.MouseWheelEventArgs(
                    e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = MouseWheelEvent });
            }
            finally
            {
                _isForwardingWheel = false;
            }
        }
    }
}
