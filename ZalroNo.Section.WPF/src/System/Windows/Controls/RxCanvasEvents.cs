/*
 * Wraps the events of one WPF Canvas as Rx observables, one read-only property per event, so
 * callers can compose input, focus, drag, layout and binding notifications with LINQ operators
 * instead of writing handler methods. Each getter builds a new cold sequence with
 * Observable.Create, and nothing touches the Canvas until someone subscribes. Subscribing adds one
 * handler delegate to the matching Canvas event, and that handler forwards only the event args to
 * the observer. Disposing the subscription removes that same delegate instance, so every
 * subscription owns exactly one attachment. The sequences never call OnError or OnCompleted, so
 * they end only by disposal, and the class keeps no state besides the captured Canvas.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;

namespace System.Windows.Controls;

/// <summary>
/// The primary-constructor parameter is captured by every getter and is not checked. A null Canvas
/// is not noticed when this object is built and shows up only when a subscription tries to attach
/// its handler. Several wrappers over the same Canvas can coexist, because each subscription
/// manages only its own delegate.
/// </summary>
internal class RxCanvasEvents(Canvas data)
{
    /// <summary>
    /// The handler is held in a local so the removal inside Disposable.Create passes the very
    /// delegate that was added. Writing a new lambda in the removal would not match and would leave
    /// the original handler attached after disposal. DragEnter fires only when the Canvas has
    /// AllowDrop set and the pointer is over a hit-testable part of it.
    /// </summary>
    public IObservable<System.Windows.DragEventArgs> DragEnter { get { return Observable.Create<System.Windows.DragEventArgs>((obs) => { DragEventHandler handler = (sender, e) => obs.OnNext(e); data.DragEnter += handler; return Disposable.Create(() => data.DragEnter -= handler); }); } }

    /// <summary>
    /// The sender argument is dropped and only e reaches the observer. When the origin matters,
    /// read e.Source or e.OriginalSource, which DragEventArgs inherits from RoutedEventArgs.
    /// </summary>
    public IObservable<System.Windows.DragEventArgs> DragLeave { get { return Observable.Create<System.Windows.DragEventArgs>((obs) => { DragEventHandler handler = (sender, e) => obs.OnNext(e); data.DragLeave += handler; return Disposable.Create(() => data.DragLeave -= handler); }); } }

    /// <summary>
    /// DragOver repeats while the pointer moves over the target. The args object is passed by
    /// reference, so an observer that sets e.Effects and e.Handled inside OnNext changes the drag
    /// feedback that WPF reports back to the source.
    /// </summary>
    public IObservable<System.Windows.DragEventArgs> DragOver { get { return Observable.Create<System.Windows.DragEventArgs>((obs) => { DragEventHandler handler = (sender, e) => obs.OnNext(e); data.DragOver += handler; return Disposable.Create(() => data.DragOver -= handler); }); } }

    /// <summary>
    /// Drop needs AllowDrop on the Canvas. A Canvas with a null Background is not hit-testable in
    /// its empty areas, so drops there never reach it. e.Data holds the dragged payload.
    /// </summary>
    public IObservable<System.Windows.DragEventArgs> Drop { get { return Observable.Create<System.Windows.DragEventArgs>((obs) => { DragEventHandler handler = (sender, e) => obs.OnNext(e); data.Drop += handler; return Disposable.Create(() => data.Drop -= handler); }); } }

    /// <summary>
    /// DependencyPropertyChangedEventArgs is not routed and has no Handled flag, so every
    /// subscriber sees every change. OldValue and NewValue arrive boxed; for example, making the
    /// Canvas focusable yields OldValue false and NewValue true.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged { get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>((obs) => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); data.FocusableChanged += handler; return Disposable.Create(() => data.FocusableChanged -= handler); }); } }

    /// <summary>
    /// GiveFeedback is raised on the drag source, so it fires here only while a drag that began
    /// from this Canvas is in progress. To show a custom cursor, an observer sets
    /// e.UseDefaultCursors to false and marks e.Handled.
    /// </summary>
    public IObservable<System.Windows.GiveFeedbackEventArgs> GiveFeedback { get { return Observable.Create<System.Windows.GiveFeedbackEventArgs>((obs) => { GiveFeedbackEventHandler handler = (sender, e) => obs.OnNext(e); data.GiveFeedback += handler; return Disposable.Create(() => data.GiveFeedback -= handler); }); } }

    /// <summary>
    /// GotFocus bubbles, so it also fires when a child element gains logical focus. Compare
    /// e.OriginalSource with the Canvas to tell the two cases apart.
    /// </summary>
    public IObservable<System.Windows.RoutedEventArgs> GotFocus { get { return Observable.Create<System.Windows.RoutedEventArgs>((obs) => { RoutedEventHandler handler = (sender, e) => obs.OnNext(e); data.GotFocus += handler; return Disposable.Create(() => data.GotFocus -= handler); }); } }

    /// <summary>
    /// e.OldFocus and e.NewFocus name the elements that lost and gained keyboard focus; either can
    /// be null when focus comes from or goes to nothing.
    /// </summary>
    public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> GotKeyboardFocus { get { return Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>((obs) => { System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e); data.GotKeyboardFocus += handler; return Disposable.Create(() => data.GotKeyboardFocus -= handler); }); } }

    /// <summary>
    /// Fires when this Canvas, or an element inside it through bubbling, captures the mouse, for
    /// example after a call to Mouse.Capture.
    /// </summary>
    public IObservable<System.Windows.Input.MouseEventArgs> GotMouseCapture { get { return Observable.Create<System.Windows.Input.MouseEventArgs>((obs) => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); data.GotMouseCapture += handler; return Disposable.Create(() => data.GotMouseCapture -= handler); }); } }

    /// <summary>
    /// Same shape as mouse capture, but for a stylus device. It is raised only on systems that
    /// report stylus input.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> GotStylusCapture { get { return Observable.Create<System.Windows.Input.StylusEventArgs>((obs) => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); data.GotStylusCapture += handler; return Disposable.Create(() => data.GotStylusCapture -= handler); }); } }

    /// <summary>
    /// The touch events are declared with the generic EventHandler of TouchEventArgs, so the local
    /// delegate uses that type. The delegate type must match the event's or the += would not
    /// compile.
    /// </summary>
    public IObservable<System.Windows.Input.TouchEventArgs> GotTouchCapture { get { return Observable.Create<System.Windows.Input.TouchEventArgs>((obs) => { EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); data.GotTouchCapture += handler; return Disposable.Create(() => data.GotTouchCapture -= handler); }); } }

    /// <summary>
    /// IsEnabled is coerced by the parent, so this also fires when an ancestor is disabled or
    /// enabled, even if the Canvas's own setting never changed.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged { get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>((obs) => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); data.IsEnabledChanged += handler; return Disposable.Create(() => data.IsEnabledChanged -= handler); }); } }

    /// <summary>
    /// Fires on changes to IsHitTestVisible. While it is false the Canvas stops receiving mouse,
    /// stylus and touch events, so the input sequences above go quiet.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged { get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>((obs) => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); data.IsHitTestVisibleChanged += handler; return Disposable.Create(() => data.IsHitTestVisibleChanged -= handler); }); } }

    /// <summary>
    /// Tracks only the Canvas itself holding keyboard focus. The next sequence also covers focus on
    /// any descendant.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged { get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>((obs) => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); data.IsKeyboardFocusedChanged += handler; return Disposable.Create(() => data.IsKeyboardFocusedChanged -= handler); }); } }

    /// <summary>
    /// NewValue is true while keyboard focus sits on the Canvas or on any element inside it, so
    /// moving focus between two children produces no change here.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged { get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>((obs) => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); data.IsKeyboardFocusWithinChanged += handler; return Disposable.Create(() => data.IsKeyboardFocusWithinChanged -= handler); }); } }

    /// <summary>
    /// Fires when the Canvas itself starts or stops holding mouse capture, paired with
    /// GotMouseCapture and LostMouseCapture.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged { get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>((obs) => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); data.IsMouseCapturedChanged += handler; return Disposable.Create(() => data.IsMouseCapturedChanged -= handler); }); } }

    /// <summary>
    /// NewValue is true while capture is held by the Canvas or any descendant.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged { get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>((obs) => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); data.IsMouseCaptureWithinChanged += handler; return Disposable.Create(() => data.IsMouseCaptureWithinChanged -= handler); }); } }

    /// <summary>
    /// True only while the mouse is over this element and not over a child, so crossing into a
    /// child flips it to false even though the pointer is still inside the Canvas bounds.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged { get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>((obs) => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); data.IsMouseDirectlyOverChanged += handler; return Disposable.Create(() => data.IsMouseDirectlyOverChanged -= handler); }); } }

    /// <summary>
    /// Stylus counterpart of IsMouseCapturedChanged.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged { get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>((obs) => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); data.IsStylusCapturedChanged += handler; return Disposable.Create(() => data.IsStylusCapturedChanged -= handler); }); } }

    /// <summary>
    /// Stylus counterpart of IsMouseCaptureWithinChanged.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged { get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>((obs) => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); data.IsStylusCaptureWithinChanged += handler; return Disposable.Create(() => data.IsStylusCaptureWithinChanged -= handler); }); } }

    /// <summary>
    /// Stylus counterpart of IsMouseDirectlyOverChanged.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged { get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>((obs) => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); data.IsStylusDirectlyOverChanged += handler; return Disposable.Create(() => data.IsStylusDirectlyOverChanged -= handler); }); } }

    /// <summary>
    /// Visibility depends on ancestors and on being in a displayed tree, so this fires when a
    /// parent is collapsed or the window is shown, not only when the Canvas's own Visibility
    /// changes.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged { get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>((obs) => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); data.IsVisibleChanged += handler; return Disposable.Create(() => data.IsVisibleChanged -= handler); }); } }

    /// <summary>
    /// Key events go to the focused element and bubble, so the Canvas sees them only when it or a
    /// descendant holds keyboard focus. A Canvas is not focusable by default. For combinations with
    /// Alt, e.Key is Key.System and the real key is in e.SystemKey.
    /// </summary>
    public IObservable<System.Windows.Input.KeyEventArgs> KeyDown { get { return Observable.Create<System.Windows.Input.KeyEventArgs>((obs) => { System.Windows.Input.KeyEventHandler handler = (sender, e) => obs.OnNext(e); data.KeyDown += handler; return Disposable.Create(() => data.KeyDown -= handler); }); } }

    /// <summary>
    /// Subscribers attached with += are skipped once another handler marks the event handled, which
    /// is how plain += subscription works for routed events.
    /// </summary>
    public IObservable<System.Windows.Input.KeyEventArgs> KeyUp { get { return Observable.Create<System.Windows.Input.KeyEventArgs>((obs) => { System.Windows.Input.KeyEventHandler handler = (sender, e) => obs.OnNext(e); data.KeyUp += handler; return Disposable.Create(() => data.KeyUp -= handler); }); } }

    /// <summary>
    /// LayoutUpdated is not routed and is raised after any layout pass on the dispatcher, not just
    /// passes that touch this Canvas. It can fire very often, and its args carry no detail about
    /// what changed.
    /// </summary>
    public IObservable<EventArgs> LayoutUpdated { get { return Observable.Create<EventArgs>((obs) => { EventHandler handler = (sender, e) => obs.OnNext(e); data.LayoutUpdated += handler; return Disposable.Create(() => data.LayoutUpdated -= handler); }); } }

    /// <summary>
    /// Bubbles like GotFocus, so a child losing logical focus also appears here.
    /// </summary>
    public IObservable<System.Windows.RoutedEventArgs> LostFocus { get { return Observable.Create<System.Windows.RoutedEventArgs>((obs) => { RoutedEventHandler handler = (sender, e) => obs.OnNext(e); data.LostFocus += handler; return Disposable.Create(() => data.LostFocus -= handler); }); } }

    /// <summary>
    /// Also bubbles. e.NewFocus tells where keyboard focus went, which may be outside the Canvas.
    /// </summary>
    public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> LostKeyboardFocus { get { return Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>((obs) => { System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e); data.LostKeyboardFocus += handler; return Disposable.Create(() => data.LostKeyboardFocus -= handler); }); } }

    /// <summary>
    /// Raised when capture is released by a call or taken away by the system, for example when the
    /// window loses activation during a drag.
    /// </summary>
    public IObservable<System.Windows.Input.MouseEventArgs> LostMouseCapture { get { return Observable.Create<System.Windows.Input.MouseEventArgs>((obs) => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); data.LostMouseCapture += handler; return Disposable.Create(() => data.LostMouseCapture -= handler); }); } }

    /// <summary>
    /// Stylus counterpart of LostMouseCapture.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> LostStylusCapture { get { return Observable.Create<System.Windows.Input.StylusEventArgs>((obs) => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); data.LostStylusCapture += handler; return Disposable.Create(() => data.LostStylusCapture -= handler); }); } }

    /// <summary>
    /// Touch counterpart of LostMouseCapture, raised once per touch device whose capture ends.
    /// </summary>
    public IObservable<System.Windows.Input.TouchEventArgs> LostTouchCapture { get { return Observable.Create<System.Windows.Input.TouchEventArgs>((obs) => { EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); data.LostTouchCapture += handler; return Disposable.Create(() => data.LostTouchCapture -= handler); }); } }

    /// <summary>
    /// Manipulation events fire only when IsManipulationEnabled is true on the element. Boundary
    /// feedback lets a subscriber report how far a manipulation overshot its container through
    /// e.BoundaryFeedback.
    /// </summary>
    public IObservable<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback { get { return Observable.Create<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs>((obs) => { EventHandler<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> handler = (sender, e) => obs.OnNext(e); data.ManipulationBoundaryFeedback += handler; return Disposable.Create(() => data.ManipulationBoundaryFeedback -= handler); }); } }

    /// <summary>
    /// Raised once at the end of a manipulation, after any inertia. e.TotalManipulation holds the
    /// cumulative translation, scale and rotation.
    /// </summary>
    public IObservable<System.Windows.Input.ManipulationCompletedEventArgs> ManipulationCompleted { get { return Observable.Create<System.Windows.Input.ManipulationCompletedEventArgs>((obs) => { EventHandler<System.Windows.Input.ManipulationCompletedEventArgs> handler = (sender, e) => obs.OnNext(e); data.ManipulationCompleted += handler; return Disposable.Create(() => data.ManipulationCompleted -= handler); }); } }

    /// <summary>
    /// e.DeltaManipulation holds the change since the previous delta. For example, a Translation of
    /// (5, -3) added to an element's Canvas.Left and Canvas.Top moves it 5 units right and 3 up.
    /// </summary>
    public IObservable<System.Windows.Input.ManipulationDeltaEventArgs> ManipulationDelta { get { return Observable.Create<System.Windows.Input.ManipulationDeltaEventArgs>((obs) => { EventHandler<System.Windows.Input.ManipulationDeltaEventArgs> handler = (sender, e) => obs.OnNext(e); data.ManipulationDelta += handler; return Disposable.Create(() => data.ManipulationDelta -= handler); }); } }

    /// <summary>
    /// Raised when the fingers lift with velocity. Observers set deceleration values on
    /// e.TranslationBehavior or e.RotationBehavior here to control how the inertia phase slows
    /// down.
    /// </summary>
    public IObservable<System.Windows.Input.ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting { get { return Observable.Create<System.Windows.Input.ManipulationInertiaStartingEventArgs>((obs) => { EventHandler<System.Windows.Input.ManipulationInertiaStartingEventArgs> handler = (sender, e) => obs.OnNext(e); data.ManipulationInertiaStarting += handler; return Disposable.Create(() => data.ManipulationInertiaStarting -= handler); }); } }

    /// <summary>
    /// Raised after the manipulation processor has started, with the initial origin in
    /// e.ManipulationOrigin.
    /// </summary>
    public IObservable<System.Windows.Input.ManipulationStartedEventArgs> ManipulationStarted { get { return Observable.Create<System.Windows.Input.ManipulationStartedEventArgs>((obs) => { EventHandler<System.Windows.Input.ManipulationStartedEventArgs> handler = (sender, e) => obs.OnNext(e); data.ManipulationStarted += handler; return Disposable.Create(() => data.ManipulationStarted -= handler); }); } }

    /// <summary>
    /// The earliest manipulation event. e.ManipulationContainer and e.Mode are set here, before any
    /// deltas arrive.
    /// </summary>
    public IObservable<System.Windows.Input.ManipulationStartingEventArgs> ManipulationStarting { get { return Observable.Create<System.Windows.Input.ManipulationStartingEventArgs>((obs) => { EventHandler<System.Windows.Input.ManipulationStartingEventArgs> handler = (sender, e) => obs.OnNext(e); data.ManipulationStarting += handler; return Disposable.Create(() => data.ManipulationStarting -= handler); }); } }

    /// <summary>
    /// MouseDown covers every button. e.ChangedButton says which one, and e.ClickCount is 2 on the
    /// second press of a double-click.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseDown { get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); data.MouseDown += handler; return Disposable.Create(() => data.MouseDown -= handler); }); } }

    /// <summary>
    /// MouseEnter is a direct event raised on this element only, not bubbled up from children. It
    /// fires when the pointer enters the Canvas's hit-testable area.
    /// </summary>
    public IObservable<System.Windows.Input.MouseEventArgs> MouseEnter { get { return Observable.Create<System.Windows.Input.MouseEventArgs>((obs) => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); data.MouseEnter += handler; return Disposable.Create(() => data.MouseEnter -= handler); }); } }

    /// <summary>
    /// Direct event like MouseEnter. It fires when the pointer leaves the Canvas or its descendants
    /// entirely.
    /// </summary>
    public IObservable<System.Windows.Input.MouseEventArgs> MouseLeave { get { return Observable.Create<System.Windows.Input.MouseEventArgs>((obs) => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); data.MouseLeave += handler; return Disposable.Create(() => data.MouseLeave -= handler); }); } }

    /// <summary>
    /// Button-specific events follow MouseDown for the left button. Handling MouseDown earlier in
    /// the route can keep them from reaching += subscribers.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseLeftButtonDown { get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); data.MouseLeftButtonDown += handler; return Disposable.Create(() => data.MouseLeftButtonDown -= handler); }); } }

    /// <summary>
    /// Left-button release. When another element holds mouse capture, this goes to the capturing
    /// element instead of the Canvas.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseLeftButtonUp { get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); data.MouseLeftButtonUp += handler; return Disposable.Create(() => data.MouseLeftButtonUp -= handler); }); } }

    /// <summary>
    /// MouseMove can fire many times per second. e.GetPosition with the Canvas as argument gives
    /// coordinates in Canvas space; Rx operators such as Sample can thin the stream before costly
    /// work.
    /// </summary>
    public IObservable<System.Windows.Input.MouseEventArgs> MouseMove { get { return Observable.Create<System.Windows.Input.MouseEventArgs>((obs) => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); data.MouseMove += handler; return Disposable.Create(() => data.MouseMove -= handler); }); } }

    /// <summary>
    /// Right-button press, raised after MouseDown for that button.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseRightButtonDown { get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); data.MouseRightButtonDown += handler; return Disposable.Create(() => data.MouseRightButtonDown -= handler); }); } }

    /// <summary>
    /// Right-button release. By default it is followed by context menu handling.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseRightButtonUp { get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); data.MouseRightButtonUp += handler; return Disposable.Create(() => data.MouseRightButtonUp -= handler); }); } }

    /// <summary>
    /// Generic release for any button; e.ChangedButton identifies it.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseUp { get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); data.MouseUp += handler; return Disposable.Create(() => data.MouseUp -= handler); }); } }

    /// <summary>
    /// e.Delta is signed. Standard wheels report 120 per notch, so -240 means two notches rolled
    /// toward the user.
    /// </summary>
    public IObservable<System.Windows.Input.MouseWheelEventArgs> MouseWheel { get { return Observable.Create<System.Windows.Input.MouseWheelEventArgs>((obs) => { System.Windows.Input.MouseWheelEventHandler handler = (sender, e) => obs.OnNext(e); data.MouseWheel += handler; return Disposable.Create(() => data.MouseWheel -= handler); }); } }

    /// <summary>
    /// Preview events tunnel from the root down to the source, so the Canvas sees them before its
    /// children do. Marking e.Handled here stops the bubbling DragEnter from reaching +=
    /// subscribers, including those of this class.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDragEnter { get { return Observable.Create<System.Windows.DragEventArgs>((obs) => { DragEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewDragEnter += handler; return Disposable.Create(() => data.PreviewDragEnter -= handler); }); } }

    /// <summary>
    /// Tunneling counterpart of DragLeave, delivered before the bubbling event.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDragLeave { get { return Observable.Create<System.Windows.DragEventArgs>((obs) => { DragEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewDragLeave += handler; return Disposable.Create(() => data.PreviewDragLeave -= handler); }); } }

    /// <summary>
    /// Tunneling DragOver. Setting e.Effects here lets the Canvas decide the drop effect before
    /// children act on the drag.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDragOver { get { return Observable.Create<System.Windows.DragEventArgs>((obs) => { DragEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewDragOver += handler; return Disposable.Create(() => data.PreviewDragOver -= handler); }); } }

    /// <summary>
    /// Tunneling Drop. It runs before child drop targets, so handling it takes the drop away from
    /// them.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDrop { get { return Observable.Create<System.Windows.DragEventArgs>((obs) => { DragEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewDrop += handler; return Disposable.Create(() => data.PreviewDrop -= handler); }); } }

    /// <summary>
    /// Tunneling counterpart of GiveFeedback, raised on the drag source.
    /// </summary>
    public IObservable<System.Windows.GiveFeedbackEventArgs> PreviewGiveFeedback { get { return Observable.Create<System.Windows.GiveFeedbackEventArgs>((obs) => { GiveFeedbackEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewGiveFeedback += handler; return Disposable.Create(() => data.PreviewGiveFeedback -= handler); }); } }

    /// <summary>
    /// Marking this event handled cancels the pending keyboard focus change, which lets a
    /// subscriber veto focus moving into the Canvas subtree.
    /// </summary>
    public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus { get { return Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>((obs) => { System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewGotKeyboardFocus += handler; return Disposable.Create(() => data.PreviewGotKeyboardFocus -= handler); }); } }

    /// <summary>
    /// Sees keys before focused children such as text boxes handle them, so shortcuts that must
    /// beat child controls belong here.
    /// </summary>
    public IObservable<System.Windows.Input.KeyEventArgs> PreviewKeyDown { get { return Observable.Create<System.Windows.Input.KeyEventArgs>((obs) => { System.Windows.Input.KeyEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewKeyDown += handler; return Disposable.Create(() => data.PreviewKeyDown -= handler); }); } }

    /// <summary>
    /// Tunneling key release, seen before the focused child.
    /// </summary>
    public IObservable<System.Windows.Input.KeyEventArgs> PreviewKeyUp { get { return Observable.Create<System.Windows.Input.KeyEventArgs>((obs) => { System.Windows.Input.KeyEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewKeyUp += handler; return Disposable.Create(() => data.PreviewKeyUp -= handler); }); } }

    /// <summary>
    /// Marking this handled keeps keyboard focus where it is, blocking the move away.
    /// </summary>
    public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus { get { return Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>((obs) => { System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewLostKeyboardFocus += handler; return Disposable.Create(() => data.PreviewLostKeyboardFocus -= handler); }); } }

    /// <summary>
    /// Tunneling press for any button, seen before children.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseDown { get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewMouseDown += handler; return Disposable.Create(() => data.PreviewMouseDown -= handler); }); } }

    /// <summary>
    /// Tunneling left-button press. It is the usual place to start drags or selections on the
    /// Canvas, because children that swallow MouseDown cannot hide it.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseLeftButtonDown { get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewMouseLeftButtonDown += handler; return Disposable.Create(() => data.PreviewMouseLeftButtonDown -= handler); }); } }

    /// <summary>
    /// Tunneling left-button release.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseLeftButtonUp { get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewMouseLeftButtonUp += handler; return Disposable.Create(() => data.PreviewMouseLeftButtonUp -= handler); }); } }

    /// <summary>
    /// Tunneling move, raised as often as MouseMove.
    /// </summary>
    public IObservable<System.Windows.Input.MouseEventArgs> PreviewMouseMove { get { return Observable.Create<System.Windows.Input.MouseEventArgs>((obs) => { System.Windows.Input.MouseEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewMouseMove += handler; return Disposable.Create(() => data.PreviewMouseMove -= handler); }); } }

    /// <summary>
    /// Tunneling right-button press.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseRightButtonDown { get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewMouseRightButtonDown += handler; return Disposable.Create(() => data.PreviewMouseRightButtonDown -= handler); }); } }

    /// <summary>
    /// Tunneling right-button release.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseRightButtonUp { get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewMouseRightButtonUp += handler; return Disposable.Create(() => data.PreviewMouseRightButtonUp -= handler); }); } }

    /// <summary>
    /// Tunneling release for any button.
    /// </summary>
    public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseUp { get { return Observable.Create<System.Windows.Input.MouseButtonEventArgs>((obs) => { System.Windows.Input.MouseButtonEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewMouseUp += handler; return Disposable.Create(() => data.PreviewMouseUp -= handler); }); } }

    /// <summary>
    /// Tunneling wheel event. Marking it handled keeps a child ScrollViewer from scrolling.
    /// </summary>
    public IObservable<System.Windows.Input.MouseWheelEventArgs> PreviewMouseWheel { get { return Observable.Create<System.Windows.Input.MouseWheelEventArgs>((obs) => { System.Windows.Input.MouseWheelEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewMouseWheel += handler; return Disposable.Create(() => data.PreviewMouseWheel -= handler); }); } }

    /// <summary>
    /// Raised on the drag source. Setting e.Action to DragAction.Cancel ends the drag, for example
    /// when e.EscapePressed is true.
    /// </summary>
    public IObservable<QueryContinueDragEventArgs> PreviewQueryContinueDrag { get { return Observable.Create<System.Windows.QueryContinueDragEventArgs>((obs) => { QueryContinueDragEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewQueryContinueDrag += handler; return Disposable.Create(() => data.PreviewQueryContinueDrag -= handler); }); } }

    /// <summary>
    /// Tunneling stylus barrel-button press; e.StylusButton names the button.
    /// </summary>
    public IObservable<System.Windows.Input.StylusButtonEventArgs> PreviewStylusButtonDown { get { return Observable.Create<System.Windows.Input.StylusButtonEventArgs>((obs) => { System.Windows.Input.StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewStylusButtonDown += handler; return Disposable.Create(() => data.PreviewStylusButtonDown -= handler); }); } }

    /// <summary>
    /// Tunneling stylus barrel-button release.
    /// </summary>
    public IObservable<System.Windows.Input.StylusButtonEventArgs> PreviewStylusButtonUp { get { return Observable.Create<System.Windows.Input.StylusButtonEventArgs>((obs) => { System.Windows.Input.StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewStylusButtonUp += handler; return Disposable.Create(() => data.PreviewStylusButtonUp -= handler); }); } }

    /// <summary>
    /// Tunneling stylus contact. e.TapCount counts repeated taps.
    /// </summary>
    public IObservable<System.Windows.Input.StylusDownEventArgs> PreviewStylusDown { get { return Observable.Create<System.Windows.Input.StylusDownEventArgs>((obs) => { System.Windows.Input.StylusDownEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewStylusDown += handler; return Disposable.Create(() => data.PreviewStylusDown -= handler); }); } }

    /// <summary>
    /// Tunneling hover movement while the stylus is near but not touching the screen.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusInAirMove { get { return Observable.Create<System.Windows.Input.StylusEventArgs>((obs) => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewStylusInAirMove += handler; return Disposable.Create(() => data.PreviewStylusInAirMove -= handler); }); } }

    /// <summary>
    /// Tunneling event raised when the stylus comes into detection range.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusInRange { get { return Observable.Create<System.Windows.Input.StylusEventArgs>((obs) => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewStylusInRange += handler; return Disposable.Create(() => data.PreviewStylusInRange -= handler); }); } }

    /// <summary>
    /// Tunneling movement while the stylus is in contact.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusMove { get { return Observable.Create<System.Windows.Input.StylusEventArgs>((obs) => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewStylusMove += handler; return Disposable.Create(() => data.PreviewStylusMove -= handler); }); } }

    /// <summary>
    /// Tunneling event raised when the stylus leaves detection range.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusOutOfRange { get { return Observable.Create<System.Windows.Input.StylusEventArgs>((obs) => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewStylusOutOfRange += handler; return Disposable.Create(() => data.PreviewStylusOutOfRange -= handler); }); } }

    /// <summary>
    /// e.SystemGesture reports recognized gestures such as a tap or a drag, before children see
    /// them.
    /// </summary>
    public IObservable<System.Windows.Input.StylusSystemGestureEventArgs> PreviewStylusSystemGesture { get { return Observable.Create<System.Windows.Input.StylusSystemGestureEventArgs>((obs) => { System.Windows.Input.StylusSystemGestureEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewStylusSystemGesture += handler; return Disposable.Create(() => data.PreviewStylusSystemGesture -= handler); }); } }

    /// <summary>
    /// Tunneling event raised when the stylus lifts.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusUp { get { return Observable.Create<System.Windows.Input.StylusEventArgs>((obs) => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewStylusUp += handler; return Disposable.Create(() => data.PreviewStylusUp -= handler); }); } }

    /// <summary>
    /// e.Text holds the composed characters, for example "a" or a character finished by an input
    /// method. Unlike key events, it reflects layout and dead keys.
    /// </summary>
    public IObservable<System.Windows.Input.TextCompositionEventArgs> PreviewTextInput { get { return Observable.Create<System.Windows.Input.TextCompositionEventArgs>((obs) => { System.Windows.Input.TextCompositionEventHandler handler = (sender, e) => obs.OnNext(e); data.PreviewTextInput += handler; return Disposable.Create(() => data.PreviewTextInput -= handler); }); } }

    /// <summary>
    /// Tunneling touch contact. Each finger has its own TouchDevice, whose Id tells concurrent
    /// touches apart.
    /// </summary>
    public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchDown { get { return Observable.Create<System.Windows.Input.TouchEventArgs>((obs) => { EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); data.PreviewTouchDown += handler; return Disposable.Create(() => data.PreviewTouchDown -= handler); }); } }

    /// <summary>
    /// Tunneling touch movement, one event per moving contact.
    /// </summary>
    public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchMove { get { return Observable.Create<System.Windows.Input.TouchEventArgs>((obs) => { EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); data.PreviewTouchMove += handler; return Disposable.Create(() => data.PreviewTouchMove -= handler); }); } }

    /// <summary>
    /// Tunneling touch release.
    /// </summary>
    public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchUp { get { return Observable.Create<System.Windows.Input.TouchEventArgs>((obs) => { EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); data.PreviewTouchUp += handler; return Disposable.Create(() => data.PreviewTouchUp -= handler); }); } }

    /// <summary>
    /// Bubbling counterpart of PreviewQueryContinueDrag. e.KeyStates reports the mouse buttons and
    /// modifier keys still held.
    /// </summary>
    public IObservable<System.Windows.QueryContinueDragEventArgs> QueryContinueDrag { get { return Observable.Create<System.Windows.QueryContinueDragEventArgs>((obs) => { QueryContinueDragEventHandler handler = (sender, e) => obs.OnNext(e); data.QueryContinueDrag += handler; return Disposable.Create(() => data.QueryContinueDrag -= handler); }); } }

    /// <summary>
    /// Raised when WPF needs a cursor for the element under the mouse. Setting e.Cursor and marking
    /// the event handled overrides the Cursor property.
    /// </summary>
    public IObservable<System.Windows.Input.QueryCursorEventArgs> QueryCursor { get { return Observable.Create<System.Windows.Input.QueryCursorEventArgs>((obs) => { System.Windows.Input.QueryCursorEventHandler handler = (sender, e) => obs.OnNext(e); data.QueryCursor += handler; return Disposable.Create(() => data.QueryCursor -= handler); }); } }

    /// <summary>
    /// Bubbling stylus button press.
    /// </summary>
    public IObservable<System.Windows.Input.StylusButtonEventArgs> StylusButtonDown { get { return Observable.Create<System.Windows.Input.StylusButtonEventArgs>((obs) => { System.Windows.Input.StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e); data.StylusButtonDown += handler; return Disposable.Create(() => data.StylusButtonDown -= handler); }); } }

    /// <summary>
    /// Bubbling stylus button release.
    /// </summary>
    public IObservable<System.Windows.Input.StylusButtonEventArgs> StylusButtonUp { get { return Observable.Create<System.Windows.Input.StylusButtonEventArgs>((obs) => { System.Windows.Input.StylusButtonEventHandler handler = (sender, e) => obs.OnNext(e); data.StylusButtonUp += handler; return Disposable.Create(() => data.StylusButtonUp -= handler); }); } }

    /// <summary>
    /// Bubbling stylus contact, after PreviewStylusDown.
    /// </summary>
    public IObservable<System.Windows.Input.StylusDownEventArgs> StylusDown { get { return Observable.Create<System.Windows.Input.StylusDownEventArgs>((obs) => { System.Windows.Input.StylusDownEventHandler handler = (sender, e) => obs.OnNext(e); data.StylusDown += handler; return Disposable.Create(() => data.StylusDown -= handler); }); } }

    /// <summary>
    /// Stylus counterpart of MouseEnter.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> StylusEnter { get { return Observable.Create<System.Windows.Input.StylusEventArgs>((obs) => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); data.StylusEnter += handler; return Disposable.Create(() => data.StylusEnter -= handler); }); } }

    /// <summary>
    /// Bubbling hover movement.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> StylusInAirMove { get { return Observable.Create<System.Windows.Input.StylusEventArgs>((obs) => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); data.StylusInAirMove += handler; return Disposable.Create(() => data.StylusInAirMove -= handler); }); } }

    /// <summary>
    /// Bubbling in-range event.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> StylusInRange { get { return Observable.Create<System.Windows.Input.StylusEventArgs>((obs) => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); data.StylusInRange += handler; return Disposable.Create(() => data.StylusInRange -= handler); }); } }

    /// <summary>
    /// Stylus counterpart of MouseLeave.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> StylusLeave { get { return Observable.Create<System.Windows.Input.StylusEventArgs>((obs) => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); data.StylusLeave += handler; return Disposable.Create(() => data.StylusLeave -= handler); }); } }

    /// <summary>
    /// Bubbling contact movement.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> StylusMove { get { return Observable.Create<System.Windows.Input.StylusEventArgs>((obs) => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); data.StylusMove += handler; return Disposable.Create(() => data.StylusMove -= handler); }); } }

    /// <summary>
    /// Bubbling out-of-range event.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> StylusOutOfRange { get { return Observable.Create<System.Windows.Input.StylusEventArgs>((obs) => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); data.StylusOutOfRange += handler; return Disposable.Create(() => data.StylusOutOfRange -= handler); }); } }

    /// <summary>
    /// Bubbling system gesture, after the preview.
    /// </summary>
    public IObservable<System.Windows.Input.StylusSystemGestureEventArgs> StylusSystemGesture { get { return Observable.Create<System.Windows.Input.StylusSystemGestureEventArgs>((obs) => { System.Windows.Input.StylusSystemGestureEventHandler handler = (sender, e) => obs.OnNext(e); data.StylusSystemGesture += handler; return Disposable.Create(() => data.StylusSystemGesture -= handler); }); } }

    /// <summary>
    /// Bubbling stylus lift.
    /// </summary>
    public IObservable<System.Windows.Input.StylusEventArgs> StylusUp { get { return Observable.Create<System.Windows.Input.StylusEventArgs>((obs) => { System.Windows.Input.StylusEventHandler handler = (sender, e) => obs.OnNext(e); data.StylusUp += handler; return Disposable.Create(() => data.StylusUp -= handler); }); } }

    /// <summary>
    /// Text controls usually mark TextInput handled, so when focus is in a text box this +=
    /// subscription often sees nothing; PreviewTextInput does not have that gap.
    /// </summary>
    public IObservable<System.Windows.Input.TextCompositionEventArgs> TextInput { get { return Observable.Create<System.Windows.Input.TextCompositionEventArgs>((obs) => { System.Windows.Input.TextCompositionEventHandler handler = (sender, e) => obs.OnNext(e); data.TextInput += handler; return Disposable.Create(() => data.TextInput -= handler); }); } }

    /// <summary>
    /// Bubbling touch contact. e.GetTouchPoint with the Canvas gives its position in Canvas
    /// coordinates.
    /// </summary>
    public IObservable<System.Windows.Input.TouchEventArgs> TouchDown { get { return Observable.Create<System.Windows.Input.TouchEventArgs>((obs) => { EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); data.TouchDown += handler; return Disposable.Create(() => data.TouchDown -= handler); }); } }

    /// <summary>
    /// Touch counterpart of MouseEnter, raised per touch device.
    /// </summary>
    public IObservable<System.Windows.Input.TouchEventArgs> TouchEnter { get { return Observable.Create<System.Windows.Input.TouchEventArgs>((obs) => { EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); data.TouchEnter += handler; return Disposable.Create(() => data.TouchEnter -= handler); }); } }

    /// <summary>
    /// Touch counterpart of MouseLeave, raised per touch device.
    /// </summary>
    public IObservable<System.Windows.Input.TouchEventArgs> TouchLeave { get { return Observable.Create<System.Windows.Input.TouchEventArgs>((obs) => { EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); data.TouchLeave += handler; return Disposable.Create(() => data.TouchLeave -= handler); }); } }

    /// <summary>
    /// Bubbling touch movement, one event per moving contact.
    /// </summary>
    public IObservable<System.Windows.Input.TouchEventArgs> TouchMove { get { return Observable.Create<System.Windows.Input.TouchEventArgs>((obs) => { EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); data.TouchMove += handler; return Disposable.Create(() => data.TouchMove -= handler); }); } }

    /// <summary>
    /// Bubbling touch release. Mouse-promoted events may follow for the primary touch.
    /// </summary>
    public IObservable<System.Windows.Input.TouchEventArgs> TouchUp { get { return Observable.Create<System.Windows.Input.TouchEventArgs>((obs) => { EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) => obs.OnNext(e); data.TouchUp += handler; return Disposable.Create(() => data.TouchUp -= handler); }); } }

    /// <summary>
    /// Raised after a context menu closes; e.Source identifies which element owned it.
    /// </summary>
    public IObservable<ContextMenuEventArgs> ContextMenuClosing { get { return Observable.Create<ContextMenuEventArgs>((obs) => { ContextMenuEventHandler handler = (sender, e) => obs.OnNext(e); data.ContextMenuClosing += handler; return Disposable.Create(() => data.ContextMenuClosing -= handler); }); } }

    /// <summary>
    /// Marking this handled stops the menu from opening. e.CursorLeft and e.CursorTop are -1 when
    /// the menu was invoked from the keyboard rather than the mouse.
    /// </summary>
    public IObservable<ContextMenuEventArgs> ContextMenuOpening { get { return Observable.Create<ContextMenuEventArgs>((obs) => { ContextMenuEventHandler handler = (sender, e) => obs.OnNext(e); data.ContextMenuOpening += handler; return Disposable.Create(() => data.ContextMenuOpening -= handler); }); } }

    /// <summary>
    /// Not routed. DataContext is inherited, so this fires when an ancestor's DataContext changes
    /// too. OldValue and NewValue carry the previous and new objects.
    /// </summary>
    public IObservable<System.Windows.DependencyPropertyChangedEventArgs> DataContextChanged { get { return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>((obs) => { DependencyPropertyChangedEventHandler handler = (sender, e) => obs.OnNext(e); data.DataContextChanged += handler; return Disposable.Create(() => data.DataContextChanged -= handler); }); } }

    /// <summary>
    /// Initialized fires once, and this sequence does not replay it. A subscription made after
    /// IsInitialized is already true will never see a value.
    /// </summary>
    public IObservable<EventArgs> Initialized { get { return Observable.Create<System.EventArgs>((obs) => { EventHandler handler = (sender, e) => obs.OnNext(e); data.Initialized += handler; return Disposable.Create(() => data.Initialized -= handler); }); } }

    /// <summary>
    /// Loaded can fire again when the Canvas is removed from the tree and added back, so a
    /// subscriber that expects one value should use Take(1).
    /// </summary>
    public IObservable<System.Windows.RoutedEventArgs> Loaded { get { return Observable.Create<System.Windows.RoutedEventArgs>((obs) => { RoutedEventHandler handler = (sender, e) => obs.OnNext(e); data.Loaded += handler; return Disposable.Create(() => data.Loaded -= handler); }); } }

    /// <summary>
    /// Raised when BringIntoView is called on the Canvas or a descendant. e.TargetObject and
    /// e.TargetRect describe what to show, and marking it handled stops ancestor scroll viewers
    /// from scrolling.
    /// </summary>
    public IObservable<System.Windows.RequestBringIntoViewEventArgs> RequestBringIntoView { get { return Observable.Create<System.Windows.RequestBringIntoViewEventArgs>((obs) => { RequestBringIntoViewEventHandler handler = (sender, e) => obs.OnNext(e); data.RequestBringIntoView += handler; return Disposable.Create(() => data.RequestBringIntoView -= handler); }); } }

    /// <summary>
    /// e.PreviousSize and e.NewSize give both sizes. For example, a change from 100x50 to 150x50
    /// yields WidthChanged true and HeightChanged false.
    /// </summary>
    public IObservable<SizeChangedEventArgs> SizeChanged { get { return Observable.Create<System.Windows.SizeChangedEventArgs>((obs) => { SizeChangedEventHandler handler = (sender, e) => obs.OnNext(e); data.SizeChanged += handler; return Disposable.Create(() => data.SizeChanged -= handler); }); } }

    /// <summary>
    /// Fires only for bindings on this element or its descendants that set NotifyOnSourceUpdated to
    /// true, after the value has been pushed to the source.
    /// </summary>
    public IObservable<System.Windows.Data.DataTransferEventArgs> SourceUpdated { get { return Observable.Create<System.Windows.Data.DataTransferEventArgs>((obs) => { EventHandler<System.Windows.Data.DataTransferEventArgs> handler = (sender, e) => obs.OnNext(e); data.SourceUpdated += handler; return Disposable.Create(() => data.SourceUpdated -= handler); }); } }

    /// <summary>
    /// Fires only for bindings with NotifyOnTargetUpdated set, after the target property has been
    /// updated.
    /// </summary>
    public IObservable<System.Windows.Data.DataTransferEventArgs> TargetUpdated { get { return Observable.Create<System.Windows.Data.DataTransferEventArgs>((obs) => { EventHandler<System.Windows.Data.DataTransferEventArgs> handler = (sender, e) => obs.OnNext(e); data.TargetUpdated += handler; return Disposable.Create(() => data.TargetUpdated -= handler); }); } }

    /// <summary>
    /// Raised when a tooltip set on the Canvas closes.
    /// </summary>
    public IObservable<ToolTipEventArgs> ToolTipClosing { get { return Observable.Create<ToolTipEventArgs>((obs) => { ToolTipEventHandler handler = (sender, e) => obs.OnNext(e); data.ToolTipClosing += handler; return Disposable.Create(() => data.ToolTipClosing -= handler); }); } }

    /// <summary>
    /// Requires the ToolTip property to be set. Marking the event handled stops the tooltip from
    /// opening.
    /// </summary>
    public IObservable<ToolTipEventArgs> ToolTipOpening { get { return Observable.Create<ToolTipEventArgs>((obs) => { ToolTipEventHandler handler = (sender, e) => obs.OnNext(e); data.ToolTipOpening += handler; return Disposable.Create(() => data.ToolTipOpening -= handler); }); } }

    /// <summary>
    /// Unloaded is a natural point to dispose the subscriptions made through this class. Until they
    /// are disposed, the Canvas events keep references to the handlers.
    /// </summary>
    public IObservable<System.Windows.RoutedEventArgs> Unloaded { get { return Observable.Create<System.Windows.RoutedEventArgs>((obs) => { RoutedEventHandler handler = (sender, e) => obs.OnNext(e); data.Unloaded += handler; return Disposable.Create(() => data.Unloaded -= handler); }); } }
}
