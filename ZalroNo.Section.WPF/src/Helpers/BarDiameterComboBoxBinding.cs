using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveMarbles.ObservableEvents;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Reactive wiring for the rebar bar-diameter ComboBox: pushes the offer list onto
/// <c>ItemsSource</c>, keeps <c>Text</c> mirroring the domain value, and raises commits on
/// focus loss / item selection.
/// <para>
/// The selection commit is deferred through the Dispatcher at <c>Input</c> priority, so the
/// ComboBox has already updated <c>box.Text</c> to the chosen item when the commit reads it.
/// </para>
/// </summary>
internal static class BarDiameterComboBoxBinding
{
    /// <summary>
    /// Subscribes to the offer observable, the domain-to-Text observable, focus-loss, and
    /// selection-change; returns the composite disposable for the caller to keep.
    /// </summary>
    public static IDisposable Bind(
        ComboBox box,
        IObservable<ImmutableArray<double>> offers,
        IObservable<string> text,
        Action<string> commit) =>
        new CompositeDisposable(
            offers.Subscribe(o => box.ItemsSource = o),
            text.Subscribe(t => box.Text = t),
            box.Events().LostFocus.Subscribe(_ => commit(box.Text)),
            box.Events().SelectionChanged
                .Where(e => box.IsDropDownOpen && e.AddedItems.Count > 0)
                .Subscribe(_ => box.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Input, () => commit(box.Text))));
}
