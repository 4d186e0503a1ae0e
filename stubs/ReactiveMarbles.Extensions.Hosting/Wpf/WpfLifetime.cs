// Stand-in for the ReactiveMarbles.Extensions.Hosting.Wpf package, which is not served.
using System.Windows;
using Microsoft.Extensions.Hosting;

namespace ReactiveMarbles.Extensions.Hosting.Wpf;

internal sealed class WpfLifetime(Application application, ShutdownMode shutdownMode, IHostApplicationLifetime hostLifetime)
    : IHostLifetime, IDisposable
{
    private CancellationTokenRegistration _stopping;
    private bool _exited;

    public Task WaitForStartAsync(CancellationToken cancellationToken) =>
        application.RunOnDispatcher(() =>
        {
            application.ShutdownMode = shutdownMode;
            application.Exit += (_, _) =>
            {
                _exited = true;
                hostLifetime.StopApplication();
            };
            _stopping = hostLifetime.ApplicationStopping.Register(() =>
            {
                if (!_exited)
                {
                    _ = application.Dispatcher.InvokeAsync(application.Shutdown);
                }
            });
        });

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public void Dispose() => _stopping.Dispose();
}
