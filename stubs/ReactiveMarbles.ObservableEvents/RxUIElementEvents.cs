// Stand-in for the ReactiveMarbles.ObservableEvents package, which is not served.
// Each stream attaches its handler on subscribe and detaches it on dispose; OnNext runs inside the
// event raise, so a subscriber can still set Handled. The streams never complete.
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;

namespace ReactiveMarbles.ObservableEvents;

/// <summary>
/// Only the events listed here are wrapped, while the package generates a stream for every public
/// event of UIElement.
/// </summary>
public class RxUIElementEvents(UIElement data)
{
    public IObservable<DragEventArgs> Drop => Observable.Create<DragEventArgs>(obs => { void Handler(object sender, DragEventArgs e) => obs.OnNext(e); data.Drop += Handler; return Disposable.Create(() => data.Drop -= Handler); });
    public IObservable<KeyboardFocusChangedEventArgs> GotKeyboardFocus => Observable.Create<KeyboardFocusChangedEventArgs>(obs => { void Handler(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e); data.GotKeyboardFocus += Handler; return Disposable.Create(() => data.GotKeyboardFocus -= Handler); });
    public IObservable<DependencyPropertyChangedEventArgs> IsVisibleChanged => Observable.Create<DependencyPropertyChangedEventArgs>(obs => { void Handler(object sender, DependencyPropertyChangedEventArgs e) => obs.OnNext(e); data.IsVisibleChanged += Handler; return Disposable.Create(() => data.IsVisibleChanged -= Handler); });
    public IObservable<KeyEventArgs> KeyDown => Observable.Create<KeyEventArgs>(obs => { void Handler(object sender, KeyEventArgs e) => obs.OnNext(e); data.KeyDown += Handler; return Disposable.Create(() => data.KeyDown -= Handler); });
    public IObservable<RoutedEventArgs> LostFocus => Observable.Create<RoutedEventArgs>(obs => { void Handler(object sender, RoutedEventArgs e) => obs.OnNext(e); data.LostFocus += Handler; return Disposable.Create(() => data.LostFocus -= Handler); });
    public IObservable<KeyboardFocusChangedEventArgs> LostKeyboardFocus => Observable.Create<KeyboardFocusChangedEventArgs>(obs => { void Handler(object sender, KeyboardFocusChangedEventArgs e) => obs.OnNext(e); data.LostKeyboardFocus += Handler; return Disposable.Create(() => data.LostKeyboardFocus -= Handler); });
    public IObservable<MouseEventArgs> LostMouseCapture => Observable.Create<MouseEventArgs>(obs => { void Handler(object sender, MouseEventArgs e) => obs.OnNext(e); data.LostMouseCapture += Handler; return Disposable.Create(() => data.LostMouseCapture -= Handler); });
    public IObservable<MouseEventArgs> MouseEnter => Observable.Create<MouseEventArgs>(obs => { void Handler(object sender, MouseEventArgs e) => obs.OnNext(e); data.MouseEnter += Handler; return Disposable.Create(() => data.MouseEnter -= Handler); });
    public IObservable<MouseEventArgs> MouseLeave => Observable.Create<MouseEventArgs>(obs => { void Handler(object sender, MouseEventArgs e) => obs.OnNext(e); data.MouseLeave += Handler; return Disposable.Create(() => data.MouseLeave -= Handler); });
    public IObservable<MouseButtonEventArgs> MouseLeftButtonDown => Observable.Create<MouseButtonEventArgs>(obs => { void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e); data.MouseLeftButtonDown += Handler; return Disposable.Create(() => data.MouseLeftButtonDown -= Handler); });
    public IObservable<MouseButtonEventArgs> MouseLeftButtonUp => Observable.Create<MouseButtonEventArgs>(obs => { void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e); data.MouseLeftButtonUp += Handler; return Disposable.Create(() => data.MouseLeftButtonUp -= Handler); });
    public IObservable<MouseEventArgs> MouseMove => Observable.Create<MouseEventArgs>(obs => { void Handler(object sender, MouseEventArgs e) => obs.OnNext(e); data.MouseMove += Handler; return Disposable.Create(() => data.MouseMove -= Handler); });
    public IObservable<MouseWheelEventArgs> MouseWheel => Observable.Create<MouseWheelEventArgs>(obs => { void Handler(object sender, MouseWheelEventArgs e) => obs.OnNext(e); data.MouseWheel += Handler; return Disposable.Create(() => data.MouseWheel -= Handler); });
    public IObservable<DragEventArgs> PreviewDragOver => Observable.Create<DragEventArgs>(obs => { void Handler(object sender, DragEventArgs e) => obs.OnNext(e); data.PreviewDragOver += Handler; return Disposable.Create(() => data.PreviewDragOver -= Handler); });
    public IObservable<KeyEventArgs> PreviewKeyDown => Observable.Create<KeyEventArgs>(obs => { void Handler(object sender, KeyEventArgs e) => obs.OnNext(e); data.PreviewKeyDown += Handler; return Disposable.Create(() => data.PreviewKeyDown -= Handler); });
    public IObservable<MouseButtonEventArgs> PreviewMouseLeftButtonDown => Observable.Create<MouseButtonEventArgs>(obs => { void Handler(object sender, MouseButtonEventArgs e) => obs.OnNext(e); data.PreviewMouseLeftButtonDown += Handler; return Disposable.Create(() => data.PreviewMouseLeftButtonDown -= Handler); });
    public IObservable<MouseWheelEventArgs> PreviewMouseWheel => Observable.Create<MouseWheelEventArgs>(obs => { void Handler(object sender, MouseWheelEventArgs e) => obs.OnNext(e); data.PreviewMouseWheel += Handler; return Disposable.Create(() => data.PreviewMouseWheel -= Handler); });
    public IObservable<TextCompositionEventArgs> PreviewTextInput => Observable.Create<TextCompositionEventArgs>(obs => { void Handler(object sender, TextCompositionEventArgs e) => obs.OnNext(e); data.PreviewTextInput += Handler; return Disposable.Create(() => data.PreviewTextInput -= Handler); });
    public IObservable<QueryCursorEventArgs> QueryCursor => Observable.Create<QueryCursorEventArgs>(obs => { void Handler(object sender, QueryCursorEventArgs e) => obs.OnNext(e); data.QueryCursor += Handler; return Disposable.Create(() => data.QueryCursor -= Handler); });
}
