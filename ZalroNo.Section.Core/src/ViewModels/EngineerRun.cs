using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Models.Design;

namespace ZalroNo.Section.Core.ViewModels;

/// <summary>
/// The cancel-supersede-land state a running step is: a run in flight, the
/// stop it can be told, and a landing whose worker is told to stop when the
/// landing is discarded — starting again, or disposing the machine.
/// </summary>
/// <remarks>
/// <para>
/// Progress and the answer land on the given scheduler and nowhere else.
/// A run that is stopped without being superseded still lands the answer
/// its worker returns, and the stop is then cleared.
/// </para>
/// <para>
/// Discarding a run while its worker still runs cancels the worker through
/// that run's stop.
/// </para>
/// </remarks>
/// <typeparam name="TProgress">The worker's progress report.</typeparam>
/// <typeparam name="TResult">The answer the run lands.</typeparam>
public sealed class EngineerRun<TProgress, TResult> : IDisposable
{
    /// <summary>The run lands on this scheduler and nowhere else.</summary>
    private readonly IScheduler _land;

    /// <summary>Invoked on the landing thread with each progress report.</summary>
    private readonly Action<TProgress> _progressed;

    /// <summary>Invoked on the landing thread with the run's answer.</summary>
    private readonly Action<TResult> _answered;

    /// <summary>
    /// Holds at most one run's subscription; assigning a new one disposes the old.
    /// </summary>
    private readonly SerialDisposable _landing = new();
    /// <summary>
    /// Belongs to the current run only; null when nothing is running, after Discard, or once the
    /// answer has landed.
    /// </summary>
    private CancellationTokenSource? _stop;
    private readonly string? _member;
    private readonly string? _filePath;
    private readonly int _lineNumber;

    /// <summary>
    /// Create the machine with the scheduler runs land on and the handlers
    /// for progress and the answer. The caller's member, file and line are
    /// passed on to the resilient subscription of each run.
    /// </summary>
    public EngineerRun(
        IScheduler land,
        Action<TProgress> progressed,
        Action<TResult> answered,
        [CallerMemberName] string? member = null,
        [CallerFilePath] string? filePath = null,
        [CallerLineNumber] int lineNumber = 0)
    {
        // Null handlers fail here rather than on the first landing.
        _land = land ?? throw new ArgumentNullException(nameof(land));
        _progressed = progressed ?? throw new ArgumentNullException(nameof(progressed));
        _answered = answered ?? throw new ArgumentNullException(nameof(answered));
        _member = member;
        _filePath = filePath;
        _lineNumber = lineNumber;
    }

    /// <summary>
    /// Start a run. The machine discards whatever is still running through
    /// <see cref="Discard"/> first, then runs the work on a thread-pool
    /// task with a fresh stop. Progress reports and the answer land on the
    /// scheduler.
    /// </summary>
    public void Start(Func<IProgress<TProgress>, EngineerStop, Task<TResult>> work)
    {
        ArgumentNullException.ThrowIfNull(work);

        // Discarding first means the previous run's landing is gone before the new one is
        // subscribed, so an old answer can never land after the new run has begun.
        Discard();

        var stop = new CancellationTokenSource();
        _stop = stop;

        _landing.Disposable = Observable
            .Create<Landing>(observer =>
            {
                // Progress arrives from the worker's thread while the answer arrives from the
                // task's completion, so without synchronizing, two OnNext calls could overlap and
                // break the one-at-a-time order Rx observers rely on.
                var landing = Observer.Synchronize(observer);

                // The worker reports progress through this from the task
                // pool; the landing is the run's only pipe to the caller.
                var progress = new Reporter(value =>
                    landing.OnNext(new Landing.Progressed(value)));

                // The lambda captures the local stop, not the field, so this run keeps its own
                // token after _stop is replaced or cleared. Task.Run keeps the worker's
                // synchronous start off the thread that called Start.
                return Observable.FromAsync(() => Task.Run(() => work(progress, new EngineerStop(stop.Token))))
                    .Select<TResult, Landing>(answer => new Landing.Answered(answer))
                    .Subscribe(landing);
            })
            .ObserveOn(_land)
            .SubscribeResilient(Land, _member, _filePath, _lineNumber);
    }

    /// <summary>
    /// Ask the running worker to stop. The run stays whatever it was — the
    /// worker stopped early returns its result and the answer still lands.
    /// A safe no-op when nothing is running.
    /// </summary>
    public void Stop() => _stop?.Cancel();

    /// <summary>
    /// Discard the current landing, whatever it is, and cancel any worker
    /// still running through the run's stop. A safe no-op when nothing is
    /// running.
    /// </summary>
    public void Discard()
    {
        // Replacing the landing disposes the previous one, so nothing more
        // from it lands; the cancel tells its worker to stop.
        _landing.Disposable = Disposable.Empty;
        _stop?.Cancel();
        _stop = null;
    }

    /// <summary>Discard the current run — the owner is going.</summary>
    public void Dispose()
    {
        Discard();
        // Once the SerialDisposable is disposed, any later assignment is disposed at once, so a
        // Start after Dispose lands nothing.
        _landing.Dispose();
    }

    private void Land(Landing landing)
    {
        switch (landing)
        {
            case Landing.Progressed progressed:
                _progressed(progressed.Value);
                break;
            case Landing.Answered answered:
                // A final landing leaves nothing behind a stale value
                // would claim — a stop that arrives late finds nothing
                // to cancel.
                _stop = null;
                _answered(answered.Value);
                break;
        }
    }

    /// <summary>One thing a run reports back to the owner.</summary>
    private abstract record Landing
    {
        /// <summary>
        /// The private constructor lets only the two nested records derive, so Land's switch covers
        /// every case without a default.
        /// </summary>
        private Landing()
        {
        }

        /// <summary>One of the worker's progress reports.</summary>
        public sealed record Progressed(TProgress Value) : Landing;

        /// <summary>The run's answer; nothing follows.</summary>
        public sealed record Answered(TResult Value) : Landing;
    }

    /// <summary>
    /// <see cref="IProgress{T}"/> over the landing. The invocation runs on
    /// the task the worker ran on; <see cref="Start"/>'s observer is
    /// synchronized, so the landings it turns into come one at a time.
    /// </summary>
    private sealed class Reporter(Action<TProgress> report) : IProgress<TProgress>
    {
        public void Report(TProgress value) => report(value);
    }
}
