// Stand-in for the ReactiveMarbles.ObservableEvents package, which is not served.
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ReactiveMarbles.ObservableEvents;

public class RxSelectorEvents(Selector data) : RxFrameworkElementEvents(data)
{
    public IObservable<SelectionChangedEventArgs> SelectionChanged => Observable.Create<SelectionChangedEventArgs>(obs => { void Handler(object sender, SelectionChangedEventArgs e) => obs.OnNext(e); data.SelectionChanged += Handler; return Disposable.Create(() => data.SelectionChanged -= Handler); });
}
