namespace ZalroNo.Desktop.Reactive;

using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

/// <summary>
/// Demand accounting for an on-demand branch: a reference count of subscriber interest.
/// Consumers RequestDemand/Release; the count's transitions to and from zero produce the
/// emit side HasDemand. Cancellation travels backward through the returned
/// IDisposables.
///
/// Stack gates with Gate and write back with SettleWhileClosed: Gate alone
/// determines whether the stage runs; SettleWhileClosed only tidies inFlight in the
/// published shape. Gate does not itself rewrite the ghost.
///
/// Each consumer should hold exactly one open Request at a time and release it before
/// taking another.
/// </summary>
public sealed class DemandGate
{
    /// <summary>
    /// One lock covers both the count change and the HasDemand emission. If they were split, a
    /// release reaching 0 and a request reaching 1 could publish out of order, true then false,
    /// leaving HasDemand false with one bundle open.
    /// </summary>
    private readonly object             _lock      = new();
    /// <summary>
    /// Starts false, so Gate passes nothing until the first request. As a behavior subject it gives
    /// each new subscriber the current state at once, which the CombineLatest in Gate and
    /// SettleWhileClosed needs before it can emit.
    /// </summary>
    private readonly BehaviorSubject<bool> _hasDemand = new(false);

    /// <summary>
    /// Number of open bundles; changed only under _lock.
    /// </summary>
    private int    _count;
    private string _name;
    private Action<string>? _log;

    public DemandGate(string name, Action<string>? log = null)
    {
        _name = name;
        _log  = log;
    }

    /// <summary>
    /// True while at least one consumer holds an open demand bundle. Emits only when the
    /// value changes.
    /// </summary>
    public IObservable<bool> HasDemand => _hasDemand.DistinctUntilChanged();

    /// <summary>
    /// Opens a demand bundle. On the 0→1 transition the gate emits <c>HasDemand = true</c>;
    /// the matching dispose emits <c>false</c> on the 1→0 transition. Reference-counted:
    /// each concurrent consumer holds its own bundle, so two consumers can each dispose
    /// independently without one accidentally releasing the other.
    /// </summary>
    public IDisposable RequestDemand(string reason)
    {
        lock (_lock)
        {
            var count = ++_count;
            // The log callback runs inside the lock, so logged counts appear in the order they
            // changed.
            _log?.Invoke($"{_name}.Demand+ [{reason}] count={count}");
            // Only the 0→1 edge publishes; a second concurrent request just raises the count.
            if (count == 1) _hasDemand.OnNext(true);
        }

        // Disposable.Create runs its action at most once, so disposing the same bundle twice
        // decrements only once.
        return Disposable.Create(() =>
        {
            lock (_lock)
            {
                var count = --_count;
                _log?.Invoke($"{_name}.Demand- [{reason}] count={count}");
                if (count == 0) _hasDemand.OnNext(false);
            }
        });
    }

    /// <summary>
    /// Holds demand while <paramref name="condition"/> is true, releases when it goes false.
    /// Disposing the returned IDisposable releases whatever is currently held and unsubscribes.
    /// </summary>
    /// <param name="condition">
    /// True to request demand, false to release. DistinctUntilChanged so only the
    /// false↔true edges open and close the held bundle; repeated values are no-ops.
    /// </param>
    /// <param name="reason">Forwarded to each opened bundle for trace logging.</param>
    public IDisposable RequestDemandWhile(IObservable<bool> condition, string reason)
    {
        // Assigning to a SerialDisposable disposes the previous value, so false releases the held
        // bundle and the next true opens a fresh one. Without DistinctUntilChanged a repeated true
        // would release and reopen, publishing false then true when this is the only consumer.
        var heldDemand = new SerialDisposable();
        var sub = condition.DistinctUntilChanged().Subscribe(active =>
            heldDemand.Disposable = active ? RequestDemand(reason) : Disposable.Empty);

        // Disposal follows the order added: the condition subscription stops first, so no new
        // bundle can be opened after the held one is released.
        return new CompositeDisposable(sub, heldDemand);
    }

    /// <summary>
    /// Emits only while demand is open. Trigger side.
    /// </summary>
    public IObservable<T> Gate<T>(IObservable<T> source)
        => source
            .CombineLatest(HasDemand, (value, active) => (value, active))
            .Where(x => x.active)
            .Select(x => x.value);

    /// <summary>
    /// Settles inFlight to false when the gate is closed. Output side — applied after
    /// the join of all compute pipes.
    /// </summary>
    public IObservable<Computed<T>> SettleWhileClosed<T>(IObservable<Computed<T>> output)
        => output
            .CombineLatest(HasDemand, (c, open) => open ? c : c with { InFlight = false })
            .DistinctUntilChanged();
}

/// <summary>
/// A pipeline's identity in the demand-graph sense: something that holds a <see cref="DemandGate"/>
/// and can turn outside interest (or a level-sensitive condition) into an open demand bundle.
/// <see cref="DemandGatedCompute{TOut}"/> is the canonical implementer.
/// </summary>
public interface IDemandGated
{
    /// <summary>Acquires one demand bundle. Disposing releases. See
    /// <see cref="DemandGate.RequestDemand"/>.</summary>
    IDisposable RequestDemand(string reason);

    /// <summary>Holds demand while <paramref name="condition"/> is true.</summary>
    IDisposable RequestDemandWhile(IObservable<bool> condition, string reason);
}

/// <summary>
/// A demand-gated compute paired with the <see cref="DemandGate"/> that owns
/// its demand graph — the composition <see cref="DemandGatedCompute.Create{T1, TOut}"/>
/// returns. Callers reference <see cref="Output"/> for the wire and <see cref="RequestDemand"/>
/// to acquire demand.
/// </summary>
public sealed partial class DemandGatedCompute<TOut> : IDemandGated, IDisposable
{
    private readonly BehaviorSubject<Computed<TOut>> _output;
    private readonly DemandGate _demand;
    private readonly CompositeDisposable _disposables;

    /// <summary>
    /// The gated/settled output stream. Backed by a behavior subject, so subscribers get a
    /// synchronous initial emit of <see cref="Current"/>.
    /// </summary>
    public IObservable<Computed<TOut>> Output => _output.AsObservable();

    /// <summary>
    /// The last gated/settled output: the value currently held by <see cref="Output"/>.
    /// </summary>
    public Computed<TOut> Current => _output.Value;

    /// <summary>
    /// Acquires one demand bundle; disposing releases it. See
    /// <see cref="DemandGate.RequestDemand"/>. The <c>reason</c> appears in the trace log.
    /// </summary>
    public IDisposable RequestDemand(string reason) => _demand.RequestDemand(reason);

    /// <summary>
    /// Holds demand while <paramref name="condition"/> is true; releases when it goes false.
    /// Forwards to the inner gate.
    /// </summary>
    public IDisposable RequestDemandWhile(IObservable<bool> condition, string reason)
        => _demand.RequestDemandWhile(condition, reason);

    /// <summary>
    /// Disposes the composition's internal subscription set.
    /// </summary>
    public void Dispose() => _disposables.Dispose();
}

/// <summary>
/// The factories for <see cref="DemandGatedCompute{TOut}"/> — one per arity of the
/// demand-gate → compute → settle bracket.
/// </summary>
public static class DemandGatedCompute
{
    /// <summary>
    /// Builds a demand-gated pipeline whose compute depends on one typed input: a named
    /// <see cref="DemandGate"/> that admits demand, gates the input, and runs a throttled compute
    /// via <see cref="ComputePipeline.FromComputed{T1, TOut}"/>.
    /// </summary>
    public static DemandGatedCompute<TOut> Create<T1, TOut>(
        string name,
        IObservable<Computed<T1>> gatingInput,
        TimeSpan throttle,
        Func<T1, CancellationToken, Task<TOut>> computeAsync,
        Action<string>? log = null,
        IScheduler? scheduler = null,
        IReadOnlyCollection<IDemandGated>? upstreams = null)
    {
        // One gate per pipeline; its name prefixes every Demand+ and Demand- trace line.
        var gate     = new DemandGate(name, log);
        // Gate combines the input with HasDemand, so no step reaches the pipeline before the first
        // demand. Each reopen re-emits the latest gated input, so the compute runs again after the
        // throttle even if that input is unchanged.
        var outcomes = ComputePipeline.FromComputed<T1, TOut>(
            gate.Gate(gatingInput), throttle, computeAsync, scheduler);
        return new DemandGatedCompute<TOut>(name, gate, outcomes, upstreams);
    }

    /// <summary>
    /// Builds a demand-gated pipeline whose compute depends on two typed inputs and runs
    /// once per all-settled cycle, rather than once per input Dirtied. The first
    /// input is gated by the named <see cref="DemandGate"/>; the second is ungated.
    /// </summary>
    public static DemandGatedCompute<TOut> Create<T1, T2, TOut>(
        string name,
        IObservable<Computed<T1>> gatingInput,
        IObservable<Computed<T2>> in2,
        TimeSpan throttle,
        Func<T1, T2, CancellationToken, Task<TOut>> computeAsync,
        Action<string>? log = null,
        IScheduler? scheduler = null,
        IReadOnlyCollection<IDemandGated>? upstreams = null)
    {
        var gate     = new DemandGate(name, log);
        var outcomes = ComputePipeline.FromComputed<T1, T2, TOut>(
            gate.Gate(gatingInput), in2, throttle, computeAsync, scheduler);
        return new DemandGatedCompute<TOut>(name, gate, outcomes, upstreams);
    }

    /// <summary>
    /// Builds a demand-gated pipeline whose compute depends on three typed inputs and runs
    /// once per all-settled cycle, rather than once per input Dirtied. The first
    /// input is gated by the named <see cref="DemandGate"/>; the second and third are
    /// ungated.
    /// </summary>
    public static DemandGatedCompute<TOut> Create<T1, T2, T3, TOut>(
        string name,
        IObservable<Computed<T1>> gatingInput,
        IObservable<Computed<T2>> in2,
        IObservable<Computed<T3>> in3,
        TimeSpan throttle,
        Func<T1, T2, T3, CancellationToken, Task<TOut>> computeAsync,
        Action<string>? log = null,
        IScheduler? scheduler = null,
        IReadOnlyCollection<IDemandGated>? upstreams = null)
    {
        var gate     = new DemandGate(name, log);
        var outcomes = ComputePipeline.FromComputed<T1, T2, T3, TOut>(
            gate.Gate(gatingInput), in2, in3, throttle, computeAsync, scheduler);
        return new DemandGatedCompute<TOut>(name, gate, outcomes, upstreams);
    }
}
