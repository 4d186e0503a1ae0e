namespace ZalroNo.Update;

/// <summary>
/// Checks for, downloads and applies application updates.
/// </summary>
public interface IUpdateService : IDisposable
{
    /// <summary>The step the current check has reached.</summary>
    IObservable<UpdateStatus> Status { get; }

    /// <summary>The update found, or null when there is none.</summary>
    IObservable<AppUpdateInfo?> AvailableUpdate { get; }

    /// <summary>Download progress, 0 to 100.</summary>
    IObservable<int> DownloadProgress { get; }

    /// <summary>A message once failures reach the threshold.</summary>
    IObservable<string?> UpdateFailureNotification { get; }

    /// <summary>The installed version, or null for a development build.</summary>
    string? CurrentVersion { get; }

    /// <summary>Whether the app was installed by the updater.</summary>
    bool IsInstalled { get; }

    /// <summary>The channel a check reads.</summary>
    UpdateChannel Channel { get; }

    /// <summary>Checks for an update and downloads any found; completes with whether one was found.</summary>
    Task<bool> CheckForUpdatesAsync();

    /// <summary>Applies the staged update and restarts.</summary>
    Task<RestartOutcome> ApplyUpdateAndRestartAsync(UpdateSurface surface);
}
