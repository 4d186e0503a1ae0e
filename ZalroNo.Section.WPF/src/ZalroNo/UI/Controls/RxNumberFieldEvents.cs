/*
 * Exposes the events of one NumberField control as Rx observables, so callers can compose input,
 * focus, drag, layout, lifecycle and value changes with Rx operators instead of attaching handlers
 * by hand. Every property has the same shape: reading it returns a cold Observable.Create
 * sequence, and only a Subscribe call attaches a fresh handler to the stored control. Disposing
 * that subscription detaches exactly that handler. Each sequence only ever emits OnNext and never
 * completes or faults on its own, so a subscription stays attached until it is disposed. Event
 * arguments are forwarded unchanged and the sender is dropped.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.PlatformServices;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Text;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;

namespace ZalroNo.UI.Controls;

/// <summary>
/// Its only state is the one control reference. Several wrappers may be built for the same control;
/// they share nothing, and each subscription on any of them attaches its own handler.
/// </summary>
internal class RxNumberFieldEvents
{
  /// <summary>
  /// There is no null check. A null control is accepted here and fails only at the first Subscribe,
  /// when the += on the null reference throws NullReferenceException.
  /// </summary>
  public RxNumberFieldEvents(NumberField data)
  {
    _data = data;
  }

  /// <summary>
  /// The control that every observable below attaches to. It is readonly, so a wrapper stays bound
  /// to one control for its whole lifetime.
  /// </summary>
  private readonly NumberField _data;

  /// <summary>
  /// Reading the property attaches nothing. Each read builds a new observable, and two
  /// subscriptions to the same observable still attach two separate handlers to DragEnter.
  /// </summary>
  public IObservable<DragEventArgs> DragEnter
  {
    get
    {
      // This lambda runs once per Subscribe call, on the subscribing thread. It is not run when
      // the property is read.
      return Observable.Create<DragEventArgs>(obs =>
      {
        // The handler is kept in a local so the dispose action can remove this same delegate
        // instance. A second lambda written inside the dispose action would be a different
        // closure, so the -= would match nothing and the handler would stay attached.
        DragEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        // Attaching happens synchronously inside Subscribe. Events raised after Subscribe returns
        // are seen, and nothing raised earlier is replayed.
        _data.DragEnter += eventHandler;
        // Rx runs this removal once, even if the subscription is disposed several times. Until it
        // runs, the control's event list holds the handler and, through it, the observer, so the
        // control keeps the subscriber reachable. Each subscription must therefore be disposed.
        return Disposable.Create(() => { _data.DragEnter -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Same pattern for DragLeave. As with every drag target event, WPF raises it only when AllowDrop
  /// is true on the control.
  /// </summary>
  public IObservable<DragEventArgs> DragLeave
  {
    get
    {
      return Observable.Create<DragEventArgs>(obs =>
      {
        DragEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.DragLeave += eventHandler;
        return Disposable.Create(() => { _data.DragLeave -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// OnNext runs synchronously inside the event handler, so a subscriber can set e.Effects, for
  /// example to DragDropEffects.None to reject the drop. Moving delivery to another scheduler first
  /// would apply the change after WPF has already read it.
  /// </summary>
  public IObservable<DragEventArgs> DragOver
  {
    get
    {
      return Observable.Create<DragEventArgs>(obs =>
      {
        DragEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.DragOver += eventHandler;
        return Disposable.Create(() => { _data.DragOver -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// e.Data holds the dropped payload. Setting e.Handled stops the bubbling route, because the same
  /// argument object is passed through.
  /// </summary>
  public IObservable<DragEventArgs> Drop
  {
    get
    {
      return Observable.Create<DragEventArgs>(obs =>
      {
        DragEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.Drop += eventHandler;
        return Disposable.Create(() => { _data.Drop -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// DependencyPropertyChangedEventArgs is a struct carrying OldValue and NewValue as objects. When
  /// Focusable goes from true to false, e.NewValue is a boxed false and needs a (bool) cast.
  /// </summary>
  public IObservable<DependencyPropertyChangedEventArgs> FocusableChanged
  {
    get
    {
      return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
      {
        DependencyPropertyChangedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.FocusableChanged += eventHandler;
        return Disposable.Create(() => { _data.FocusableChanged -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// A subscriber on the drag source can set e.UseDefaultCursors to false and set the cursor itself
  /// while the drag runs.
  /// </summary>
  public IObservable<GiveFeedbackEventArgs> GiveFeedback
  {
    get
    {
      return Observable.Create<GiveFeedbackEventArgs>(obs =>
      {
        GiveFeedbackEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.GiveFeedback += eventHandler;
        return Disposable.Create(() => { _data.GiveFeedback -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// GotFocus tracks logical focus and bubbles, so it also reports focus arriving at elements
  /// inside the control's visual tree; e.OriginalSource tells them apart.
  /// </summary>
  public IObservable<RoutedEventArgs> GotFocus
  {
    get
    {
      return Observable.Create<RoutedEventArgs>(obs =>
      {
        RoutedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.GotFocus += eventHandler;
        return Disposable.Create(() => { _data.GotFocus -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// e.OldFocus and e.NewFocus give both ends of the keyboard focus move, and either may be null.
  /// </summary>
  public IObservable<KeyboardFocusChangedEventArgs> GotKeyboardFocus
  {
    get
    {
      return Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
      {
        KeyboardFocusChangedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.GotKeyboardFocus += eventHandler;
        return Disposable.Create(() => { _data.GotKeyboardFocus -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// The control or one of its children took mouse capture; the Mouse device can be read from
  /// e.MouseDevice.
  /// </summary>
  public IObservable<MouseEventArgs> GotMouseCapture
  {
    get
    {
      return Observable.Create<MouseEventArgs>(obs =>
      {
        MouseEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.GotMouseCapture += eventHandler;
        return Disposable.Create(() => { _data.GotMouseCapture -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Stylus counterpart of mouse capture, with the device in e.StylusDevice.
  /// </summary>
  public IObservable<StylusEventArgs> GotStylusCapture
  {
    get
    {
      return Observable.Create<StylusEventArgs>(obs =>
      {
        StylusEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.GotStylusCapture += eventHandler;
        return Disposable.Create(() => { _data.GotStylusCapture -= eventHandler; });
      });
    }
  }
  public IObservable<TouchEventArgs> GotTouchCapture
  {
    get
    {
      return Observable.Create<TouchEventArgs>(obs =>
      {
        // WPF declares the touch events with EventHandler<TouchEventArgs> rather than a dedicated
        // delegate type, so the local must use that type for += and -= to compile.
        EventHandler<TouchEventArgs> eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.GotTouchCapture += eventHandler;
        return Disposable.Create(() => { _data.GotTouchCapture -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// e.NewValue is a boxed bool. A parent being disabled also flips IsEnabled here, even if the
  /// control's own setting is unchanged.
  /// </summary>
  public IObservable<DependencyPropertyChangedEventArgs> IsEnabledChanged
  {
    get
    {
      return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
      {
        DependencyPropertyChangedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.IsEnabledChanged += eventHandler;
        return Disposable.Create(() => { _data.IsEnabledChanged -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Reports changes to IsHitTestVisible, with the old and new values in e.OldValue and e.NewValue.
  /// </summary>
  public IObservable<DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged
  {
    get
    {
      return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
      {
        DependencyPropertyChangedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.IsHitTestVisibleChanged += eventHandler;
        return Disposable.Create(() => { _data.IsHitTestVisibleChanged -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Emits true or false, boxed, when the control itself gains or loses keyboard focus, unlike the
  /// focus-within variant below.
  /// </summary>
  public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged
  {
    get
    {
      return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
      {
        DependencyPropertyChangedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.IsKeyboardFocusedChanged += eventHandler;
        return Disposable.Create(() => { _data.IsKeyboardFocusedChanged -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Emits when keyboard focus enters or leaves the control or any descendant. Moving focus between
  /// two descendants emits nothing.
  /// </summary>
  public IObservable<DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged
  {
    get
    {
      return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
      {
        DependencyPropertyChangedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.IsKeyboardFocusWithinChanged += eventHandler;
        return Disposable.Create(() => { _data.IsKeyboardFocusWithinChanged -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Boxed bool change of IsMouseCaptured, for capture held by the control itself.
  /// </summary>
  public IObservable<DependencyPropertyChangedEventArgs> IsMouseCapturedChanged
  {
    get
    {
      return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
      {
        DependencyPropertyChangedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.IsMouseCapturedChanged += eventHandler;
        return Disposable.Create(() => { _data.IsMouseCapturedChanged -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Same change, but also counting capture held by a descendant.
  /// </summary>
  public IObservable<DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged
  {
    get
    {
      return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
      {
        DependencyPropertyChangedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.IsMouseCaptureWithinChanged += eventHandler;
        return Disposable.Create(() => { _data.IsMouseCaptureWithinChanged -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Toggles when the pointer moves between the control and its child elements, not only when it
  /// enters or leaves the whole control.
  /// </summary>
  public IObservable<DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged
  {
    get
    {
      return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
      {
        DependencyPropertyChangedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.IsMouseDirectlyOverChanged += eventHandler;
        return Disposable.Create(() => { _data.IsMouseDirectlyOverChanged -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Boxed bool change of IsStylusCaptured.
  /// </summary>
  public IObservable<DependencyPropertyChangedEventArgs> IsStylusCapturedChanged
  {
    get
    {
      return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
      {
        DependencyPropertyChangedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.IsStylusCapturedChanged += eventHandler;
        return Disposable.Create(() => { _data.IsStylusCapturedChanged -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Stylus capture within the control or a descendant.
  /// </summary>
  public IObservable<DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged
  {
    get
    {
      return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
      {
        DependencyPropertyChangedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.IsStylusCaptureWithinChanged += eventHandler;
        return Disposable.Create(() => { _data.IsStylusCaptureWithinChanged -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Stylus counterpart of IsMouseDirectlyOverChanged.
  /// </summary>
  public IObservable<DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged
  {
    get
    {
      return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
      {
        DependencyPropertyChangedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.IsStylusDirectlyOverChanged += eventHandler;
        return Disposable.Create(() => { _data.IsStylusDirectlyOverChanged -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// IsVisible also depends on ancestors and on being part of a shown tree, so this can emit when a
  /// parent is hidden or the control is removed, with no change to its own Visibility.
  /// </summary>
  public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged
  {
    get
    {
      return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
      {
        DependencyPropertyChangedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.IsVisibleChanged += eventHandler;
        return Disposable.Create(() => { _data.IsVisibleChanged -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Two subscriptions attach two handlers, so one key press produces one OnNext per subscription,
  /// and disposing one leaves the other active. Keys that an earlier handler marks handled are not
  /// delivered here.
  /// </summary>
  public IObservable<KeyEventArgs> KeyDown
  {
    get
    {
      return Observable.Create<KeyEventArgs>(obs =>
      {
        KeyEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.KeyDown += eventHandler;
        return Disposable.Create(() => { _data.KeyDown -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Key release. e.Key and e.KeyboardDevice describe the key.
  /// </summary>
  public IObservable<KeyEventArgs> KeyUp
  {
    get
    {
      return Observable.Create<KeyEventArgs>(obs =>
      {
        KeyEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.KeyUp += eventHandler;
        return Disposable.Create(() => { _data.KeyUp -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// LayoutUpdated is a plain CLR event, not a routed one. It fires after any layout pass on the
  /// dispatcher, not only passes that touch this control, and the args carry nothing, so the
  /// emission rate can be high.
  /// </summary>
  public IObservable<EventArgs> LayoutUpdated
  {
    get
    {
      return Observable.Create<EventArgs>(obs =>
      {
        EventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.LayoutUpdated += eventHandler;
        return Disposable.Create(() => { _data.LayoutUpdated -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Logical focus left the control or a descendant. The event bubbles like GotFocus.
  /// </summary>
  public IObservable<RoutedEventArgs> LostFocus
  {
    get
    {
      return Observable.Create<RoutedEventArgs>(obs =>
      {
        RoutedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.LostFocus += eventHandler;
        return Disposable.Create(() => { _data.LostFocus -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// e.NewFocus is where keyboard focus went, or null when it left the window's elements.
  /// </summary>
  public IObservable<KeyboardFocusChangedEventArgs> LostKeyboardFocus
  {
    get
    {
      return Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
      {
        KeyboardFocusChangedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.LostKeyboardFocus += eventHandler;
        return Disposable.Create(() => { _data.LostKeyboardFocus -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// The control or a descendant released mouse capture.
  /// </summary>
  public IObservable<MouseEventArgs> LostMouseCapture
  {
    get
    {
      return Observable.Create<MouseEventArgs>(obs =>
      {
        MouseEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.LostMouseCapture += eventHandler;
        return Disposable.Create(() => { _data.LostMouseCapture -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Stylus capture released.
  /// </summary>
  public IObservable<StylusEventArgs> LostStylusCapture
  {
    get
    {
      return Observable.Create<StylusEventArgs>(obs =>
      {
        StylusEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.LostStylusCapture += eventHandler;
        return Disposable.Create(() => { _data.LostStylusCapture -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Touch capture released; e.TouchDevice identifies the finger.
  /// </summary>
  public IObservable<TouchEventArgs> LostTouchCapture
  {
    get
    {
      return Observable.Create<TouchEventArgs>(obs =>
      {
        EventHandler<TouchEventArgs> eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.LostTouchCapture += eventHandler;
        return Disposable.Create(() => { _data.LostTouchCapture -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// WPF raises manipulation events only when IsManipulationEnabled is true. A subscriber can read
  /// e.BoundaryFeedback to shift content when a manipulation passes a boundary.
  /// </summary>
  public IObservable<ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback
  {
    get
    {
      return Observable.Create<ManipulationBoundaryFeedbackEventArgs>(obs =>
      {
        EventHandler<ManipulationBoundaryFeedbackEventArgs> eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.ManipulationBoundaryFeedback += eventHandler;
        return Disposable.Create(() => { _data.ManipulationBoundaryFeedback -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// The fully qualified name resolves to the System.Windows.Input type. e.TotalManipulation holds
  /// the net transform.
  /// </summary>
  public IObservable<System.Windows.Input.ManipulationCompletedEventArgs> ManipulationCompleted
  {
    get
    {
      return Observable.Create<System.Windows.Input.ManipulationCompletedEventArgs>(obs =>
      {
        EventHandler<System.Windows.Input.ManipulationCompletedEventArgs> eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.ManipulationCompleted += eventHandler;
        return Disposable.Create(() => { _data.ManipulationCompleted -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// e.DeltaManipulation is the change since the previous delta and e.CumulativeManipulation the
  /// total so far. Calling e.Complete() from a subscriber ends the manipulation, because OnNext
  /// runs synchronously.
  /// </summary>
  public IObservable<System.Windows.Input.ManipulationDeltaEventArgs> ManipulationDelta
  {
    get
    {
      return Observable.Create<System.Windows.Input.ManipulationDeltaEventArgs>(obs =>
      {
        EventHandler<System.Windows.Input.ManipulationDeltaEventArgs> eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.ManipulationDelta += eventHandler;
        return Disposable.Create(() => { _data.ManipulationDelta -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Subscribers set deceleration, for example through e.TranslationBehavior, before inertia
  /// begins.
  /// </summary>
  public IObservable<ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting
  {
    get
    {
      return Observable.Create<ManipulationInertiaStartingEventArgs>(obs =>
      {
        EventHandler<ManipulationInertiaStartingEventArgs> eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.ManipulationInertiaStarting += eventHandler;
        return Disposable.Create(() => { _data.ManipulationInertiaStarting -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// e.ManipulationOrigin gives the starting point in container coordinates.
  /// </summary>
  public IObservable<System.Windows.Input.ManipulationStartedEventArgs> ManipulationStarted
  {
    get
    {
      return Observable.Create<System.Windows.Input.ManipulationStartedEventArgs>(obs =>
      {
        EventHandler<System.Windows.Input.ManipulationStartedEventArgs> eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.ManipulationStarted += eventHandler;
        return Disposable.Create(() => { _data.ManipulationStarted -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Same type as the qualified name used for the handler. A subscriber can set
  /// e.ManipulationContainer or e.Mode here, before the manipulation starts.
  /// </summary>
  public IObservable<ManipulationStartingEventArgs> ManipulationStarting
  {
    get
    {
      return Observable.Create<ManipulationStartingEventArgs>(obs =>
      {
        EventHandler<System.Windows.Input.ManipulationStartingEventArgs> eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.ManipulationStarting += eventHandler;
        return Disposable.Create(() => { _data.ManipulationStarting -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Bubbling press of any mouse button. e.ChangedButton and e.ClickCount identify it, and
  /// ClickCount is 2 on the second press of a double click.
  /// </summary>
  public IObservable<MouseButtonEventArgs> MouseDown
  {
    get
    {
      return Observable.Create<MouseButtonEventArgs>(obs =>
      {
        MouseButtonEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.MouseDown += eventHandler;
        return Disposable.Create(() => { _data.MouseDown -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// MouseEnter and MouseLeave are direct events. They are raised only on the control itself and do
  /// not bubble up from children.
  /// </summary>
  public IObservable<MouseEventArgs> MouseEnter
  {
    get
    {
      return Observable.Create<MouseEventArgs>(obs =>
      {
        MouseEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.MouseEnter += eventHandler;
        return Disposable.Create(() => { _data.MouseEnter -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Direct event, raised when the pointer leaves the control.
  /// </summary>
  public IObservable<MouseEventArgs> MouseLeave
  {
    get
    {
      return Observable.Create<MouseEventArgs>(obs =>
      {
        MouseEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.MouseLeave += eventHandler;
        return Disposable.Create(() => { _data.MouseLeave -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Left-button press, with the same args object as the MouseDown it is raised from.
  /// </summary>
  public IObservable<MouseButtonEventArgs> MouseLeftButtonDown
  {
    get
    {
      return Observable.Create<MouseButtonEventArgs>(obs =>
      {
        MouseButtonEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.MouseLeftButtonDown += eventHandler;
        return Disposable.Create(() => { _data.MouseLeftButtonDown -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Left-button release.
  /// </summary>
  public IObservable<MouseButtonEventArgs> MouseLeftButtonUp
  {
    get
    {
      return Observable.Create<MouseButtonEventArgs>(obs =>
      {
        MouseButtonEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.MouseLeftButtonUp += eventHandler;
        return Disposable.Create(() => { _data.MouseLeftButtonUp -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Emits on every pointer move over the control, often many times a second. Operators such as
  /// Sample or Throttle can be applied downstream to reduce the rate.
  /// </summary>
  public IObservable<MouseEventArgs> MouseMove
  {
    get
    {
      return Observable.Create<MouseEventArgs>(obs =>
      {
        MouseEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.MouseMove += eventHandler;
        return Disposable.Create(() => { _data.MouseMove -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Right-button press.
  /// </summary>
  public IObservable<MouseButtonEventArgs> MouseRightButtonDown
  {
    get
    {
      return Observable.Create<MouseButtonEventArgs>(obs =>
      {
        MouseButtonEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.MouseRightButtonDown += eventHandler;
        return Disposable.Create(() => { _data.MouseRightButtonDown -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Right-button release.
  /// </summary>
  public IObservable<MouseButtonEventArgs> MouseRightButtonUp
  {
    get
    {
      return Observable.Create<MouseButtonEventArgs>(obs =>
      {
        MouseButtonEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.MouseRightButtonUp += eventHandler;
        return Disposable.Create(() => { _data.MouseRightButtonUp -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Release of any mouse button.
  /// </summary>
  public IObservable<MouseButtonEventArgs> MouseUp
  {
    get
    {
      return Observable.Create<MouseButtonEventArgs>(obs =>
      {
        MouseButtonEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.MouseUp += eventHandler;
        return Disposable.Create(() => { _data.MouseUp -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// e.Delta is positive when the wheel turns away from the user. On a standard wheel one notch
  /// gives 120, so three notches toward the user give three emissions of -120 each.
  /// </summary>
  public IObservable<MouseWheelEventArgs> MouseWheel
  {
    get
    {
      return Observable.Create<MouseWheelEventArgs>(obs =>
      {
        MouseWheelEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.MouseWheel += eventHandler;
        return Disposable.Create(() => { _data.MouseWheel -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Preview events tunnel from the root down to the control and are raised before their bubbling
  /// pair. Marking e.Handled here stops the paired DragEnter handlers that were attached with +=.
  /// </summary>
  public IObservable<DragEventArgs> PreviewDragEnter
  {
    get
    {
      return Observable.Create<DragEventArgs>(obs =>
      {
        DragEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewDragEnter += eventHandler;
        return Disposable.Create(() => { _data.PreviewDragEnter -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling partner of DragLeave.
  /// </summary>
  public IObservable<DragEventArgs> PreviewDragLeave
  {
    get
    {
      return Observable.Create<DragEventArgs>(obs =>
      {
        DragEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewDragLeave += eventHandler;
        return Disposable.Create(() => { _data.PreviewDragLeave -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling partner of DragOver; e.Effects can be set here too.
  /// </summary>
  public IObservable<DragEventArgs> PreviewDragOver
  {
    get
    {
      return Observable.Create<DragEventArgs>(obs =>
      {
        DragEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewDragOver += eventHandler;
        return Disposable.Create(() => { _data.PreviewDragOver -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling partner of Drop, raised before it.
  /// </summary>
  public IObservable<DragEventArgs> PreviewDrop
  {
    get
    {
      return Observable.Create<DragEventArgs>(obs =>
      {
        DragEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewDrop += eventHandler;
        return Disposable.Create(() => { _data.PreviewDrop -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling partner of GiveFeedback.
  /// </summary>
  public IObservable<GiveFeedbackEventArgs> PreviewGiveFeedback
  {
    get
    {
      return Observable.Create<GiveFeedbackEventArgs>(obs =>
      {
        GiveFeedbackEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewGiveFeedback += eventHandler;
        return Disposable.Create(() => { _data.PreviewGiveFeedback -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Setting e.Handled to true cancels the focus change. This works only because OnNext runs inside
  /// the handler, before WPF reads the flag.
  /// </summary>
  public IObservable<KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus
  {
    get
    {
      return Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
      {
        KeyboardFocusChangedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewGotKeyboardFocus += eventHandler;
        return Disposable.Create(() => { _data.PreviewGotKeyboardFocus -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Raised before KeyDown. It sees keys that a later handler would mark handled, so key filtering
  /// belongs here.
  /// </summary>
  public IObservable<KeyEventArgs> PreviewKeyDown
  {
    get
    {
      return Observable.Create<KeyEventArgs>(obs =>
      {
        KeyEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewKeyDown += eventHandler;
        return Disposable.Create(() => { _data.PreviewKeyDown -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling partner of KeyUp.
  /// </summary>
  public IObservable<KeyEventArgs> PreviewKeyUp
  {
    get
    {
      return Observable.Create<KeyEventArgs>(obs =>
      {
        KeyEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewKeyUp += eventHandler;
        return Disposable.Create(() => { _data.PreviewKeyUp -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Setting e.Handled to true keeps keyboard focus on the control.
  /// </summary>
  public IObservable<KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus
  {
    get
    {
      return Observable.Create<KeyboardFocusChangedEventArgs>(obs =>
      {
        KeyboardFocusChangedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewLostKeyboardFocus += eventHandler;
        return Disposable.Create(() => { _data.PreviewLostKeyboardFocus -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling press of any mouse button.
  /// </summary>
  public IObservable<MouseButtonEventArgs> PreviewMouseDown
  {
    get
    {
      return Observable.Create<MouseButtonEventArgs>(obs =>
      {
        MouseButtonEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewMouseDown += eventHandler;
        return Disposable.Create(() => { _data.PreviewMouseDown -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling left-button press.
  /// </summary>
  public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown
  {
    get
    {
      return Observable.Create<MouseButtonEventArgs>(obs =>
      {
        MouseButtonEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewMouseLeftButtonDown += eventHandler;
        return Disposable.Create(() => { _data.PreviewMouseLeftButtonDown -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling left-button release.
  /// </summary>
  public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonUp
  {
    get
    {
      return Observable.Create<MouseButtonEventArgs>(obs =>
      {
        MouseButtonEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewMouseLeftButtonUp += eventHandler;
        return Disposable.Create(() => { _data.PreviewMouseLeftButtonUp -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling move; it emits as often as MouseMove.
  /// </summary>
  public IObservable<MouseEventArgs> PreviewMouseMove
  {
    get
    {
      return Observable.Create<MouseEventArgs>(obs =>
      {
        MouseEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewMouseMove += eventHandler;
        return Disposable.Create(() => { _data.PreviewMouseMove -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling right-button press.
  /// </summary>
  public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonDown
  {
    get
    {
      return Observable.Create<MouseButtonEventArgs>(obs =>
      {
        MouseButtonEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewMouseRightButtonDown += eventHandler;
        return Disposable.Create(() => { _data.PreviewMouseRightButtonDown -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling right-button release.
  /// </summary>
  public IObservable<MouseButtonEventArgs> PreviewMouseRightButtonUp
  {
    get
    {
      return Observable.Create<MouseButtonEventArgs>(obs =>
      {
        MouseButtonEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewMouseRightButtonUp += eventHandler;
        return Disposable.Create(() => { _data.PreviewMouseRightButtonUp -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling release of any button.
  /// </summary>
  public IObservable<MouseButtonEventArgs> PreviewMouseUp
  {
    get
    {
      return Observable.Create<MouseButtonEventArgs>(obs =>
      {
        MouseButtonEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewMouseUp += eventHandler;
        return Disposable.Create(() => { _data.PreviewMouseUp -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling wheel turn, with the same Delta values as MouseWheel.
  /// </summary>
  public IObservable<MouseWheelEventArgs> PreviewMouseWheel
  {
    get
    {
      return Observable.Create<MouseWheelEventArgs>(obs =>
      {
        MouseWheelEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewMouseWheel += eventHandler;
        return Disposable.Create(() => { _data.PreviewMouseWheel -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling partner of QueryContinueDrag. e.Action can be set here to continue, drop or cancel
  /// the drag.
  /// </summary>
  public IObservable<QueryContinueDragEventArgs> PreviewQueryContinueDrag
  {
    get
    {
      return Observable.Create<QueryContinueDragEventArgs>(obs =>
      {
        QueryContinueDragEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewQueryContinueDrag += eventHandler;
        return Disposable.Create(() => { _data.PreviewQueryContinueDrag -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling stylus button press; e.StylusButton names the button.
  /// </summary>
  public IObservable<StylusButtonEventArgs> PreviewStylusButtonDown
  {
    get
    {
      return Observable.Create<StylusButtonEventArgs>(obs =>
      {
        StylusButtonEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewStylusButtonDown += eventHandler;
        return Disposable.Create(() => { _data.PreviewStylusButtonDown -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling stylus button release.
  /// </summary>
  public IObservable<StylusButtonEventArgs> PreviewStylusButtonUp
  {
    get
    {
      return Observable.Create<StylusButtonEventArgs>(obs =>
      {
        StylusButtonEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewStylusButtonUp += eventHandler;
        return Disposable.Create(() => { _data.PreviewStylusButtonUp -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling pen touch-down; e.TapCount counts taps.
  /// </summary>
  public IObservable<StylusDownEventArgs> PreviewStylusDown
  {
    get
    {
      return Observable.Create<StylusDownEventArgs>(obs =>
      {
        StylusDownEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewStylusDown += eventHandler;
        return Disposable.Create(() => { _data.PreviewStylusDown -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling pen movement while hovering, not touching.
  /// </summary>
  public IObservable<StylusEventArgs> PreviewStylusInAirMove
  {
    get
    {
      return Observable.Create<StylusEventArgs>(obs =>
      {
        StylusEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewStylusInAirMove += eventHandler;
        return Disposable.Create(() => { _data.PreviewStylusInAirMove -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling pen entering detection range.
  /// </summary>
  public IObservable<StylusEventArgs> PreviewStylusInRange
  {
    get
    {
      return Observable.Create<StylusEventArgs>(obs =>
      {
        StylusEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewStylusInRange += eventHandler;
        return Disposable.Create(() => { _data.PreviewStylusInRange -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling pen movement while touching.
  /// </summary>
  public IObservable<StylusEventArgs> PreviewStylusMove
  {
    get
    {
      return Observable.Create<StylusEventArgs>(obs =>
      {
        StylusEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewStylusMove += eventHandler;
        return Disposable.Create(() => { _data.PreviewStylusMove -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling pen leaving detection range.
  /// </summary>
  public IObservable<StylusEventArgs> PreviewStylusOutOfRange
  {
    get
    {
      return Observable.Create<StylusEventArgs>(obs =>
      {
        StylusEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewStylusOutOfRange += eventHandler;
        return Disposable.Create(() => { _data.PreviewStylusOutOfRange -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling system gesture; e.SystemGesture names it.
  /// </summary>
  public IObservable<StylusSystemGestureEventArgs> PreviewStylusSystemGesture
  {
    get
    {
      return Observable.Create<StylusSystemGestureEventArgs>(obs =>
      {
        StylusSystemGestureEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewStylusSystemGesture += eventHandler;
        return Disposable.Create(() => { _data.PreviewStylusSystemGesture -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling pen lift.
  /// </summary>
  public IObservable<StylusEventArgs> PreviewStylusUp
  {
    get
    {
      return Observable.Create<StylusEventArgs>(obs =>
      {
        StylusEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewStylusUp += eventHandler;
        return Disposable.Create(() => { _data.PreviewStylusUp -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// e.Text holds the composed text. Setting e.Handled to true keeps that text from being handled
  /// further, so input filtering is done here.
  /// </summary>
  public IObservable<TextCompositionEventArgs> PreviewTextInput
  {
    get
    {
      return Observable.Create<TextCompositionEventArgs>(obs =>
      {
        TextCompositionEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewTextInput += eventHandler;
        return Disposable.Create(() => { _data.PreviewTextInput -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling touch-down; e.GetTouchPoint(null) gives the point relative to the window.
  /// </summary>
  public IObservable<TouchEventArgs> PreviewTouchDown
  {
    get
    {
      return Observable.Create<TouchEventArgs>(obs =>
      {
        EventHandler<TouchEventArgs> eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewTouchDown += eventHandler;
        return Disposable.Create(() => { _data.PreviewTouchDown -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling touch move.
  /// </summary>
  public IObservable<TouchEventArgs> PreviewTouchMove
  {
    get
    {
      return Observable.Create<TouchEventArgs>(obs =>
      {
        EventHandler<TouchEventArgs> eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewTouchMove += eventHandler;
        return Disposable.Create(() => { _data.PreviewTouchMove -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling touch lift.
  /// </summary>
  public IObservable<TouchEventArgs> PreviewTouchUp
  {
    get
    {
      return Observable.Create<TouchEventArgs>(obs =>
      {
        EventHandler<TouchEventArgs> eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewTouchUp += eventHandler;
        return Disposable.Create(() => { _data.PreviewTouchUp -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Raised on the drag source. Setting e.Action to DragAction.Cancel, for example when
  /// e.EscapePressed is true, ends the drag.
  /// </summary>
  public IObservable<QueryContinueDragEventArgs> QueryContinueDrag
  {
    get
    {
      return Observable.Create<QueryContinueDragEventArgs>(obs =>
      {
        QueryContinueDragEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.QueryContinueDrag += eventHandler;
        return Disposable.Create(() => { _data.QueryContinueDrag -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// A subscriber can set e.Cursor and mark e.Handled so that the choice is kept.
  /// </summary>
  public IObservable<QueryCursorEventArgs> QueryCursor
  {
    get
    {
      return Observable.Create<QueryCursorEventArgs>(obs =>
      {
        QueryCursorEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.QueryCursor += eventHandler;
        return Disposable.Create(() => { _data.QueryCursor -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Bubbling stylus button press.
  /// </summary>
  public IObservable<StylusButtonEventArgs> StylusButtonDown
  {
    get
    {
      return Observable.Create<StylusButtonEventArgs>(obs =>
      {
        StylusButtonEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.StylusButtonDown += eventHandler;
        return Disposable.Create(() => { _data.StylusButtonDown -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Bubbling stylus button release.
  /// </summary>
  public IObservable<StylusButtonEventArgs> StylusButtonUp
  {
    get
    {
      return Observable.Create<StylusButtonEventArgs>(obs =>
      {
        StylusButtonEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.StylusButtonUp += eventHandler;
        return Disposable.Create(() => { _data.StylusButtonUp -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Bubbling pen touch-down.
  /// </summary>
  public IObservable<StylusDownEventArgs> StylusDown
  {
    get
    {
      return Observable.Create<StylusDownEventArgs>(obs =>
      {
        StylusDownEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.StylusDown += eventHandler;
        return Disposable.Create(() => { _data.StylusDown -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Pen entered the control's bounds.
  /// </summary>
  public IObservable<StylusEventArgs> StylusEnter
  {
    get
    {
      return Observable.Create<StylusEventArgs>(obs =>
      {
        StylusEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.StylusEnter += eventHandler;
        return Disposable.Create(() => { _data.StylusEnter -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Pen hovering over the control.
  /// </summary>
  public IObservable<StylusEventArgs> StylusInAirMove
  {
    get
    {
      return Observable.Create<StylusEventArgs>(obs =>
      {
        StylusEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.StylusInAirMove += eventHandler;
        return Disposable.Create(() => { _data.StylusInAirMove -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Pen came into detection range.
  /// </summary>
  public IObservable<StylusEventArgs> StylusInRange
  {
    get
    {
      return Observable.Create<StylusEventArgs>(obs =>
      {
        StylusEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.StylusInRange += eventHandler;
        return Disposable.Create(() => { _data.StylusInRange -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Pen left the control's bounds.
  /// </summary>
  public IObservable<StylusEventArgs> StylusLeave
  {
    get
    {
      return Observable.Create<StylusEventArgs>(obs =>
      {
        StylusEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.StylusLeave += eventHandler;
        return Disposable.Create(() => { _data.StylusLeave -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Pen moving while touching.
  /// </summary>
  public IObservable<StylusEventArgs> StylusMove
  {
    get
    {
      return Observable.Create<StylusEventArgs>(obs =>
      {
        StylusEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.StylusMove += eventHandler;
        return Disposable.Create(() => { _data.StylusMove -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Pen left detection range.
  /// </summary>
  public IObservable<StylusEventArgs> StylusOutOfRange
  {
    get
    {
      return Observable.Create<StylusEventArgs>(obs =>
      {
        StylusEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.StylusOutOfRange += eventHandler;
        return Disposable.Create(() => { _data.StylusOutOfRange -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Bubbling system gesture.
  /// </summary>
  public IObservable<StylusSystemGestureEventArgs> StylusSystemGesture
  {
    get
    {
      return Observable.Create<StylusSystemGestureEventArgs>(obs =>
      {
        StylusSystemGestureEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.StylusSystemGesture += eventHandler;
        return Disposable.Create(() => { _data.StylusSystemGesture -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Pen lifted.
  /// </summary>
  public IObservable<StylusEventArgs> StylusUp
  {
    get
    {
      return Observable.Create<StylusEventArgs>(obs =>
      {
        StylusEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.StylusUp += eventHandler;
        return Disposable.Create(() => { _data.StylusUp -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Raised after PreviewTextInput, unless a handler there marked the text handled.
  /// </summary>
  public IObservable<TextCompositionEventArgs> TextInput
  {
    get
    {
      return Observable.Create<TextCompositionEventArgs>(obs =>
      {
        TextCompositionEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.TextInput += eventHandler;
        return Disposable.Create(() => { _data.TextInput -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Bubbling touch-down; e.TouchDevice.Id distinguishes fingers during multi-touch.
  /// </summary>
  public IObservable<TouchEventArgs> TouchDown
  {
    get
    {
      return Observable.Create<TouchEventArgs>(obs =>
      {
        EventHandler<TouchEventArgs> eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.TouchDown += eventHandler;
        return Disposable.Create(() => { _data.TouchDown -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// A touch entered the control's bounds.
  /// </summary>
  public IObservable<TouchEventArgs> TouchEnter
  {
    get
    {
      return Observable.Create<TouchEventArgs>(obs =>
      {
        EventHandler<TouchEventArgs> eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.TouchEnter += eventHandler;
        return Disposable.Create(() => { _data.TouchEnter -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// A touch left the control's bounds.
  /// </summary>
  public IObservable<TouchEventArgs> TouchLeave
  {
    get
    {
      return Observable.Create<TouchEventArgs>(obs =>
      {
        EventHandler<TouchEventArgs> eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.TouchLeave += eventHandler;
        return Disposable.Create(() => { _data.TouchLeave -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Touch movement; it emits once per finger per update.
  /// </summary>
  public IObservable<TouchEventArgs> TouchMove
  {
    get
    {
      return Observable.Create<TouchEventArgs>(obs =>
      {
        EventHandler<TouchEventArgs> eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.TouchMove += eventHandler;
        return Disposable.Create(() => { _data.TouchMove -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Touch lifted.
  /// </summary>
  public IObservable<TouchEventArgs> TouchUp
  {
    get
    {
      return Observable.Create<TouchEventArgs>(obs =>
      {
        EventHandler<TouchEventArgs> eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.TouchUp += eventHandler;
        return Disposable.Create(() => { _data.TouchUp -= eventHandler; });
      });
    }
  }

  /// <summary>
  /// This is the C# Class Equivalent of the WPF Combination Class 
  /// FrameworkElement which this is - Subscribing to all Events of this Class:
  /// </summary>
  public IObservable<ContextMenuEventArgs> ContextMenuClosing
  {
    // e.CursorLeft and e.CursorTop give the position where the menu was requested.
    get
    {
      return Observable.Create<ContextMenuEventArgs>(obs =>
      {
        ContextMenuEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.ContextMenuClosing += eventHandler;
        return Disposable.Create(() => { _data.ContextMenuClosing -= eventHandler; });
      });
    }
  }
  public IObservable<ContextMenuEventArgs> ContextMenuOpening
  {
    // Setting e.Handled to true stops the context menu from opening. OnNext runs synchronously, so
    // the flag is set before WPF reads it.
    get
    {
      return Observable.Create<ContextMenuEventArgs>(obs =>
      {
        ContextMenuEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.ContextMenuOpening += eventHandler;
        return Disposable.Create(() => { _data.ContextMenuOpening -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// e.OldValue and e.NewValue are the previous and new data context objects, either of which may
  /// be null. Inherited changes from a parent also emit here.
  /// </summary>
  public IObservable<DependencyPropertyChangedEventArgs> DataContextChanged
  {
    get
    {
      return Observable.Create<DependencyPropertyChangedEventArgs>(obs =>
      {
        DependencyPropertyChangedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.DataContextChanged += eventHandler;
        return Disposable.Create(() => { _data.DataContextChanged -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Plain EventArgs, raised once when the control finishes initialization. A subscription made
  /// after that never receives an emission, because nothing is replayed.
  /// </summary>
  public IObservable<EventArgs> Initialized
  {
    get
    {
      return Observable.Create<EventArgs>(obs =>
      {
        EventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.Initialized += eventHandler;
        return Disposable.Create(() => { _data.Initialized -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Loaded can be raised again when the control is removed from a visual tree and added back. A
  /// subscription that should react once needs Take(1) or similar.
  /// </summary>
  public IObservable<RoutedEventArgs> Loaded
  {
    get
    {
      return Observable.Create<RoutedEventArgs>(obs =>
      {
        RoutedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.Loaded += eventHandler;
        return Disposable.Create(() => { _data.Loaded -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// e.TargetObject and e.TargetRect describe what asks to be scrolled into view. Marking e.Handled
  /// stops scroll containers above from scrolling.
  /// </summary>
  public IObservable<RequestBringIntoViewEventArgs> RequestBringIntoView
  {
    get
    {
      return Observable.Create<RequestBringIntoViewEventArgs>(obs =>
      {
        RequestBringIntoViewEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.RequestBringIntoView += eventHandler;
        return Disposable.Create(() => { _data.RequestBringIntoView -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// e.PreviousSize and e.NewSize give both sizes. When the control grows from 100x20 to 120x20,
  /// e.WidthChanged is true and e.HeightChanged is false.
  /// </summary>
  public IObservable<SizeChangedEventArgs> SizeChanged
  {
    get
    {
      return Observable.Create<SizeChangedEventArgs>(obs =>
      {
        SizeChangedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.SizeChanged += eventHandler;
        return Disposable.Create(() => { _data.SizeChanged -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Raised only for bindings on the control with NotifyOnSourceUpdated set to true. e.Property
  /// names the bound property.
  /// </summary>
  public IObservable<DataTransferEventArgs> SourceUpdated
  {
    get
    {
      return Observable.Create<DataTransferEventArgs>(obs =>
      {
        EventHandler<DataTransferEventArgs> eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.SourceUpdated += eventHandler;
        return Disposable.Create(() => { _data.SourceUpdated -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Counterpart for target updates. It requires NotifyOnTargetUpdated on the binding.
  /// </summary>
  public IObservable<DataTransferEventArgs> TargetUpdated
  {
    get
    {
      return Observable.Create<DataTransferEventArgs>(obs =>
      {
        EventHandler<DataTransferEventArgs> eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.TargetUpdated += eventHandler;
        return Disposable.Create(() => { _data.TargetUpdated -= eventHandler; });
      });
    }
  }
  public IObservable<ToolTipEventArgs> ToolTipClosing
  {
    // Raised as the tooltip closes. e.Handled is present but carries no effect here.
    get
    {
      return Observable.Create<ToolTipEventArgs>(obs =>
      {
        ToolTipEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.ToolTipClosing += eventHandler;
        return Disposable.Create(() => { _data.ToolTipClosing -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Setting e.Handled to true cancels showing the tooltip. The tooltip content can also be
  /// replaced here before it opens.
  /// </summary>
  public IObservable<ToolTipEventArgs> ToolTipOpening
  {
    get
    {
      return Observable.Create<ToolTipEventArgs>(obs =>
      {
        ToolTipEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.ToolTipOpening += eventHandler;
        return Disposable.Create(() => { _data.ToolTipOpening -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Can emit more than once over the control's lifetime, like Loaded, and no cleanup of these
  /// subscriptions is tied to it.
  /// </summary>
  public IObservable<RoutedEventArgs> Unloaded
  {
    get
    {
      return Observable.Create<RoutedEventArgs>(obs =>
      {
        RoutedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.Unloaded += eventHandler;
        return Disposable.Create(() => { _data.Unloaded -= eventHandler; });
      });
    }
  }

  /// <summary>
  /// This is the C# Class Equivalent of the WPF Combination Class 
  /// Control - Subscribing to all Events of this Class:
  /// </summary>
  public IObservable<MouseButtonEventArgs> MouseDoubleClick
  {
    // Raised in addition to MouseDown, so a MouseDown subscriber also sees both presses of a
    // double click. e.ChangedButton shows which button was clicked.
    get
    {
      return Observable.Create<MouseButtonEventArgs>(obs =>
      {
        MouseButtonEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.MouseDoubleClick += eventHandler;
        return Disposable.Create(() => { _data.MouseDoubleClick -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// Tunneling partner, raised before MouseDoubleClick.
  /// </summary>
  public IObservable<MouseButtonEventArgs> PreviewMouseDoubleClick
  {
    get
    {
      return Observable.Create<MouseButtonEventArgs>(obs =>
      {
        MouseButtonEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.PreviewMouseDoubleClick += eventHandler;
        return Disposable.Create(() => { _data.PreviewMouseDoubleClick -= eventHandler; });
      });
    }
  }

  /// <summary>
  /// This is the C# Class Equivalent of the WPF Combination Class 
  /// TextBoxBase - Subscribing to all Events of this Class:
  /// </summary>
  public IObservable<RoutedEventArgs> SelectionChanged
  {
    // The args carry no selection data. Because the sender is dropped, e.Source is the way back to
    // the control.
    get
    {
      return Observable.Create<RoutedEventArgs>(obs =>
      {
        RoutedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.SelectionChanged += eventHandler;
        return Disposable.Create(() => { _data.SelectionChanged -= eventHandler; });
      });
    }
  }
  /// <summary>
  /// e.Changes lists each edit. Typing 5 after the text 12 gives one change with Offset 2,
  /// AddedLength 1 and RemovedLength 0.
  /// </summary>
  public IObservable<TextChangedEventArgs> TextChanged
  {
    get
    {
      return Observable.Create<TextChangedEventArgs>(obs =>
      {
        TextChangedEventHandler eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.TextChanged += eventHandler;
        return Disposable.Create(() => { _data.TextChanged -= eventHandler; });
      });
    }
  }

  /// <summary>
  /// This is the C# Class Equivalent of the WPF Combination Class 
  /// NumberField - Subscribing to all Events of this Class:
  /// </summary>
  public IObservable<RoutedPropertyChangedEventArgs<double?>> ValueChanged
  {
    // Both e.OldValue and e.NewValue are double?, so either may be null, and subscribers must
    // handle null before using the number.
    get
    {
      return Observable.Create<RoutedPropertyChangedEventArgs<double?>>(obs =>
      {
        // The generic handler type must match the control's event exactly for += and -= to compile
        // and pair up.
        RoutedPropertyChangedEventHandler<double?> eventHandler = (sender, e) => { obs.OnNext(e); };
        _data.ValueChanged += eventHandler;
        return Disposable.Create(() => { _data.ValueChanged -= eventHandler; });
      });
    }
  }
}
