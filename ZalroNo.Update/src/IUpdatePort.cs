namespace ZalroNo.Update;

/// <summary>
/// The updater <see cref="UpdateService"/> drives: the running install, its feed and its staged packages.
/// </summary>
public interface IUpdatePort
{
    /// <summary>Whether the app was installed by the updater.</summary>
    bool IsInstalled { get; }

    /// <summary>The installed version, or null when not installed.</summary>
    string? CurrentVersion { get; }

    /// <summary>The channel the install was packed on.</summary>
    UpdateChannel InstallChannel { get; }

    /// <summary>Reads the feed of <paramref name="channel"/>; null when it offers no newer release.</summary>
    Task<PendingUpdate?> CheckAsync(UpdateChannel channel, CancellationToken cancellationToken);

    /// <summary>Downloads and stages the update, reporting percentages.</summary>
    Task DownloadAsync(PendingUpdate update, IProgress<int> progress, CancellationToken cancellationToken);

    /// <summary>The channel of the update staged on disk, or null when none is staged.</summary>
    Task<UpdateChannel?> StagedChannelAsync(CancellationToken cancellationToken);

    /// <summary>Removes the staged update from disk.</summary>
    Task DiscardStagedAsync(CancellationToken cancellationToken);

    /// <summary>Applies the staged update and restarts the app.</summary>
    void ApplyAndRestart(PendingUpdate update);
}
