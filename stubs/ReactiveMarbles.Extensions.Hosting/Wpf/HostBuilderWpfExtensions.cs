// Stand-in for the ReactiveMarbles.Extensions.Hosting.Wpf package, which is not served.
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace ReactiveMarbles.Extensions.Hosting.Wpf;

public static class HostBuilderWpfExtensions
{
    public static IHostBuilder ConfigureWpf(this IHostBuilder hostBuilder, Action<IWpfBuilder> configure) =>
        hostBuilder.ConfigureServices(services =>
        {
            configure(new WpfBuilder(services));
            services.AddHostedService<WpfShellService>();
        });

    /// <summary>The host stops when the application exits, and the application shuts down when the host stops.</summary>
    public static IHostBuilder UseWpfLifetime(this IHostBuilder hostBuilder, ShutdownMode shutdownMode = ShutdownMode.OnLastWindowClose) =>
        hostBuilder.ConfigureServices(services =>
            services.AddSingleton<IHostLifetime>(sp => new WpfLifetime(
                sp.GetRequiredService<Application>(),
                shutdownMode,
                sp.GetRequiredService<IHostApplicationLifetime>())));
}
