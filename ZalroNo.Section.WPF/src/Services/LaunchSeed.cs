using System;
using Microsoft.Extensions.DependencyInjection;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Services;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// Loads a freshly seeded project, built from the current design-code defaults, into the
/// state store as a new project.
/// </summary>
public static class LaunchSeed
{
    public static void Apply(IServiceProvider services)
    {
        var store = services.GetRequiredService<StateStore>();
        // The project is built from the defaults current at call time, and the NewProject origin
        // marks the load as a fresh project.
        store.LoadState(RememberedLayoutSeeder.SeedFreshProject(
                services.GetRequiredService<IDesignCodeDefaults>().Current),
            new SessionOrigin.NewProject());
    }
}
