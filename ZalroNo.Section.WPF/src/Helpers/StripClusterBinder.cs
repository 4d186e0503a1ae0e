using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using ZalroNo.Section.WPF.Controls;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// The cluster at the trailing end of a tab strip: the picker shows only while <c>shown</c> says so, and the tab
/// strip keeps the cluster's current width free at its right edge.
/// </summary>
public static class StripClusterBinder
{
    public static void Bind(FrameworkElement picker, FrameworkElement stripTrailing, Control tabs,
        IObservable<bool> shown, CompositeDisposable d)
    {
        void Reserve() => TabStripPanel.SetReservedWidth(tabs, stripTrailing.ActualWidth);

        shown.DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(show =>
            {
                picker.Visibility = show.ToVisibility();
                stripTrailing.UpdateLayout();
                Reserve();
            })
            .DisposeWith(d);

        SizeChangedEventHandler resized = (_, _) => Reserve();
        stripTrailing.SizeChanged += resized;
        Disposable.Create(() => stripTrailing.SizeChanged -= resized).DisposeWith(d);
    }
}
