/*
 * Extends Rx observables with a per-item debug log, a projection that turns selector exceptions
 * into fallback values, and a projection to Unit.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;

using Serilog;

namespace BeamEC2.Utilities.Extensions;
public static class ObservableMixins {
    /// <summary>
    /// Logs the same fixed message for every element, ignoring its value.
    /// </summary>
    public static IObservable<T> LogDebug<T>(this IObservable<T> observable, string message) => observable.Do(_ => Log.Debug(message));

    public static IObservable<TResult> SelectGuarded<T, TResult>(
        this IObservable<T> observable,
        Func<T, TResult> selector,
        Func<Exception, TResult> fallback)
            => observable.Select(x => {
                try {
                    return selector(x);
                } catch (Exception ex) {
                    return fallback(ex);
                }
            });

    public static IObservable<Unit> ToUnit<T>(this IObservable<T> observable) => observable.Select(_ => Unit.Default);
}
