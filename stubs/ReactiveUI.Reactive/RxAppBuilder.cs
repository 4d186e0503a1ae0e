// Stand-in for the System.Reactive flavour of ReactiveUI 26, which is not served here.
namespace ReactiveUI.Builder;

/// <summary>Starts the set-up of ReactiveUI for an application.</summary>
public static class RxAppBuilder
{
    public static ReactiveUIBuilder CreateReactiveUIBuilder() => new();
}

/// <summary>Collects the settings and applies them when the app is built.</summary>
public sealed class ReactiveUIBuilder
{
    private IObserver<Exception>? _exceptionHandler;

    public ReactiveUIBuilder WithExceptionHandler(IObserver<Exception> handler)
    {
        _exceptionHandler = handler;
        return this;
    }

    public void BuildApp()
    {
        if (_exceptionHandler is not null)
            RxApp.DefaultExceptionHandler = _exceptionHandler;
    }
}
