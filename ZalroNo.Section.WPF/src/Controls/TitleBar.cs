using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shell;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// A custom window caption: a drag strip carrying a LEADING content, the title and icon, a TRAILING content
/// and the minimise, maximise and close buttons. Under a <see cref="WindowChrome"/> it handles the non-client
/// messages itself: the maximise button is reported as <c>HTMAXBUTTON</c> so the system snap flyout shows over
/// it, the top edge, top corners and right edge within the caption resize the window, and the chrome's caption
/// height follows the caption's own height.
/// </summary>
public sealed class TitleBar : Control
{
    #region non-client messages

    /// <summary>
    /// Win32 non-client message ids. The hook below reacts only to these and passes every other
    /// message through.
    /// </summary>
    private const int WmNcHitTest = 0x0084,
        WmNcMouseMove = 0x00A0,
        WmNcLButtonDown = 0x00A1,
        WmNcLButtonUp = 0x00A2,
        WmNcMouseLeave = 0x02A2;
    /// <summary>
    /// Win32 hit-test codes returned from WM_NCHITTEST.
    /// </summary>
    private const int HtMaxButton = 9,
        HtRight = 11,
        HtTop = 12,
        HtTopLeft = 13,
        HtTopRight = 14;

    #endregion

    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(
            nameof(Title),
            typeof(string),
            typeof(TitleBar)
        );
    public static readonly DependencyProperty IconProperty =
        DependencyProperty.Register(
            nameof(Icon),
            typeof(ImageSource),
            typeof(TitleBar)
        );
    public static readonly DependencyProperty TrailingContentProperty =
        DependencyProperty.Register(
            nameof(TrailingContent),
            typeof(object),
            typeof(TitleBar)
        );

    /// <summary>
    /// Content placed to the left of the title. Null keeps the caption to its title alone.
    /// </summary>
    public static readonly DependencyProperty LeadingContentProperty =
        DependencyProperty.Register(
            nameof(LeadingContent),
            typeof(object),
            typeof(TitleBar)
        );

    /// <summary>Per-window switches for the window buttons.</summary>
    public static readonly DependencyProperty ShowMinimizeProperty =
        DependencyProperty.Register(
            nameof(ShowMinimize),
            typeof(bool),
            typeof(TitleBar),
            new PropertyMetadata(true)
        );
    public static readonly DependencyProperty ShowMaximizeProperty =
        DependencyProperty.Register(
            nameof(ShowMaximize),
            typeof(bool),
            typeof(TitleBar),
            new PropertyMetadata(true)
        );

    /// <summary>True while the hosting window is maximised — swaps the maximise glyph for the restore one.</summary>
    private static readonly DependencyPropertyKey IsMaximizedKey =
        DependencyProperty.RegisterReadOnly(
            nameof(IsMaximized),
            typeof(bool),
            typeof(TitleBar),
            new PropertyMetadata(false)
        );
    public static readonly DependencyProperty IsMaximizedProperty = IsMaximizedKey.DependencyProperty;

    /// <summary>True while the pointer is over the maximise box.</summary>
    private static readonly DependencyPropertyKey IsMaximizeHotKey =
        DependencyProperty.RegisterReadOnly(
            nameof(IsMaximizeHot),
            typeof(bool),
            typeof(TitleBar),
            new PropertyMetadata(false)
        );
    public static readonly DependencyProperty IsMaximizeHotProperty = IsMaximizeHotKey.DependencyProperty;

    /// <summary>True while a click on the maximise box is held.</summary>
    private static readonly DependencyPropertyKey IsMaximizePressedKey =
        DependencyProperty.RegisterReadOnly(
            nameof(IsMaximizePressed),
            typeof(bool),
            typeof(TitleBar),
            new PropertyMetadata(false)
        );
    public static readonly DependencyProperty IsMaximizePressedProperty = IsMaximizePressedKey.DependencyProperty;

    /// <summary>
    /// Attach sets this and Detach clears it. The button handlers do nothing while it is null, such
    /// as before the control is loaded.
    /// </summary>
    private Window? _window;
    private HwndSource? _source;
    private Button? _maximizeButton;

    static TitleBar()
    {
        // The caption takes no focus and is no tab stop, so keyboard focus never lands on its buttons.
        FocusableProperty.OverrideMetadata(typeof(TitleBar), new FrameworkPropertyMetadata(false));
        IsTabStopProperty.OverrideMetadata(typeof(TitleBar), new FrameworkPropertyMetadata(false));
    }

    public TitleBar()
    {
        Loaded  += (_, _) => Attach();
        Unloaded += (_, _) => Detach();
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public ImageSource? Icon
    {
        get => (ImageSource?)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    /// <summary>Extra content to the right of the title.</summary>
    public object? TrailingContent
    {
        get => GetValue(TrailingContentProperty);
        set => SetValue(TrailingContentProperty, value);
    }

    /// <summary>Content to the left of the title.</summary>
    public object? LeadingContent
    {
        get => GetValue(LeadingContentProperty);
        set => SetValue(LeadingContentProperty, value);
    }

    /// <summary>The main window's caption slots, right of the title: update activity, the chat
    /// toggle, the appearance switch and the menu.</summary>
    public static readonly DependencyProperty UtilityContentProperty =
        DependencyProperty.Register(nameof(UtilityContent), typeof(object), typeof(TitleBar));
    public static readonly DependencyProperty ChatToggleContentProperty =
        DependencyProperty.Register(nameof(ChatToggleContent), typeof(object), typeof(TitleBar));
    public static readonly DependencyProperty AppearanceContentProperty =
        DependencyProperty.Register(nameof(AppearanceContent), typeof(object), typeof(TitleBar));
    public static readonly DependencyProperty MenuContentProperty =
        DependencyProperty.Register(nameof(MenuContent), typeof(object), typeof(TitleBar));

    /// <summary>The group a caption control is laid out with; controls of one group show or fold together.</summary>
    public static readonly DependencyProperty ControlLayoutGroupProperty =
        DependencyProperty.RegisterAttached("ControlLayoutGroup", typeof(string), typeof(TitleBar));

    public object? UtilityContent
    {
        get => GetValue(UtilityContentProperty);
        set => SetValue(UtilityContentProperty, value);
    }

    public object? ChatToggleContent
    {
        get => GetValue(ChatToggleContentProperty);
        set => SetValue(ChatToggleContentProperty, value);
    }

    public object? AppearanceContent
    {
        get => GetValue(AppearanceContentProperty);
        set => SetValue(AppearanceContentProperty, value);
    }

    public object? MenuContent
    {
        get => GetValue(MenuContentProperty);
        set => SetValue(MenuContentProperty, value);
    }

    public static string? GetControlLayoutGroup(DependencyObject element) => (string?)element.GetValue(ControlLayoutGroupProperty);

    public static void SetControlLayoutGroup(DependencyObject element, string? value) => element.SetValue(ControlLayoutGroupProperty, value);

    public bool ShowMinimize
    {
        get => (bool)GetValue(ShowMinimizeProperty);
        set => SetValue(ShowMinimizeProperty, value);
    }

    public bool ShowMaximize
    {
        get => (bool)GetValue(ShowMaximizeProperty);
        set => SetValue(ShowMaximizeProperty, value);
    }

    public bool IsMaximized => (bool)GetValue(IsMaximizedProperty);
    public bool IsMaximizeHot => (bool)GetValue(IsMaximizeHotProperty);
    public bool IsMaximizePressed => (bool)GetValue(IsMaximizePressedProperty);

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // A template without a given part leaves that button inert, so no part is required.
        if (GetTemplateChild("PART_MinimizeButton") is Button minimize)
            minimize.Click += (_, _) =>
            {
                if (_window is { } w) SystemCommands.MinimizeWindow(w);
            };
        if (GetTemplateChild("PART_CloseButton") is Button close)
            close.Click += (_, _) =>
            {
                if (_window is { } w) SystemCommands.CloseWindow(w);
            };
        _maximizeButton = GetTemplateChild("PART_MaximizeButton") as Button;
        if (_maximizeButton is not null)
            // A mouse click rides the WM_NCLBUTTONDOWN/UP handshake; the keyboard paths
            // toggle directly so they still work.
            _maximizeButton.Click += (_, _) => ToggleMaximize();
    }

    #region window plumbing

    private void Attach()
    {
        _window = Window.GetWindow(this);
        if (_window is null) return;
        _window.StateChanged += OnWindowStateChanged;
        // Seeds IsMaximized for a window that is already maximised when the caption loads, since
        // StateChanged fires only on later changes.
        OnWindowStateChanged(null, EventArgs.Empty);
        if (WindowChrome.GetWindowChrome(_window) is null) return;   // no custom chrome — nothing to hook
        // Re-read the caption height whenever the caption is laid out: LayoutUpdated rather than
        // SizeChanged, so a change in the caption's position within the window is caught as well.
        LayoutUpdated += SyncCaptionHeight;
        // The hook goes on the window's HWND so it sees the window's non-client messages.
        _source = PresentationSource.FromVisual(_window) as HwndSource;
        _source?.AddHook(WndProc);
    }

    private void Detach()
    {
        // Detach undoes every step of Attach, so a Loaded after a later Unloaded attaches afresh.
        if (_window is not null) _window.StateChanged -= OnWindowStateChanged;
        LayoutUpdated -= SyncCaptionHeight;
        _source?.RemoveHook(WndProc);
        _source = null;
        _window = null;
    }

    private void OnWindowStateChanged(object? sender, EventArgs e) =>
        SetValue(IsMaximizedKey, _window?.WindowState == WindowState.Maximized);

    /// <summary>
    /// Toggles from the window's current state rather than from IsMaximized, so the mouse and
    /// keyboard paths agree with the window.
    /// </summary>
    private void ToggleMaximize()
    {
        if (_window is not { } w) return;
        if (w.WindowState == WindowState.Maximized) SystemCommands.RestoreWindow(w);
        else SystemCommands.MaximizeWindow(w);
    }

    /// <summary>
    /// Keeps the chrome's caption height equal to the caption's bottom edge within the window, less the
    /// chrome's top resize border, so the drag area ends where the caption ends.
    /// </summary>
    private void SyncCaptionHeight(object? sender, EventArgs e)
    {
        if (_window is null || !IsVisible
            || WindowChrome.GetWindowChrome(_window) is not { } chrome) return;
        double bottom = TransformToAncestor(_window).Transform(new Point(0, ActualHeight)).Y;
        // Example: a caption bottom at 40 in window coordinates with a 4 px top resize border
        // gives a CaptionHeight of 36. A bottom above the border clamps to 0.
        double desired = Math.Max(0, bottom - chrome.ResizeBorderThickness.Top);
        // Setting CaptionHeight re-runs layout and raises LayoutUpdated again. The half-pixel
        // tolerance keeps sub-pixel drift from setting it on every pass.
        if (Math.Abs(chrome.CaptionHeight - desired) > 0.5) chrome.CaptionHeight = desired;
    }

    private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        switch (msg)
        {
            // Resize is tested before the maximise box, so a corner or edge that overlaps the box
            // resizes instead of showing the flyout.
            case WmNcHitTest:
                // Edges and corners resize; the maximise box is reported as HTMAXBUTTON (the snap flyout).
                // WmNcMouseMove then drives the box's hot state.
                if (ResizeEdgeAt(lParam) is var edge and not 0) { handled = true; return edge; }
                if (IsOverMaximizeButton(lParam)) { handled = true; return HtMaxButton; }
                break;
            case WmNcMouseMove:
                // For non-client mouse messages, wParam carries the hit-test code, so this is true
                // only over the box.
                SetValue(IsMaximizeHotKey, wParam == HtMaxButton);
                // Moving off the box cancels a held press. Coming back does not re-arm it, so a
                // release there does not toggle.
                if (wParam != HtMaxButton) SetValue(IsMaximizePressedKey, false);
                break;
            case WmNcMouseLeave:
                // The pointer has left the non-client area, so neither state can still hold.
                SetValue(IsMaximizeHotKey, false);
                SetValue(IsMaximizePressedKey, false);
                break;
            // Marking the press handled keeps the default window procedure from acting on it.
            case WmNcLButtonDown:
                // wParam is the hit area under the click: the box shows pressed until the WmNcLButtonUp
                // resolves the gesture.
                if (wParam == HtMaxButton) { SetValue(IsMaximizePressedKey, true); handled = true; }
                break;
            case WmNcLButtonUp:
                if (wParam == HtMaxButton)
                {
                    // The gesture resolves on mouse-up: it toggles only when the press began on the box
                    // and was not cleared since.
                    if (IsMaximizePressed) ToggleMaximize();
                    SetValue(IsMaximizePressedKey, false);
                    // Marked handled so the release is not passed on for default processing.
                    handled = true;
                }
                break;
        }
        // While handled stays false, this return value is ignored and the message goes on to
        // default processing.
        return 0;
    }

    /// <summary>
    /// The resize area under a screen point (lParam) within the caption's height: the top edge, the top corners
    /// or the right edge. 0 when the point is in none of them, or when the window is not a resizable normal window
    /// under a <see cref="WindowChrome"/>.
    /// </summary>
    private int ResizeEdgeAt(nint lParam)
    {
        if (_window is not { } w || w.WindowState != WindowState.Normal
            || w.ResizeMode is not (ResizeMode.CanResize or ResizeMode.CanResizeWithGrip)
            || WindowChrome.GetWindowChrome(w) is not { } chrome) return 0;
        Point p = w.PointFromScreen(ScreenPoint(lParam));
        Thickness b = chrome.ResizeBorderThickness;
        // With a 4 px border on an 800 px wide window: (798, 2) gives HTTOPRIGHT, (2, 2)
        // HTTOPLEFT, (400, 2) HTTOP, (798, 20) HTRIGHT, and (400, 20) gives nothing.
        bool top = p.Y < b.Top, right = p.X >= w.ActualWidth - b.Right;
        // Points above the window or below the caption's height never resize, even on the right
        // edge.
        if (p.Y < 0 || p.Y >= ActualHeight || (!top && !right)) return 0;
        return top ? (right ? HtTopRight : p.X < b.Left ? HtTopLeft : HtTop) : HtRight;
    }

    /// <summary>
    /// The coordinates are signed 16-bit values. Casting to short keeps negative positions on
    /// monitors left of or above the primary one, e.g. a low word of 0xFFF6 becomes -10.
    /// </summary>
    private static Point ScreenPoint(nint lParam) =>
        new((short)(lParam.ToInt64() & 0xFFFF), (short)(lParam.ToInt64() >> 16 & 0xFFFF));

    /// <summary>True when the screen point (lParam) sits on the maximise button itself.</summary>
    private bool IsOverMaximizeButton(nint lParam)
    {
        // A hidden or collapsed button is never reported, so its area falls through to the
        // chrome's own hit test.
        if (_maximizeButton is not { } b || !b.IsVisible) return false;
        Point p = b.PointFromScreen(ScreenPoint(lParam));
        // Bounds are half-open in the button's own coordinates, so a point on its right or bottom
        // edge is outside it.
        return p.X >= 0 && p.Y >= 0 && p.X < b.ActualWidth && p.Y < b.ActualHeight;
    }

    #endregion
}
