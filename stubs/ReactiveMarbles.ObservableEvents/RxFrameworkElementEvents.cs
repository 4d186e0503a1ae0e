// Stand-in for the ReactiveMarbles.ObservableEvents package, which is not served.
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;

namespace ReactiveMarbles.ObservableEvents;

/// <summary>
/// Only Loaded and SizeChanged are wrapped here, but the package wraps every FrameworkElement
/// event, Unloaded too.
/// </summary>
public class RxFrameworkElementEvents(FrameworkElement data) : RxUIElementEvents(data)
{
    public IObservable<RoutedEventArgs> Loaded => Observable.Create<RoutedEventArgs>(obs => { void Handler(object sender, RoutedEventArgs e) => obs.OnNext(e); data.Loaded += Handler; return Disposable.Create(() => data.Loaded -= Handler); });
    public IObservable<SizeChangedEventArgs> SizeChanged => Observable.Create<SizeChangedEventArgs>(obs => { void Handler(object sender, SizeChangedEventArgs e) => obs.OnNext(e); data.SizeChanged += Handler; return Disposable.Create(() => data.SizeChanged -= Handler); });
}
