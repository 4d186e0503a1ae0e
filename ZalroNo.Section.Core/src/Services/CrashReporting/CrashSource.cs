namespace ZalroNo.Section.Core.Services.CrashReporting;

/// <summary>Where an unhandled exception was caught.</summary>
public enum CrashSource {
    /// <summary>
    /// One value for each place an unhandled exception is caught, from startup to reactive
    /// handlers.
    /// </summary>
    Startup,
    Dispatcher,
    AppDomain,
    UnobservedTask,
    ReactiveHandler,
}
