// Stand-in for the ReactiveMarbles.ObservableEvents package, which is not served.
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace ReactiveMarbles.ObservableEvents;

/// <summary>
/// ToggleButton's Indeterminate event gets no observable here, unlike in the package.
/// </summary>
public class RxToggleButtonEvents(ToggleButton data) : RxButtonBaseEvents(data)
{
    public IObservable<RoutedEventArgs> Checked => Observable.Create<RoutedEventArgs>(obs => { void Handler(object sender, RoutedEventArgs e) => obs.OnNext(e); data.Checked += Handler; return Disposable.Create(() => data.Checked -= Handler); });
    public IObservable<RoutedEventArgs> Unchecked => Observable.Create<RoutedEventArgs>(obs => { void Handler(object sender, RoutedEventArgs e) => obs.OnNext(e); data.Unchecked += Handler; return Disposable.Create(() => data.Unchecked -= Handler); });
}
