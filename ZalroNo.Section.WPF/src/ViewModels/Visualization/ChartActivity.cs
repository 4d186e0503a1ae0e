using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.UI;

namespace ZalroNo.Section.WPF.ViewModels.Visualization;

/// <summary>
/// Aggregates the busy-state of a view's chart-overlaid agents into one observable, so a
/// chart-using view raises its overlay exactly while some chart has an animation in flight.
/// <para>
/// A section with several charts keeps the overlay up across the gap between one chart settling
/// and the next appearing: <c>any chart busy</c> stays <see langword="true"/> while at least one
/// tracked chart still reports busy.
/// </para>
/// </summary>
public sealed class ChartActivity
{
    /// <summary><see langword="true"/> while any tracked chart's view is still animating; distinct changes only.</summary>
    public IObservable<bool> AnyOverlayUp => _any.DistinctUntilChanged();

    /// <summary>
    /// Folds each chart's busy-state into <see cref="AnyOverlayUp"/>, and stops listening when
    /// the owning view-model goes.
    /// </summary>
    public void Track(INotifyDisposed owner, params IObservable<bool>[] overlays)
    {
        var tokens = new CompositeDisposable();
        foreach (var overlay in overlays)
        {
            // A fresh key per overlay keeps entries apart, even when the same observable is passed
            // twice.
            var key = new object();
            tokens.Add(overlay.Subscribe(up => Set(key, up)));
            // Added after the subscription, so disposal first stops reports and then drops the
            // entry. A chart still busy when its owner goes cannot hold the overlay up.
            tokens.Add(Disposable.Create(() => Set(key, default)));
        }
        owner.Disposed += (_, _) => tokens.Dispose();
    }

    /// <summary>The last busy-state reported by each tracked chart.</summary>
    private readonly Dictionary<object, bool> _overlays = new();

    /// <summary>
    /// Starts false, so a subscriber sees "no overlay" before any chart reports.
    /// </summary>
    private readonly BehaviorSubject<bool> _any = new(false);

    /// <summary>
    /// A value records that chart's state, and null removes its entry altogether.
    /// </summary>
    private void Set(object key, bool? up)
    {
        lock (_overlays)
        {
            if (up is { } set) _overlays[key] = set;
            else _overlays.Remove(key);
            // Recomputed over all entries under the lock, so emissions keep the order of the
            // reports. Repeats are filtered by AnyOverlayUp.
            _any.OnNext(_overlays.ContainsValue(true));
        }
    }
}
