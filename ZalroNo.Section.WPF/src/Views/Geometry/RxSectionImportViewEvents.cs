/*
 * Turns the events of one SectionImportView element into IObservable streams of each event's
 * argument object, so that input, focus, drag-and-drop, layout and lifetime notifications can be
 * combined with Reactive Extensions operators. Each property getter builds a new deferred
 * observable with Observable.Create. No handler is attached to the element until Subscribe is
 * called; each subscription then attaches its own handler, and disposing the subscription removes
 * it again. The only shared state is the wrapped element in _data, so every stream from one
 * instance watches the same element. The streams carry no sender, and nothing here calls
 * OnCompleted or OnError, so a subscription lasts until it is disposed.
 */
using System;
using System.Windows;
using System.Reactive.Disposables;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
namespace ZalroNo.Section.WPF.Views.Geometry;
internal class RxSectionImportViewEvents{
/// <summary>
/// The element whose events every property attaches to. It is assigned once in the constructor and
/// is read on each Subscribe call, not when a property getter runs.
/// </summary>
private readonly SectionImportView _data;

/// <summary>
/// Only stores the element; no handler is attached at construction. A null argument is not rejected
/// here, and the first dereference of it happens later, inside a Subscribe call on one of the
/// streams.
/// </summary>
public RxSectionImportViewEvents(SectionImportView data){

    _data=data;
}

/// <summary>
/// Raised when a drag enters the element's bounds. Reading this property twice yields two
/// independent observables. Subscribing twice, to either of them, attaches two handlers, so every
/// raised event reaches both observers separately.
/// </summary>
public IObservable<System.Windows.DragEventArgs> DragEnter{
   get {

        // The subscribe function runs once per Subscribe call, on the subscribing thread, and the
        // += below happens at that moment. An observer that subscribes after an event was raised
        // never sees that event, because nothing is buffered or replayed.
        return System.Reactive.Linq.Observable.Create<System.Windows.DragEventArgs>(obs =>
        {
            // The lambda drops sender and forwards only the argument. OnNext runs synchronously
            // inside the element's event invocation, so a change a subscriber makes to the
            // argument, such as setting Handled on routed arguments, is seen by WPF before routing
            // continues. That stops holding once an operator like ObserveOn moves delivery to
            // another scheduler.
            DragEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.DragEnter +=handler;
            // Disposing removes the exact handler instance added above. Until then, the element's
            // event list keeps the handler, and through it the observer, reachable. Rx's
            // Disposable.Create runs its action only once, so a second Dispose does not remove
            // again. Every property below repeats this subscribe, forward and detach pattern with
            // its own event.
            return System.Reactive.Disposables.Disposable.Create(()=>_data.DragEnter -=handler);
        });
    }
}
/// <summary>
/// Raised when a drag leaves the element. DragEnter and this stream share no state, so a caller
/// that wants to know whether a drag is currently over the element must combine the two streams
/// itself.
/// </summary>
public IObservable<System.Windows.DragEventArgs> DragLeave{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.DragEventArgs>(obs =>
        {
            DragEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.DragLeave +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.DragLeave -=handler);
        });
    }
}
/// <summary>
/// Raised repeatedly while a drag moves over the element. WPF reads e.Effects after the handlers
/// return, so a subscriber must set the allowed effect synchronously in OnNext. A Throttle or
/// ObserveOn placed before that assignment would make it arrive after WPF has already read the
/// value.
/// </summary>
public IObservable<System.Windows.DragEventArgs> DragOver{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.DragEventArgs>(obs =>
        {
            DragEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.DragOver +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.DragOver -=handler);
        });
    }
}
/// <summary>
/// Carries the dropped payload in e.Data. Two subscribers both receive the same DragEventArgs
/// instance, so each sees any change to Effects or Handled that the other made earlier in the same
/// invocation.
/// </summary>
public IObservable<System.Windows.DragEventArgs> Drop{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.DragEventArgs>(obs =>
        {
            DragEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.Drop +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.Drop -=handler);
        });
    }
}
/// <summary>
/// Dependency-property change notifications like this one are plain CLR events, not routed ones.
/// Their argument is a DependencyPropertyChangedEventArgs struct with OldValue and NewValue as
/// boxed objects and no Handled flag, and each OnNext passes its own copy of the struct.
/// </summary>
public IObservable<System.Windows.DependencyPropertyChangedEventArgs> FocusableChanged{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            System.Windows.DependencyPropertyChangedEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.FocusableChanged +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.FocusableChanged -=handler);
        });
    }
}
/// <summary>
/// Raised on the drag source while its own drag is in progress. e.UseDefaultCursors, and any cursor
/// set through Mouse.SetCursor, must be changed inside OnNext, because WPF reads them as soon as
/// the handler returns.
/// </summary>
public IObservable<System.Windows.GiveFeedbackEventArgs> GiveFeedback{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.GiveFeedbackEventArgs>(obs =>
        {
            GiveFeedbackEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.GiveFeedback +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.GiveFeedback -=handler);
        });
    }
}
/// <summary>
/// A bubbling routed event, so it also fires when logical focus lands on a descendant.
/// e.OriginalSource names the element that actually received focus.
/// </summary>
public IObservable<System.Windows.RoutedEventArgs> GotFocus{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.RoutedEventArgs>(obs =>
        {
            RoutedEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.GotFocus +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.GotFocus -=handler);
        });
    }
}
/// <summary>
/// e.OldFocus and e.NewFocus name the elements that lost and gained keyboard focus. Because the
/// event bubbles, a move between two children of the element also produces a value here.
/// </summary>
public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> GotKeyboardFocus{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs =>
        {
            KeyboardFocusChangedEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.GotKeyboardFocus +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.GotKeyboardFocus -=handler);
        });
    }
}
/// <summary>
/// Raised after mouse capture is taken by the element or, through bubbling, by a descendant.
/// Together with LostMouseCapture, it brackets one capture session.
/// </summary>
public IObservable<System.Windows.Input.MouseEventArgs> GotMouseCapture{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
        {
            MouseEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.GotMouseCapture +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.GotMouseCapture -=handler);
        });
    }
}
/// <summary>
/// The stylus counterpart of mouse capture. Its StylusEventArgs identifies the capturing device
/// through e.StylusDevice.
/// </summary>
public IObservable<System.Windows.Input.StylusEventArgs> GotStylusCapture{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
        {
            StylusEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.GotStylusCapture +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.GotStylusCapture -=handler);
        });
    }
}
/// <summary>
/// Touch events use the generic EventHandler&lt;TouchEventArgs&gt; delegate rather than a dedicated
/// one, which is why the handler type differs from its neighbours. e.TouchDevice identifies which
/// contact took capture.
/// </summary>
public IObservable<System.Windows.Input.TouchEventArgs> GotTouchCapture{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
        {
            EventHandler<System.Windows.Input.TouchEventArgs> handler =(sender,e)=> obs.OnNext(e);
            _data.GotTouchCapture +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.GotTouchCapture -=handler);
        });
    }
}
/// <summary>
/// NewValue is a boxed bool. For example, disabling the element yields OldValue true and NewValue
/// false, so (bool)e.NewValue gives false.
/// </summary>
public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsEnabledChanged{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            System.Windows.DependencyPropertyChangedEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.IsEnabledChanged +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.IsEnabledChanged -=handler);
        });
    }
}
/// <summary>
/// Reports changes of IsHitTestVisible. While it is false, the element receives no mouse or stylus
/// input, so those streams in this class stay silent until the value flips back to true.
/// </summary>
public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            System.Windows.DependencyPropertyChangedEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.IsHitTestVisibleChanged +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.IsHitTestVisibleChanged -=handler);
        });
    }
}
/// <summary>
/// Unlike GotKeyboardFocus, this fires only when the element itself gains or loses keyboard focus,
/// not a descendant, and it is not routed.
/// </summary>
public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            System.Windows.DependencyPropertyChangedEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.IsKeyboardFocusedChanged +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.IsKeyboardFocusedChanged -=handler);
        });
    }
}
/// <summary>
/// The value is true while keyboard focus is on the element or any descendant. Moving focus between
/// two children leaves it true and raises nothing, so this fires less often than GotKeyboardFocus.
/// </summary>
public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            System.Windows.DependencyPropertyChangedEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.IsKeyboardFocusWithinChanged +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.IsKeyboardFocusWithinChanged -=handler);
        });
    }
}
/// <summary>
/// The property-change form of mouse capture, limited to capture held by this element itself.
/// Capture held by a child does not change it.
/// </summary>
public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsMouseCapturedChanged{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            System.Windows.DependencyPropertyChangedEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.IsMouseCapturedChanged +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.IsMouseCapturedChanged -=handler);
        });
    }
}
/// <summary>
/// Covers mouse capture held by the element or any descendant. Passing capture from one child to
/// another therefore leaves the value true and raises nothing.
/// </summary>
public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            System.Windows.DependencyPropertyChangedEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.IsMouseCaptureWithinChanged +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.IsMouseCaptureWithinChanged -=handler);
        });
    }
}
/// <summary>
/// Changes when the pointer moves onto or off the element itself. Moving onto a child counts as
/// leaving, because the child is then the element directly under the mouse.
/// </summary>
public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            System.Windows.DependencyPropertyChangedEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.IsMouseDirectlyOverChanged +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.IsMouseDirectlyOverChanged -=handler);
        });
    }
}
/// <summary>
/// Stylus capture held by this element alone. Compare IsStylusCaptureWithinChanged, which also
/// counts descendants.
/// </summary>
public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsStylusCapturedChanged{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            System.Windows.DependencyPropertyChangedEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.IsStylusCapturedChanged +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.IsStylusCapturedChanged -=handler);
        });
    }
}
/// <summary>
/// True while the element or any descendant holds stylus capture. Like the mouse variant, it
/// changes only when capture enters or leaves the whole subtree.
/// </summary>
public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            System.Windows.DependencyPropertyChangedEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.IsStylusCaptureWithinChanged +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.IsStylusCaptureWithinChanged -=handler);
        });
    }
}
/// <summary>
/// As with the mouse variant, a child under the stylus makes this false for the element itself.
/// </summary>
public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            System.Windows.DependencyPropertyChangedEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.IsStylusDirectlyOverChanged +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.IsStylusDirectlyOverChanged -=handler);
        });
    }
}
/// <summary>
/// IsVisible depends on the element's own Visibility, on its ancestors and on being part of a
/// displayed tree. This stream can therefore fire when a parent collapses, even though the
/// element's own Visibility never changed.
/// </summary>
public IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsVisibleChanged{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            System.Windows.DependencyPropertyChangedEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.IsVisibleChanged +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.IsVisibleChanged -=handler);
        });
    }
}
/// <summary>
/// A bubbling key event. While Alt is held, e.Key reports Key.System and the real key is in
/// e.SystemKey, so a filter on e.Key alone misses Alt combinations. The += form does not request
/// handled events, so keys a child already marked handled never reach this stream.
/// </summary>
public IObservable<System.Windows.Input.KeyEventArgs> KeyDown{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.KeyEventArgs>(obs =>
        {
            KeyEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.KeyDown +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.KeyDown -=handler);
        });
    }
}
/// <summary>
/// A held key produces repeated KeyDown values with e.IsRepeat true, but only one KeyUp value when
/// it is released.
/// </summary>
public IObservable<System.Windows.Input.KeyEventArgs> KeyUp{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.KeyEventArgs>(obs =>
        {
            KeyEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.KeyUp +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.KeyUp -=handler);
        });
    }
}
/// <summary>
/// Raised by the layout system after layout passes on the element's dispatcher, not only when this
/// element's own layout changed, and its sender is null. It can fire very often, and work done in
/// OnNext runs after each of those passes.
/// </summary>
public IObservable<System.EventArgs> LayoutUpdated{
   get {

        return System.Reactive.Linq.Observable.Create<System.EventArgs>(obs =>
        {
            EventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.LayoutUpdated +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.LayoutUpdated -=handler);
        });
    }
}
/// <summary>
/// The logical focus loss counterpart of GotFocus, bubbling from descendants. OriginalSource tells
/// which element lost focus.
/// </summary>
public IObservable<System.Windows.RoutedEventArgs> LostFocus{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.RoutedEventArgs>(obs =>
        {
            RoutedEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.LostFocus +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.LostFocus -=handler);
        });
    }
}
/// <summary>
/// e.NewFocus is the element receiving keyboard focus next, or null when focus moves to no element.
/// </summary>
public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> LostKeyboardFocus{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs =>
        {
            KeyboardFocusChangedEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.LostKeyboardFocus +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.LostKeyboardFocus -=handler);
        });
    }
}
/// <summary>
/// Raised whenever capture ends, including when the system takes capture away, not only after an
/// explicit release. A stream that starts on GotMouseCapture can therefore treat a value here as
/// its end.
/// </summary>
public IObservable<System.Windows.Input.MouseEventArgs> LostMouseCapture{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
        {
            MouseEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.LostMouseCapture +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.LostMouseCapture -=handler);
        });
    }
}
/// <summary>
/// The stylus counterpart of LostMouseCapture, delivered with the StylusEventArgs of the device
/// that released capture.
/// </summary>
public IObservable<System.Windows.Input.StylusEventArgs> LostStylusCapture{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
        {
            StylusEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.LostStylusCapture +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.LostStylusCapture -=handler);
        });
    }
}
/// <summary>
/// Raised when a touch device releases capture. Like the other touch streams, it uses
/// EventHandler&lt;TouchEventArgs&gt;, and e.TouchDevice identifies the contact.
/// </summary>
public IObservable<System.Windows.Input.TouchEventArgs> LostTouchCapture{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
        {
            EventHandler<System.Windows.Input.TouchEventArgs> handler =(sender,e)=> obs.OnNext(e);
            _data.LostTouchCapture +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.LostTouchCapture -=handler);
        });
    }
}
/// <summary>
/// Manipulation streams only produce values while IsManipulationEnabled is true on the element or a
/// descendant. This one reports, in e.BoundaryFeedback, how far a manipulation went past its
/// container's bounds.
/// </summary>
public IObservable<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs>(obs =>
        {
            EventHandler<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> handler =(sender,e)=> obs.OnNext(e);
            _data.ManipulationBoundaryFeedback +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.ManipulationBoundaryFeedback -=handler);
        });
    }
}
/// <summary>
/// The last event of a manipulation, raised after any inertia phase. e.TotalManipulation holds the
/// cumulative translation, rotation and scale of the whole gesture.
/// </summary>
public IObservable<System.Windows.Input.ManipulationCompletedEventArgs> ManipulationCompleted{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.ManipulationCompletedEventArgs>(obs =>
        {
            EventHandler<System.Windows.Input.ManipulationCompletedEventArgs> handler =(sender,e)=> obs.OnNext(e);
            _data.ManipulationCompleted +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.ManipulationCompleted -=handler);
        });
    }
}
/// <summary>
/// Fires many times during one gesture. e.DeltaManipulation is the change since the previous value,
/// and e.CumulativeManipulation is the total so far. For example, translations of 5 and then 7
/// pixels give a cumulative translation of 12.
/// </summary>
public IObservable<System.Windows.Input.ManipulationDeltaEventArgs> ManipulationDelta{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.ManipulationDeltaEventArgs>(obs =>
        {
            EventHandler<System.Windows.Input.ManipulationDeltaEventArgs> handler =(sender,e)=> obs.OnNext(e);
            _data.ManipulationDelta +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.ManipulationDelta -=handler);
        });
    }
}
/// <summary>
/// Raised when contacts lift while moving. e.InitialVelocities gives the release velocities, and
/// behaviours such as e.TranslationBehavior.DesiredDeceleration only take effect if they are set
/// synchronously inside OnNext.
/// </summary>
public IObservable<System.Windows.Input.ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.ManipulationInertiaStartingEventArgs>(obs =>
        {
            EventHandler<System.Windows.Input.ManipulationInertiaStartingEventArgs> handler =(sender,e)=> obs.OnNext(e);
            _data.ManipulationInertiaStarting +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.ManipulationInertiaStarting -=handler);
        });
    }
}
/// <summary>
/// e.ManipulationOrigin gives the point where the manipulation began, relative to the manipulation
/// container.
/// </summary>
public IObservable<System.Windows.Input.ManipulationStartedEventArgs> ManipulationStarted{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.ManipulationStartedEventArgs>(obs =>
        {
            EventHandler<System.Windows.Input.ManipulationStartedEventArgs> handler =(sender,e)=> obs.OnNext(e);
            _data.ManipulationStarted +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.ManipulationStarted -=handler);
        });
    }
}
/// <summary>
/// The first manipulation event. WPF reads e.ManipulationContainer and e.Mode after the handlers
/// return, so they must be set within OnNext and not after a scheduler hop.
/// </summary>
public IObservable<System.Windows.Input.ManipulationStartingEventArgs> ManipulationStarting{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.ManipulationStartingEventArgs>(obs =>
        {
            EventHandler<System.Windows.Input.ManipulationStartingEventArgs> handler =(sender,e)=> obs.OnNext(e);
            _data.ManipulationStarting +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.ManipulationStarting -=handler);
        });
    }
}
/// <summary>
/// Covers any mouse button; e.ChangedButton says which one. e.ClickCount counts rapid presses, for
/// example 2 on the second press of a double-click.
/// </summary>
public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseDown{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.MouseDown +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.MouseDown -=handler);
        });
    }
}
/// <summary>
/// Raised on this element only, not bubbled up from children, so moving between children inside the
/// element does not produce new values.
/// </summary>
public IObservable<System.Windows.Input.MouseEventArgs> MouseEnter{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
        {
            MouseEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.MouseEnter +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.MouseEnter -=handler);
        });
    }
}
/// <summary>
/// Uses the same direct routing as MouseEnter. It is raised when the pointer leaves the element's
/// bounds, children included.
/// </summary>
public IObservable<System.Windows.Input.MouseEventArgs> MouseLeave{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
        {
            MouseEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.MouseLeave +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.MouseLeave -=handler);
        });
    }
}
/// <summary>
/// A left-button-only view of the press that also appears on the MouseDown stream. e.ChangedButton
/// is always MouseButton.Left here.
/// </summary>
public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseLeftButtonDown{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.MouseLeftButtonDown +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.MouseLeftButtonDown -=handler);
        });
    }
}
/// <summary>
/// A click is a left press followed by this release. Pairing the two streams, for example a press
/// projected to the next release with Take(1), gives one value per click.
/// </summary>
public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseLeftButtonUp{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.MouseLeftButtonUp +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.MouseLeftButtonUp -=handler);
        });
    }
}
/// <summary>
/// A high-frequency stream. e.GetPosition with an element converts the pointer into that element's
/// coordinates, and work in OnNext runs on the UI thread between moves.
/// </summary>
public IObservable<System.Windows.Input.MouseEventArgs> MouseMove{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
        {
            MouseEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.MouseMove +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.MouseMove -=handler);
        });
    }
}
/// <summary>
/// A right-button press. Arrives on the MouseDown stream as well, with e.ChangedButton set to
/// MouseButton.Right.
/// </summary>
public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseRightButtonDown{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.MouseRightButtonDown +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.MouseRightButtonDown -=handler);
        });
    }
}
/// <summary>
/// Right-button release. WPF opens an element's context menu in response to this release, so
/// ContextMenuOpening values normally come just after values here.
/// </summary>
public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseRightButtonUp{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.MouseRightButtonUp +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.MouseRightButtonUp -=handler);
        });
    }
}
/// <summary>
/// The release of any button, with e.ChangedButton naming it and e.ButtonState reporting Released.
/// </summary>
public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseUp{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.MouseUp +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.MouseUp -=handler);
        });
    }
}
/// <summary>
/// e.Delta is signed, and one wheel line is Mouse.MouseWheelDeltaForOneLine, which is 120. For
/// example, one notch toward the user gives -120, and two notches away give 240, which is two
/// lines.
/// </summary>
public IObservable<System.Windows.Input.MouseWheelEventArgs> MouseWheel{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseWheelEventArgs>(obs =>
        {
            MouseWheelEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.MouseWheel +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.MouseWheel -=handler);
        });
    }
}
/// <summary>
/// Preview streams carry tunneling events that travel from the root down to the element before the
/// matching bubbling event. Setting e.Handled here therefore keeps the bubbling DragEnter stream
/// from receiving the same drag.
/// </summary>
public IObservable<System.Windows.DragEventArgs> PreviewDragEnter{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.DragEventArgs>(obs =>
        {
            DragEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewDragEnter +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewDragEnter -=handler);
        });
    }
}
/// <summary>
/// The tunneling form of DragLeave. It shares its argument object with the later bubbling event, so
/// Handled set here suppresses DragLeave.
/// </summary>
public IObservable<System.Windows.DragEventArgs> PreviewDragLeave{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.DragEventArgs>(obs =>
        {
            DragEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewDragLeave +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewDragLeave -=handler);
        });
    }
}
/// <summary>
/// Runs before any child sees DragOver. Setting e.Effects and e.Handled here decides the drop
/// effect even over children that would set their own.
/// </summary>
public IObservable<System.Windows.DragEventArgs> PreviewDragOver{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.DragEventArgs>(obs =>
        {
            DragEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewDragOver +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewDragOver -=handler);
        });
    }
}
/// <summary>
/// Runs before Drop reaches children. Marking e.Handled here keeps children, and the bubbling Drop
/// stream, from processing the same drop.
/// </summary>
public IObservable<System.Windows.DragEventArgs> PreviewDrop{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.DragEventArgs>(obs =>
        {
            DragEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewDrop +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewDrop -=handler);
        });
    }
}
/// <summary>
/// The tunneling form of GiveFeedback, raised on the drag source before the bubbling form. Handling
/// it here suppresses GiveFeedback.
/// </summary>
public IObservable<System.Windows.GiveFeedbackEventArgs> PreviewGiveFeedback{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.GiveFeedbackEventArgs>(obs =>
        {
            GiveFeedbackEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewGiveFeedback +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewGiveFeedback -=handler);
        });
    }
}
/// <summary>
/// Setting e.Handled in this preview focus event cancels the focus change, so a subscriber can keep
/// keyboard focus from moving into the element or its children.
/// </summary>
public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs =>
        {
            KeyboardFocusChangedEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewGotKeyboardFocus +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewGotKeyboardFocus -=handler);
        });
    }
}
/// <summary>
/// Receives keys before children such as text boxes act on them, so key shortcuts meant to win over
/// child controls belong on this stream rather than on KeyDown.
/// </summary>
public IObservable<System.Windows.Input.KeyEventArgs> PreviewKeyDown{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.KeyEventArgs>(obs =>
        {
            KeyEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewKeyDown +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewKeyDown -=handler);
        });
    }
}
/// <summary>
/// The tunneling form of KeyUp, arriving before children process the release.
/// </summary>
public IObservable<System.Windows.Input.KeyEventArgs> PreviewKeyUp{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.KeyEventArgs>(obs =>
        {
            KeyEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewKeyUp +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewKeyUp -=handler);
        });
    }
}
/// <summary>
/// Handling this preview event cancels keyboard focus leaving, so focus stays where it is and
/// LostKeyboardFocus is not raised.
/// </summary>
public IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs =>
        {
            KeyboardFocusChangedEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewLostKeyboardFocus +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewLostKeyboardFocus -=handler);
        });
    }
}
/// <summary>
/// The tunneling form of MouseDown, reaching the element before any child acts on the press.
/// </summary>
public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseDown{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewMouseDown +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewMouseDown -=handler);
        });
    }
}
/// <summary>
/// Fires even when a child such as a Button later handles the click, because the tunneling stage
/// reaches this element before the child.
/// </summary>
public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseLeftButtonDown{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewMouseLeftButtonDown +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewMouseLeftButtonDown -=handler);
        });
    }
}
/// <summary>
/// The tunneling left-button release, arriving before children see it and before MouseLeftButtonUp.
/// </summary>
public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseLeftButtonUp{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewMouseLeftButtonUp +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewMouseLeftButtonUp -=handler);
        });
    }
}
/// <summary>
/// The tunneling form of MouseMove. It sees every move over the element and its children, even when
/// a child handles the bubbling move.
/// </summary>
public IObservable<System.Windows.Input.MouseEventArgs> PreviewMouseMove{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
        {
            MouseEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewMouseMove +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewMouseMove -=handler);
        });
    }
}
/// <summary>
/// The tunneling right-button press. Handling it here keeps children from reacting to the press.
/// </summary>
public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseRightButtonDown{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewMouseRightButtonDown +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewMouseRightButtonDown -=handler);
        });
    }
}
/// <summary>
/// The tunneling right-button release. Handling it keeps the bubbling release, and with it the
/// default context menu opening, from happening.
/// </summary>
public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseRightButtonUp{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewMouseRightButtonUp +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewMouseRightButtonUp -=handler);
        });
    }
}
/// <summary>
/// The tunneling release of any button, with e.ChangedButton naming it.
/// </summary>
public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseUp{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewMouseUp +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewMouseUp -=handler);
        });
    }
}
/// <summary>
/// Tunnels before a child ScrollViewer handles the wheel. Marking e.Handled here keeps that scroll
/// from happening, which is not possible from the bubbling MouseWheel stream.
/// </summary>
public IObservable<System.Windows.Input.MouseWheelEventArgs> PreviewMouseWheel{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseWheelEventArgs>(obs =>
        {
            MouseWheelEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewMouseWheel +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewMouseWheel -=handler);
        });
    }
}
/// <summary>
/// Raised on the drag source when keyboard or button state changes during a drag. e.Action decides
/// whether the drag continues, drops or cancels.
/// </summary>
public IObservable<System.Windows.QueryContinueDragEventArgs> PreviewQueryContinueDrag{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.QueryContinueDragEventArgs>(obs =>
        {
            QueryContinueDragEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewQueryContinueDrag +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewQueryContinueDrag -=handler);
        });
    }
}
/// <summary>
/// e.StylusButton identifies which pen barrel button was pressed, before children see the press.
/// </summary>
public IObservable<System.Windows.Input.StylusButtonEventArgs> PreviewStylusButtonDown{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs =>
        {
            StylusButtonEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewStylusButtonDown +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewStylusButtonDown -=handler);
        });
    }
}
/// <summary>
/// The tunneling release of a pen barrel button, carrying the same StylusButtonEventArgs shape as
/// the press.
/// </summary>
public IObservable<System.Windows.Input.StylusButtonEventArgs> PreviewStylusButtonUp{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs =>
        {
            StylusButtonEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewStylusButtonUp +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewStylusButtonUp -=handler);
        });
    }
}
/// <summary>
/// e.TapCount counts rapid taps of the pen tip, much like ClickCount for the mouse.
/// </summary>
public IObservable<System.Windows.Input.StylusDownEventArgs> PreviewStylusDown{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusDownEventArgs>(obs =>
        {
            StylusDownEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewStylusDown +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewStylusDown -=handler);
        });
    }
}
/// <summary>
/// Raised while the pen hovers over the element without touching it.
/// </summary>
public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusInAirMove{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
        {
            StylusEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewStylusInAirMove +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewStylusInAirMove -=handler);
        });
    }
}
/// <summary>
/// Raised when the pen comes within the digitizer's detection range over the element.
/// </summary>
public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusInRange{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
        {
            StylusEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewStylusInRange +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewStylusInRange -=handler);
        });
    }
}
/// <summary>
/// Raised while the pen tip moves in contact with the screen, before children see the move.
/// </summary>
public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusMove{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
        {
            StylusEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewStylusMove +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewStylusMove -=handler);
        });
    }
}
/// <summary>
/// Raised when the pen leaves detection range, ending the in-air values started by
/// PreviewStylusInRange.
/// </summary>
public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusOutOfRange{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
        {
            StylusEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewStylusOutOfRange +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewStylusOutOfRange -=handler);
        });
    }
}
/// <summary>
/// e.SystemGesture names the recognized gesture, such as Tap or Drag, before children see it.
/// </summary>
public IObservable<System.Windows.Input.StylusSystemGestureEventArgs> PreviewStylusSystemGesture{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusSystemGestureEventArgs>(obs =>
        {
            StylusSystemGestureEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewStylusSystemGesture +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewStylusSystemGesture -=handler);
        });
    }
}
/// <summary>
/// The pen tip lifting from the screen, in the tunneling stage.
/// </summary>
public IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusUp{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
        {
            StylusEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewStylusUp +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewStylusUp -=handler);
        });
    }
}
/// <summary>
/// e.Text holds the composed characters. Handling the event here blocks them from reaching a text
/// box, which allows filtering per character, for example rejecting "a" while letting "7" through.
/// </summary>
public IObservable<System.Windows.Input.TextCompositionEventArgs> PreviewTextInput{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.TextCompositionEventArgs>(obs =>
        {
            TextCompositionEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewTextInput +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewTextInput -=handler);
        });
    }
}
/// <summary>
/// Unhandled touch input is promoted to mouse events, so one finger can produce values both here
/// and on PreviewMouseDown.
/// </summary>
public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchDown{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
        {
            EventHandler<System.Windows.Input.TouchEventArgs> handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewTouchDown +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewTouchDown -=handler);
        });
    }
}
/// <summary>
/// e.GetTouchPoint with an element gives the contact position in that element's coordinates.
/// Several fingers interleave their values on this one stream.
/// </summary>
public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchMove{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
        {
            EventHandler<System.Windows.Input.TouchEventArgs> handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewTouchMove +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewTouchMove -=handler);
        });
    }
}
/// <summary>
/// The lift of a touch contact, tunneling before TouchUp. e.TouchDevice.Id matches the value seen
/// on PreviewTouchDown.
/// </summary>
public IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchUp{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
        {
            EventHandler<System.Windows.Input.TouchEventArgs> handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewTouchUp +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewTouchUp -=handler);
        });
    }
}
/// <summary>
/// When e.EscapePressed is true the drag is cancelled by default. Setting e.Action in OnNext
/// overrides that, for example to DragAction.Cancel to end the drag early.
/// </summary>
public IObservable<System.Windows.QueryContinueDragEventArgs> QueryContinueDrag{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.QueryContinueDragEventArgs>(obs =>
        {
            QueryContinueDragEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.QueryContinueDrag +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.QueryContinueDrag -=handler);
        });
    }
}
/// <summary>
/// Setting e.Cursor together with e.Handled in OnNext picks the cursor shown over the element for
/// the current pointer position.
/// </summary>
public IObservable<System.Windows.Input.QueryCursorEventArgs> QueryCursor{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.QueryCursorEventArgs>(obs =>
        {
            QueryCursorEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.QueryCursor +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.QueryCursor -=handler);
        });
    }
}
/// <summary>
/// e.StylusButton names the barrel button that was pressed, after children had the chance to handle
/// it.
/// </summary>
public IObservable<System.Windows.Input.StylusButtonEventArgs> StylusButtonDown{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs =>
        {
            StylusButtonEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.StylusButtonDown +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.StylusButtonDown -=handler);
        });
    }
}
/// <summary>
/// The bubbling release of a pen barrel button.
/// </summary>
public IObservable<System.Windows.Input.StylusButtonEventArgs> StylusButtonUp{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs =>
        {
            StylusButtonEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.StylusButtonUp +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.StylusButtonUp -=handler);
        });
    }
}
/// <summary>
/// e.TapCount rises with rapid taps, for example 2 on the second tap of a double-tap.
/// </summary>
public IObservable<System.Windows.Input.StylusDownEventArgs> StylusDown{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusDownEventArgs>(obs =>
        {
            StylusDownEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.StylusDown +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.StylusDown -=handler);
        });
    }
}
/// <summary>
/// Raised when the pen moves into the element's bounds, the stylus counterpart of MouseEnter.
/// </summary>
public IObservable<System.Windows.Input.StylusEventArgs> StylusEnter{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
        {
            StylusEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.StylusEnter +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.StylusEnter -=handler);
        });
    }
}
/// <summary>
/// The bubbling hover move of a pen that is not touching the screen.
/// </summary>
public IObservable<System.Windows.Input.StylusEventArgs> StylusInAirMove{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
        {
            StylusEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.StylusInAirMove +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.StylusInAirMove -=handler);
        });
    }
}
/// <summary>
/// The bubbling counterpart of PreviewStylusInRange.
/// </summary>
public IObservable<System.Windows.Input.StylusEventArgs> StylusInRange{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
        {
            StylusEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.StylusInRange +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.StylusInRange -=handler);
        });
    }
}
/// <summary>
/// Raised when the pen moves out of the element's bounds.
/// </summary>
public IObservable<System.Windows.Input.StylusEventArgs> StylusLeave{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
        {
            StylusEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.StylusLeave +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.StylusLeave -=handler);
        });
    }
}
/// <summary>
/// The bubbling contact move of the pen tip. It is skipped when a child or a preview subscriber
/// marked the event handled.
/// </summary>
public IObservable<System.Windows.Input.StylusEventArgs> StylusMove{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
        {
            StylusEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.StylusMove +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.StylusMove -=handler);
        });
    }
}
/// <summary>
/// The bubbling counterpart of PreviewStylusOutOfRange.
/// </summary>
public IObservable<System.Windows.Input.StylusEventArgs> StylusOutOfRange{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
        {
            StylusEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.StylusOutOfRange +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.StylusOutOfRange -=handler);
        });
    }
}
/// <summary>
/// The bubbling system gesture. e.SystemGesture names the recognized gesture.
/// </summary>
public IObservable<System.Windows.Input.StylusSystemGestureEventArgs> StylusSystemGesture{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusSystemGestureEventArgs>(obs =>
        {
            StylusSystemGestureEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.StylusSystemGesture +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.StylusSystemGesture -=handler);
        });
    }
}
/// <summary>
/// The bubbling lift of the pen tip, after children had a chance to handle it.
/// </summary>
public IObservable<System.Windows.Input.StylusEventArgs> StylusUp{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
        {
            StylusEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.StylusUp +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.StylusUp -=handler);
        });
    }
}
/// <summary>
/// Controls such as TextBox handle text input themselves, so this stream may stay empty while the
/// user types into them. PreviewTextInput still receives those characters.
/// </summary>
public IObservable<System.Windows.Input.TextCompositionEventArgs> TextInput{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.TextCompositionEventArgs>(obs =>
        {
            TextCompositionEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.TextInput +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.TextInput -=handler);
        });
    }
}
/// <summary>
/// e.TouchDevice.Id separates contacts. With two fingers down, two values arrive here with
/// different Ids.
/// </summary>
public IObservable<System.Windows.Input.TouchEventArgs> TouchDown{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
        {
            EventHandler<System.Windows.Input.TouchEventArgs> handler =(sender,e)=> obs.OnNext(e);
            _data.TouchDown +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.TouchDown -=handler);
        });
    }
}
/// <summary>
/// Raised when a contact moves into the element's bounds, including a finger that went down
/// elsewhere.
/// </summary>
public IObservable<System.Windows.Input.TouchEventArgs> TouchEnter{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
        {
            EventHandler<System.Windows.Input.TouchEventArgs> handler =(sender,e)=> obs.OnNext(e);
            _data.TouchEnter +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.TouchEnter -=handler);
        });
    }
}
/// <summary>
/// Raised when a contact moves out of the element's bounds or lifts while over it.
/// </summary>
public IObservable<System.Windows.Input.TouchEventArgs> TouchLeave{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
        {
            EventHandler<System.Windows.Input.TouchEventArgs> handler =(sender,e)=> obs.OnNext(e);
            _data.TouchLeave +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.TouchLeave -=handler);
        });
    }
}
/// <summary>
/// The bubbling touch move. Values from several contacts interleave, so per-finger logic should
/// group values by e.TouchDevice.Id.
/// </summary>
public IObservable<System.Windows.Input.TouchEventArgs> TouchMove{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
        {
            EventHandler<System.Windows.Input.TouchEventArgs> handler =(sender,e)=> obs.OnNext(e);
            _data.TouchMove +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.TouchMove -=handler);
        });
    }
}
/// <summary>
/// The bubbling lift of a contact, arriving after any capture release reported on LostTouchCapture.
/// </summary>
public IObservable<System.Windows.Input.TouchEventArgs> TouchUp{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
        {
            EventHandler<System.Windows.Input.TouchEventArgs> handler =(sender,e)=> obs.OnNext(e);
            _data.TouchUp +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.TouchUp -=handler);
        });
    }
}
/// <summary>
/// Raised as the element's context menu closes, which makes it the end of a menu session that
/// ContextMenuOpening starts.
/// </summary>
public IObservable<System.Windows.Controls.ContextMenuEventArgs> ContextMenuClosing{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Controls.ContextMenuEventArgs>(obs =>
        {
            ContextMenuEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.ContextMenuClosing +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.ContextMenuClosing -=handler);
        });
    }
}
/// <summary>
/// Setting e.Handled in OnNext keeps the menu from opening. The decision must be made
/// synchronously, before WPF continues after the handlers return.
/// </summary>
public IObservable<System.Windows.Controls.ContextMenuEventArgs> ContextMenuOpening{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Controls.ContextMenuEventArgs>(obs =>
        {
            ContextMenuEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.ContextMenuOpening +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.ContextMenuOpening -=handler);
        });
    }
}
/// <summary>
/// NewValue is the new data context. The stream also fires when a DataContext inherited from a
/// parent changes, not only when one is assigned directly on the element.
/// </summary>
public IObservable<System.Windows.DependencyPropertyChangedEventArgs> DataContextChanged{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
        {
            System.Windows.DependencyPropertyChangedEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.DataContextChanged +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.DataContextChanged -=handler);
        });
    }
}
/// <summary>
/// Raised once per element, and Observable.Create keeps nothing for later subscribers. A stream
/// subscribed after initialization therefore never produces a value.
/// </summary>
public IObservable<System.EventArgs> Initialized{
   get {

        return System.Reactive.Linq.Observable.Create<System.EventArgs>(obs =>
        {
            EventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.Initialized +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.Initialized -=handler);
        });
    }
}
/// <summary>
/// Can be raised more than once, for example when the element is removed from a visual tree and
/// added again. Use Take(1) when only the first load matters.
/// </summary>
public IObservable<System.Windows.RoutedEventArgs> Loaded{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.RoutedEventArgs>(obs =>
        {
            RoutedEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.Loaded +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.Loaded -=handler);
        });
    }
}
/// <summary>
/// Raised when the element or a descendant asks to be scrolled into view. e.TargetRect is the
/// requested region, and handling the event keeps ancestors such as a ScrollViewer from scrolling.
/// </summary>
public IObservable<System.Windows.RequestBringIntoViewEventArgs> RequestBringIntoView{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.RequestBringIntoViewEventArgs>(obs =>
        {
            RequestBringIntoViewEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.RequestBringIntoView +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.RequestBringIntoView -=handler);
        });
    }
}
/// <summary>
/// WidthChanged and HeightChanged name the dimension that changed. For example, going from 300 by
/// 200 to 300 by 250 gives WidthChanged false, HeightChanged true and PreviousSize 300 by 200.
/// </summary>
public IObservable<System.Windows.SizeChangedEventArgs> SizeChanged{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.SizeChangedEventArgs>(obs =>
        {
            SizeChangedEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.SizeChanged +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.SizeChanged -=handler);
        });
    }
}
/// <summary>
/// Only raised for bindings that set NotifyOnSourceUpdated, after a binding writes back to its
/// source. Because the event bubbles, bindings on descendants also produce values here.
/// </summary>
public IObservable<System.Windows.Data.DataTransferEventArgs> SourceUpdated{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Data.DataTransferEventArgs>(obs =>
        {
            EventHandler<System.Windows.Data.DataTransferEventArgs> handler =(sender,e)=> obs.OnNext(e);
            _data.SourceUpdated +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.SourceUpdated -=handler);
        });
    }
}
/// <summary>
/// Only raised for bindings that set NotifyOnTargetUpdated, after a binding writes into its target
/// property on the element or a descendant.
/// </summary>
public IObservable<System.Windows.Data.DataTransferEventArgs> TargetUpdated{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Data.DataTransferEventArgs>(obs =>
        {
            EventHandler<System.Windows.Data.DataTransferEventArgs> handler =(sender,e)=> obs.OnNext(e);
            _data.TargetUpdated +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.TargetUpdated -=handler);
        });
    }
}
/// <summary>
/// Raised when a tooltip of the element or a descendant closes, pairing with ToolTipOpening.
/// </summary>
public IObservable<System.Windows.Controls.ToolTipEventArgs> ToolTipClosing{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Controls.ToolTipEventArgs>(obs =>
        {
            ToolTipEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.ToolTipClosing +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.ToolTipClosing -=handler);
        });
    }
}
/// <summary>
/// Handling the event in OnNext stops the tooltip from showing. It is only raised when the element
/// or a descendant has a ToolTip set.
/// </summary>
public IObservable<System.Windows.Controls.ToolTipEventArgs> ToolTipOpening{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Controls.ToolTipEventArgs>(obs =>
        {
            ToolTipEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.ToolTipOpening +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.ToolTipOpening -=handler);
        });
    }
}
/// <summary>
/// Can occur repeatedly, like Loaded. Subscriptions made through this class stay attached across an
/// unload and only disposal detaches them, so an unloaded element that is still referenced keeps
/// delivering to its observers.
/// </summary>
public IObservable<System.Windows.RoutedEventArgs> Unloaded{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.RoutedEventArgs>(obs =>
        {
            RoutedEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.Unloaded +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.Unloaded -=handler);
        });
    }
}
/// <summary>
/// Raised when a press has a ClickCount of 2. That same press also appears on the MouseDown stream,
/// and the first click of the pair has already been delivered there.
/// </summary>
public IObservable<System.Windows.Input.MouseButtonEventArgs> MouseDoubleClick{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.MouseDoubleClick +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.MouseDoubleClick -=handler);
        });
    }
}
/// <summary>
/// Raised from the preview stage of the same press as MouseDoubleClick, so its values arrive before
/// the MouseDoubleClick values for that press.
/// </summary>
public IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseDoubleClick{
   get {

        return System.Reactive.Linq.Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
        {
            MouseButtonEventHandler handler =(sender,e)=> obs.OnNext(e);
            _data.PreviewMouseDoubleClick +=handler;
            return System.Reactive.Disposables.Disposable.Create(()=>_data.PreviewMouseDoubleClick -=handler);
        });
    }
}
}
