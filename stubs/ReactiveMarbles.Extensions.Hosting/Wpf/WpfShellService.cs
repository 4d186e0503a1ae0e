// Stand-in for the ReactiveMarbles.Extensions.Hosting.Wpf package, which is not served.
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace ReactiveMarbles.Extensions.Hosting.Wpf;

// Makes and shows the shell windows on the application's thread; the first becomes the main window.
internal sealed class WpfShellService(Application application, IServiceProvider services) : IHostedService
{
    public Task StartAsync(CancellationToken cancellationToken) =>
        application.RunOnDispatcher(() =>
        {
            foreach (var window in services.GetServices<IWpfShell>().Cast<Window>())
            {
                application.MainWindow ??= window;
                window.Show();
            }
        });

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
