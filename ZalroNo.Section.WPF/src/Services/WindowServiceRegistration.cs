/*
 * Registers the window-opening services as singletons, and each one resolves its dependencies from
 * the provider when it is first requested. The main window is passed in as a delegate rather than
 * a window, so it need not exist when these registrations run.
 */
using System;

using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.WPF.Windows;

using Microsoft.Extensions.DependencyInjection;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// The services that open windows: the reinforcement editor, the precast settings, the precast
/// element window and the precast solver warm-up.
/// </summary>
public static class WindowServiceRegistration
{
    public static IServiceCollection AddSectionWindowServices(this IServiceCollection services,
        Func<System.Windows.Window> mainWindow)
    {
        services.AddSingleton(sp => new ReinforcementEditorService(
            mainWindow,
            sp.GetRequiredService<StateStore>(),
            sp.GetRequiredService<ICoverAdequacyService>()));
        services.AddSingleton<IPrecastSettingsService>(_ => new PrecastSettingsService(PrecastSettingsFolder));
        // The factory receives each opening and builds its view models from the same provider, so
        // each call creates a new PrecastElementWindow while the service itself stays single.
        services.AddSingleton(sp => new PrecastElementWindowService(opening =>
            new PrecastElementWindow(PrecastElementWindowService.ViewModels(sp, opening),
                sp.GetRequiredService<IAppSettingsService>()),
            sp.GetRequiredService<IAppSettingsService>()));
        services.AddSingleton(sp => PrecastSolverWarmUp.Over(
            sp, PrecastElementWindowService.Starter));
        // Returns the same collection so further registrations can be chained.
        return services;
    }

    private static string? PrecastSettingsFolder => null;
}
