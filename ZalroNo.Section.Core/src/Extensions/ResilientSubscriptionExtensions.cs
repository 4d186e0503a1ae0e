using System.Collections.Concurrent;
using System.IO;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using ReactiveUI;
using Serilog;

namespace ZalroNo.Section.Core.Extensions;

/// <summary>
/// Reactive subscriptions that survive their source.
///
/// <para>An exception thrown inside <c>Subscribe(onNext)</c> — or inside an
/// operator selector — unsubscribes and disposes the observer, so from then on
/// the producer keeps running against a dead subscription nobody can see.</para>
///
/// <para>These methods separate the two. <see cref="SelectResilient"/> degrades
/// to a caller-supplied value so the stream keeps producing on the next value;
/// <see cref="SubscribeResilient"/> catches a callback's own throw so the stream
/// stays subscribed. Every fault reaches the log with its call site.</para>
/// </summary>
public static class ResilientSubscriptionExtensions
{
    /// <summary>
    /// Sites already reported to ReactiveUI. A fault that fires on every value
    /// is reported to the handler only once.
    /// </summary>
    private static readonly ConcurrentDictionary<string, byte> ReportedSites = new();

    /// <summary>
    /// Test-only channel for the exceptions this surface would otherwise route to
    /// ReactiveUI's process-wide handler. Unset in production, where the ambient
    /// handler is used; a test sets it and reads back what it recorded.
    /// </summary>
    internal static readonly AsyncLocal<IObserver<Exception>?> ErrorChannelForTest = new();

    /// <summary>
    /// <see cref="ObservableExtensions.Subscribe{T}(IObservable{T},Action{T},Action{Exception})"/> for a
    /// consumer whose handler is not expected to throw.
    ///
    /// <para>A throw in the handler is caught and reported, and the <i>stream</i>
    /// survives; its next value is a separate call. A fault of the source itself
    /// is reported as terminal.</para>
    /// </summary>
    public static IDisposable SubscribeResilient<T>(
        this IObservable<T> source,
        Action<T> onNext,
        [CallerMemberName] string? member = null,
        [CallerFilePath] string? filePath = null,
        [CallerLineNumber] int lineNumber = 0)
    {
        // Both checks run eagerly at the call, before anything subscribes, so a null argument
        // throws to the caller rather than into the stream.
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(onNext);

        // Built once per subscription, so every value from it shares this key. An example is
        // "Foo.cs:42 Bar". Only the file name is kept, not the directory.
        string site = $"{Path.GetFileName(filePath)}:{lineNumber} {member}";
        return source.Subscribe(
            value =>
            {
                // Only the handler is wrapped. A throw here never reaches the source, so the
                // subscription stays attached.
                try
                {
                    onNext(value);
                }
                catch (Exception exception)
                {
                    // The stream survives; the next value gets a fresh call.
                    Report(exception, site, terminal: false);
                }
            },
            error => Report(error, site, terminal: true));
    }

    /// <summary>
    /// <see cref="Observable.Select{TSource,TResult}(IObservable{TSource},Func{TSource,TResult})"/>
    /// that supplies <paramref name="onError"/> rather than letting a throwing projection
    /// kill the subscription.
    /// </summary>
    public static IObservable<TResult> SelectResilient<T, TResult>(
        this IObservable<T> source,
        Func<T, TResult> selector,
        TResult onError,
        [CallerMemberName] string? member = null,
        [CallerFilePath] string? filePath = null,
        [CallerLineNumber] int lineNumber = 0)
    {
        string site = $"{Path.GetFileName(filePath)}:{lineNumber} {member}";
        return source.Select(value =>
        {
            try
            {
                return selector(value);
            }
            catch (Exception exception)
            {
                // The projection's fault is swallowed here, so downstream sees onError in place of
                // that value and never sees an OnError notification.
                Report(exception, site, terminal: false);
                return onError;
            }
        });
    }

    /// <summary>
    /// The log carries every throw against its site. The exception handler
    /// receives each site once, so a fault repeated on every value is not
    /// reported over and over.
    /// </summary>
    private static void Report(Exception exception, string site, bool terminal)
    {
        // Logging runs before the once-per-site check, so every throw is logged, including repeats
        // at a site already reported.
        Log.ForContext("SubscriptionSite", site).Error(
            exception,
            terminal
                ? "Reactive source faulted at {Site}; the subscription is now dead"
                : "Reactive handler threw at {Site}; the subscription survived",
            site);

        // TryAdd is atomic, so when several threads fault at the same site, exactly one goes on to
        // report. Entries are never removed, so a site stays silenced for the life of the process.
        if (!ReportedSites.TryAdd(site, 0))
            return;

        // An AsyncLocal value flows with the execution context, so a test's channel receives only
        // faults raised on its own flow.
        var channel = ErrorChannelForTest.Value ?? RxApp.DefaultExceptionHandler;
        channel.OnNext(exception);
    }
}
