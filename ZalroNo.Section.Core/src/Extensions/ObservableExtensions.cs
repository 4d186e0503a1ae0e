using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ZalroNo.Section.Core.Extensions;

/// <summary>
/// Feature-agnostic observable operations: combining busy flags and gating a stream.
/// </summary>
public static class ObservableExtensions
{
    /// <summary>
    /// True while either flag is true. Distinct, so a same-value flip is not a change.
    /// </summary>
    public static IObservable<bool> CombineInFlight(
        this IObservable<bool> primary,
        IObservable<bool> secondary)
        => primary.CombineLatest(secondary, static (a, b) => a || b)
                  .DistinctUntilChanged();

    /// <summary>
    /// Passes the latest non-null value of <paramref name="source"/> while
    /// <paramref name="gate"/> is open. Distinct, so a repeated value is not passed again.
    /// </summary>
    public static IObservable<T> GateLatestWhen<T>(
        this IObservable<T> source,
        IObservable<bool> gate)
        where T : class
        => source.CombineLatest(gate, static (value, open) => (value, open))
                 .Where(static t => t.open && t.value is not null)
                 .Select(static t => t.value!)
                 .DistinctUntilChanged();
}
