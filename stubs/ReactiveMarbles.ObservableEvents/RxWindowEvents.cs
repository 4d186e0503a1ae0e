// Stand-in for the ReactiveMarbles.ObservableEvents package, which is not served.
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;

namespace ReactiveMarbles.ObservableEvents;

/// <summary>
/// Only five Window events are wrapped here, while the package also wraps the others, such as
/// Closing and Closed.
/// </summary>
public class RxWindowEvents(Window data) : RxFrameworkElementEvents(data)
{
    public IObservable<EventArgs> Activated => Observable.Create<EventArgs>(obs => { void Handler(object? sender, EventArgs e) => obs.OnNext(e); data.Activated += Handler; return Disposable.Create(() => data.Activated -= Handler); });
    public IObservable<EventArgs> ContentRendered => Observable.Create<EventArgs>(obs => { void Handler(object? sender, EventArgs e) => obs.OnNext(e); data.ContentRendered += Handler; return Disposable.Create(() => data.ContentRendered -= Handler); });
    public IObservable<EventArgs> Deactivated => Observable.Create<EventArgs>(obs => { void Handler(object? sender, EventArgs e) => obs.OnNext(e); data.Deactivated += Handler; return Disposable.Create(() => data.Deactivated -= Handler); });
    public IObservable<EventArgs> LocationChanged => Observable.Create<EventArgs>(obs => { void Handler(object? sender, EventArgs e) => obs.OnNext(e); data.LocationChanged += Handler; return Disposable.Create(() => data.LocationChanged -= Handler); });
    public IObservable<EventArgs> StateChanged => Observable.Create<EventArgs>(obs => { void Handler(object? sender, EventArgs e) => obs.OnNext(e); data.StateChanged += Handler; return Disposable.Create(() => data.StateChanged -= Handler); });
}
