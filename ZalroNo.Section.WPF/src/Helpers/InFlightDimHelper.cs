using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using ZalroNo.UI.Controls;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// The in-flight cue of a plot: while a recompute runs the plot is dimmed to <c>dimOpacity</c>, its recompute bar
/// runs and its loading overlay shows; when it settles all three return.
/// </summary>
public static class InFlightDimHelper
{
    public static IDisposable BindInFlightCue(
        this IObservable<bool> inFlight,
        UIElement plot,
        RecomputeBar recomputeBar,
        LoadingOverlay loadingOverlay,
        double dimOpacity = 0.45) =>
        inFlight
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(busy =>
            {
                plot.Opacity = busy ? dimOpacity : 1.0;
                recomputeBar.IsActive = busy;
                loadingOverlay.IsBusy = busy;
            });
}
