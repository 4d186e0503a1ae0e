/*
 * Adapts the events of one WPF Border into Rx observable sequences, so callers can compose input,
 * focus, drag, layout and lifetime notifications with LINQ operators instead of writing handlers.
 * The constructor stores the Border. Each property getter builds a new cold observable that adds a
 * handler to that Border when subscribed and removes exactly that handler when the subscription is
 * disposed. Nothing is attached until someone subscribes, and the sender argument is dropped so
 * only the event args flow. No sequence ever completes or errors by itself, so each subscription
 * must be disposed to release its handler.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Data;
using System.Windows.Input;

namespace System.Windows.Controls;

/// <summary>
/// Holds no state besides the wrapped element. The same Border can serve many subscriptions at
/// once, because each subscription attaches its own handler delegate and two subscribers to one
/// property get two independent handlers.
/// </summary>
internal class RxBorderEvents
{
    /// <summary>
    /// The only element any sequence subscribes to. It is read both at subscribe time and at
    /// dispose time, so the Border stays referenced for as long as this wrapper lives.
    /// </summary>
    private readonly Border _data;
    /// <summary>
    /// Accepts the Border without a null check. Observable.Create defers its lambda, so a null here
    /// only surfaces as a NullReferenceException when a sequence is first subscribed, not when the
    /// wrapper is built.
    /// </summary>
    public RxBorderEvents(Border data)
        => this._data = data;

    /// <summary>
    /// Every property below follows this pattern. The getter returns a new Observable.Create on
    /// each access, and its lambda runs once per Subscribe. The local Handler closes over that
    /// subscription's observer, so the -= inside Disposable.Create removes only this subscription's
    /// delegate and leaves other subscribers attached, and Disposable.Create runs that removal at
    /// most once. OnNext runs synchronously on the thread raising the event, so the observer can
    /// still set e.Handled or e.Effects before routing continues.
    /// </summary>
    public IObservable<DragEventArgs> DragEnter => Observable.Create<DragEventArgs>(obs => { void Handler(object sender, DragEventArgs e) => obs.OnNext(e); _data.DragEnter += Handler; return Disposable.Create(() => _data.DragEnter -= Handler); });
    /// <summary>
    /// Drag target events are raised only when AllowDrop is true on the Border or on the descendant
    /// under the pointer. They bubble, so a drag crossing from one child to another can produce
    /// leave and enter pairs here even while the pointer stays inside the Border.
    /// </summary>
    public IObservable<DragEventArgs> DragLeave => Observable.Create<DragEventArgs>(obs => { void Handler(object sender, DragEventArgs e) => obs.OnNext(e); _data.DragLeave += Handler; return Disposable.Create(() => _data.DragLeave -= Handler); });
    /// <summary>
    /// Raised repeatedly while the pointer moves over the target, and the drag system reads
    /// e.Effects after the handler returns. An observer that throttles or samples must therefore
    /// still set e.Effects inside OnNext, because an operator that delays delivery runs after the
    /// args have already been read.
    /// </summary>
    public IObservable<DragEventArgs> DragOver => Observable.Create<DragEventArgs>(obs => { void Handler(object sender, DragEventArgs e) => obs.OnNext(e); _data.DragOver += Handler; return Disposable.Create(() => _data.DragOver -= Handler); });
    /// <summary>
    /// e.Handled and e.Effects are read when the handler returns. Any observer that reports the
    /// drop result must set them in the synchronous OnNext, not after a scheduler hop such as
    /// ObserveOn.
    /// </summary>
    public IObservable<DragEventArgs> Drop => Observable.Create<DragEventArgs>(obs => { void Handler(object sender, DragEventArgs e) => obs.OnNext(e); _data.Drop += Handler; return Disposable.Create(() => _data.Drop -= Handler); });
    /// <summary>
    /// This property and the Is...Changed properties below wrap plain CLR events driven by
    /// dependency property changes, not routed events, so they never bubble up from children.
    /// e.OldValue and e.NewValue arrive as boxed objects and need a cast such as (bool)e.NewValue.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e); _data.FocusableChanged += Handler; return Disposable.Create(() => _data.FocusableChanged -= Handler); });
    /// <summary>
    /// Raised on the drag source, not the drop target, while a DoDragDrop started from this Border
    /// or one of its descendants is running. To keep a custom cursor, set e.UseDefaultCursors to
    /// false and e.Handled inside OnNext.
    /// </summary>
    public IObservable<GiveFeedbackEventArgs> GiveFeedback => Observable.Create<GiveFeedbackEventArgs>(obs => { void Handler(object sender, GiveFeedbackEventArgs e) => obs.OnNext(e); _data.GiveFeedback += Handler; return Disposable.Create(() => _data.GiveFeedback -= Handler); });
    /// <summary>
    /// Bubbling logical-focus event, so it also fires here when any descendant gains focus. Handler
    /// discards the sender, so e.OriginalSource is how an observer tells which element received
    /// focus.
    /// </summary>
    public IObservable<RoutedEventArgs> GotFocus => Observable.Create<RoutedEventArgs>(obs => { void Handler(object sender, RoutedEventArgs e) => obs.OnNext(e); _data.GotFocus += Handler; return Disposable.Create(() => _data.GotFocus -= Handler); });
    /// <summary>
    /// Keyboard focus is tracked separately from logical focus. e.OldFocus and e.NewFocus name both
    /// ends of the move, and like GotFocus this event bubbles up from a focused descendant.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> GotKeyboardFocus => Observable.Create<KeyboardFocusChangedEventArgs>(obs => { void Handler(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e); _data.GotKeyboardFocus += Handler; return Disposable.Create(() => _data.GotKeyboardFocus -= Handler); });
    /// <summary>
    /// Capture events bubble, so capture taken by a child element also appears here. Compare
    /// e.OriginalSource with the Border to tell the two cases apart.
    /// </summary>
    public IObservable<MouseEventArgs> GotMouseCapture => Observable.Create<MouseEventArgs>(obs => { void Handler(object sender, MouseEventArgs e) => obs.OnNext(e); _data.GotMouseCapture += Handler; return Disposable.Create(() => _data.GotMouseCapture -= Handler); });
    public IObservable<StylusEventArgs> GotStylusCapture => Observable.Create<StylusEventArgs>(obs => { void Handler(object sender, StylusEventArgs e) => obs.OnNext(e); _data.GotStylusCapture += Handler; return Disposable.Create(() => _data.GotStylusCapture -= Handler); });
    public IObservable<TouchEventArgs> GotTouchCapture => Observable.Create<TouchEventArgs>(obs => { void Handler(object sender, TouchEventArgs e) => obs.OnNext(e); _data.GotTouchCapture += Handler; return Disposable.Create(() => _data.GotTouchCapture -= Handler); });
    /// <summary>
    /// IsEnabled is inherited from the parent. This therefore fires when an ancestor is disabled,
    /// even though nothing set the Border's own property.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e); _data.IsEnabledChanged += Handler; return Disposable.Create(() => _data.IsEnabledChanged -= Handler); });
    public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e); _data.IsHitTestVisibleChanged += Handler; return Disposable.Create(() => _data.IsHitTestVisibleChanged -= Handler); });
    public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e); _data.IsKeyboardFocusedChanged += Handler; return Disposable.Create(() => _data.IsKeyboardFocusedChanged -= Handler); });
    /// <summary>
    /// Tracks whether focus sits anywhere inside the Border's subtree. Moving focus from one child
    /// to another raises nothing here, even though each child's own focused flag changes.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e); _data.IsKeyboardFocusWithinChanged += Handler; return Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= Handler); });
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e); _data.IsMouseCapturedChanged += Handler; return Disposable.Create(() => _data.IsMouseCapturedChanged -= Handler); });
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e); _data.IsMouseCaptureWithinChanged += Handler; return Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= Handler); });
    /// <summary>
    /// True only while the Border itself is the topmost element under the mouse. Moving onto a
    /// child turns it false, unlike MouseEnter and MouseLeave, which treat children as inside.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e); _data.IsMouseDirectlyOverChanged += Handler; return Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= Handler); });
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e); _data.IsStylusCapturedChanged += Handler; return Disposable.Create(() => _data.IsStylusCapturedChanged -= Handler); });
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e); _data.IsStylusCaptureWithinChanged += Handler; return Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= Handler); });
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e); _data.IsStylusDirectlyOverChanged += Handler; return Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= Handler); });
    /// <summary>
    /// IsVisible combines the Border's own Visibility with its ancestors' visibility and with being
    /// in a displayed tree. Collapsing a parent or removing the Border from the tree also raises
    /// this.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e); _data.IsVisibleChanged += Handler; return Disposable.Create(() => _data.IsVisibleChanged -= Handler); });
    /// <summary>
    /// A Border is not focusable by default, so key events usually reach it only by bubbling from a
    /// focused descendant. e.Key holds the key, and when Alt is involved the key arrives in
    /// e.SystemKey with e.Key set to System.
    /// </summary>
    public IObservable<KeyEventArgs> KeyDown => Observable.Create<KeyEventArgs>(obs => { void Handler(object sender, KeyEventArgs e) => obs.OnNext(e); _data.KeyDown += Handler; return Disposable.Create(() => _data.KeyDown -= Handler); });
    public IObservable<KeyEventArgs> KeyUp => Observable.Create<KeyEventArgs>(obs => { void Handler(object sender, KeyEventArgs e) => obs.OnNext(e); _data.KeyUp += Handler; return Disposable.Create(() => _data.KeyUp -= Handler); });
    /// <summary>
    /// A plain CLR event raised after any layout pass on the dispatcher, not only passes that
    /// touched this Border, and its EventArgs carries no data. Pair it with a size or position
    /// check, or use SizeChanged, to avoid doing work on unrelated passes.
    /// </summary>
    public IObservable<EventArgs> LayoutUpdated => Observable.Create<EventArgs>(obs => { void Handler(object sender, EventArgs e) => obs.OnNext(e); _data.LayoutUpdated += Handler; return Disposable.Create(() => _data.LayoutUpdated -= Handler); });
    public IObservable<RoutedEventArgs> LostFocus => Observable.Create<RoutedEventArgs>(obs => { void Handler(object sender, RoutedEventArgs e) => obs.OnNext(e); _data.LostFocus += Handler; return Disposable.Create(() => _data.LostFocus -= Handler); });
    public IObservable<KeyboardFocusChangedEventArgs> LostKeyboardFocus => Observable.Create<KeyboardFocusChangedEventArgs>(obs => { void Handler(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e); _data.LostKeyboardFocus += Handler; return Disposable.Create(() => _data.LostKeyboardFocus -= Handler); });
    /// <summary>
    /// Raised whenever capture ends for any reason, including another element taking it. A drag
    /// gesture built from MouseDown and MouseMove should therefore stop on this as well as on
    /// MouseUp.
    /// </summary>
    public IObservable<MouseEventArgs> LostMouseCapture => Observable.Create<MouseEventArgs>(obs => { void Handler(object sender, MouseEventArgs e) => obs.OnNext(e); _data.LostMouseCapture += Handler; return Disposable.Create(() => _data.LostMouseCapture -= Handler); });
    public IObservable<StylusEventArgs> LostStylusCapture => Observable.Create<StylusEventArgs>(obs => { void Handler(object sender, StylusEventArgs e) => obs.OnNext(e); _data.LostStylusCapture += Handler; return Disposable.Create(() => _data.LostStylusCapture -= Handler); });
    public IObservable<TouchEventArgs> LostTouchCapture => Observable.Create<TouchEventArgs>(obs => { void Handler(object sender, TouchEventArgs e) => obs.OnNext(e); _data.LostTouchCapture += Handler; return Disposable.Create(() => _data.LostTouchCapture -= Handler); });
    /// <summary>
    /// Manipulation events are raised only when IsManipulationEnabled is true on the Border or on
    /// the touched descendant. Without it, touch input arrives only through the touch sequences and
    /// the mouse sequences it is promoted to.
    /// </summary>
    public IObservable<ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback => Observable.Create<ManipulationBoundaryFeedbackEventArgs>(obs => { void Handler(object sender, ManipulationBoundaryFeedbackEventArgs e) => obs.OnNext(e); _data.ManipulationBoundaryFeedback += Handler; return Disposable.Create(() => _data.ManipulationBoundaryFeedback -= Handler); });
    public IObservable<ManipulationCompletedEventArgs> ManipulationCompleted => Observable.Create<ManipulationCompletedEventArgs>(obs => { void Handler(object sender, ManipulationCompletedEventArgs e) => obs.OnNext(e); _data.ManipulationCompleted += Handler; return Disposable.Create(() => _data.ManipulationCompleted -= Handler); });
    /// <summary>
    /// e.DeltaManipulation holds the change since the previous event, and e.CumulativeManipulation
    /// holds the total since the manipulation started. A transform should either add the deltas or
    /// apply the cumulative value, not both: for example, deltas of 5 and 3 pixels give a
    /// cumulative value of 8.
    /// </summary>
    public IObservable<ManipulationDeltaEventArgs> ManipulationDelta => Observable.Create<ManipulationDeltaEventArgs>(obs => { void Handler(object sender, ManipulationDeltaEventArgs e) => obs.OnNext(e); _data.ManipulationDelta += Handler; return Disposable.Create(() => _data.ManipulationDelta -= Handler); });
    /// <summary>
    /// The inertia settings on e are read when the handler returns. Deceleration values must be set
    /// inside OnNext for the inertia phase to use them.
    /// </summary>
    public IObservable<ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting => Observable.Create<ManipulationInertiaStartingEventArgs>(obs => { void Handler(object sender, ManipulationInertiaStartingEventArgs e) => obs.OnNext(e); _data.ManipulationInertiaStarting += Handler; return Disposable.Create(() => _data.ManipulationInertiaStarting -= Handler); });
    public IObservable<ManipulationStartedEventArgs> ManipulationStarted => Observable.Create<ManipulationStartedEventArgs>(obs => { void Handler(object sender, ManipulationStartedEventArgs e) => obs.OnNext(e); _data.ManipulationStarted += Handler; return Disposable.Create(() => _data.ManipulationStarted -= Handler); });
    public IObservable<ManipulationStartingEventArgs> ManipulationStarting => Observable.Create<ManipulationStartingEventArgs>(obs => { void Handler(object sender, ManipulationStartingEventArgs e) => obs.OnNext(e); _data.ManipulationStarting += Handler; return Disposable.Create(() => _data.ManipulationStarting -= Handler); });
    /// <summary>
    /// Bubbling handlers added with += skip events a descendant has already marked handled. A
    /// Button inside the Border that handles its click therefore hides MouseDown and
    /// MouseLeftButtonDown from these sequences, while the Preview versions still arrive.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseDown => Observable.Create<MouseButtonEventArgs>(obs => { void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e); _data.MouseDown += Handler; return Disposable.Create(() => _data.MouseDown -= Handler); });
    /// <summary>
    /// MouseEnter and MouseLeave are raised directly on this Border and count its children's area
    /// as inside. Moving from the Border onto one of its children raises neither.
    /// </summary>
    public IObservable<MouseEventArgs> MouseEnter => Observable.Create<MouseEventArgs>(obs => { void Handler(object sender, MouseEventArgs e) => obs.OnNext(e); _data.MouseEnter += Handler; return Disposable.Create(() => _data.MouseEnter -= Handler); });
    public IObservable<MouseEventArgs> MouseLeave => Observable.Create<MouseEventArgs>(obs => { void Handler(object sender, MouseEventArgs e) => obs.OnNext(e); _data.MouseLeave += Handler; return Disposable.Create(() => _data.MouseLeave -= Handler); });
    /// <summary>
    /// e.ClickCount separates single presses from repeated ones: the second press within the system
    /// double-click time reports 2. A double-click filter can therefore be Where(e =&gt;
    /// e.ClickCount == 2).
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseLeftButtonDown => Observable.Create<MouseButtonEventArgs>(obs => { void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e); _data.MouseLeftButtonDown += Handler; return Disposable.Create(() => _data.MouseLeftButtonDown -= Handler); });
    public IObservable<MouseButtonEventArgs> MouseLeftButtonUp => Observable.Create<MouseButtonEventArgs>(obs => { void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e); _data.MouseLeftButtonUp += Handler; return Disposable.Create(() => _data.MouseLeftButtonUp -= Handler); });
    /// <summary>
    /// A Border with a null Background is hit only where its border stroke or a child is drawn, so
    /// mouse sequences stay silent over an empty interior. A Transparent background makes the whole
    /// rectangle hittable. Handler drops the sender, so e.GetPosition needs the Border passed in by
    /// the caller.
    /// </summary>
    public IObservable<MouseEventArgs> MouseMove => Observable.Create<MouseEventArgs>(obs => { void Handler(object sender, MouseEventArgs e) => obs.OnNext(e); _data.MouseMove += Handler; return Disposable.Create(() => _data.MouseMove -= Handler); });
    public IObservable<MouseButtonEventArgs> MouseRightButtonDown => Observable.Create<MouseButtonEventArgs>(obs => { void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e); _data.MouseRightButtonDown += Handler; return Disposable.Create(() => _data.MouseRightButtonDown -= Handler); });
    public IObservable<MouseButtonEventArgs> MouseRightButtonUp => Observable.Create<MouseButtonEventArgs>(obs => { void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e); _data.MouseRightButtonUp += Handler; return Disposable.Create(() => _data.MouseRightButtonUp -= Handler); });
    public IObservable<MouseButtonEventArgs> MouseUp => Observable.Create<MouseButtonEventArgs>(obs => { void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e); _data.MouseUp += Handler; return Disposable.Create(() => _data.MouseUp -= Handler); });
    /// <summary>
    /// e.Delta is signed, positive when the wheel turns away from the user, and one standard notch
    /// is 120. Dividing by 120 gives notches, though high-resolution wheels send smaller steps.
    /// </summary>
    public IObservable<MouseWheelEventArgs> MouseWheel => Observable.Create<MouseWheelEventArgs>(obs => { void Handler(object sender, MouseWheelEventArgs e) => obs.OnNext(e); _data.MouseWheel += Handler; return Disposable.Create(() => _data.MouseWheel -= Handler); });
    /// <summary>
    /// Preview properties wrap tunneling events, which reach the Border before its descendants see
    /// the matching bubbling event. Setting e.Handled inside OnNext makes the paired bubbling event
    /// arrive already handled, so ordinary handlers below the Border and on it skip it.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDragEnter => Observable.Create<DragEventArgs>(obs => { void Handler(object sender, DragEventArgs e) => obs.OnNext(e); _data.PreviewDragEnter += Handler; return Disposable.Create(() => _data.PreviewDragEnter -= Handler); });
    public IObservable<DragEventArgs> PreviewDragLeave => Observable.Create<DragEventArgs>(obs => { void Handler(object sender, DragEventArgs e) => obs.OnNext(e); _data.PreviewDragLeave += Handler; return Disposable.Create(() => _data.PreviewDragLeave -= Handler); });
    public IObservable<DragEventArgs> PreviewDragOver => Observable.Create<DragEventArgs>(obs => { void Handler(object sender, DragEventArgs e) => obs.OnNext(e); _data.PreviewDragOver += Handler; return Disposable.Create(() => _data.PreviewDragOver -= Handler); });
    public IObservable<DragEventArgs> PreviewDrop => Observable.Create<DragEventArgs>(obs => { void Handler(object sender, DragEventArgs e) => obs.OnNext(e); _data.PreviewDrop += Handler; return Disposable.Create(() => _data.PreviewDrop -= Handler); });
    public IObservable<GiveFeedbackEventArgs> PreviewGiveFeedback => Observable.Create<GiveFeedbackEventArgs>(obs => { void Handler(object sender, GiveFeedbackEventArgs e) => obs.OnNext(e); _data.PreviewGiveFeedback += Handler; return Disposable.Create(() => _data.PreviewGiveFeedback -= Handler); });
    /// <summary>
    /// Marking e.Handled in the synchronous OnNext cancels the focus change. An observer here can
    /// refuse to let keyboard focus move into the Border's subtree.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus => Observable.Create<KeyboardFocusChangedEventArgs>(obs => { void Handler(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e); _data.PreviewGotKeyboardFocus += Handler; return Disposable.Create(() => _data.PreviewGotKeyboardFocus -= Handler); });
    /// <summary>
    /// Arrives before a focused descendant such as a TextBox processes the key. Use it for keys a
    /// child would otherwise consume, such as arrow keys or Enter.
    /// </summary>
    public IObservable<KeyEventArgs> PreviewKeyDown => Observable.Create<KeyEventArgs>(obs => { void Handler(object sender, KeyEventArgs e) => obs.OnNext(e); _data.PreviewKeyDown += Handler; return Disposable.Create(() => _data.PreviewKeyDown -= Handler); });
    public IObservable<KeyEventArgs> PreviewKeyUp => Observable.Create<KeyEventArgs>(obs => { void Handler(object sender, KeyEventArgs e) => obs.OnNext(e); _data.PreviewKeyUp += Handler; return Disposable.Create(() => _data.PreviewKeyUp -= Handler); });
    public IObservable<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus => Observable.Create<KeyboardFocusChangedEventArgs>(obs => { void Handler(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e); _data.PreviewLostKeyboardFocus += Handler; return Disposable.Create(() => _data.PreviewLostKeyboardFocus -= Handler); });
    /// <summary>
    /// Tunnels before any descendant can handle the press, so it still arrives when a child button
    /// hides MouseDown. e.ChangedButton tells which button was pressed.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseDown => Observable.Create<MouseButtonEventArgs>(obs => { void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e); _data.PreviewMouseDown += Handler; return Disposable.Create(() => _data.PreviewMouseDown -= Handler); });
    public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown => Observable.Create<MouseButtonEventArgs>(obs => { void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e); _data.PreviewMouseLeftButtonDown += Handler; return Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= Handler); });
    public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp => Observable.Create<MouseButtonEventArgs>(obs => { void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e); _data.PreviewMouseLeftButtonUp += Handler; return Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= Handler); });
    public IObservable<MouseEventArgs> PreviewMouseMove => Observable.Create<MouseEventArgs>(obs => { void Handler(object sender, MouseEventArgs e) => obs.OnNext(e); _data.PreviewMouseMove += Handler; return Disposable.Create(() => _data.PreviewMouseMove -= Handler); });
    public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonDown => Observable.Create<MouseButtonEventArgs>(obs => { void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e); _data.PreviewMouseRightButtonDown += Handler; return Disposable.Create(() => _data.PreviewMouseRightButtonDown -= Handler); });
    public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonUp => Observable.Create<MouseButtonEventArgs>(obs => { void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e); _data.PreviewMouseRightButtonUp += Handler; return Disposable.Create(() => _data.PreviewMouseRightButtonUp -= Handler); });
    public IObservable<MouseButtonEventArgs> PreviewMouseUp => Observable.Create<MouseButtonEventArgs>(obs => { void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e); _data.PreviewMouseUp += Handler; return Disposable.Create(() => _data.PreviewMouseUp -= Handler); });
    public IObservable<MouseWheelEventArgs> PreviewMouseWheel => Observable.Create<MouseWheelEventArgs>(obs => { void Handler(object sender, MouseWheelEventArgs e) => obs.OnNext(e); _data.PreviewMouseWheel += Handler; return Disposable.Create(() => _data.PreviewMouseWheel -= Handler); });
    /// <summary>
    /// e.Action is read back when the handler returns to decide whether to continue, drop or cancel
    /// the drag. It must be set in OnNext, for example to DragAction.Cancel when e.EscapePressed is
    /// true.
    /// </summary>
    public IObservable<QueryContinueDragEventArgs> PreviewQueryContinueDrag => Observable.Create<QueryContinueDragEventArgs>(obs => { void Handler(object sender, QueryContinueDragEventArgs e) => obs.OnNext(e); _data.PreviewQueryContinueDrag += Handler; return Disposable.Create(() => _data.PreviewQueryContinueDrag -= Handler); });
    /// <summary>
    /// Stylus sequences report pen and touch digitizer input. Unhandled stylus input is later
    /// promoted to the mouse sequences, so a pipeline that merges both can see one tap twice unless
    /// it skips mouse args whose StylusDevice is not null.
    /// </summary>
    public IObservable<StylusButtonEventArgs> PreviewStylusButtonDown => Observable.Create<StylusButtonEventArgs>(obs => { void Handler(object sender, StylusButtonEventArgs e) => obs.OnNext(e); _data.PreviewStylusButtonDown += Handler; return Disposable.Create(() => _data.PreviewStylusButtonDown -= Handler); });
    public IObservable<StylusButtonEventArgs> PreviewStylusButtonUp => Observable.Create<StylusButtonEventArgs>(obs => { void Handler(object sender, StylusButtonEventArgs e) => obs.OnNext(e); _data.PreviewStylusButtonUp += Handler; return Disposable.Create(() => _data.PreviewStylusButtonUp -= Handler); });
    public IObservable<StylusDownEventArgs> PreviewStylusDown => Observable.Create<StylusDownEventArgs>(obs => { void Handler(object sender, StylusDownEventArgs e) => obs.OnNext(e); _data.PreviewStylusDown += Handler; return Disposable.Create(() => _data.PreviewStylusDown -= Handler); });
    public IObservable<StylusEventArgs> PreviewStylusInAirMove => Observable.Create<StylusEventArgs>(obs => { void Handler(object sender, StylusEventArgs e) => obs.OnNext(e); _data.PreviewStylusInAirMove += Handler; return Disposable.Create(() => _data.PreviewStylusInAirMove -= Handler); });
    public IObservable<StylusEventArgs> PreviewStylusInRange => Observable.Create<StylusEventArgs>(obs => { void Handler(object sender, StylusEventArgs e) => obs.OnNext(e); _data.PreviewStylusInRange += Handler; return Disposable.Create(() => _data.PreviewStylusInRange -= Handler); });
    public IObservable<StylusEventArgs> PreviewStylusMove => Observable.Create<StylusEventArgs>(obs => { void Handler(object sender, StylusEventArgs e) => obs.OnNext(e); _data.PreviewStylusMove += Handler; return Disposable.Create(() => _data.PreviewStylusMove -= Handler); });
    public IObservable<StylusEventArgs> PreviewStylusOutOfRange => Observable.Create<StylusEventArgs>(obs => { void Handler(object sender, StylusEventArgs e) => obs.OnNext(e); _data.PreviewStylusOutOfRange += Handler; return Disposable.Create(() => _data.PreviewStylusOutOfRange -= Handler); });
    /// <summary>
    /// e.SystemGesture names the recognised gesture, such as Tap or Drag. It arrives in addition to
    /// the raw down and move notifications for the same contact.
    /// </summary>
    public IObservable<StylusSystemGestureEventArgs> PreviewStylusSystemGesture => Observable.Create<StylusSystemGestureEventArgs>(obs => { void Handler(object sender, StylusSystemGestureEventArgs e) => obs.OnNext(e); _data.PreviewStylusSystemGesture += Handler; return Disposable.Create(() => _data.PreviewStylusSystemGesture -= Handler); });
    public IObservable<StylusEventArgs> PreviewStylusUp => Observable.Create<StylusEventArgs>(obs => { void Handler(object sender, StylusEventArgs e) => obs.OnNext(e); _data.PreviewStylusUp += Handler; return Disposable.Create(() => _data.PreviewStylusUp -= Handler); });
    /// <summary>
    /// Carries composed text in e.Text rather than keys, so the text reflects keyboard layout and
    /// input method. Marking it handled here stops a descendant TextBox from inserting the text,
    /// which makes this the place to filter characters.
    /// </summary>
    public IObservable<TextCompositionEventArgs> PreviewTextInput => Observable.Create<TextCompositionEventArgs>(obs => { void Handler(object sender, TextCompositionEventArgs e) => obs.OnNext(e); _data.PreviewTextInput += Handler; return Disposable.Create(() => _data.PreviewTextInput -= Handler); });
    /// <summary>
    /// Touch sequences report each contact separately through e.TouchDevice, so two fingers produce
    /// interleaved notifications. Group by e.TouchDevice.Id to follow one finger.
    /// </summary>
    public IObservable<TouchEventArgs> PreviewTouchDown => Observable.Create<TouchEventArgs>(obs => { void Handler(object sender, TouchEventArgs e) => obs.OnNext(e); _data.PreviewTouchDown += Handler; return Disposable.Create(() => _data.PreviewTouchDown -= Handler); });
    public IObservable<TouchEventArgs> PreviewTouchMove => Observable.Create<TouchEventArgs>(obs => { void Handler(object sender, TouchEventArgs e) => obs.OnNext(e); _data.PreviewTouchMove += Handler; return Disposable.Create(() => _data.PreviewTouchMove -= Handler); });
    public IObservable<TouchEventArgs> PreviewTouchUp => Observable.Create<TouchEventArgs>(obs => { void Handler(object sender, TouchEventArgs e) => obs.OnNext(e); _data.PreviewTouchUp += Handler; return Disposable.Create(() => _data.PreviewTouchUp -= Handler); });
    /// <summary>
    /// Bubbling counterpart of PreviewQueryContinueDrag. It is skipped when a Preview observer or a
    /// descendant has already marked the args handled.
    /// </summary>
    public IObservable<QueryContinueDragEventArgs> QueryContinueDrag => Observable.Create<QueryContinueDragEventArgs>(obs => { void Handler(object sender, QueryContinueDragEventArgs e) => obs.OnNext(e); _data.QueryContinueDrag += Handler; return Disposable.Create(() => _data.QueryContinueDrag -= Handler); });
    /// <summary>
    /// The cursor shown over the Border comes from e.Cursor once the args are marked handled. Both
    /// values must be set inside OnNext.
    /// </summary>
    public IObservable<QueryCursorEventArgs> QueryCursor => Observable.Create<QueryCursorEventArgs>(obs => { void Handler(object sender, QueryCursorEventArgs e) => obs.OnNext(e); _data.QueryCursor += Handler; return Disposable.Create(() => _data.QueryCursor -= Handler); });
    public IObservable<StylusButtonEventArgs> StylusButtonDown => Observable.Create<StylusButtonEventArgs>(obs => { void Handler(object sender, StylusButtonEventArgs e) => obs.OnNext(e); _data.StylusButtonDown += Handler; return Disposable.Create(() => _data.StylusButtonDown -= Handler); });
    public IObservable<StylusButtonEventArgs> StylusButtonUp => Observable.Create<StylusButtonEventArgs>(obs => { void Handler(object sender, StylusButtonEventArgs e) => obs.OnNext(e); _data.StylusButtonUp += Handler; return Disposable.Create(() => _data.StylusButtonUp -= Handler); });
    public IObservable<StylusDownEventArgs> StylusDown => Observable.Create<StylusDownEventArgs>(obs => { void Handler(object sender, StylusDownEventArgs e) => obs.OnNext(e); _data.StylusDown += Handler; return Disposable.Create(() => _data.StylusDown -= Handler); });
    /// <summary>
    /// StylusEnter and StylusLeave are raised directly on this Border, mirroring MouseEnter and
    /// MouseLeave for the pen.
    /// </summary>
    public IObservable<StylusEventArgs> StylusEnter => Observable.Create<StylusEventArgs>(obs => { void Handler(object sender, StylusEventArgs e) => obs.OnNext(e); _data.StylusEnter += Handler; return Disposable.Create(() => _data.StylusEnter -= Handler); });
    public IObservable<StylusEventArgs> StylusInAirMove => Observable.Create<StylusEventArgs>(obs => { void Handler(object sender, StylusEventArgs e) => obs.OnNext(e); _data.StylusInAirMove += Handler; return Disposable.Create(() => _data.StylusInAirMove -= Handler); });
    public IObservable<StylusEventArgs> StylusInRange => Observable.Create<StylusEventArgs>(obs => { void Handler(object sender, StylusEventArgs e) => obs.OnNext(e); _data.StylusInRange += Handler; return Disposable.Create(() => _data.StylusInRange -= Handler); });
    public IObservable<StylusEventArgs> StylusLeave => Observable.Create<StylusEventArgs>(obs => { void Handler(object sender, StylusEventArgs e) => obs.OnNext(e); _data.StylusLeave += Handler; return Disposable.Create(() => _data.StylusLeave -= Handler); });
    public IObservable<StylusEventArgs> StylusMove => Observable.Create<StylusEventArgs>(obs => { void Handler(object sender, StylusEventArgs e) => obs.OnNext(e); _data.StylusMove += Handler; return Disposable.Create(() => _data.StylusMove -= Handler); });
    public IObservable<StylusEventArgs> StylusOutOfRange => Observable.Create<StylusEventArgs>(obs => { void Handler(object sender, StylusEventArgs e) => obs.OnNext(e); _data.StylusOutOfRange += Handler; return Disposable.Create(() => _data.StylusOutOfRange -= Handler); });
    public IObservable<StylusSystemGestureEventArgs> StylusSystemGesture => Observable.Create<StylusSystemGestureEventArgs>(obs => { void Handler(object sender, StylusSystemGestureEventArgs e) => obs.OnNext(e); _data.StylusSystemGesture += Handler; return Disposable.Create(() => _data.StylusSystemGesture -= Handler); });
    public IObservable<StylusEventArgs> StylusUp => Observable.Create<StylusEventArgs>(obs => { void Handler(object sender, StylusEventArgs e) => obs.OnNext(e); _data.StylusUp += Handler; return Disposable.Create(() => _data.StylusUp -= Handler); });
    /// <summary>
    /// Editing controls such as TextBox usually handle text input themselves. This bubbling form
    /// therefore often never arrives from such a descendant, while PreviewTextInput above sees the
    /// text first.
    /// </summary>
    public IObservable<TextCompositionEventArgs> TextInput => Observable.Create<TextCompositionEventArgs>(obs => { void Handler(object sender, TextCompositionEventArgs e) => obs.OnNext(e); _data.TextInput += Handler; return Disposable.Create(() => _data.TextInput -= Handler); });
    public IObservable<TouchEventArgs> TouchDown => Observable.Create<TouchEventArgs>(obs => { void Handler(object sender, TouchEventArgs e) => obs.OnNext(e); _data.TouchDown += Handler; return Disposable.Create(() => _data.TouchDown -= Handler); });
    public IObservable<TouchEventArgs> TouchEnter => Observable.Create<TouchEventArgs>(obs => { void Handler(object sender, TouchEventArgs e) => obs.OnNext(e); _data.TouchEnter += Handler; return Disposable.Create(() => _data.TouchEnter -= Handler); });
    public IObservable<TouchEventArgs> TouchLeave => Observable.Create<TouchEventArgs>(obs => { void Handler(object sender, TouchEventArgs e) => obs.OnNext(e); _data.TouchLeave += Handler; return Disposable.Create(() => _data.TouchLeave -= Handler); });
    public IObservable<TouchEventArgs> TouchMove => Observable.Create<TouchEventArgs>(obs => { void Handler(object sender, TouchEventArgs e) => obs.OnNext(e); _data.TouchMove += Handler; return Disposable.Create(() => _data.TouchMove -= Handler); });
    public IObservable<TouchEventArgs> TouchUp => Observable.Create<TouchEventArgs>(obs => { void Handler(object sender, TouchEventArgs e) => obs.OnNext(e); _data.TouchUp += Handler; return Disposable.Create(() => _data.TouchUp -= Handler); });
    public IObservable<ContextMenuEventArgs> ContextMenuClosing => Observable.Create<ContextMenuEventArgs>(obs => { void Handler(object sender, ContextMenuEventArgs e) => obs.OnNext(e); _data.ContextMenuClosing += Handler; return Disposable.Create(() => _data.ContextMenuClosing -= Handler); });
    /// <summary>
    /// Raised before the context menu opens, including when it is opened from the keyboard. Marking
    /// e.Handled inside OnNext stops the menu from opening.
    /// </summary>
    public IObservable<ContextMenuEventArgs> ContextMenuOpening => Observable.Create<ContextMenuEventArgs>(obs => { void Handler(object sender, ContextMenuEventArgs e) => obs.OnNext(e); _data.ContextMenuOpening += Handler; return Disposable.Create(() => _data.ContextMenuOpening -= Handler); });
    /// <summary>
    /// DataContext is inherited, so this also fires when an ancestor's DataContext changes.
    /// e.NewValue is null when the context is cleared.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> DataContextChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e); _data.DataContextChanged += Handler; return Disposable.Create(() => _data.DataContextChanged -= Handler); });
    /// <summary>
    /// Raised once, when the element finishes initialising. Observable.Create does not replay it,
    /// so a subscription made afterwards receives nothing, and IsInitialized should be checked
    /// first.
    /// </summary>
    public IObservable<EventArgs> Initialized => Observable.Create<EventArgs>(obs => { void Handler(object sender, EventArgs e) => obs.OnNext(e); _data.Initialized += Handler; return Disposable.Create(() => _data.Initialized -= Handler); });
    /// <summary>
    /// Can fire more than once as the Border is removed from a tree and added back, so one-time
    /// setup needs Take(1). A subscription made after the event has fired misses that occurrence,
    /// so check IsLoaded first.
    /// </summary>
    public IObservable<RoutedEventArgs> Loaded => Observable.Create<RoutedEventArgs>(obs => { void Handler(object sender, RoutedEventArgs e) => obs.OnNext(e); _data.Loaded += Handler; return Disposable.Create(() => _data.Loaded -= Handler); });
    public IObservable<RequestBringIntoViewEventArgs> RequestBringIntoView => Observable.Create<RequestBringIntoViewEventArgs>(obs => { void Handler(object sender, RequestBringIntoViewEventArgs e) => obs.OnNext(e); _data.RequestBringIntoView += Handler; return Disposable.Create(() => _data.RequestBringIntoView -= Handler); });
    /// <summary>
    /// e.PreviousSize and e.NewSize give both sizes, and e.WidthChanged and e.HeightChanged show
    /// which dimension moved. For example, going from 100x50 to 120x50 sets only WidthChanged.
    /// </summary>
    public IObservable<SizeChangedEventArgs> SizeChanged => Observable.Create<SizeChangedEventArgs>(obs => { void Handler(object sender, SizeChangedEventArgs e) => obs.OnNext(e); _data.SizeChanged += Handler; return Disposable.Create(() => _data.SizeChanged -= Handler); });
    /// <summary>
    /// Raised only for bindings on the Border or a descendant that set NotifyOnSourceUpdated to
    /// true. Other bindings transfer values without raising it.
    /// </summary>
    public IObservable<DataTransferEventArgs> SourceUpdated => Observable.Create<DataTransferEventArgs>(obs => { void Handler(object sender, DataTransferEventArgs e) => obs.OnNext(e); _data.SourceUpdated += Handler; return Disposable.Create(() => _data.SourceUpdated -= Handler); });
    /// <summary>
    /// Raised only for bindings that set NotifyOnTargetUpdated to true. It bubbles up from
    /// descendants like SourceUpdated.
    /// </summary>
    public IObservable<DataTransferEventArgs> TargetUpdated => Observable.Create<DataTransferEventArgs>(obs => { void Handler(object sender, DataTransferEventArgs e) => obs.OnNext(e); _data.TargetUpdated += Handler; return Disposable.Create(() => _data.TargetUpdated -= Handler); });
    public IObservable<ToolTipEventArgs> ToolTipClosing => Observable.Create<ToolTipEventArgs>(obs => { void Handler(object sender, ToolTipEventArgs e) => obs.OnNext(e); _data.ToolTipClosing += Handler; return Disposable.Create(() => _data.ToolTipClosing -= Handler); });
    /// <summary>
    /// Raised before the tooltip is shown, and marking e.Handled in OnNext keeps it hidden. It does
    /// not fire while the ToolTip property is null.
    /// </summary>
    public IObservable<ToolTipEventArgs> ToolTipOpening => Observable.Create<ToolTipEventArgs>(obs => { void Handler(object sender, ToolTipEventArgs e) => obs.OnNext(e); _data.ToolTipOpening += Handler; return Disposable.Create(() => _data.ToolTipOpening -= Handler); });
    /// <summary>
    /// No sequence in this class completes on its own, which makes this a natural trigger for
    /// disposal, as in TakeUntil(Unloaded). A Loaded can follow it, so such pipelines must be
    /// rebuilt on the next Loaded.
    /// </summary>
    public IObservable<RoutedEventArgs> Unloaded => Observable.Create<RoutedEventArgs>(obs => { void Handler(object sender, RoutedEventArgs e) => obs.OnNext(e); _data.Unloaded += Handler; return Disposable.Create(() => _data.Unloaded -= Handler); });
}
