namespace ZalroNo.Desktop.Reactive;

using System.Reactive.Concurrency;
using System.Reactive.Linq;

/// <summary>
/// Trigger→compute pipelines. Each <c>From</c> overload wires <c>trigger → compute → output</c>
/// into the pipeline lifecycle (Dirtied → Succeeded | Failed) and yields a
/// <see cref="Computed{T}"/>.
/// </summary>
public static class ComputePipeline
{
    /// <summary>
    /// Defer-per-trigger-event form (single input). On every emission, marks the pipeline as
    /// dirtied, then throttles and runs the compute, returning the resulting
    /// <see cref="Computed{T}"/>. The emission's value is passed to <paramref name="computeAsync"/>;
    /// use this when the trigger source already carries what the compute needs.
    /// </summary>
    public static IObservable<Computed<T>> From<TIn, T>(
        IObservable<TIn> trigger,
        TimeSpan throttle,
        Func<TIn, CancellationToken, Task<T>> computeAsync,
        IScheduler? scheduler = null)
    {
        // Throttle and Timer measure time on this scheduler. With a 300 ms throttle and trigger
        // events at 0, 100 and 200 ms, Dirtied is published three times and the compute runs once,
        // at 500 ms, with the 200 ms value.
        var clock = scheduler ?? Scheduler.Default;

        // Each input event marks the pipeline as dirtied; the downstream throttle decides
        // when the compute actually runs.
        var dirty = trigger.Select(_ => PipelineEvent<T>.Dirtied);

        // Throttle gates the outcome; Switch cancels any in-flight compute on each throttled tick.
        var outcomes = trigger
            .Throttle(throttle, clock)
            .Select(input => ComputeEvents(ct => computeAsync(input, ct)))
            .Switch();

        // Merge subscribes to trigger once per branch, so the dirty and outcome branches each hold
        // their own subscription.
        return Accumulate(dirty, outcomes);
    }

    /// <summary>
    /// Ghost-input form (1 upstream). Emits nothing while <paramref name="in1"/> is in-flight;
    /// once it is settled, runs the compute after the throttle. The compute receives the
    /// input's ghost, unwrapped from the inbound <see cref="Computed{T}"/>.
    /// </summary>
    public static IObservable<Computed<TOut>> FromComputed<T1, TOut>(
        IObservable<Computed<T1>> in1,
        TimeSpan throttle,
        Func<T1, CancellationToken, Task<TOut>> computeAsync,
        IScheduler? scheduler = null)
    {
        // c1 is captured per step, so the compute sees the ghost as it was when this step was
        // produced, not a later one.
        var steps = in1.Select(c1 => new Step<TOut>(
            c1.InFlight,
            ct => computeAsync(c1.Ghost, ct)));

        // Run throttles with a per-step timer rather than Rx Throttle, so an in-flight step can
        // cancel a pending run as well as a settled one can.
        return Run(steps, throttle, scheduler ?? Scheduler.Default);
    }

    /// <summary>
    /// Ghost-input form (2 upstreams). Runs the compute once both upstreams are
    /// settled; each input is unwrapped to its ghost before reaching the compute.
    /// </summary>
    public static IObservable<Computed<TOut>> FromComputed<T1, T2, TOut>(
        IObservable<Computed<T1>> in1, IObservable<Computed<T2>> in2,
        TimeSpan throttle,
        Func<T1, T2, CancellationToken, Task<TOut>> computeAsync,
        IScheduler? scheduler = null)
    {
        // CombineLatest emits nothing until every input has produced a value, then one step per
        // change on any input. Outputs from this class start with Empty, so they meet that at
        // once.
        var steps = in1.CombineLatest(in2, (c1, c2) => new Step<TOut>(
            c1.InFlight || c2.InFlight,
            ct => computeAsync(c1.Ghost, c2.Ghost, ct)));

        return Run(steps, throttle, scheduler ?? Scheduler.Default);
    }

    /// <summary>
    /// Ghost-input form (3 upstreams). Runs the compute once all three upstreams are
    /// settled; each input is unwrapped to its ghost before reaching the compute.
    /// </summary>
    public static IObservable<Computed<TOut>> FromComputed<T1, T2, T3, TOut>(
        IObservable<Computed<T1>> in1, IObservable<Computed<T2>> in2, IObservable<Computed<T3>> in3,
        TimeSpan throttle,
        Func<T1, T2, T3, CancellationToken, Task<TOut>> computeAsync,
        IScheduler? scheduler = null)
    {
        var steps = in1.CombineLatest(in2, in3, (c1, c2, c3) => new Step<TOut>(
            c1.InFlight || c2.InFlight || c3.InFlight,
            ct => computeAsync(c1.Ghost, c2.Ghost, c3.Ghost, ct)));

        return Run(steps, throttle, scheduler ?? Scheduler.Default);
    }

    /// <summary>
    /// Ghost-input form (4 upstreams). Runs the compute once all four upstreams are
    /// settled; each input is unwrapped to its ghost before reaching the compute.
    /// </summary>
    public static IObservable<Computed<TOut>> FromComputed<T1, T2, T3, T4, TOut>(
        IObservable<Computed<T1>> in1, IObservable<Computed<T2>> in2,
        IObservable<Computed<T3>> in3, IObservable<Computed<T4>> in4,
        TimeSpan throttle,
        Func<T1, T2, T3, T4, CancellationToken, Task<TOut>> computeAsync,
        IScheduler? scheduler = null)
    {
        var steps = in1.CombineLatest(in2, in3, in4, (c1, c2, c3, c4) => new Step<TOut>(
            c1.InFlight || c2.InFlight || c3.InFlight || c4.InFlight,
            ct => computeAsync(c1.Ghost, c2.Ghost, c3.Ghost, c4.Ghost, ct)));

        return Run(steps, throttle, scheduler ?? Scheduler.Default);
    }

    /// <summary>
    /// Shared body of the FromComputed overloads. Each combined step is dirty while any
    /// input is in-flight. The in-flight case emits nothing — only the lifecycle <c>Dirtied</c>
    /// message surfaces, which the accumulator turns into <c>InFlight = true</c>. Every step
    /// cancels in-flight work; a settled step is delayed by the throttle (measured on
    /// <paramref name="clock"/>) before running.
    /// </summary>
    private static IObservable<Computed<TOut>> Run<TOut>(
        IObservable<Step<TOut>> steps,
        TimeSpan throttle,
        IScheduler clock)
    {
        // Every step publishes Dirtied, settled or not, so InFlight turns true as soon as any
        // input changes, before the throttle timer starts.
        var dirty = steps.Select(_ => PipelineEvent<TOut>.Dirtied);

        // Switch disposes the previous inner sequence on each step: a pending timer is dropped and
        // a running compute has its token cancelled. An in-flight step maps to Empty, so it still
        // cancels earlier work but starts none. With a 200 ms throttle, a settled step at 0 ms
        // arms a timer, an in-flight step at 50 ms cancels it, and a settled step at 120 ms runs
        // the compute at 320 ms.
        var outcomes = steps
            .Select(step => step.InFlight
                ? Observable.Empty<IPipelineEvent<TOut>>()
                : Observable.Timer(throttle, clock)
                    .SelectMany(_ => ComputeEvents(step.Compute)))
            .Switch();

        return Accumulate(dirty, outcomes);
    }

    // ── Lifecycle plumbing ───────────────────────────────────────────────────
    // The pipeline's raw outbound channel is IObservable<IPipelineEvent<T>>: a stream of
    // Dirtied → (Succeeded | Failed) messages. ComputeEvents adapts a Task-returning compute
    // into that channel, folding OperationCanceled into "no outcome" (a superseded run) and
    // exceptions into Failed. Accumulate merges the raw dirty + outcome events and scans them
    // through Reduce to build the Computed<T> the pipeline emits.

    /// <summary>
    /// Adapts a single Task-returning compute into the lifecycle channel: a successful run
    /// yields a Succeeded event; any exception other than cancellation yields a Failed event
    /// carrying the exception's message. Cancellation yields nothing — that is how an in-flight
    /// run is resolved when the pipeline supersedes it.
    /// </summary>
    private static IObservable<IPipelineEvent<T>> ComputeEvents<T>(
        Func<CancellationToken, Task<T>> compute)
        => Observable.Defer(() => Observable.FromAsync(compute)
                .Select(value => (IPipelineEvent<T>)new PipelineEvent<T>.Succeeded(value))
                .Catch<IPipelineEvent<T>, OperationCanceledException>(_ => Observable.Empty<IPipelineEvent<T>>())
                .Catch<IPipelineEvent<T>, Exception>(ex => Observable.Return<IPipelineEvent<T>>(new PipelineEvent<T>.Failed(ex.Message))));

    /// <summary>
    /// StartWith publishes Empty on subscribe, before any event, which lets a downstream
    /// CombineLatest fire immediately. DistinctUntilChanged drops a state equal to the previous
    /// one, such as a Dirtied arriving while already in-flight.
    /// </summary>
    private static IObservable<Computed<T>> Accumulate<T>(
        IObservable<IPipelineEvent<T>> dirty,
        IObservable<IPipelineEvent<T>> outcomes)
        => dirty.Merge(outcomes)
            // Synchronize: dirty and outcome events may arrive on different threads; serialize
            // them so Reduce never runs concurrently.
            .Synchronize()
            .Scan(Computed<T>.Empty, Reduce)
            .StartWith(Computed<T>.Empty)
            .DistinctUntilChanged();

    /// <summary>
    /// Folds one lifecycle event into the published <see cref="Computed{T}"/>. Dirtied marks the
    /// pipeline in-flight but leaves the payload untouched (the last result stays available);
    /// Succeeded installs a fresh Success; Failed installs a Failed outcome. Succeeded and
    /// Failed clear in-flight.
    /// </summary>
    private static Computed<T> Reduce<T>(Computed<T> state, IPipelineEvent<T> ev) => ev switch
    {
        PipelineEvent<T>.DirtiedEvent       => state with { InFlight = true },
        PipelineEvent<T>.Succeeded s        => Computed<T>.Success(s.Value),
        PipelineEvent<T>.Failed f           => new Computed<T>(new Outcome<T>.Failed(f.Message), false),
        _                                   => state,
    };

    /// <summary>
    /// One step in a FromComputed group: whether any input was still in-flight for this step
    /// (<see cref="InFlight"/>) and the unwrapped compute to run for it.
    /// </summary>
    /// <param name="InFlight">True when at least one input was still in-flight for this step.</param>
    /// <param name="Compute">The compute to run with the unwrapped ghost inputs for this step.</param>
    private readonly record struct Step<TOut>(
        bool InFlight,
        Func<CancellationToken, Task<TOut>> Compute);

    /// <summary>
    /// The pipeline lifecycle messages, one interface with three sealed cases:
    /// Dirtied (an input arrived), Succeeded (compute completed), Failed (compute threw).
    /// </summary>
    /// <typeparam name="T">Compute output type.</typeparam>
    private interface IPipelineEvent<T> { }

    /// <summary>
    /// Nested-class home for the <see cref="IPipelineEvent{T}"/> cases so the cases can share the
    /// outer type's scope. <see cref="Dirtied"/> is a shared singleton instance.
    /// </summary>
    /// <typeparam name="T">Compute output type carried by the outcome cases.</typeparam>
    private static class PipelineEvent<T>
    {
        /// <summary>
        /// Marks the pipeline as in-flight. Carries no payload; the in-flight marker is the whole
        /// message. Shared singleton because there is no per-run state to attach.
        /// </summary>
        public static readonly IPipelineEvent<T> Dirtied = new DirtiedEvent();

        /// <summary>
        /// Reduce matches on this type rather than on the Dirtied instance, so any DirtiedEvent
        /// marks the pipeline in-flight.
        /// </summary>
        public sealed record DirtiedEvent : IPipelineEvent<T>;

        /// <summary>
        /// The compute completed. Reduce installs a <see cref="Computed{T}.Success"/> and clears
        /// in-flight.
        /// </summary>
        /// <param name="Value">The compute's result.</param>
        public sealed record Succeeded(T Value) : IPipelineEvent<T>;

        /// <summary>
        /// The compute terminated with an exception other than cancellation. Reduce installs a
        /// <see cref="Outcome{T}.Failed"/> and clears in-flight.
        /// </summary>
        /// <param name="Message">The exception's <see cref="Exception.Message"/>.</param>
        public sealed record Failed(string? Message) : IPipelineEvent<T>;
    }
}
