using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ZalroNo.Desktop.Animations;
using ReactiveMarbles.ObservableEvents;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Give a <see cref="ScrollViewer"/> iOS rubber-band scroll: pulling past an end lets
/// the content ride the wheel gesture and snap back when it ends. The overscroll is a
/// single decaying displacement, so reversing direction mid-gesture carries it with the
/// content.
/// </summary>
/// <remarks>
/// <para>The displacement is applied as a <see cref="TranslateTransform"/> on the
/// scroller's content, not by scrolling past the end. That keeps the scroll offset honest
/// -- an owner can still scroll to the bottom of the content -- while the
/// <see cref="ScrollViewer"/> clips the movement it makes.</para>
/// <para>Only the vertical axis rubber-bands.</para>
/// <para>The wheel gesture is handled here rather than by the <see cref="ScrollViewer"/>,
/// which would otherwise scroll on its own fixed step.</para>
/// </remarks>
public static class RubberBandScroll
{
    /// <summary>
    /// How long the wheel must be still before the pull is read as finished. Every notch
    /// restarts this, so the gesture ends when the wheel stops.
    /// </summary>
    static readonly TimeSpan GestureEnd = TimeSpan.FromMilliseconds(100);

    /// <summary>Time for the content to ease back to rest once the wheel lets go.</summary>
    static readonly TimeSpan SpringBack = TimeSpan.FromMilliseconds(350);

    /// <summary>
    /// The distance one wheel <i>line</i> scrolls by, in device-independent pixels.
    /// </summary>
    const double ScrollLine_Px = 16;

    /// <param name="wheelSource">
    /// The element the wheel is listened on. Separate from <paramref name="scroller"/>
    /// because they are not the same element: a <see cref="ScrollViewer"/> that fits its
    /// content has no vertical range at all, so an owner could never pull it.
    /// </param>
    /// <param name="scroller">The viewer the gesture scrolls and displaces.</param>
    public static IDisposable Attach(FrameworkElement wheelSource, ScrollViewer scroller) =>
        Attach(wheelSource, scroller,
            new DispatcherGraceWindow(scroller.Dispatcher, GestureEnd,
                System.Windows.Threading.DispatcherPriority.Input));

    /// <summary>
    /// This overload takes the grace window as a parameter. The public overload builds one on the
    /// scroller's dispatcher at Input priority.
    /// </summary>
    internal static IDisposable Attach(FrameworkElement wheelSource, ScrollViewer scroller,
                                       IGraceWindow gestureEnd) =>
        new Gesture(wheelSource, scroller, gestureEnd);

    /// <summary>
    /// One attachment per Attach call. Disposing it unsubscribes from the wheel, drops any pending
    /// release and leaves the content at rest.
    /// </summary>
    sealed class Gesture : IDisposable
    {
        readonly ScrollViewer _scroller;
        readonly IGraceWindow _gestureEnd;
        readonly IDisposable _wheel;
        readonly RubberBand _band = new();

        public Gesture(FrameworkElement wheelSource, ScrollViewer scroller, IGraceWindow gestureEnd)
        {
            _scroller = scroller;
            _gestureEnd = gestureEnd;
            // PreviewMouseWheel tunnels, so this runs before the viewer's bubbling MouseWheel
            // handler. Marking the preview handled also marks the paired bubbling event handled.
            _wheel = wheelSource.Events().PreviewMouseWheel.Subscribe(OnWheel);
        }

        void OnWheel(MouseWheelEventArgs e)
        {
            // Own the gesture, so the viewer never scrolls on its own fixed step.
            e.Handled = true;

            // The wheel is already swallowed at this point. Content that is not a UIElement has no
            // RenderTransform, so such a viewer does not scroll at all.
            if (_scroller.Content is not UIElement content) return;

            var translate = TranslateOn(content);
            // Grab must read Y before the animation is removed. While the spring back runs, Y
            // returns the animated value; removing the animation drops Y to the base value of 0
            // set in Release.
            _band.Grab(translate.Y);
            // A running spring back would keep dragging the content down against
            // the wheel the owner is spinning up the other way.
            translate.BeginAnimation(TranslateTransform.YProperty, null);

            // WheelScrollLines reads the user's setting. Quoting ScrollViewer's own
            // fixed step instead would be right only at the default setting: at 1 the
            // fixed step scrolls 48 device-independent px where the setting says 16.
            var scrollStep = _band.OnWheel(OffsetDeltaFor(e.Delta),
                _scroller.VerticalOffset, _scroller.ScrollableHeight);

            _scroller.ScrollToVerticalOffset(scrollStep.ScrollTo);
            translate.Y = scrollStep.Displacement;

            // Restarted on every notch, so Release runs once, after the wheel has been still for
            // the whole window.
            _gestureEnd.Cancel();
            _gestureEnd.Start(Release);
        }

        /// <summary>
        /// A wheel line as the displacement it scrolls by, sign included.
        /// <see cref="SystemParameters.WheelScrollLines"/> is user-configurable: a
        /// negative count means page mode and <i>is</i> valid, so it must map to a page
        /// of viewport rather than to an unsigned step.
        /// </summary>
        double OffsetDeltaFor(int delta)
        {
            // A standard notch has a delta of 120, and a wheel moved up gives a positive delta. At
            // 3 lines per notch that is -120/120 * 3 * 16 = -48 px, which scrolls up. In page mode
            // with a 400 px viewport, one notch is -400 px.
            var wheelScrollLines = SystemParameters.WheelScrollLines;
            var linePx = wheelScrollLines < 0
                ? _scroller.ViewportHeight
                : wheelScrollLines * ScrollLine_Px;
            return -delta / 120.0 * linePx;
        }

        /// <summary>
        /// Let the content spring back from the displacement the band releases.
        /// </summary>
        void Release()
        {
            if (_scroller.Content is not UIElement content) return;

            var pulled = _band.Release();

            var translate = TranslateOn(content);
            // With reduced motion the duration is zero, so the content snaps straight to rest.
            var rest = AnimationHelper.IsReducedMotion ? TimeSpan.Zero : SpringBack;
            // FillBehavior.Stop returns the property to its base value when the animation ends, so
            // this 0 is where the content settles.
            translate.Y = 0;
            translate.BeginAnimation(TranslateTransform.YProperty,
                new DoubleAnimation(pulled, 0, rest)
                {
                    EasingFunction = new QuinticEase { EasingMode = EasingMode.EaseOut },
                    FillBehavior = FillBehavior.Stop
                });
        }

        /// <summary>
        /// An existing TranslateTransform is reused. Any other kind of RenderTransform on the
        /// content is replaced.
        /// </summary>
        static TranslateTransform TranslateOn(UIElement content)
        {
            if (content.RenderTransform is TranslateTransform existing) return existing;

            var transform = new TranslateTransform();
            content.RenderTransform = transform;
            return transform;
        }

        public void Dispose()
        {
            // Cancelled first so a pending Release cannot start a spring back after the reset
            // below.
            _gestureEnd.Cancel();
            _wheel.Dispose();

            // The content outlives this attachment, so leave it at rest rather than
            // translated or mid spring back.
            if (_scroller.Content is not UIElement content) return;

            // The animation must come off before Y is set, because a running animation overrides
            // the base value.
            var translate = TranslateOn(content);
            translate.BeginAnimation(TranslateTransform.YProperty, null);
            translate.Y = 0;
        }
    }
}
