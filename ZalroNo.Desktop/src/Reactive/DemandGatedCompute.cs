namespace ZalroNo.Desktop.Reactive;

using System.Reactive.Disposables;
using System.Reactive.Subjects;

public sealed partial class DemandGatedCompute<TOut>
{
    /// <summary>
    /// Publishes <paramref name="outcomes"/>, settled while the gate is closed, and holds demand
    /// on each upstream for as long as this pipeline has demand, so demand travels back along the
    /// graph.
    /// </summary>
    internal DemandGatedCompute(
        string name,
        DemandGate gate,
        IObservable<Computed<TOut>> outcomes,
        IReadOnlyCollection<IDemandGated>? upstreams)
    {
        _demand      = gate;
        _output      = new BehaviorSubject<Computed<TOut>>(Computed<TOut>.Empty);
        _disposables = new CompositeDisposable();

        foreach (var upstream in upstreams ?? [])
            _disposables.Add(upstream.RequestDemandWhile(gate.HasDemand, name));

        _disposables.Add(gate.SettleWhileClosed(outcomes).Subscribe(_output));
    }
}
