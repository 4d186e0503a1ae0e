/*
 * Hands out disposable demand requests tagged with a reason, either unconditional or tied to a
 * boolean observable.
 */
namespace ZalroNo.Desktop.Reactive;

public interface IDemandGated
{
    IDisposable RequestDemand(string reason);

    IDisposable RequestDemandWhile(IObservable<bool> condition, string reason);
}
