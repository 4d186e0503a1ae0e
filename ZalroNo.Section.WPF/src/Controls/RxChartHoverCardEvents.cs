/*
 * Turns the CLR events of one ChartHoverCard into Rx observables, so callers can compose input,
 * focus, drag, layout and lifetime notifications with LINQ operators instead of attaching handlers
 * by hand. Every property builds a fresh cold observable with Observable.Create. Nothing touches
 * the control until Subscribe is called. At that point a new handler is attached, and disposing
 * the returned subscription removes that same handler. Only the event arguments are forwarded; the
 * sender is dropped. The streams only ever call OnNext, so none of them ends by itself, and a
 * subscription that is never disposed keeps its observer reachable for as long as the control is.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Holds no state beyond the wrapped control, so one instance can be shared and its properties read
/// any number of times. Each read returns a new observable. Two subscriptions attach two handlers
/// and each receives every event, whether they are made to one observable or to two reads of the
/// same property.
/// </summary>
internal class RxChartHoverCardEvents
{
    /// <summary>
    /// The control whose events are wrapped. It is read inside each subscribe callback, not when a
    /// property is read, so a null passed to the constructor only surfaces as a
    /// NullReferenceException at the first Subscribe.
    /// </summary>
    private readonly ChartHoverCard _data;

    /// <summary>
    /// Stores the control without checking or touching it. No handler is attached here, so
    /// constructing the wrapper has no effect on the control until something subscribes.
    /// </summary>
    public RxChartHoverCardEvents(ChartHoverCard data)
    {
        _data = data;
    }

    /// <summary>
    /// Raised when a drag enters the card. Because OnNext runs inside the event handler, a
    /// subscriber can still set e.Effects or e.Handled, and WPF sees the change when the handler
    /// returns.
    /// </summary>
    public IObservable<DragEventArgs> DragEnter =>
        Observable.Create<DragEventArgs>(
            (obs) =>
            {
                // Holding the handler in a local is what makes removal work: the disposal callback
                // captures this exact delegate instance, so -= removes the handler attached for
                // this subscriber and no other. The local's delegate type must match the event's
                // declared type, or the += would not compile.
                DragEventHandler h = (sender, e) => obs.OnNext(e);

                // Attached through the CLR event wrapper, which registers without
                // handledEventsToo. A drag event already marked handled by an element inside the
                // card therefore never reaches this stream.
                _data.DragEnter +=
                    h;

                // Disposable.Create runs its action at most once, so disposing the subscription
                // repeatedly detaches the handler only once. Removing a delegate that is no longer
                // attached would be a no-op anyway.
                return Disposable.Create(() =>
                {
                    _data.DragEnter -=
                        h;
                });
            }
        );

    /// <summary>
    /// Pairs with DragEnter as the drag moves out of the card. Like the other drag streams, it
    /// yields DragEventArgs whose Data holds the dragged IDataObject.
    /// </summary>
    public IObservable<DragEventArgs> DragLeave =>
        Observable.Create<DragEventArgs>(
            (obs) =>
            {
                // OnNext is called synchronously from the handler, so an exception thrown by a
                // subscriber propagates back into WPF's event dispatch; nothing between the
                // handler and the observer catches it.
                DragEventHandler h = (sender, e) => obs.OnNext(e);

                _data.DragLeave +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.DragLeave -=
                        h;
                });
            }
        );

    /// <summary>
    /// Raised repeatedly while a drag moves over the card. Subscribers that decide the drop effect
    /// must set e.Effects and e.Handled synchronously in OnNext. Moving that work to another thread
    /// or a later dispatcher turn would run after WPF has already read the args.
    /// </summary>
    public IObservable<DragEventArgs> DragOver =>
        Observable.Create<DragEventArgs>(
            (obs) =>
            {
                DragEventHandler h = (sender, e) => obs.OnNext(e);

                _data.DragOver +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.DragOver -=
                        h;
                });
            }
        );

    /// <summary>
    /// Emits one DragEventArgs per drop on the card, delivered before the bubbling route continues
    /// on to the card's ancestors.
    /// </summary>
    public IObservable<DragEventArgs> Drop =>
        Observable.Create<DragEventArgs>(
            (obs) =>
            {
                DragEventHandler h = (sender, e) => obs.OnNext(e);

                _data.Drop +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.Drop -=
                        h;
                });
            }
        );

    /// <summary>
    /// Wraps a plain property-change event rather than a routed one, so there is no Handled flag
    /// and handled-event filtering does not apply. Each item is a
    /// DependencyPropertyChangedEventArgs struct whose OldValue and NewValue are objects to cast.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(
            (obs) =>
            {
                DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);

                _data.FocusableChanged +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.FocusableChanged -=
                        h;
                });
            }
        );

    /// <summary>
    /// Raised on the drag source during a drag it started. A subscriber can set e.UseDefaultCursors
    /// to false and supply its own cursor, marking e.Handled so the choice sticks.
    /// </summary>
    public IObservable<GiveFeedbackEventArgs> GiveFeedback =>
        Observable.Create<GiveFeedbackEventArgs>(
            (obs) =>
            {
                GiveFeedbackEventHandler h = (sender, e) => obs.OnNext(e);

                _data.GiveFeedback +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.GiveFeedback -=
                        h;
                });
            }
        );

    /// <summary>
    /// Reports logical focus bubbling up from the element that received it, so e.OriginalSource may
    /// be a child rather than the card itself; compare it with the card to filter.
    /// </summary>
    public IObservable<RoutedEventArgs> GotFocus =>
        Observable.Create<RoutedEventArgs>(
            (obs) =>
            {
                RoutedEventHandler h = (sender, e) => obs.OnNext(e);

                _data.GotFocus +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.GotFocus -=
                        h;
                });
            }
        );

    /// <summary>
    /// Keyboard focus is distinct from the logical focus that GotFocus reports. The args carry
    /// OldFocus and NewFocus, either of which may be null.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> GotKeyboardFocus =>
        Observable.Create<KeyboardFocusChangedEventArgs>(
            (obs) =>
            {
                KeyboardFocusChangedEventHandler h = (sender, e) => obs.OnNext(e);

                _data.GotKeyboardFocus +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.GotKeyboardFocus -=
                        h;
                });
            }
        );

    /// <summary>
    /// Emits when the card or an element inside it captures the mouse. LostMouseCapture further
    /// down is its counterpart, so the two streams together bracket a capture span.
    /// </summary>
    public IObservable<MouseEventArgs> GotMouseCapture =>
        Observable.Create<MouseEventArgs>(
            (obs) =>
            {
                MouseEventHandler h = (sender, e) => obs.OnNext(e);

                _data.GotMouseCapture +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.GotMouseCapture -=
                        h;
                });
            }
        );

    /// <summary>
    /// Stylus counterpart of GotMouseCapture, yielding StylusEventArgs that identify the capturing
    /// device through e.StylusDevice.
    /// </summary>
    public IObservable<StylusEventArgs> GotStylusCapture =>
        Observable.Create<StylusEventArgs>(
            (obs) =>
            {
                StylusEventHandler h = (sender, e) => obs.OnNext(e);

                _data.GotStylusCapture +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.GotStylusCapture -=
                        h;
                });
            }
        );

    /// <summary>
    /// Touch events are declared with the generic EventHandler&lt;TouchEventArgs&gt;, so the local
    /// handler uses that type too. e.TouchDevice tells which contact captured, since several may be
    /// active at once.
    /// </summary>
    public IObservable<TouchEventArgs> GotTouchCapture =>
        Observable.Create<TouchEventArgs>(
            (obs) =>
            {
                EventHandler<TouchEventArgs> h = (sender, e) => obs.OnNext(e);

                _data.GotTouchCapture +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.GotTouchCapture -=
                        h;
                });
            }
        );

    /// <summary>
    /// Fires when the effective IsEnabled value changes, which includes an ancestor being disabled,
    /// not only a direct set on the card.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(
            (obs) =>
            {
                DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);

                _data.IsEnabledChanged +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.IsEnabledChanged -=
                        h;
                });
            }
        );

    /// <summary>
    /// NewValue is a boxed bool. Like the other property-change streams, this one emits nothing at
    /// subscription time, so a subscriber that needs the current value must read it from the
    /// control separately.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(
            (obs) =>
            {
                DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);

                _data.IsHitTestVisibleChanged +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.IsHitTestVisibleChanged -=
                        h;
                });
            }
        );

    /// <summary>
    /// True only while the card itself holds keyboard focus; focus on a child shows up in
    /// IsKeyboardFocusWithinChanged instead.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(
            (obs) =>
            {
                DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);

                _data.IsKeyboardFocusedChanged +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.IsKeyboardFocusedChanged -=
                        h;
                });
            }
        );

    /// <summary>
    /// Stays true while focus moves among the card's descendants. It emits when focus enters or
    /// leaves the card's subtree, not on each move inside it.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(
            (obs) =>
            {
                DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);

                _data.IsKeyboardFocusWithinChanged +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.IsKeyboardFocusWithinChanged -=
                        h;
                });
            }
        );

    /// <summary>
    /// Reports capture held by the card itself; capture by a descendant is reported by
    /// IsMouseCaptureWithinChanged.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(
            (obs) =>
            {
                DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);

                _data.IsMouseCapturedChanged +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.IsMouseCapturedChanged -=
                        h;
                });
            }
        );

    /// <summary>
    /// Covers capture by the card or any descendant, matching the within-subtree meaning of the
    /// keyboard variant above.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(
            (obs) =>
            {
                DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);

                _data.IsMouseCaptureWithinChanged +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.IsMouseCaptureWithinChanged -=
                        h;
                });
            }
        );

    /// <summary>
    /// True only when the pointer is over the card and not over one of its children. Moving onto a
    /// child turns it false, while MouseEnter and MouseLeave stay quiet.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(
            (obs) =>
            {
                DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);

                _data.IsMouseDirectlyOverChanged +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.IsMouseDirectlyOverChanged -=
                        h;
                });
            }
        );

    /// <summary>
    /// Stylus form of IsMouseCapturedChanged, limited to capture held by the card itself.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(
            (obs) =>
            {
                DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);

                _data.IsStylusCapturedChanged +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.IsStylusCapturedChanged -=
                        h;
                });
            }
        );

    /// <summary>
    /// Includes stylus capture held by any descendant of the card, not just the card.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(
            (obs) =>
            {
                DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);

                _data.IsStylusCaptureWithinChanged +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.IsStylusCaptureWithinChanged -=
                        h;
                });
            }
        );

    /// <summary>
    /// Turns false when the stylus moves onto a child element, even though it is still within the
    /// card's bounds.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(
            (obs) =>
            {
                DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);

                _data.IsStylusDirectlyOverChanged +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.IsStylusDirectlyOverChanged -=
                        h;
                });
            }
        );

    /// <summary>
    /// IsVisible depends on the card's own Visibility, its ancestors' visibility and whether it is
    /// in a rendered tree. This stream can therefore emit without the card's own Visibility
    /// changing.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(
            (obs) =>
            {
                DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);

                _data.IsVisibleChanged +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.IsVisibleChanged -=
                        h;
                });
            }
        );

    /// <summary>
    /// Bubbles only while the card or a descendant has keyboard focus. e.Key is Key.System when Alt
    /// is involved, with the real key in e.SystemKey.
    /// </summary>
    public IObservable<KeyEventArgs> KeyDown =>
        Observable.Create<KeyEventArgs>(
            (obs) =>
            {
                KeyEventHandler h = (sender, e) => obs.OnNext(e);

                _data.KeyDown +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.KeyDown -=
                        h;
                });
            }
        );

    /// <summary>
    /// Keys that a focused child has already marked handled do not arrive here, because the handler
    /// is not registered for handled events; PreviewKeyUp sees them first.
    /// </summary>
    public IObservable<KeyEventArgs> KeyUp =>
        Observable.Create<KeyEventArgs>(
            (obs) =>
            {
                KeyEventHandler h = (sender, e) => obs.OnNext(e);

                _data.KeyUp +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.KeyUp -=
                        h;
                });
            }
        );

    /// <summary>
    /// Not a routed event. WPF raises it on every element with a handler after each layout pass
    /// anywhere in the tree, so it can fire often and for layout that does not involve the card.
    /// Operators such as Throttle limit how often downstream work runs.
    /// </summary>
    public IObservable<EventArgs> LayoutUpdated =>
        Observable.Create<EventArgs>(
            (obs) =>
            {
                // A plain EventHandler with empty EventArgs, so nothing in the item says which
                // element's layout changed.
                EventHandler h = (sender, e) => obs.OnNext(e);

                _data.LayoutUpdated +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.LayoutUpdated -=
                        h;
                });
            }
        );

    /// <summary>
    /// Bubbles like GotFocus, so e.OriginalSource names the element inside the card that lost
    /// logical focus.
    /// </summary>
    public IObservable<RoutedEventArgs> LostFocus =>
        Observable.Create<RoutedEventArgs>(
            (obs) =>
            {
                RoutedEventHandler h = (sender, e) => obs.OnNext(e);

                _data.LostFocus +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.LostFocus -=
                        h;
                });
            }
        );

    /// <summary>
    /// e.NewFocus shows where keyboard focus is going, which can be outside the card; e.OldFocus is
    /// the element inside the card that had it.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> LostKeyboardFocus =>
        Observable.Create<KeyboardFocusChangedEventArgs>(
            (obs) =>
            {
                KeyboardFocusChangedEventHandler h = (sender, e) => obs.OnNext(e);

                _data.LostKeyboardFocus +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.LostKeyboardFocus -=
                        h;
                });
            }
        );

    /// <summary>
    /// Also raised when capture is taken away rather than released, for example when another window
    /// activates. An interaction tracked from GotMouseCapture can end on this item and not only on
    /// a button release.
    /// </summary>
    public IObservable<MouseEventArgs> LostMouseCapture =>
        Observable.Create<MouseEventArgs>(
            (obs) =>
            {
                MouseEventHandler h = (sender, e) => obs.OnNext(e);

                _data.LostMouseCapture +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.LostMouseCapture -=
                        h;
                });
            }
        );

    /// <summary>
    /// Ends a stylus capture span started by GotStylusCapture, whether the capture was released or
    /// taken away.
    /// </summary>
    public IObservable<StylusEventArgs> LostStylusCapture =>
        Observable.Create<StylusEventArgs>(
            (obs) =>
            {
                StylusEventHandler h = (sender, e) => obs.OnNext(e);

                _data.LostStylusCapture +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.LostStylusCapture -=
                        h;
                });
            }
        );

    /// <summary>
    /// Emits once per touch device. With several fingers down, a subscriber must match
    /// e.TouchDevice against the device seen in GotTouchCapture.
    /// </summary>
    public IObservable<TouchEventArgs> LostTouchCapture =>
        Observable.Create<TouchEventArgs>(
            (obs) =>
            {
                EventHandler<TouchEventArgs> h = (sender, e) => obs.OnNext(e);

                _data.LostTouchCapture +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.LostTouchCapture -=
                        h;
                });
            }
        );

    /// <summary>
    /// Raised when a manipulation pushes content past a boundary. e.BoundaryFeedback holds the
    /// overshoot, and marking e.Handled in OnNext keeps the window's default bounce from running.
    /// </summary>
    public IObservable<ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback =>
        Observable.Create<ManipulationBoundaryFeedbackEventArgs>(
            (obs) =>
            {
                EventHandler<ManipulationBoundaryFeedbackEventArgs> h = (sender, e) => obs.OnNext(e);

                _data.ManipulationBoundaryFeedback +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.ManipulationBoundaryFeedback -=
                        h;
                });
            }
        );

    /// <summary>
    /// The last event of a manipulation sequence, after any inertia. e.TotalManipulation holds the
    /// accumulated translation, scale and rotation.
    /// </summary>
    public IObservable<ManipulationCompletedEventArgs> ManipulationCompleted =>
        Observable.Create<ManipulationCompletedEventArgs>(
            (obs) =>
            {
                EventHandler<ManipulationCompletedEventArgs> h = (sender, e) => obs.OnNext(e);

                _data.ManipulationCompleted +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.ManipulationCompleted -=
                        h;
                });
            }
        );

    /// <summary>
    /// Emits repeatedly during a manipulation and during inertia. e.DeltaManipulation is the change
    /// since the previous item, while e.CumulativeManipulation is the total since
    /// ManipulationStarted.
    /// </summary>
    public IObservable<ManipulationDeltaEventArgs> ManipulationDelta =>
        Observable.Create<ManipulationDeltaEventArgs>(
            (obs) =>
            {
                EventHandler<ManipulationDeltaEventArgs> h = (sender, e) => obs.OnNext(e);

                _data.ManipulationDelta +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.ManipulationDelta -=
                        h;
                });
            }
        );

    /// <summary>
    /// A subscriber sets deceleration on e.TranslationBehavior, e.ExpansionBehavior or
    /// e.RotationBehavior here, synchronously in OnNext, for the inertia phase to use them.
    /// </summary>
    public IObservable<ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting =>
        Observable.Create<ManipulationInertiaStartingEventArgs>(
            (obs) =>
            {
                EventHandler<ManipulationInertiaStartingEventArgs> h = (sender, e) => obs.OnNext(e);

                _data.ManipulationInertiaStarting +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.ManipulationInertiaStarting -=
                        h;
                });
            }
        );

    /// <summary>
    /// Follows ManipulationStarting. e.ManipulationOrigin gives the point where the manipulation
    /// began.
    /// </summary>
    public IObservable<ManipulationStartedEventArgs> ManipulationStarted =>
        Observable.Create<ManipulationStartedEventArgs>(
            (obs) =>
            {
                EventHandler<ManipulationStartedEventArgs> h = (sender, e) => obs.OnNext(e);

                _data.ManipulationStarted +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.ManipulationStarted -=
                        h;
                });
            }
        );

    /// <summary>
    /// Raised only when the card, or an element inside it, has IsManipulationEnabled set, and the
    /// same holds for the other manipulation streams. The subscriber can set
    /// e.ManipulationContainer and e.Mode before the sequence begins.
    /// </summary>
    public IObservable<ManipulationStartingEventArgs> ManipulationStarting =>
        Observable.Create<ManipulationStartingEventArgs>(
            (obs) =>
            {
                EventHandler<ManipulationStartingEventArgs> h = (sender, e) => obs.OnNext(e);

                _data.ManipulationStarting +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.ManipulationStarting -=
                        h;
                });
            }
        );

    /// <summary>
    /// Covers every mouse button. e.ChangedButton and e.ClickCount tell which button and how many
    /// clicks, so the left- and right-button streams below are narrower views of the same input.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseDown =>
        Observable.Create<MouseButtonEventArgs>(
            (obs) =>
            {
                MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);

                _data.MouseDown +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.MouseDown -=
                        h;
                });
            }
        );

    /// <summary>
    /// A direct event raised on the card only, not bubbled from children, so entering a child after
    /// entering the card emits nothing further.
    /// </summary>
    public IObservable<MouseEventArgs> MouseEnter =>
        Observable.Create<MouseEventArgs>(
            (obs) =>
            {
                MouseEventHandler h = (sender, e) => obs.OnNext(e);

                _data.MouseEnter +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.MouseEnter -=
                        h;
                });
            }
        );

    /// <summary>
    /// Also direct. It emits when the pointer leaves the card's bounds entirely, not when it
    /// crosses onto a child.
    /// </summary>
    public IObservable<MouseEventArgs> MouseLeave =>
        Observable.Create<MouseEventArgs>(
            (obs) =>
            {
                MouseEventHandler h = (sender, e) => obs.OnNext(e);

                _data.MouseLeave +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.MouseLeave -=
                        h;
                });
            }
        );

    /// <summary>
    /// Left button only. Controls inside the card that mark the press handled, such as buttons,
    /// keep it from arriving here.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseLeftButtonDown =>
        Observable.Create<MouseButtonEventArgs>(
            (obs) =>
            {
                MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);

                _data.MouseLeftButtonDown +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.MouseLeftButtonDown -=
                        h;
                });
            }
        );

    /// <summary>
    /// Together with MouseLeftButtonDown and MouseMove, this stream can be combined with operators
    /// such as SelectMany and TakeUntil to express a press-move-release gesture.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseLeftButtonUp =>
        Observable.Create<MouseButtonEventArgs>(
            (obs) =>
            {
                MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);

                _data.MouseLeftButtonUp +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.MouseLeftButtonUp -=
                        h;
                });
            }
        );

    /// <summary>
    /// A high-frequency stream. e.GetPosition queries the pointer when it is called, so positions
    /// must be read inside OnNext rather than after scheduling onward.
    /// </summary>
    public IObservable<MouseEventArgs> MouseMove =>
        Observable.Create<MouseEventArgs>(
            (obs) =>
            {
                MouseEventHandler h = (sender, e) => obs.OnNext(e);

                _data.MouseMove +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.MouseMove -=
                        h;
                });
            }
        );

    /// <summary>
    /// Right-button press on the card. The context menu reports its own opening on the
    /// ContextMenuOpening stream further down.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseRightButtonDown =>
        Observable.Create<MouseButtonEventArgs>(
            (obs) =>
            {
                MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);

                _data.MouseRightButtonDown +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.MouseRightButtonDown -=
                        h;
                });
            }
        );

    /// <summary>
    /// Pairs with MouseRightButtonDown. A release can arrive without a preceding press when the
    /// button went down outside the card.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseRightButtonUp =>
        Observable.Create<MouseButtonEventArgs>(
            (obs) =>
            {
                MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);

                _data.MouseRightButtonUp +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.MouseRightButtonUp -=
                        h;
                });
            }
        );

    /// <summary>
    /// Any button release. e.ChangedButton names the button that changed state, while e.LeftButton
    /// and its siblings give the current state of each button.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseUp =>
        Observable.Create<MouseButtonEventArgs>(
            (obs) =>
            {
                MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);

                _data.MouseUp +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.MouseUp -=
                        h;
                });
            }
        );

    /// <summary>
    /// The sign of e.Delta gives the wheel direction. A scrolling element inside the card, such as
    /// a ScrollViewer, marks the event handled so it does not reach here; PreviewMouseWheel sees it
    /// first.
    /// </summary>
    public IObservable<MouseWheelEventArgs> MouseWheel =>
        Observable.Create<MouseWheelEventArgs>(
            (obs) =>
            {
                MouseWheelEventHandler h = (sender, e) => obs.OnNext(e);

                _data.MouseWheel +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.MouseWheel -=
                        h;
                });
            }
        );

    /// <summary>
    /// Preview events tunnel from the root down toward the target, so this fires before DragEnter
    /// and before any bubbling handler on the card's children.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDragEnter =>
        Observable.Create<DragEventArgs>(
            (obs) =>
            {
                DragEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewDragEnter +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewDragEnter -=
                        h;
                });
            }
        );

    /// <summary>
    /// Marking e.Handled here stops the tunneling route and the bubbling DragLeave that follows,
    /// for handlers registered without handledEventsToo.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDragLeave =>
        Observable.Create<DragEventArgs>(
            (obs) =>
            {
                DragEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewDragLeave +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewDragLeave -=
                        h;
                });
            }
        );

    /// <summary>
    /// Lets the card decide drag effects before any child sees the drag, by setting e.Effects and
    /// e.Handled in OnNext.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDragOver =>
        Observable.Create<DragEventArgs>(
            (obs) =>
            {
                DragEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewDragOver +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewDragOver -=
                        h;
                });
            }
        );

    /// <summary>
    /// Runs before children's Drop handlers, so taking the drop here keeps elements inside the card
    /// from receiving it.
    /// </summary>
    public IObservable<DragEventArgs> PreviewDrop =>
        Observable.Create<DragEventArgs>(
            (obs) =>
            {
                DragEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewDrop +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewDrop -=
                        h;
                });
            }
        );

    /// <summary>
    /// Tunneling form of GiveFeedback, raised on the drag source before the bubbling event.
    /// </summary>
    public IObservable<GiveFeedbackEventArgs> PreviewGiveFeedback =>
        Observable.Create<GiveFeedbackEventArgs>(
            (obs) =>
            {
                GiveFeedbackEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewGiveFeedback +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewGiveFeedback -=
                        h;
                });
            }
        );

    /// <summary>
    /// Setting e.Handled here cancels the focus change, because the preview runs before keyboard
    /// focus actually moves.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus =>
        Observable.Create<KeyboardFocusChangedEventArgs>(
            (obs) =>
            {
                KeyboardFocusChangedEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewGotKeyboardFocus +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewGotKeyboardFocus -=
                        h;
                });
            }
        );

    /// <summary>
    /// Sees keys before focused children do, including keys such as arrows or Enter that text boxes
    /// and other controls would otherwise consume.
    /// </summary>
    public IObservable<KeyEventArgs> PreviewKeyDown =>
        Observable.Create<KeyEventArgs>(
            (obs) =>
            {
                KeyEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewKeyDown +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewKeyDown -=
                        h;
                });
            }
        );

    /// <summary>
    /// Tunneling key release. Used with PreviewKeyDown, it shows keys even when children handle the
    /// bubbling events.
    /// </summary>
    public IObservable<KeyEventArgs> PreviewKeyUp =>
        Observable.Create<KeyEventArgs>(
            (obs) =>
            {
                KeyEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewKeyUp +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewKeyUp -=
                        h;
                });
            }
        );

    /// <summary>
    /// Marking it handled keeps keyboard focus on the current element for this attempt to move it.
    /// </summary>
    public IObservable<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus =>
        Observable.Create<KeyboardFocusChangedEventArgs>(
            (obs) =>
            {
                KeyboardFocusChangedEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewLostKeyboardFocus +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewLostKeyboardFocus -=
                        h;
                });
            }
        );

    /// <summary>
    /// Reaches the card before any child, so presses that a child would mark handled are still
    /// observed here.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseDown =>
        Observable.Create<MouseButtonEventArgs>(
            (obs) =>
            {
                MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewMouseDown +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewMouseDown -=
                        h;
                });
            }
        );

    /// <summary>
    /// Left-button press on the tunneling route. It is observable even where MouseLeftButtonDown
    /// never arrives because a child handles it.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown =>
        Observable.Create<MouseButtonEventArgs>(
            (obs) =>
            {
                MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewMouseLeftButtonDown +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewMouseLeftButtonDown -=
                        h;
                });
            }
        );

    /// <summary>
    /// Tunneling release of the left button, raised before MouseLeftButtonUp.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp =>
        Observable.Create<MouseButtonEventArgs>(
            (obs) =>
            {
                MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewMouseLeftButtonUp +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewMouseLeftButtonUp -=
                        h;
                });
            }
        );

    /// <summary>
    /// Fires on pointer moves over the card or its children before any child handles them, so moves
    /// that children consume still appear here.
    /// </summary>
    public IObservable<MouseEventArgs> PreviewMouseMove =>
        Observable.Create<MouseEventArgs>(
            (obs) =>
            {
                MouseEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewMouseMove +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewMouseMove -=
                        h;
                });
            }
        );

    /// <summary>
    /// Tunneling right-button press; e.ClickCount distinguishes a repeated right-click from a
    /// single one.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonDown =>
        Observable.Create<MouseButtonEventArgs>(
            (obs) =>
            {
                MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewMouseRightButtonDown +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewMouseRightButtonDown -=
                        h;
                });
            }
        );

    /// <summary>
    /// Tunneling right-button release, raised before MouseRightButtonUp and before children see it.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonUp =>
        Observable.Create<MouseButtonEventArgs>(
            (obs) =>
            {
                MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewMouseRightButtonUp +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewMouseRightButtonUp -=
                        h;
                });
            }
        );

    /// <summary>
    /// Tunneling release for any button; e.ChangedButton identifies which one.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseUp =>
        Observable.Create<MouseButtonEventArgs>(
            (obs) =>
            {
                MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewMouseUp +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewMouseUp -=
                        h;
                });
            }
        );

    /// <summary>
    /// Runs before a nested ScrollViewer consumes the wheel, so the card can intercept scrolling by
    /// marking e.Handled in OnNext.
    /// </summary>
    public IObservable<MouseWheelEventArgs> PreviewMouseWheel =>
        Observable.Create<MouseWheelEventArgs>(
            (obs) =>
            {
                MouseWheelEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewMouseWheel +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewMouseWheel -=
                        h;
                });
            }
        );

    /// <summary>
    /// Raised on the drag source while its drag continues. Setting e.Action to Cancel or Drop ends
    /// the operation, and e.EscapePressed and e.KeyStates show the current input.
    /// </summary>
    public IObservable<QueryContinueDragEventArgs> PreviewQueryContinueDrag =>
        Observable.Create<QueryContinueDragEventArgs>(
            (obs) =>
            {
                QueryContinueDragEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewQueryContinueDrag +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewQueryContinueDrag -=
                        h;
                });
            }
        );

    /// <summary>
    /// e.StylusButton identifies which button on the stylus was pressed.
    /// </summary>
    public IObservable<StylusButtonEventArgs> PreviewStylusButtonDown =>
        Observable.Create<StylusButtonEventArgs>(
            (obs) =>
            {
                StylusButtonEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewStylusButtonDown +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewStylusButtonDown -=
                        h;
                });
            }
        );

    /// <summary>
    /// Tunneling release of a stylus button, raised before StylusButtonUp.
    /// </summary>
    public IObservable<StylusButtonEventArgs> PreviewStylusButtonUp =>
        Observable.Create<StylusButtonEventArgs>(
            (obs) =>
            {
                StylusButtonEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewStylusButtonUp +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewStylusButtonUp -=
                        h;
                });
            }
        );

    /// <summary>
    /// Uses its own delegate and args types; StylusDownEventArgs adds e.TapCount on top of
    /// StylusEventArgs.
    /// </summary>
    public IObservable<StylusDownEventArgs> PreviewStylusDown =>
        Observable.Create<StylusDownEventArgs>(
            (obs) =>
            {
                StylusDownEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewStylusDown +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewStylusDown -=
                        h;
                });
            }
        );

    /// <summary>
    /// Emits while the pen hovers over the card without touching the surface.
    /// </summary>
    public IObservable<StylusEventArgs> PreviewStylusInAirMove =>
        Observable.Create<StylusEventArgs>(
            (obs) =>
            {
                StylusEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewStylusInAirMove +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewStylusInAirMove -=
                        h;
                });
            }
        );

    /// <summary>
    /// Raised when the stylus comes close enough to be detected over the card, before it touches.
    /// </summary>
    public IObservable<StylusEventArgs> PreviewStylusInRange =>
        Observable.Create<StylusEventArgs>(
            (obs) =>
            {
                StylusEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewStylusInRange +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewStylusInRange -=
                        h;
                });
            }
        );

    /// <summary>
    /// Reports movement with the stylus in contact; hovering moves arrive on the InAirMove streams
    /// instead.
    /// </summary>
    public IObservable<StylusEventArgs> PreviewStylusMove =>
        Observable.Create<StylusEventArgs>(
            (obs) =>
            {
                StylusEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewStylusMove +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewStylusMove -=
                        h;
                });
            }
        );

    /// <summary>
    /// Closes the in-range span begun by PreviewStylusInRange when the pen moves out of detection.
    /// </summary>
    public IObservable<StylusEventArgs> PreviewStylusOutOfRange =>
        Observable.Create<StylusEventArgs>(
            (obs) =>
            {
                StylusEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewStylusOutOfRange +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewStylusOutOfRange -=
                        h;
                });
            }
        );

    /// <summary>
    /// e.SystemGesture names the recognized gesture, such as a tap, hold or flick.
    /// </summary>
    public IObservable<StylusSystemGestureEventArgs> PreviewStylusSystemGesture =>
        Observable.Create<StylusSystemGestureEventArgs>(
            (obs) =>
            {
                StylusSystemGestureEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewStylusSystemGesture +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewStylusSystemGesture -=
                        h;
                });
            }
        );

    /// <summary>
    /// Tunneling lift of the stylus from the surface, raised before StylusUp.
    /// </summary>
    public IObservable<StylusEventArgs> PreviewStylusUp =>
        Observable.Create<StylusEventArgs>(
            (obs) =>
            {
                StylusEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewStylusUp +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewStylusUp -=
                        h;
                });
            }
        );

    /// <summary>
    /// Carries composed text in e.Text after key translation. It tunnels, so it sees characters
    /// before a TextBox inside the card inserts them, and marking e.Handled blocks the insertion.
    /// </summary>
    public IObservable<TextCompositionEventArgs> PreviewTextInput =>
        Observable.Create<TextCompositionEventArgs>(
            (obs) =>
            {
                TextCompositionEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewTextInput +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewTextInput -=
                        h;
                });
            }
        );

    /// <summary>
    /// Emits one item per finger contact; e.TouchDevice.Id distinguishes concurrent touches.
    /// </summary>
    public IObservable<TouchEventArgs> PreviewTouchDown =>
        Observable.Create<TouchEventArgs>(
            (obs) =>
            {
                EventHandler<TouchEventArgs> h = (sender, e) => obs.OnNext(e);

                _data.PreviewTouchDown +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewTouchDown -=
                        h;
                });
            }
        );

    /// <summary>
    /// Tunneling touch move, raised for each active contact that moves.
    /// </summary>
    public IObservable<TouchEventArgs> PreviewTouchMove =>
        Observable.Create<TouchEventArgs>(
            (obs) =>
            {
                EventHandler<TouchEventArgs> h = (sender, e) => obs.OnNext(e);

                _data.PreviewTouchMove +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewTouchMove -=
                        h;
                });
            }
        );

    /// <summary>
    /// Ends a contact. The device in e.TouchDevice is the one seen in the matching
    /// PreviewTouchDown.
    /// </summary>
    public IObservable<TouchEventArgs> PreviewTouchUp =>
        Observable.Create<TouchEventArgs>(
            (obs) =>
            {
                EventHandler<TouchEventArgs> h = (sender, e) => obs.OnNext(e);

                _data.PreviewTouchUp +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewTouchUp -=
                        h;
                });
            }
        );

    /// <summary>
    /// Bubbling form of PreviewQueryContinueDrag, raised for the element that started the drag and
    /// its ancestors.
    /// </summary>
    public IObservable<QueryContinueDragEventArgs> QueryContinueDrag =>
        Observable.Create<QueryContinueDragEventArgs>(
            (obs) =>
            {
                QueryContinueDragEventHandler h = (sender, e) => obs.OnNext(e);

                _data.QueryContinueDrag +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.QueryContinueDrag -=
                        h;
                });
            }
        );

    /// <summary>
    /// A subscriber sets e.Cursor and marks e.Handled in OnNext to choose the pointer shape over
    /// the card. Without Handled, the query keeps travelling along the route.
    /// </summary>
    public IObservable<QueryCursorEventArgs> QueryCursor =>
        Observable.Create<QueryCursorEventArgs>(
            (obs) =>
            {
                QueryCursorEventHandler h = (sender, e) => obs.OnNext(e);

                _data.QueryCursor +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.QueryCursor -=
                        h;
                });
            }
        );

    /// <summary>
    /// Bubbling stylus button press. Presses over a child that handles the event do not reach this
    /// stream.
    /// </summary>
    public IObservable<StylusButtonEventArgs> StylusButtonDown =>
        Observable.Create<StylusButtonEventArgs>(
            (obs) =>
            {
                StylusButtonEventHandler h = (sender, e) => obs.OnNext(e);

                _data.StylusButtonDown +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.StylusButtonDown -=
                        h;
                });
            }
        );

    /// <summary>
    /// Bubbling stylus button release, following PreviewStylusButtonUp on the same input.
    /// </summary>
    public IObservable<StylusButtonEventArgs> StylusButtonUp =>
        Observable.Create<StylusButtonEventArgs>(
            (obs) =>
            {
                StylusButtonEventHandler h = (sender, e) => obs.OnNext(e);

                _data.StylusButtonUp +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.StylusButtonUp -=
                        h;
                });
            }
        );

    /// <summary>
    /// WPF also promotes stylus input to mouse input, so a single stylus press can appear on both
    /// this stream and MouseDown.
    /// </summary>
    public IObservable<StylusDownEventArgs> StylusDown =>
        Observable.Create<StylusDownEventArgs>(
            (obs) =>
            {
                StylusDownEventHandler h = (sender, e) => obs.OnNext(e);

                _data.StylusDown +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.StylusDown -=
                        h;
                });
            }
        );

    /// <summary>
    /// A direct event like MouseEnter, raised on the card itself when the stylus enters its bounds.
    /// </summary>
    public IObservable<StylusEventArgs> StylusEnter =>
        Observable.Create<StylusEventArgs>(
            (obs) =>
            {
                StylusEventHandler h = (sender, e) => obs.OnNext(e);

                _data.StylusEnter +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.StylusEnter -=
                        h;
                });
            }
        );

    /// <summary>
    /// Bubbling hover movement of the pen above the card, following PreviewStylusInAirMove.
    /// </summary>
    public IObservable<StylusEventArgs> StylusInAirMove =>
        Observable.Create<StylusEventArgs>(
            (obs) =>
            {
                StylusEventHandler h = (sender, e) => obs.OnNext(e);

                _data.StylusInAirMove +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.StylusInAirMove -=
                        h;
                });
            }
        );

    /// <summary>
    /// Bubbling detection of the stylus coming into range over the card.
    /// </summary>
    public IObservable<StylusEventArgs> StylusInRange =>
        Observable.Create<StylusEventArgs>(
            (obs) =>
            {
                StylusEventHandler h = (sender, e) => obs.OnNext(e);

                _data.StylusInRange +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.StylusInRange -=
                        h;
                });
            }
        );

    /// <summary>
    /// Direct counterpart of StylusEnter, raised when the stylus leaves the card's bounds.
    /// </summary>
    public IObservable<StylusEventArgs> StylusLeave =>
        Observable.Create<StylusEventArgs>(
            (obs) =>
            {
                StylusEventHandler h = (sender, e) => obs.OnNext(e);

                _data.StylusLeave +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.StylusLeave -=
                        h;
                });
            }
        );

    /// <summary>
    /// Bubbling contact movement of the stylus; handled moves inside children do not arrive here.
    /// </summary>
    public IObservable<StylusEventArgs> StylusMove =>
        Observable.Create<StylusEventArgs>(
            (obs) =>
            {
                StylusEventHandler h = (sender, e) => obs.OnNext(e);

                _data.StylusMove +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.StylusMove -=
                        h;
                });
            }
        );

    /// <summary>
    /// Bubbling end of the in-range span started by StylusInRange.
    /// </summary>
    public IObservable<StylusEventArgs> StylusOutOfRange =>
        Observable.Create<StylusEventArgs>(
            (obs) =>
            {
                StylusEventHandler h = (sender, e) => obs.OnNext(e);

                _data.StylusOutOfRange +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.StylusOutOfRange -=
                        h;
                });
            }
        );

    /// <summary>
    /// Bubbling form of the recognized system gesture, after PreviewStylusSystemGesture.
    /// </summary>
    public IObservable<StylusSystemGestureEventArgs> StylusSystemGesture =>
        Observable.Create<StylusSystemGestureEventArgs>(
            (obs) =>
            {
                StylusSystemGestureEventHandler h = (sender, e) => obs.OnNext(e);

                _data.StylusSystemGesture +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.StylusSystemGesture -=
                        h;
                });
            }
        );

    /// <summary>
    /// Bubbling lift of the stylus; it may also be promoted to a mouse button release.
    /// </summary>
    public IObservable<StylusEventArgs> StylusUp =>
        Observable.Create<StylusEventArgs>(
            (obs) =>
            {
                StylusEventHandler h = (sender, e) => obs.OnNext(e);

                _data.StylusUp +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.StylusUp -=
                        h;
                });
            }
        );

    /// <summary>
    /// Bubbles after PreviewTextInput. A TextBox inside the card that accepts the text marks it
    /// handled, so characters typed there do not appear here.
    /// </summary>
    public IObservable<TextCompositionEventArgs> TextInput =>
        Observable.Create<TextCompositionEventArgs>(
            (obs) =>
            {
                TextCompositionEventHandler h = (sender, e) => obs.OnNext(e);

                _data.TextInput +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.TextInput -=
                        h;
                });
            }
        );

    /// <summary>
    /// Touch is also promoted to mouse input when it goes unhandled, so the same contact may later
    /// show up on the mouse streams.
    /// </summary>
    public IObservable<TouchEventArgs> TouchDown =>
        Observable.Create<TouchEventArgs>(
            (obs) =>
            {
                EventHandler<TouchEventArgs> h = (sender, e) => obs.OnNext(e);

                _data.TouchDown +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.TouchDown -=
                        h;
                });
            }
        );

    /// <summary>
    /// Direct event raised when a touch contact moves into the card's bounds.
    /// </summary>
    public IObservable<TouchEventArgs> TouchEnter =>
        Observable.Create<TouchEventArgs>(
            (obs) =>
            {
                EventHandler<TouchEventArgs> h = (sender, e) => obs.OnNext(e);

                _data.TouchEnter +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.TouchEnter -=
                        h;
                });
            }
        );

    /// <summary>
    /// Direct event raised when a touch contact moves out of the card's bounds or is lifted.
    /// </summary>
    public IObservable<TouchEventArgs> TouchLeave =>
        Observable.Create<TouchEventArgs>(
            (obs) =>
            {
                EventHandler<TouchEventArgs> h = (sender, e) => obs.OnNext(e);

                _data.TouchLeave +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.TouchLeave -=
                        h;
                });
            }
        );

    /// <summary>
    /// Bubbling touch move; match e.TouchDevice against TouchDown to follow one finger.
    /// </summary>
    public IObservable<TouchEventArgs> TouchMove =>
        Observable.Create<TouchEventArgs>(
            (obs) =>
            {
                EventHandler<TouchEventArgs> h = (sender, e) => obs.OnNext(e);

                _data.TouchMove +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.TouchMove -=
                        h;
                });
            }
        );

    /// <summary>
    /// Bubbling end of a contact, the last item for that e.TouchDevice.
    /// </summary>
    public IObservable<TouchEventArgs> TouchUp =>
        Observable.Create<TouchEventArgs>(
            (obs) =>
            {
                EventHandler<TouchEventArgs> h = (sender, e) => obs.OnNext(e);

                _data.TouchUp +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.TouchUp -=
                        h;
                });
            }
        );

    /// <summary>
    /// Raised as the card's context menu closes, letting a subscriber react to the menu's
    /// dismissal.
    /// </summary>
    public IObservable<ContextMenuEventArgs> ContextMenuClosing =>
        Observable.Create<ContextMenuEventArgs>(
            (obs) =>
            {
                ContextMenuEventHandler h = (sender, e) => obs.OnNext(e);

                _data.ContextMenuClosing +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.ContextMenuClosing -=
                        h;
                });
            }
        );

    /// <summary>
    /// Setting e.Handled in OnNext keeps the context menu from opening; e.CursorLeft and
    /// e.CursorTop give the position where it was requested.
    /// </summary>
    public IObservable<ContextMenuEventArgs> ContextMenuOpening =>
        Observable.Create<ContextMenuEventArgs>(
            (obs) =>
            {
                ContextMenuEventHandler h = (sender, e) => obs.OnNext(e);

                _data.ContextMenuOpening +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.ContextMenuOpening -=
                        h;
                });
            }
        );

    /// <summary>
    /// Fires for inherited DataContext changes as well as direct sets, so assigning a data context
    /// to an ancestor also emits here.
    /// </summary>
    public IObservable<DependencyPropertyChangedEventArgs> DataContextChanged =>
        Observable.Create<DependencyPropertyChangedEventArgs>(
            (obs) =>
            {
                DependencyPropertyChangedEventHandler h = (sender, e) => obs.OnNext(e);

                _data.DataContextChanged +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.DataContextChanged -=
                        h;
                });
            }
        );

    /// <summary>
    /// Raised once, when the card finishes initialization. Nothing is replayed, so subscribing
    /// after that point yields a stream that emits nothing and never completes.
    /// </summary>
    public IObservable<EventArgs> Initialized =>
        Observable.Create<EventArgs>(
            (obs) =>
            {
                EventHandler h = (sender, e) => obs.OnNext(e);

                _data.Initialized +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.Initialized -=
                        h;
                });
            }
        );

    /// <summary>
    /// Can be raised more than once if the card is removed from a tree and added again. A
    /// subscriber that wants only the first can apply Take(1), whose completion also disposes the
    /// subscription and detaches the handler.
    /// </summary>
    public IObservable<RoutedEventArgs> Loaded =>
        Observable.Create<RoutedEventArgs>(
            (obs) =>
            {
                RoutedEventHandler h = (sender, e) => obs.OnNext(e);

                _data.Loaded +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.Loaded -=
                        h;
                });
            }
        );

    /// <summary>
    /// Bubbles to an enclosing ScrollViewer, which scrolls to e.TargetObject and e.TargetRect;
    /// marking it handled in OnNext stops that scrolling.
    /// </summary>
    public IObservable<RequestBringIntoViewEventArgs> RequestBringIntoView =>
        Observable.Create<RequestBringIntoViewEventArgs>(
            (obs) =>
            {
                RequestBringIntoViewEventHandler h = (sender, e) => obs.OnNext(e);

                _data.RequestBringIntoView +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.RequestBringIntoView -=
                        h;
                });
            }
        );

    /// <summary>
    /// e.PreviousSize and e.NewSize give both extents, and e.WidthChanged and e.HeightChanged say
    /// which dimension moved, so a subscriber can ignore height-only changes without storing the
    /// last size.
    /// </summary>
    public IObservable<SizeChangedEventArgs> SizeChanged =>
        Observable.Create<SizeChangedEventArgs>(
            (obs) =>
            {
                SizeChangedEventHandler h = (sender, e) => obs.OnNext(e);

                _data.SizeChanged +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.SizeChanged -=
                        h;
                });
            }
        );

    /// <summary>
    /// Raised only for bindings on the card or its descendants that set NotifyOnSourceUpdated;
    /// e.Property names the bound target property.
    /// </summary>
    public IObservable<DataTransferEventArgs> SourceUpdated =>
        Observable.Create<DataTransferEventArgs>(
            (obs) =>
            {
                EventHandler<DataTransferEventArgs> h = (sender, e) => obs.OnNext(e);

                _data.SourceUpdated +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.SourceUpdated -=
                        h;
                });
            }
        );

    /// <summary>
    /// Likewise needs NotifyOnTargetUpdated on the binding. It fires when a source value is pushed
    /// into the target.
    /// </summary>
    public IObservable<DataTransferEventArgs> TargetUpdated =>
        Observable.Create<DataTransferEventArgs>(
            (obs) =>
            {
                EventHandler<DataTransferEventArgs> h = (sender, e) => obs.OnNext(e);

                _data.TargetUpdated +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.TargetUpdated -=
                        h;
                });
            }
        );

    /// <summary>
    /// Raised as the card's tooltip closes; the args carry no value and only Handled can be set.
    /// </summary>
    public IObservable<ToolTipEventArgs> ToolTipClosing =>
        Observable.Create<ToolTipEventArgs>(
            (obs) =>
            {
                ToolTipEventHandler h = (sender, e) => obs.OnNext(e);

                _data.ToolTipClosing +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.ToolTipClosing -=
                        h;
                });
            }
        );

    /// <summary>
    /// Marking e.Handled in OnNext prevents the tooltip from showing, so a subscriber can suppress
    /// it case by case.
    /// </summary>
    public IObservable<ToolTipEventArgs> ToolTipOpening =>
        Observable.Create<ToolTipEventArgs>(
            (obs) =>
            {
                ToolTipEventHandler h = (sender, e) => obs.OnNext(e);

                _data.ToolTipOpening +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.ToolTipOpening -=
                        h;
                });
            }
        );

    /// <summary>
    /// Pairs with Loaded. Disposing subscriptions here ends them when the card leaves the tree, but
    /// Loaded may fire again later.
    /// </summary>
    public IObservable<RoutedEventArgs> Unloaded =>
        Observable.Create<RoutedEventArgs>(
            (obs) =>
            {
                RoutedEventHandler h = (sender, e) => obs.OnNext(e);

                _data.Unloaded +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.Unloaded -=
                        h;
                });
            }
        );

    /// <summary>
    /// Raised by Control for a double-click. The ordinary MouseDown stream still emits for each
    /// press, with e.ClickCount reaching 2 on the second.
    /// </summary>
    public IObservable<MouseButtonEventArgs> MouseDoubleClick =>
        Observable.Create<MouseButtonEventArgs>(
            (obs) =>
            {
                MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);

                _data.MouseDoubleClick +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.MouseDoubleClick -=
                        h;
                });
            }
        );

    /// <summary>
    /// Tunneling form, raised before MouseDoubleClick. Like every stream here, it ends only when
    /// its subscription is disposed.
    /// </summary>
    public IObservable<MouseButtonEventArgs> PreviewMouseDoubleClick =>
        Observable.Create<MouseButtonEventArgs>(
            (obs) =>
            {
                MouseButtonEventHandler h = (sender, e) => obs.OnNext(e);

                _data.PreviewMouseDoubleClick +=
                    h;

                return Disposable.Create(() =>
                {
                    _data.PreviewMouseDoubleClick -=
                        h;
                });
            }
        );
}
