// Stand-in for the ReactiveMarbles.ObservableEvents package, which is not served.
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace ReactiveMarbles.ObservableEvents;

public class RxButtonBaseEvents(ButtonBase data) : RxFrameworkElementEvents(data)
{
    public IObservable<RoutedEventArgs> Click => Observable.Create<RoutedEventArgs>(obs => { void Handler(object sender, RoutedEventArgs e) => obs.OnNext(e); data.Click += Handler; return Disposable.Create(() => data.Click -= Handler); });
}
