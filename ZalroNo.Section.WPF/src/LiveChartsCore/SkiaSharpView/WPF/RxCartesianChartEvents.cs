/*
 * Exposes the events of one CartesianChart as Rx observables, so callers can compose pointer,
 * keyboard, drag, focus, layout and chart-update notifications with LINQ operators instead of
 * wiring handlers by hand. Each property getter builds a new cold sequence with Observable.Create.
 * Nothing is attached to the chart until someone subscribes; each subscription then attaches its
 * own handler to the matching chart event, and disposing that subscription removes exactly that
 * handler. The standard WPF events forward only their event-args object and drop the sender, while
 * the chart-specific events forward the chart argument, alone or packed into a tuple with the
 * handler's other arguments. No sequence here calls OnCompleted or OnError, so a subscription
 * lives until its disposable is disposed, and until then the chart holds the handler and, through
 * it, the observer.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Ink;
using System.Reactive.Threading.Tasks;
using System.Windows.Annotations;
using System.Diagnostics.CodeAnalysis;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Kernel.Events;
using LiveChartsCore.Kernel;
using LiveChartsCore.SkiaSharpView.WPF;
using LiveChartsCore.Painting;
using LiveChartsCore;

#nullable enable


namespace LiveChartsCore.SkiaSharpView.WPF
{
    /// <summary>
    /// Thin adapter over a single chart instance that keeps no subscription state of its own. Two
    /// subscriptions to the same property, or two reads of the same property, give independent
    /// handler registrations on the chart.
    /// </summary>
    internal class RxCartesianChartEvents
	{
		/// <summary>
		/// The one chart whose events are bridged. Because the field is readonly, the adapter
		/// cannot be pointed at another chart; that needs a new instance.
		/// </summary>
		readonly CartesianChart _data;

		/// <summary>
		/// Nothing is subscribed here, so constructing the adapter has no side effects on the
		/// chart. A null argument is not rejected; the mistake shows up only when a subscription
		/// first dereferences _data in a += statement.
		/// </summary>
		public RxCartesianChartEvents(CartesianChart data)
		{
			_data = data;
		}

		/// <summary>
		/// Drag-enter notifications from the chart. The DragEventArgs instance is passed through by
		/// reference, so an observer running synchronously can still set Effects or Handled and
		/// change the drag-and-drop outcome. After an ObserveOn hop the event has already returned
		/// and such writes no longer matter.
		/// </summary>
		public System.IObservable<System.Windows.DragEventArgs> DragEnter
		{
			get
			{
				// Observable.Create defers all work to subscription time. The lambda runs once per
				// Subscribe call, so each observer gets its own handler and its own cleanup.
				return Observable.Create<System.Windows.DragEventArgs>(obs =>
				{
					// The handler is a local captured by both the += below and the dispose lambda,
					// so -= removes the very delegate instance that was added. A freshly written
					// lambda would not compare equal, and the removal would silently do nothing.
					System.Windows.DragEventHandler handler = (sender, e) =>
					{
						// OnNext runs synchronously inside the chart's event dispatch, on the
						// thread that raised the event. An exception thrown by the observer
						// therefore escapes into the code raising the event.
						obs.OnNext(e);
					};

					// Attaching inside the subscribe lambda means the chart references the
					// handler, and the observer it closes over, only while a subscription is
					// active.
					_data.DragEnter += handler;

					// Disposing the subscription detaches the handler. Without this step the chart
					// would keep the handler and the observer reachable for as long as the chart
					// itself lives.
					return Disposable.Create(() => _data.DragEnter -= handler);
				});
			}
		}

		/// <summary>
		/// Raised when a drag leaves the chart. Together with DragEnter it lets a caller track
		/// whether a drag is currently over the chart.
		/// </summary>
		public System.IObservable<System.Windows.DragEventArgs> DragLeave
		{
			get
			{
				return Observable.Create<System.Windows.DragEventArgs>(obs =>
				{
					System.Windows.DragEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.DragLeave += handler;

					return Disposable.Create(() => _data.DragLeave -= handler);
				});
			}
		}

		/// <summary>
		/// Raised repeatedly while a drag moves over the chart. GetPosition on the args gives the
		/// pointer location, and setting Effects here reports the permitted drop effect back to the
		/// drag source, which works only from a synchronous observer.
		/// </summary>
		public System.IObservable<System.Windows.DragEventArgs> DragOver
		{
			get
			{
				return Observable.Create<System.Windows.DragEventArgs>(obs =>
				{
					System.Windows.DragEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.DragOver += handler;

					return Disposable.Create(() => _data.DragOver -= handler);
				});
			}
		}

		/// <summary>
		/// Delivers the drop itself. The dragged payload is in the args' Data property, next to the
		/// Effects the source allowed.
		/// </summary>
		public System.IObservable<System.Windows.DragEventArgs> Drop
		{
			get
			{
				return Observable.Create<System.Windows.DragEventArgs>(obs =>
				{
					System.Windows.DragEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.Drop += handler;

					return Disposable.Create(() => _data.Drop -= handler);
				});
			}
		}

		/// <summary>
		/// DependencyPropertyChangedEventArgs is a struct, so each OnNext delivers a copy. OldValue
		/// and NewValue arrive boxed as object; for this property a caller unboxes them with
		/// (bool)e.NewValue.
		/// </summary>
		public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> FocusableChanged
		{
			get
			{
				return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
				{
					System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.FocusableChanged += handler;

					return Disposable.Create(() => _data.FocusableChanged -= handler);
				});
			}
		}

		/// <summary>
		/// Raised on the drag source during a drag that the chart started. An observer can set
		/// UseDefaultCursors to false and pick its own cursor, which takes effect only if done
		/// synchronously.
		/// </summary>
		public System.IObservable<System.Windows.GiveFeedbackEventArgs> GiveFeedback
		{
			get
			{
				return Observable.Create<System.Windows.GiveFeedbackEventArgs>(obs =>
				{
					System.Windows.GiveFeedbackEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.GiveFeedback += handler;

					return Disposable.Create(() => _data.GiveFeedback -= handler);
				});
			}
		}

		/// <summary>
		/// Routed logical-focus notification with plain RoutedEventArgs, so the observer learns
		/// only that focus arrived. OriginalSource tells which element inside the chart received
		/// it.
		/// </summary>
		public System.IObservable<System.Windows.RoutedEventArgs> GotFocus
		{
			get
			{
				return Observable.Create<System.Windows.RoutedEventArgs>(obs =>
				{
					System.Windows.RoutedEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.GotFocus += handler;

					return Disposable.Create(() => _data.GotFocus -= handler);
				});
			}
		}

		/// <summary>
		/// Keyboard focus arrival, with OldFocus and NewFocus in the args. Because the event
		/// bubbles, it also fires when a descendant of the chart gains focus, and OriginalSource
		/// tells these cases apart.
		/// </summary>
		public System.IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> GotKeyboardFocus
		{
			get
			{
				return Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs =>
				{
					System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.GotKeyboardFocus += handler;

					return Disposable.Create(() => _data.GotKeyboardFocus -= handler);
				});
			}
		}

		/// <summary>
		/// Fires when the chart takes mouse capture, for example after CaptureMouse. Paired with
		/// LostMouseCapture, it brackets a drag-style interaction.
		/// </summary>
		public System.IObservable<System.Windows.Input.MouseEventArgs> GotMouseCapture
		{
			get
			{
				return Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
				{
					System.Windows.Input.MouseEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.GotMouseCapture += handler;

					return Disposable.Create(() => _data.GotMouseCapture -= handler);
				});
			}
		}

		/// <summary>
		/// Stylus counterpart of mouse capture. The StylusDevice in the args identifies the device
		/// whose capture changed.
		/// </summary>
		public System.IObservable<System.Windows.Input.StylusEventArgs> GotStylusCapture
		{
			get
			{
				return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
				{
					System.Windows.Input.StylusEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.GotStylusCapture += handler;

					return Disposable.Create(() => _data.GotStylusCapture -= handler);
				});
			}
		}

		/// <summary>
		/// Touch events are declared with the generic EventHandler&lt;TouchEventArgs&gt; rather
		/// than a dedicated delegate type, so the local handler uses that type to match the event.
		/// TouchDevice in the args identifies which touch captured.
		/// </summary>
		public System.IObservable<System.Windows.Input.TouchEventArgs> GotTouchCapture
		{
			get
			{
				return Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
				{
					System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.GotTouchCapture += handler;

					return Disposable.Create(() => _data.GotTouchCapture -= handler);
				});
			}
		}

		/// <summary>
		/// Fires after IsEnabled flips. Disabling the chart, for example, yields OldValue true and
		/// NewValue false, both boxed.
		/// </summary>
		public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsEnabledChanged
		{
			get
			{
				return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
				{
					System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.IsEnabledChanged += handler;

					return Disposable.Create(() => _data.IsEnabledChanged -= handler);
				});
			}
		}

		/// <summary>
		/// Useful for noticing when the chart stops receiving pointer input because hit testing was
		/// switched off. The old and new values come in the same boxed-bool form as
		/// IsEnabledChanged.
		/// </summary>
		public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsHitTestVisibleChanged
		{
			get
			{
				return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
				{
					System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.IsHitTestVisibleChanged += handler;

					return Disposable.Create(() => _data.IsHitTestVisibleChanged -= handler);
				});
			}
		}

		/// <summary>
		/// Tracks keyboard focus on the chart element itself, whereas the next stream also counts
		/// focus held by any descendant.
		/// </summary>
		public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsKeyboardFocusedChanged
		{
			get
			{
				return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
				{
					System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.IsKeyboardFocusedChanged += handler;

					return Disposable.Create(() => _data.IsKeyboardFocusedChanged -= handler);
				});
			}
		}

		/// <summary>
		/// True while the chart or something inside it owns keyboard focus. Moving focus between
		/// two children of the chart raises nothing here, because the value stays true.
		/// </summary>
		public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsKeyboardFocusWithinChanged
		{
			get
			{
				return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
				{
					System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.IsKeyboardFocusWithinChanged += handler;

					return Disposable.Create(() => _data.IsKeyboardFocusWithinChanged -= handler);
				});
			}
		}

		/// <summary>
		/// Reports the chart itself taking or releasing mouse capture, as a boolean change rather
		/// than the routed Got/Lost pair.
		/// </summary>
		public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsMouseCapturedChanged
		{
			get
			{
				return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
				{
					System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.IsMouseCapturedChanged += handler;

					return Disposable.Create(() => _data.IsMouseCapturedChanged -= handler);
				});
			}
		}

		/// <summary>
		/// Covers capture by the chart or any descendant. A child capturing the mouse flips this to
		/// true even though IsMouseCaptured on the chart stays false.
		/// </summary>
		public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsMouseCaptureWithinChanged
		{
			get
			{
				return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
				{
					System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.IsMouseCaptureWithinChanged += handler;

					return Disposable.Create(() => _data.IsMouseCaptureWithinChanged -= handler);
				});
			}
		}

		/// <summary>
		/// Changes only with the pointer over the chart element itself, not over a child. Moving
		/// from the chart's own area onto one of its children flips it from true to false.
		/// </summary>
		public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsMouseDirectlyOverChanged
		{
			get
			{
				return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
				{
					System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.IsMouseDirectlyOverChanged += handler;

					return Disposable.Create(() => _data.IsMouseDirectlyOverChanged -= handler);
				});
			}
		}

		/// <summary>
		/// Stylus analogue of IsMouseCapturedChanged, limited to capture held by the chart element
		/// itself.
		/// </summary>
		public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsStylusCapturedChanged
		{
			get
			{
				return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
				{
					System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.IsStylusCapturedChanged += handler;

					return Disposable.Create(() => _data.IsStylusCapturedChanged -= handler);
				});
			}
		}

		/// <summary>
		/// Includes capture by descendants, mirroring the mouse capture-within stream.
		/// </summary>
		public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsStylusCaptureWithinChanged
		{
			get
			{
				return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
				{
					System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.IsStylusCaptureWithinChanged += handler;

					return Disposable.Create(() => _data.IsStylusCaptureWithinChanged -= handler);
				});
			}
		}

		/// <summary>
		/// True only while the stylus is over the chart element itself rather than over a child.
		/// </summary>
		public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsStylusDirectlyOverChanged
		{
			get
			{
				return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
				{
					System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.IsStylusDirectlyOverChanged += handler;

					return Disposable.Create(() => _data.IsStylusDirectlyOverChanged -= handler);
				});
			}
		}

		/// <summary>
		/// IsVisible depends on the whole ancestor chain as well as the chart's own Visibility.
		/// Collapsing a parent container therefore also produces a true-to-false change here.
		/// </summary>
		public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> IsVisibleChanged
		{
			get
			{
				return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
				{
					System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.IsVisibleChanged += handler;

					return Disposable.Create(() => _data.IsVisibleChanged -= handler);
				});
			}
		}

		/// <summary>
		/// Bubbling key press. When Alt is involved, Key reads Key.System and the real key is in
		/// SystemKey; IsRepeat is true for auto-repeat while the key is held.
		/// </summary>
		public System.IObservable<System.Windows.Input.KeyEventArgs> KeyDown
		{
			get
			{
				return Observable.Create<System.Windows.Input.KeyEventArgs>(obs =>
				{
					System.Windows.Input.KeyEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.KeyDown += handler;

					return Disposable.Create(() => _data.KeyDown -= handler);
				});
			}
		}

		/// <summary>
		/// Key release. Like KeyDown, it reaches the chart only while keyboard focus is on the
		/// chart or inside it.
		/// </summary>
		public System.IObservable<System.Windows.Input.KeyEventArgs> KeyUp
		{
			get
			{
				return Observable.Create<System.Windows.Input.KeyEventArgs>(obs =>
				{
					System.Windows.Input.KeyEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.KeyUp += handler;

					return Disposable.Create(() => _data.KeyUp -= handler);
				});
			}
		}

		/// <summary>
		/// Uses the non-generic EventHandler, so the element type is plain EventArgs and carries
		/// nothing useful. LayoutUpdated fires after any layout pass on the dispatcher, not only
		/// passes touching the chart, so it can be very frequent and usually needs throttling or a
		/// size comparison downstream.
		/// </summary>
		public System.IObservable<System.EventArgs> LayoutUpdated
		{
			get
			{
				return Observable.Create<System.EventArgs>(obs =>
				{
					System.EventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.LayoutUpdated += handler;

					return Disposable.Create(() => _data.LayoutUpdated -= handler);
				});
			}
		}

		/// <summary>
		/// Logical focus leaving the chart or one of its descendants, as a routed notification
		/// whose only payload is the source.
		/// </summary>
		public System.IObservable<System.Windows.RoutedEventArgs> LostFocus
		{
			get
			{
				return Observable.Create<System.Windows.RoutedEventArgs>(obs =>
				{
					System.Windows.RoutedEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.LostFocus += handler;

					return Disposable.Create(() => _data.LostFocus -= handler);
				});
			}
		}

		/// <summary>
		/// OldFocus is the element losing keyboard focus and NewFocus the one receiving it.
		/// NewFocus may lie outside the chart or be null.
		/// </summary>
		public System.IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> LostKeyboardFocus
		{
			get
			{
				return Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs =>
				{
					System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.LostKeyboardFocus += handler;

					return Disposable.Create(() => _data.LostKeyboardFocus -= handler);
				});
			}
		}

		/// <summary>
		/// Raised when capture ends, whether it is released explicitly or taken away. That makes it
		/// the place to end an interaction started under capture.
		/// </summary>
		public System.IObservable<System.Windows.Input.MouseEventArgs> LostMouseCapture
		{
			get
			{
				return Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
				{
					System.Windows.Input.MouseEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.LostMouseCapture += handler;

					return Disposable.Create(() => _data.LostMouseCapture -= handler);
				});
			}
		}

		/// <summary>
		/// Closes the stylus capture opened by GotStylusCapture.
		/// </summary>
		public System.IObservable<System.Windows.Input.StylusEventArgs> LostStylusCapture
		{
			get
			{
				return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
				{
					System.Windows.Input.StylusEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.LostStylusCapture += handler;

					return Disposable.Create(() => _data.LostStylusCapture -= handler);
				});
			}
		}

		/// <summary>
		/// Raised once per touch device. With two fingers down, a caller sees two separate
		/// releases, told apart by TouchDevice.Id.
		/// </summary>
		public System.IObservable<System.Windows.Input.TouchEventArgs> LostTouchCapture
		{
			get
			{
				return Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
				{
					System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.LostTouchCapture += handler;

					return Disposable.Create(() => _data.LostTouchCapture -= handler);
				});
			}
		}

		/// <summary>
		/// Raised when a manipulation runs past a boundary, with the overshoot reported in
		/// BoundaryFeedback. Like the other manipulation streams, it delivers nothing unless
		/// IsManipulationEnabled is set on the chart.
		/// </summary>
		public System.IObservable<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> ManipulationBoundaryFeedback
		{
			get
			{
				return Observable.Create<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs>(obs =>
				{
					System.EventHandler<System.Windows.Input.ManipulationBoundaryFeedbackEventArgs> handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.ManipulationBoundaryFeedback += handler;

					return Disposable.Create(() => _data.ManipulationBoundaryFeedback -= handler);
				});
			}
		}

		/// <summary>
		/// Final event of a manipulation, including any inertia phase. FinalVelocities and
		/// TotalManipulation summarize the whole gesture.
		/// </summary>
		public System.IObservable<System.Windows.Input.ManipulationCompletedEventArgs> ManipulationCompleted
		{
			get
			{
				return Observable.Create<System.Windows.Input.ManipulationCompletedEventArgs>(obs =>
				{
					System.EventHandler<System.Windows.Input.ManipulationCompletedEventArgs> handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.ManipulationCompleted += handler;

					return Disposable.Create(() => _data.ManipulationCompleted -= handler);
				});
			}
		}

		/// <summary>
		/// Fires for each incremental change. DeltaManipulation holds the change since the previous
		/// event and CumulativeManipulation the running total, so deltas with Translation.X of 5
		/// and then 7 leave a cumulative X of 12.
		/// </summary>
		public System.IObservable<System.Windows.Input.ManipulationDeltaEventArgs> ManipulationDelta
		{
			get
			{
				return Observable.Create<System.Windows.Input.ManipulationDeltaEventArgs>(obs =>
				{
					System.EventHandler<System.Windows.Input.ManipulationDeltaEventArgs> handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.ManipulationDelta += handler;

					return Disposable.Create(() => _data.ManipulationDelta -= handler);
				});
			}
		}

		/// <summary>
		/// Raised when fingers lift with velocity. Deceleration values such as
		/// TranslationBehavior.DesiredDeceleration apply to the coming inertia only if an observer
		/// sets them synchronously.
		/// </summary>
		public System.IObservable<System.Windows.Input.ManipulationInertiaStartingEventArgs> ManipulationInertiaStarting
		{
			get
			{
				return Observable.Create<System.Windows.Input.ManipulationInertiaStartingEventArgs>(obs =>
				{
					System.EventHandler<System.Windows.Input.ManipulationInertiaStartingEventArgs> handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.ManipulationInertiaStarting += handler;

					return Disposable.Create(() => _data.ManipulationInertiaStarting -= handler);
				});
			}
		}

		/// <summary>
		/// Signals that manipulation is under way, with ManipulationOrigin giving where it began.
		/// </summary>
		public System.IObservable<System.Windows.Input.ManipulationStartedEventArgs> ManipulationStarted
		{
			get
			{
				return Observable.Create<System.Windows.Input.ManipulationStartedEventArgs>(obs =>
				{
					System.EventHandler<System.Windows.Input.ManipulationStartedEventArgs> handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.ManipulationStarted += handler;

					return Disposable.Create(() => _data.ManipulationStarted -= handler);
				});
			}
		}

		/// <summary>
		/// Earliest manipulation hook. Setting Mode or ManipulationContainer here, synchronously,
		/// limits which transforms are reported and which element positions are relative to;
		/// calling Cancel stops the manipulation.
		/// </summary>
		public System.IObservable<System.Windows.Input.ManipulationStartingEventArgs> ManipulationStarting
		{
			get
			{
				return Observable.Create<System.Windows.Input.ManipulationStartingEventArgs>(obs =>
				{
					System.EventHandler<System.Windows.Input.ManipulationStartingEventArgs> handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.ManipulationStarting += handler;

					return Disposable.Create(() => _data.ManipulationStarting -= handler);
				});
			}
		}

		/// <summary>
		/// Bubbling press for any mouse button. ChangedButton says which button, and ClickCount
		/// counts rapid clicks, so a double click arrives as ClickCount 1 and then 2.
		/// </summary>
		public System.IObservable<System.Windows.Input.MouseButtonEventArgs> MouseDown
		{
			get
			{
				return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
				{
					System.Windows.Input.MouseButtonEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.MouseDown += handler;

					return Disposable.Create(() => _data.MouseDown -= handler);
				});
			}
		}

		/// <summary>
		/// Direct event rather than a bubbling one, raised for the chart itself when the pointer
		/// crosses into its bounds.
		/// </summary>
		public System.IObservable<System.Windows.Input.MouseEventArgs> MouseEnter
		{
			get
			{
				return Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
				{
					System.Windows.Input.MouseEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.MouseEnter += handler;

					return Disposable.Create(() => _data.MouseEnter -= handler);
				});
			}
		}

		/// <summary>
		/// Direct counterpart of MouseEnter. Together they give the interval during which the
		/// pointer is over the chart.
		/// </summary>
		public System.IObservable<System.Windows.Input.MouseEventArgs> MouseLeave
		{
			get
			{
				return Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
				{
					System.Windows.Input.MouseEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.MouseLeave += handler;

					return Disposable.Create(() => _data.MouseLeave -= handler);
				});
			}
		}

		/// <summary>
		/// Left-button form of MouseDown, so observers need not filter on ChangedButton themselves.
		/// </summary>
		public System.IObservable<System.Windows.Input.MouseButtonEventArgs> MouseLeftButtonDown
		{
			get
			{
				return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
				{
					System.Windows.Input.MouseButtonEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.MouseLeftButtonDown += handler;

					return Disposable.Create(() => _data.MouseLeftButtonDown -= handler);
				});
			}
		}

		/// <summary>
		/// Left-button release. Combined with the press stream, it can be composed into click or
		/// drag gestures.
		/// </summary>
		public System.IObservable<System.Windows.Input.MouseButtonEventArgs> MouseLeftButtonUp
		{
			get
			{
				return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
				{
					System.Windows.Input.MouseButtonEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.MouseLeftButtonUp += handler;

					return Disposable.Create(() => _data.MouseLeftButtonUp -= handler);
				});
			}
		}

		/// <summary>
		/// Highest-rate pointer stream in this class. The position is not stored in the args but
		/// computed on demand by GetPosition(relativeTo), so an observer that defers work should
		/// read the position synchronously first.
		/// </summary>
		public System.IObservable<System.Windows.Input.MouseEventArgs> MouseMove
		{
			get
			{
				return Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
				{
					System.Windows.Input.MouseEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.MouseMove += handler;

					return Disposable.Create(() => _data.MouseMove -= handler);
				});
			}
		}

		/// <summary>
		/// Right-button press, already separated from left and middle presses by the event itself.
		/// </summary>
		public System.IObservable<System.Windows.Input.MouseButtonEventArgs> MouseRightButtonDown
		{
			get
			{
				return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
				{
					System.Windows.Input.MouseButtonEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.MouseRightButtonDown += handler;

					return Disposable.Create(() => _data.MouseRightButtonDown -= handler);
				});
			}
		}

		/// <summary>
		/// Right-button release, delivered with the same MouseButtonEventArgs shape as the press.
		/// </summary>
		public System.IObservable<System.Windows.Input.MouseButtonEventArgs> MouseRightButtonUp
		{
			get
			{
				return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
				{
					System.Windows.Input.MouseButtonEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.MouseRightButtonUp += handler;

					return Disposable.Create(() => _data.MouseRightButtonUp -= handler);
				});
			}
		}

		/// <summary>
		/// Bubbling release for any button. ChangedButton identifies the button, and ButtonState
		/// reads Released.
		/// </summary>
		public System.IObservable<System.Windows.Input.MouseButtonEventArgs> MouseUp
		{
			get
			{
				return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
				{
					System.Windows.Input.MouseButtonEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.MouseUp += handler;

					return Disposable.Create(() => _data.MouseUp -= handler);
				});
			}
		}

		/// <summary>
		/// Delta is signed and measured in units where one standard wheel notch is 120. Two notches
		/// toward the user arrive as -240, and one notch away arrives as 120.
		/// </summary>
		public System.IObservable<System.Windows.Input.MouseWheelEventArgs> MouseWheel
		{
			get
			{
				return Observable.Create<System.Windows.Input.MouseWheelEventArgs>(obs =>
				{
					System.Windows.Input.MouseWheelEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.MouseWheel += handler;

					return Disposable.Create(() => _data.MouseWheel -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling counterpart of DragEnter that reaches the chart before its bubbling pair. Both
		/// share one args object, so marking Handled here keeps ordinary DragEnter handlers from
		/// running.
		/// </summary>
		public System.IObservable<System.Windows.DragEventArgs> PreviewDragEnter
		{
			get
			{
				return Observable.Create<System.Windows.DragEventArgs>(obs =>
				{
					System.Windows.DragEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewDragEnter += handler;

					return Disposable.Create(() => _data.PreviewDragEnter -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling drag-leave, raised before DragLeave.
		/// </summary>
		public System.IObservable<System.Windows.DragEventArgs> PreviewDragLeave
		{
			get
			{
				return Observable.Create<System.Windows.DragEventArgs>(obs =>
				{
					System.Windows.DragEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewDragLeave += handler;

					return Disposable.Create(() => _data.PreviewDragLeave -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling drag-over, repeated while the drag moves. An Effects value set here is what
		/// later DragOver handlers see.
		/// </summary>
		public System.IObservable<System.Windows.DragEventArgs> PreviewDragOver
		{
			get
			{
				return Observable.Create<System.Windows.DragEventArgs>(obs =>
				{
					System.Windows.DragEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewDragOver += handler;

					return Disposable.Create(() => _data.PreviewDragOver -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling drop that precedes Drop, the earliest point to intercept the payload.
		/// </summary>
		public System.IObservable<System.Windows.DragEventArgs> PreviewDrop
		{
			get
			{
				return Observable.Create<System.Windows.DragEventArgs>(obs =>
				{
					System.Windows.DragEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewDrop += handler;

					return Disposable.Create(() => _data.PreviewDrop -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling feedback event on the drag source, raised ahead of GiveFeedback.
		/// </summary>
		public System.IObservable<System.Windows.GiveFeedbackEventArgs> PreviewGiveFeedback
		{
			get
			{
				return Observable.Create<System.Windows.GiveFeedbackEventArgs>(obs =>
				{
					System.Windows.GiveFeedbackEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewGiveFeedback += handler;

					return Disposable.Create(() => _data.PreviewGiveFeedback -= handler);
				});
			}
		}

		/// <summary>
		/// Raised before focus actually moves. Setting Handled synchronously here cancels the focus
		/// change.
		/// </summary>
		public System.IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> PreviewGotKeyboardFocus
		{
			get
			{
				return Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs =>
				{
					System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewGotKeyboardFocus += handler;

					return Disposable.Create(() => _data.PreviewGotKeyboardFocus -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling key press that arrives before any child sees KeyDown, so it catches keys that
		/// a focused descendant would otherwise consume.
		/// </summary>
		public System.IObservable<System.Windows.Input.KeyEventArgs> PreviewKeyDown
		{
			get
			{
				return Observable.Create<System.Windows.Input.KeyEventArgs>(obs =>
				{
					System.Windows.Input.KeyEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewKeyDown += handler;

					return Disposable.Create(() => _data.PreviewKeyDown -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling key release preceding KeyUp.
		/// </summary>
		public System.IObservable<System.Windows.Input.KeyEventArgs> PreviewKeyUp
		{
			get
			{
				return Observable.Create<System.Windows.Input.KeyEventArgs>(obs =>
				{
					System.Windows.Input.KeyEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewKeyUp += handler;

					return Disposable.Create(() => _data.PreviewKeyUp -= handler);
				});
			}
		}

		/// <summary>
		/// Raised before focus leaves. Marking it Handled keeps focus where it is.
		/// </summary>
		public System.IObservable<System.Windows.Input.KeyboardFocusChangedEventArgs> PreviewLostKeyboardFocus
		{
			get
			{
				return Observable.Create<System.Windows.Input.KeyboardFocusChangedEventArgs>(obs =>
				{
					System.Windows.Input.KeyboardFocusChangedEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewLostKeyboardFocus += handler;

					return Disposable.Create(() => _data.PreviewLostKeyboardFocus -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling press, seen before child elements of the chart receive MouseDown. It still
		/// fires when a child would mark the bubbling event handled.
		/// </summary>
		public System.IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseDown
		{
			get
			{
				return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
				{
					System.Windows.Input.MouseButtonEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewMouseDown += handler;

					return Disposable.Create(() => _data.PreviewMouseDown -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling left-button press preceding MouseLeftButtonDown.
		/// </summary>
		public System.IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseLeftButtonDown
		{
			get
			{
				return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
				{
					System.Windows.Input.MouseButtonEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewMouseLeftButtonDown += handler;

					return Disposable.Create(() => _data.PreviewMouseLeftButtonDown -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling left-button release.
		/// </summary>
		public System.IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseLeftButtonUp
		{
			get
			{
				return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
				{
					System.Windows.Input.MouseButtonEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewMouseLeftButtonUp += handler;

					return Disposable.Create(() => _data.PreviewMouseLeftButtonUp -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling move, raised just before each MouseMove. Positions must likewise be read with
		/// GetPosition while the event is being handled.
		/// </summary>
		public System.IObservable<System.Windows.Input.MouseEventArgs> PreviewMouseMove
		{
			get
			{
				return Observable.Create<System.Windows.Input.MouseEventArgs>(obs =>
				{
					System.Windows.Input.MouseEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewMouseMove += handler;

					return Disposable.Create(() => _data.PreviewMouseMove -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling right-button press.
		/// </summary>
		public System.IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseRightButtonDown
		{
			get
			{
				return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
				{
					System.Windows.Input.MouseButtonEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewMouseRightButtonDown += handler;

					return Disposable.Create(() => _data.PreviewMouseRightButtonDown -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling right-button release.
		/// </summary>
		public System.IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseRightButtonUp
		{
			get
			{
				return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
				{
					System.Windows.Input.MouseButtonEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewMouseRightButtonUp += handler;

					return Disposable.Create(() => _data.PreviewMouseRightButtonUp -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling release for any button.
		/// </summary>
		public System.IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseUp
		{
			get
			{
				return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
				{
					System.Windows.Input.MouseButtonEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewMouseUp += handler;

					return Disposable.Create(() => _data.PreviewMouseUp -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling wheel event. Delta uses the same 120-per-notch scale as MouseWheel.
		/// </summary>
		public System.IObservable<System.Windows.Input.MouseWheelEventArgs> PreviewMouseWheel
		{
			get
			{
				return Observable.Create<System.Windows.Input.MouseWheelEventArgs>(obs =>
				{
					System.Windows.Input.MouseWheelEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewMouseWheel += handler;

					return Disposable.Create(() => _data.PreviewMouseWheel -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling form of QueryContinueDrag on the drag source.
		/// </summary>
		public System.IObservable<System.Windows.QueryContinueDragEventArgs> PreviewQueryContinueDrag
		{
			get
			{
				return Observable.Create<System.Windows.QueryContinueDragEventArgs>(obs =>
				{
					System.Windows.QueryContinueDragEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewQueryContinueDrag += handler;

					return Disposable.Create(() => _data.PreviewQueryContinueDrag -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling press of a stylus barrel button. StylusButton in the args identifies which
		/// button.
		/// </summary>
		public System.IObservable<System.Windows.Input.StylusButtonEventArgs> PreviewStylusButtonDown
		{
			get
			{
				return Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs =>
				{
					System.Windows.Input.StylusButtonEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewStylusButtonDown += handler;

					return Disposable.Create(() => _data.PreviewStylusButtonDown -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling barrel-button release.
		/// </summary>
		public System.IObservable<System.Windows.Input.StylusButtonEventArgs> PreviewStylusButtonUp
		{
			get
			{
				return Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs =>
				{
					System.Windows.Input.StylusButtonEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewStylusButtonUp += handler;

					return Disposable.Create(() => _data.PreviewStylusButtonUp -= handler);
				});
			}
		}

		/// <summary>
		/// StylusDownEventArgs adds TapCount, so a double tap arrives with TapCount 2.
		/// </summary>
		public System.IObservable<System.Windows.Input.StylusDownEventArgs> PreviewStylusDown
		{
			get
			{
				return Observable.Create<System.Windows.Input.StylusDownEventArgs>(obs =>
				{
					System.Windows.Input.StylusDownEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewStylusDown += handler;

					return Disposable.Create(() => _data.PreviewStylusDown -= handler);
				});
			}
		}

		/// <summary>
		/// Stylus movement while hovering above the surface without touching it.
		/// </summary>
		public System.IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusInAirMove
		{
			get
			{
				return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
				{
					System.Windows.Input.StylusEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewStylusInAirMove += handler;

					return Disposable.Create(() => _data.PreviewStylusInAirMove -= handler);
				});
			}
		}

		/// <summary>
		/// Raised when the stylus comes close enough to be detected.
		/// </summary>
		public System.IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusInRange
		{
			get
			{
				return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
				{
					System.Windows.Input.StylusEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewStylusInRange += handler;

					return Disposable.Create(() => _data.PreviewStylusInRange -= handler);
				});
			}
		}

		/// <summary>
		/// Movement while the stylus touches the surface. Positions come from GetPosition, as with
		/// the mouse.
		/// </summary>
		public System.IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusMove
		{
			get
			{
				return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
				{
					System.Windows.Input.StylusEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewStylusMove += handler;

					return Disposable.Create(() => _data.PreviewStylusMove -= handler);
				});
			}
		}

		/// <summary>
		/// Raised when the stylus moves beyond detection range.
		/// </summary>
		public System.IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusOutOfRange
		{
			get
			{
				return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
				{
					System.Windows.Input.StylusEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewStylusOutOfRange += handler;

					return Disposable.Create(() => _data.PreviewStylusOutOfRange -= handler);
				});
			}
		}

		/// <summary>
		/// Reports system-recognized gestures, such as Tap or Drag, through SystemGesture.
		/// </summary>
		public System.IObservable<System.Windows.Input.StylusSystemGestureEventArgs> PreviewStylusSystemGesture
		{
			get
			{
				return Observable.Create<System.Windows.Input.StylusSystemGestureEventArgs>(obs =>
				{
					System.Windows.Input.StylusSystemGestureEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewStylusSystemGesture += handler;

					return Disposable.Create(() => _data.PreviewStylusSystemGesture -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling stylus lift.
		/// </summary>
		public System.IObservable<System.Windows.Input.StylusEventArgs> PreviewStylusUp
		{
			get
			{
				return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
				{
					System.Windows.Input.StylusEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewStylusUp += handler;

					return Disposable.Create(() => _data.PreviewStylusUp -= handler);
				});
			}
		}

		/// <summary>
		/// Delivers composed text rather than keys, with the string in e.Text. Typing Shift+a
		/// produces "A" here, while the key streams report Key.A.
		/// </summary>
		public System.IObservable<System.Windows.Input.TextCompositionEventArgs> PreviewTextInput
		{
			get
			{
				return Observable.Create<System.Windows.Input.TextCompositionEventArgs>(obs =>
				{
					System.Windows.Input.TextCompositionEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewTextInput += handler;

					return Disposable.Create(() => _data.PreviewTextInput -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling touch press, raised once per finger.
		/// </summary>
		public System.IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchDown
		{
			get
			{
				return Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
				{
					System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewTouchDown += handler;

					return Disposable.Create(() => _data.PreviewTouchDown -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling touch movement. GetTouchPoint(relativeTo) returns the position and the contact
		/// bounds.
		/// </summary>
		public System.IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchMove
		{
			get
			{
				return Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
				{
					System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewTouchMove += handler;

					return Disposable.Create(() => _data.PreviewTouchMove -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling touch lift.
		/// </summary>
		public System.IObservable<System.Windows.Input.TouchEventArgs> PreviewTouchUp
		{
			get
			{
				return Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
				{
					System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewTouchUp += handler;

					return Disposable.Create(() => _data.PreviewTouchUp -= handler);
				});
			}
		}

		/// <summary>
		/// Polled on the drag source during a drag. An observer can set Action to Cancel, for
		/// example when EscapePressed is true, but only a synchronous choice counts.
		/// </summary>
		public System.IObservable<System.Windows.QueryContinueDragEventArgs> QueryContinueDrag
		{
			get
			{
				return Observable.Create<System.Windows.QueryContinueDragEventArgs>(obs =>
				{
					System.Windows.QueryContinueDragEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.QueryContinueDrag += handler;

					return Disposable.Create(() => _data.QueryContinueDrag -= handler);
				});
			}
		}

		/// <summary>
		/// Asks which cursor to show over the chart. Setting Cursor and Handled synchronously
		/// overrides the default.
		/// </summary>
		public System.IObservable<System.Windows.Input.QueryCursorEventArgs> QueryCursor
		{
			get
			{
				return Observable.Create<System.Windows.Input.QueryCursorEventArgs>(obs =>
				{
					System.Windows.Input.QueryCursorEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.QueryCursor += handler;

					return Disposable.Create(() => _data.QueryCursor -= handler);
				});
			}
		}

		/// <summary>
		/// Bubbling barrel-button press, raised after PreviewStylusButtonDown.
		/// </summary>
		public System.IObservable<System.Windows.Input.StylusButtonEventArgs> StylusButtonDown
		{
			get
			{
				return Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs =>
				{
					System.Windows.Input.StylusButtonEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.StylusButtonDown += handler;

					return Disposable.Create(() => _data.StylusButtonDown -= handler);
				});
			}
		}

		/// <summary>
		/// Bubbling barrel-button release.
		/// </summary>
		public System.IObservable<System.Windows.Input.StylusButtonEventArgs> StylusButtonUp
		{
			get
			{
				return Observable.Create<System.Windows.Input.StylusButtonEventArgs>(obs =>
				{
					System.Windows.Input.StylusButtonEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.StylusButtonUp += handler;

					return Disposable.Create(() => _data.StylusButtonUp -= handler);
				});
			}
		}

		/// <summary>
		/// Bubbling stylus touch-down, with the same TapCount as the preview form.
		/// </summary>
		public System.IObservable<System.Windows.Input.StylusDownEventArgs> StylusDown
		{
			get
			{
				return Observable.Create<System.Windows.Input.StylusDownEventArgs>(obs =>
				{
					System.Windows.Input.StylusDownEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.StylusDown += handler;

					return Disposable.Create(() => _data.StylusDown -= handler);
				});
			}
		}

		/// <summary>
		/// Direct event for the stylus entering the chart's bounds, analogous to MouseEnter.
		/// </summary>
		public System.IObservable<System.Windows.Input.StylusEventArgs> StylusEnter
		{
			get
			{
				return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
				{
					System.Windows.Input.StylusEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.StylusEnter += handler;

					return Disposable.Create(() => _data.StylusEnter -= handler);
				});
			}
		}

		/// <summary>
		/// Bubbling hover movement above the surface.
		/// </summary>
		public System.IObservable<System.Windows.Input.StylusEventArgs> StylusInAirMove
		{
			get
			{
				return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
				{
					System.Windows.Input.StylusEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.StylusInAirMove += handler;

					return Disposable.Create(() => _data.StylusInAirMove -= handler);
				});
			}
		}

		/// <summary>
		/// Bubbling notice that the stylus came into detection range.
		/// </summary>
		public System.IObservable<System.Windows.Input.StylusEventArgs> StylusInRange
		{
			get
			{
				return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
				{
					System.Windows.Input.StylusEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.StylusInRange += handler;

					return Disposable.Create(() => _data.StylusInRange -= handler);
				});
			}
		}

		/// <summary>
		/// Direct event for the stylus leaving the chart's bounds.
		/// </summary>
		public System.IObservable<System.Windows.Input.StylusEventArgs> StylusLeave
		{
			get
			{
				return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
				{
					System.Windows.Input.StylusEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.StylusLeave += handler;

					return Disposable.Create(() => _data.StylusLeave -= handler);
				});
			}
		}

		/// <summary>
		/// Bubbling contact movement.
		/// </summary>
		public System.IObservable<System.Windows.Input.StylusEventArgs> StylusMove
		{
			get
			{
				return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
				{
					System.Windows.Input.StylusEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.StylusMove += handler;

					return Disposable.Create(() => _data.StylusMove -= handler);
				});
			}
		}

		/// <summary>
		/// Bubbling notice that the stylus left detection range.
		/// </summary>
		public System.IObservable<System.Windows.Input.StylusEventArgs> StylusOutOfRange
		{
			get
			{
				return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
				{
					System.Windows.Input.StylusEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.StylusOutOfRange += handler;

					return Disposable.Create(() => _data.StylusOutOfRange -= handler);
				});
			}
		}

		/// <summary>
		/// Bubbling system gesture, raised after the preview form.
		/// </summary>
		public System.IObservable<System.Windows.Input.StylusSystemGestureEventArgs> StylusSystemGesture
		{
			get
			{
				return Observable.Create<System.Windows.Input.StylusSystemGestureEventArgs>(obs =>
				{
					System.Windows.Input.StylusSystemGestureEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.StylusSystemGesture += handler;

					return Disposable.Create(() => _data.StylusSystemGesture -= handler);
				});
			}
		}

		/// <summary>
		/// Bubbling stylus lift.
		/// </summary>
		public System.IObservable<System.Windows.Input.StylusEventArgs> StylusUp
		{
			get
			{
				return Observable.Create<System.Windows.Input.StylusEventArgs>(obs =>
				{
					System.Windows.Input.StylusEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.StylusUp += handler;

					return Disposable.Create(() => _data.StylusUp -= handler);
				});
			}
		}

		/// <summary>
		/// Bubbling text input. A focused child that consumes the text marks it handled, so
		/// PreviewTextInput is the stream that sees it first.
		/// </summary>
		public System.IObservable<System.Windows.Input.TextCompositionEventArgs> TextInput
		{
			get
			{
				return Observable.Create<System.Windows.Input.TextCompositionEventArgs>(obs =>
				{
					System.Windows.Input.TextCompositionEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.TextInput += handler;

					return Disposable.Create(() => _data.TextInput -= handler);
				});
			}
		}

		/// <summary>
		/// Bubbling touch press, one event per finger.
		/// </summary>
		public System.IObservable<System.Windows.Input.TouchEventArgs> TouchDown
		{
			get
			{
				return Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
				{
					System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.TouchDown += handler;

					return Disposable.Create(() => _data.TouchDown -= handler);
				});
			}
		}

		/// <summary>
		/// Touch entering the chart's bounds.
		/// </summary>
		public System.IObservable<System.Windows.Input.TouchEventArgs> TouchEnter
		{
			get
			{
				return Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
				{
					System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.TouchEnter += handler;

					return Disposable.Create(() => _data.TouchEnter -= handler);
				});
			}
		}

		/// <summary>
		/// Touch leaving the chart's bounds.
		/// </summary>
		public System.IObservable<System.Windows.Input.TouchEventArgs> TouchLeave
		{
			get
			{
				return Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
				{
					System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.TouchLeave += handler;

					return Disposable.Create(() => _data.TouchLeave -= handler);
				});
			}
		}

		/// <summary>
		/// Bubbling touch movement.
		/// </summary>
		public System.IObservable<System.Windows.Input.TouchEventArgs> TouchMove
		{
			get
			{
				return Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
				{
					System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.TouchMove += handler;

					return Disposable.Create(() => _data.TouchMove -= handler);
				});
			}
		}

		/// <summary>
		/// Bubbling touch lift. TouchDevice matches the one reported at TouchDown, so the two can
		/// be paired by device.
		/// </summary>
		public System.IObservable<System.Windows.Input.TouchEventArgs> TouchUp
		{
			get
			{
				return Observable.Create<System.Windows.Input.TouchEventArgs>(obs =>
				{
					System.EventHandler<System.Windows.Input.TouchEventArgs> handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.TouchUp += handler;

					return Disposable.Create(() => _data.TouchUp -= handler);
				});
			}
		}

		/// <summary>
		/// Raised as the chart's context menu closes, with the same args type as the opening event.
		/// </summary>
		public System.IObservable<System.Windows.Controls.ContextMenuEventArgs> ContextMenuClosing
		{
			get
			{
				return Observable.Create<System.Windows.Controls.ContextMenuEventArgs>(obs =>
				{
					System.Windows.Controls.ContextMenuEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.ContextMenuClosing += handler;

					return Disposable.Create(() => _data.ContextMenuClosing -= handler);
				});
			}
		}

		/// <summary>
		/// Setting Handled synchronously cancels the opening. CursorLeft and CursorTop give the
		/// position of the request.
		/// </summary>
		public System.IObservable<System.Windows.Controls.ContextMenuEventArgs> ContextMenuOpening
		{
			get
			{
				return Observable.Create<System.Windows.Controls.ContextMenuEventArgs>(obs =>
				{
					System.Windows.Controls.ContextMenuEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.ContextMenuOpening += handler;

					return Disposable.Create(() => _data.ContextMenuOpening -= handler);
				});
			}
		}

		/// <summary>
		/// Not a routed event. OldValue and NewValue are the previous and new data contexts, either
		/// of which may be null, and a context inherited from a parent also raises it.
		/// </summary>
		public System.IObservable<System.Windows.DependencyPropertyChangedEventArgs> DataContextChanged
		{
			get
			{
				return Observable.Create<System.Windows.DependencyPropertyChangedEventArgs>(obs =>
				{
					System.Windows.DependencyPropertyChangedEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.DataContextChanged += handler;

					return Disposable.Create(() => _data.DataContextChanged -= handler);
				});
			}
		}

		/// <summary>
		/// Plain EventHandler again. Initialized fires once per element, so subscribing afterwards
		/// delivers nothing; because the sequence never completes, a caller waiting on it needs its
		/// own timeout or a check of IsInitialized.
		/// </summary>
		public System.IObservable<System.EventArgs> Initialized
		{
			get
			{
				return Observable.Create<System.EventArgs>(obs =>
				{
					System.EventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.Initialized += handler;

					return Disposable.Create(() => _data.Initialized -= handler);
				});
			}
		}

		/// <summary>
		/// Can fire more than once when the chart is removed from a tree and added back, so it is
		/// not a one-shot signal.
		/// </summary>
		public System.IObservable<System.Windows.RoutedEventArgs> Loaded
		{
			get
			{
				return Observable.Create<System.Windows.RoutedEventArgs>(obs =>
				{
					System.Windows.RoutedEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.Loaded += handler;

					return Disposable.Create(() => _data.Loaded -= handler);
				});
			}
		}

		/// <summary>
		/// TargetObject and TargetRect describe what a descendant asked to have scrolled into view.
		/// Handled stops the request from reaching scrolling ancestors.
		/// </summary>
		public System.IObservable<System.Windows.RequestBringIntoViewEventArgs> RequestBringIntoView
		{
			get
			{
				return Observable.Create<System.Windows.RequestBringIntoViewEventArgs>(obs =>
				{
					System.Windows.RequestBringIntoViewEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.RequestBringIntoView += handler;

					return Disposable.Create(() => _data.RequestBringIntoView -= handler);
				});
			}
		}

		/// <summary>
		/// PreviousSize and NewSize carry the size change, along with WidthChanged and
		/// HeightChanged flags. Resizing from 400 by 300 to 500 by 300 gives WidthChanged true and
		/// HeightChanged false.
		/// </summary>
		public System.IObservable<System.Windows.SizeChangedEventArgs> SizeChanged
		{
			get
			{
				return Observable.Create<System.Windows.SizeChangedEventArgs>(obs =>
				{
					System.Windows.SizeChangedEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.SizeChanged += handler;

					return Disposable.Create(() => _data.SizeChanged -= handler);
				});
			}
		}

		/// <summary>
		/// Uses EventHandler&lt;DataTransferEventArgs&gt;. It fires only for bindings on the chart
		/// that set NotifyOnSourceUpdated, and Property names the bound property.
		/// </summary>
		public System.IObservable<System.Windows.Data.DataTransferEventArgs> SourceUpdated
		{
			get
			{
				return Observable.Create<System.Windows.Data.DataTransferEventArgs>(obs =>
				{
					System.EventHandler<System.Windows.Data.DataTransferEventArgs> handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.SourceUpdated += handler;

					return Disposable.Create(() => _data.SourceUpdated -= handler);
				});
			}
		}

		/// <summary>
		/// Fires only for bindings that set NotifyOnTargetUpdated, after a source value has been
		/// pushed into a property of the chart.
		/// </summary>
		public System.IObservable<System.Windows.Data.DataTransferEventArgs> TargetUpdated
		{
			get
			{
				return Observable.Create<System.Windows.Data.DataTransferEventArgs>(obs =>
				{
					System.EventHandler<System.Windows.Data.DataTransferEventArgs> handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.TargetUpdated += handler;

					return Disposable.Create(() => _data.TargetUpdated -= handler);
				});
			}
		}

		/// <summary>
		/// Raised as a tooltip on the chart closes.
		/// </summary>
		public System.IObservable<System.Windows.Controls.ToolTipEventArgs> ToolTipClosing
		{
			get
			{
				return Observable.Create<System.Windows.Controls.ToolTipEventArgs>(obs =>
				{
					System.Windows.Controls.ToolTipEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.ToolTipClosing += handler;

					return Disposable.Create(() => _data.ToolTipClosing -= handler);
				});
			}
		}

		/// <summary>
		/// Setting Handled synchronously keeps the tooltip from showing.
		/// </summary>
		public System.IObservable<System.Windows.Controls.ToolTipEventArgs> ToolTipOpening
		{
			get
			{
				return Observable.Create<System.Windows.Controls.ToolTipEventArgs>(obs =>
				{
					System.Windows.Controls.ToolTipEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.ToolTipOpening += handler;

					return Disposable.Create(() => _data.ToolTipOpening -= handler);
				});
			}
		}

		/// <summary>
		/// Like Loaded, it may repeat. A subscriber that tears down resources here should tolerate
		/// a later reload.
		/// </summary>
		public System.IObservable<System.Windows.RoutedEventArgs> Unloaded
		{
			get
			{
				return Observable.Create<System.Windows.RoutedEventArgs>(obs =>
				{
					System.Windows.RoutedEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.Unloaded += handler;

					return Disposable.Create(() => _data.Unloaded -= handler);
				});
			}
		}

		/// <summary>
		/// Control-level event raised on the second of two rapid clicks. The same press also
		/// reaches MouseDown with ClickCount 2.
		/// </summary>
		public System.IObservable<System.Windows.Input.MouseButtonEventArgs> MouseDoubleClick
		{
			get
			{
				return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
				{
					System.Windows.Input.MouseButtonEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.MouseDoubleClick += handler;

					return Disposable.Create(() => _data.MouseDoubleClick -= handler);
				});
			}
		}

		/// <summary>
		/// Tunneling double-click, raised before MouseDoubleClick.
		/// </summary>
		public System.IObservable<System.Windows.Input.MouseButtonEventArgs> PreviewMouseDoubleClick
		{
			get
			{
				return Observable.Create<System.Windows.Input.MouseButtonEventArgs>(obs =>
				{
					System.Windows.Input.MouseButtonEventHandler handler = (sender, e) =>
					{
						obs.OnNext(e);
					};

					_data.PreviewMouseDoubleClick += handler;

					return Disposable.Create(() => _data.PreviewMouseDoubleClick -= handler);
				});
			}
		}

		/// <summary>
		/// First of the chart-specific streams. ChartEventHandler takes only the chart, so each
		/// element is that argument as received, with no event-args object and no sender.
		/// </summary>
		public System.IObservable<IChartView> Measuring
		{
			get
			{
				return Observable.Create<IChartView>(obs =>
				{
					// The chart parameter becomes the element as is; no args object exists to pass
					// through.
					ChartEventHandler handler = (chart) =>
					{

						obs.OnNext(chart);
					};

					_data.Measuring += handler;

					return Disposable.Create(() => _data.Measuring -= handler);
				});
			}
		}

		/// <summary>
		/// Forwards the chart argument in the same way as Measuring, through the same delegate
		/// type.
		/// </summary>
		public System.IObservable<IChartView> UpdateFinished
		{
			get
			{
				return Observable.Create<IChartView>(obs =>
				{
					ChartEventHandler handler = (chart) =>
					{

						obs.OnNext(chart);
					};

					_data.UpdateFinished += handler;

					return Disposable.Create(() => _data.UpdateFinished -= handler);
				});
			}
		}

		/// <summary>
		/// Same single-argument forwarding as UpdateFinished, so the two can be combined by the
		/// caller to mark the bounds of an update.
		/// </summary>
		public System.IObservable<IChartView> UpdateStarted
		{
			get
			{
				return Observable.Create<IChartView>(obs =>
				{
					ChartEventHandler handler = (chart) =>
					{

						obs.OnNext(chart);
					};

					_data.UpdateStarted += handler;

					return Disposable.Create(() => _data.UpdateStarted -= handler);
				});
			}
		}

		/// <summary>
		/// ChartPointsHandler passes the chart and a points argument. Both are packed into an
		/// unnamed tuple, so consumers read Item1 for the chart and Item2 for the points.
		/// </summary>
		public System.IObservable<(IChartView, IEnumerable<ChartPoint>)> DataPointerDown
		{
			get
			{
				return Observable.Create<(IChartView, IEnumerable<ChartPoint>)>(obs =>
				{
					ChartPointsHandler handler = (chart, points) =>
					{
						// The points enumerable is forwarded as the same reference; nothing here
						// enumerates or copies it.
						obs.OnNext((chart, points));
					};

					_data.DataPointerDown += handler;

					return Disposable.Create(() => _data.DataPointerDown -= handler);
				});
			}
		}

		/// <summary>
		/// ChartPointHoverHandler supplies the chart together with two point sequences, which
		/// become a three-element tuple.
		/// </summary>
		public System.IObservable<(IChartView, IEnumerable<ChartPoint>, IEnumerable<ChartPoint>)> HoveredPointsChanged
		{
			get
			{
				// The element names newItems and oldItems used here are not part of the tuple's
				// type, so the sequence converts to the property's unnamed tuple. Consumers see
				// Item2 for the new items and Item3 for the old ones.
				return Observable.Create<(IChartView, IEnumerable<ChartPoint> newItems, IEnumerable<ChartPoint> oldItems)>(obs =>
				{
					ChartPointHoverHandler handler = (chart, newItems, oldItems) =>
					{
						obs.OnNext((chart, newItems, oldItems));
					};

					_data.HoveredPointsChanged += handler;

					return Disposable.Create(() => _data.HoveredPointsChanged -= handler);
				});
			}
		}

		/// <summary>
		/// The attribute marks the stream obsolete, so code that reads the property gets an
		/// obsolete warning at build time. Subscribing still attaches and detaches a handler
		/// exactly as the other properties do.
		/// </summary>
		[Obsolete("Use the DataPointerDown event instead with a FindingStrategy that used TakeClosest.")]
		public System.IObservable<(IChartView, ChartPoint)> ChartPointPointerDown
		{
			get
			{
				return Observable.Create<(IChartView, ChartPoint)>(obs =>
				{
					// ChartPointHandler delivers a single point, so the tuple carries one
					// ChartPoint rather than a sequence.
					ChartPointHandler handler = (chart, point) =>
					{
						obs.OnNext((chart, point));
					};

					_data.ChartPointPointerDown += handler;

					return Disposable.Create(() => _data.ChartPointPointerDown -= handler);
				});
			}
		}

		/// <summary>
		/// VisualElementsHandler supplies the chart and a VisualElementsEventArgs. Both go into a
		/// two-element tuple, with the args object forwarded as received.
		/// </summary>
		public System.IObservable<(IChartView, VisualElementsEventArgs)> VisualElementsPointerDown
		{
			get
			{
				return Observable.Create<(IChartView, VisualElementsEventArgs)>(obs =>
				{
					VisualElementsHandler handler = (chart, visualElementsArgs) =>
					{
						obs.OnNext((chart, visualElementsArgs));
					};

					_data.VisualElementsPointerDown += handler;

					return Disposable.Create(() => _data.VisualElementsPointerDown -= handler);
				});
			}
		}
	}
}
