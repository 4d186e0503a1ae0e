using System.Reactive;

namespace ZalroNo.Section.Core.Helpers;

/// <summary>
/// Applies a view's loaded settings once, then saves the captured settings on each change
/// signal, but only when they differ from the last captured value. The baseline is the value
/// captured right after the apply, so the apply itself is never saved as a change.
/// </summary>
public static class ViewSettingsBinder
{
    public static IDisposable Bind<TSettings>(
        Func<TSettings> load,
        Action<TSettings> apply,
        Func<TSettings> capture,
        Action<TSettings> save,
        IObservable<Unit> changes)
        where TSettings : class, IEquatable<TSettings>
    {
        apply(load());
        var last = capture();

        return changes.Subscribe(_ =>
        {
            // capture must not return null, because Equals is called on the fresh value.
            var current = capture();
            if (current.Equals(last)) return;   // structural, not reference — a record that re-captures equal is no change
            // The baseline moves before save runs, so a save that throws is not retried for the
            // same value.
            last = current;
            save(current);
        });
    }
}
