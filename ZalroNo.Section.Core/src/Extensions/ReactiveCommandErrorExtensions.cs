using System.Reactive.Disposables;

using ReactiveUI;

namespace ZalroNo.Section.Core.Extensions;

public static class ReactiveCommandErrorExtensions
{
    /// <summary>
    /// Forwards each supplied command's <see cref="IHandleObservableErrors.ThrownExceptions"/>
    /// to ReactiveUI's <see cref="RxApp.DefaultExceptionHandler"/>, adding each subscription
    /// to <paramref name="disposables"/>.
    /// </summary>
    public static void SubscribeCommandErrors(
        this CompositeDisposable disposables,
        params IHandleObservableErrors[] commands)
    {
        // With no commands nothing is subscribed. Each forwarding lasts until the composite is
        // disposed.
        foreach (var command in commands)
        {
            command.ThrownExceptions
                .Subscribe(RxApp.DefaultExceptionHandler.OnNext)
                .DisposeWith(disposables);
        }
    }
}
