// Stand-in for the ReactiveMarbles.Extensions.Hosting.Wpf package, which is not served.
using System.Windows;
using Microsoft.Extensions.DependencyInjection;

namespace ReactiveMarbles.Extensions.Hosting.Wpf;

public interface IWpfBuilder
{
    /// <summary>The host runs the application that is already running rather than making one.</summary>
    IWpfBuilder UseCurrentApplication<TApplication>(TApplication application)
        where TApplication : Application;

    /// <summary>The window is made by the container; a window that is an <see cref="IWpfShell"/> is shown at start.</summary>
    IWpfBuilder UseWindow<TWindow>()
        where TWindow : Window;
}

internal sealed class WpfBuilder(IServiceCollection services) : IWpfBuilder
{
    public IWpfBuilder UseCurrentApplication<TApplication>(TApplication application)
        where TApplication : Application
    {
        services.AddSingleton<Application>(application);
        services.AddSingleton(application);
        return this;
    }

    public IWpfBuilder UseWindow<TWindow>()
        where TWindow : Window
    {
        services.AddSingleton<TWindow>();
        if (typeof(IWpfShell).IsAssignableFrom(typeof(TWindow)))
        {
            services.AddSingleton<IWpfShell>(sp => (IWpfShell)sp.GetRequiredService<TWindow>());
        }

        return this;
    }
}
