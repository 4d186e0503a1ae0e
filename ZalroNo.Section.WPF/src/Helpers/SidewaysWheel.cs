using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Lets sideways mouse wheel movement scroll a <see cref="ScrollViewer"/>.
/// </summary>
/// <remarks>
/// WPF raises no element event for the horizontal wheel message, so a hook
/// on the window's messages scrolls the viewer that is under the pointer.
/// Holding Shift turns the vertical wheel sideways as well.
/// </remarks>
public static class SidewaysWheel
{
    /// <summary>Pixels scrolled per wheel line.</summary>
    private const double WheelLine = 16d;

    /// <summary>
    /// Whether this <see cref="ScrollViewer"/> scrolls sideways with a tilting
    /// wheel, or with the vertical wheel while Shift is held.
    /// </summary>
    public static readonly DependencyProperty ScrollsProperty =
        DependencyProperty.RegisterAttached(
            name: "Scrolls",
            propertyType: typeof(bool),
            ownerType: typeof(SidewaysWheel),
            defaultMetadata: new PropertyMetadata(false, OnScrollsChanged));

    // Holds the window's message hook so it can be released once the viewer
    // unloads; the source outlives the view that asked for it.
    private static readonly DependencyProperty TiltWatchProperty =
        DependencyProperty.RegisterAttached(
            name: "TiltWatch",
            propertyType: typeof(TiltWatch),
            ownerType: typeof(SidewaysWheel));

    public static bool GetScrolls(DependencyObject element) => (bool)element.GetValue(ScrollsProperty);

    public static void SetScrolls(DependencyObject element, bool value) => element.SetValue(ScrollsProperty, value);

    private static void OnScrollsChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
    {
        // On any other element the value is stored but has no effect.
        if (element is not ScrollViewer viewer)
        {
            return;
        }

        // Detach whatever an earlier assignment attached before considering
        // the new one, so toggling the property cannot leave two handlers
        // behind and scroll twice.
        viewer.PreviewMouseWheel -= OnWheel;
        viewer.Loaded -= OnLoaded;
        viewer.Unloaded -= OnUnloaded;
        Unwatch(viewer);

        // Any value other than true leaves the viewer detached.
        if (e.NewValue is not true)
        {
            return;
        }

        viewer.PreviewMouseWheel += OnWheel;
        viewer.Loaded += OnLoaded;
        viewer.Unloaded += OnUnloaded;

        // A viewer already loaded will not raise Loaded for this load, so the watch starts now.
        if (viewer.IsLoaded)
        {
            Watch(viewer);
        }
    }

    private static void OnLoaded(object sender, RoutedEventArgs e) => Watch((ScrollViewer)sender);

    private static void OnUnloaded(object sender, RoutedEventArgs e) => Unwatch((ScrollViewer)sender);

    private static void Watch(ScrollViewer scroller)
    {
        // Loaded can fire again where the viewer is re-attached, which would
        // otherwise leave the first hook registered against a dead source.
        Unwatch(scroller);

        // Without a window handle there is no tilt support; the Shift gesture still works through
        // PreviewMouseWheel.
        if (PresentationSource.FromVisual(scroller) is not HwndSource source)
        {
            return;
        }

        // Kept on the viewer so Unwatch removes exactly this hook.
        scroller.SetValue(TiltWatchProperty, new TiltWatch(scroller, source));
    }

    private static void Unwatch(ScrollViewer scroller)
    {
        if (scroller.GetValue(TiltWatchProperty) is not TiltWatch watch)
        {
            return;
        }

        watch.Stop();
        scroller.ClearValue(TiltWatchProperty);
    }

    private static void OnWheel(object sender, MouseWheelEventArgs e)
    {
        // Modifiers must be exactly Shift; Shift+Ctrl is ignored, and so is a wheel an inner
        // element already handled.
        if (e.Handled
            || Keyboard.Modifiers != ModifierKeys.Shift)
        {
            return;
        }

        // Negated so that wheeling up (positive delta) scrolls left, since Move treats positive as
        // rightwards.
        if (Move((ScrollViewer)sender, -e.Delta))
        {
            e.Handled = true;
        }
    }

    /// <summary>Scrolls sideways by a vertical wheel rotation of <paramref name="delta"/> units.</summary>
    /// <remarks>
    /// Shared with the genuine horizontal gesture so a tilting wheel and a
    /// shifted one read identically. The sign alone differs: a WM_MOUSEWHEEL
    /// reports towards the content while WM_MOUSEHWHEEL reports away from it.
    /// </remarks>
    private static bool Move(ScrollViewer scroller, int delta)
    {
        // False leaves the event unhandled, so the wheel keeps its usual meaning when nothing is
        // wider than the viewport.
        if (scroller.ScrollableWidth <= 0)
        {
            return false;
        }

        // With a one-line delta of 120, a delta of 120 with three lines per notch at 16 pixels
        // each moves 1 × 3 × 16 = 48 pixels.
        var rotations = delta / (double)Mouse.MouseWheelDeltaForOneLine;

        // A negative line count is the system's "one page per notch" setting.
        var offset = SystemParameters.WheelScrollLines < 0
            ? rotations * scroller.ViewportWidth
            : rotations
                * SystemParameters.WheelScrollLines
                * WheelLine;

        // Clamped so scrolling stops at either end of the content.
        scroller.ScrollToHorizontalOffset(Math.Clamp(
            scroller.HorizontalOffset + offset,
            0d,
            scroller.ScrollableWidth));

        return true;
    }

    /// <summary>
    /// A dedicated message hook, since WPF raises no element event for the
    /// horizontal wheel message.
    /// </summary>
    private sealed class TiltWatch
    {
        /// <remarks>
        /// WM_MOUSEHWHEEL, the message a genuine horizontal wheel delivers.
        /// </remarks>
        private const int HorizontalWheel = 0x020E;

        private readonly ScrollViewer _scroller;
        private readonly HwndSource _source;

        public TiltWatch(ScrollViewer scroller, HwndSource source)
        {
            _scroller = scroller;
            _source = source;
            _source.AddHook(OnMessage);
        }

        /// <summary>
        /// A new delegate from the same method on the same instance compares equal, so this removes
        /// the hook added in the constructor.
        /// </summary>
        public void Stop() => _source.RemoveHook(OnMessage);

        private IntPtr OnMessage(
                    IntPtr hwnd,
                    int message,

                    //the WHEEL_DELTA rotation count and key state
                    IntPtr wParam,

                    //the x coordinate is the loword, and y value in the hiword
                    IntPtr lParam,
                    ref bool handled)
        {
            // Every hook on the window sees the message, so pointer position decides which viewer
            // scrolls.
            if (message != HorizontalWheel || !_scroller.IsVisible || !_scroller.IsMouseOver)
            {
                return IntPtr.Zero;
            }

            // High word, signed: rotations towards the right.
            var rotations = unchecked((short)((wParam.ToInt64() >> 16) & 0xFFFF));
            // A high word of 0x0078 reads as 120, one notch right. 0xFF88 reads as -120, one notch
            // left. It is passed through as is, since Move already takes positive as rightwards.
            if (Move(_scroller, rotations))
            {
                // Handled only when the scroll actually happened;
                // Move returns false if there was no available sideways scroll
                handled = true;
            }

            // Zero is returned either way; the handled flag alone stops further processing.
            return IntPtr.Zero;
        }
    }
}
