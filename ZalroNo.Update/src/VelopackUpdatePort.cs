using System.Linq;

using Microsoft.Extensions.Logging;

using Velopack;
using Velopack.Locators;
using Velopack.NuGet;
using Velopack.Sources;

namespace ZalroNo.Update;

/// <summary>
/// Drives Velopack's check/download/apply API for the running install. Downloads go
/// through a <see cref="ResumingFileDownloader"/>, so the feed is read with a downloader
/// that can pick up an interrupted download.
/// </summary>
public sealed class VelopackUpdatePort : IUpdatePort
{
    private readonly SimpleWebSource _feed;
    private readonly IVelopackLocator _locator;

    /// <summary>Checks <paramref name="updateUrl"/> for releases and reads local packages from the install's tree.</summary>
    /// <param name="logger">Receives the download progress reported by the resuming downloader.</param>
    public VelopackUpdatePort(string updateUrl, ILogger? logger = null) : this(FeedSource(updateUrl, logger), VelopackLocator.Current) { }

    internal VelopackUpdatePort(SimpleWebSource feed, IVelopackLocator locator)
    {
        _feed = feed;
        _locator = locator;
    }

    /// <summary>
    /// Each feed gets its own resuming downloader, and feed requests time out after 30 seconds.
    /// </summary>
    internal static SimpleWebSource FeedSource(string updateUrl, ILogger? logger = null) => new(updateUrl, new ResumingFileDownloader(logger: logger), timeout: 30d);

    /// <inheritdoc />
    public bool IsInstalled => _locator.CurrentlyInstalledVersion is not null;

    /// <inheritdoc />
    public string? CurrentVersion => _locator.CurrentlyInstalledVersion?.ToString();

    /// <inheritdoc />
    public UpdateChannel InstallChannel => ChannelPackedOn(_locator.Channel);

    // A package packed without a channel counts as stable; any channel that is
    // neither stable nor beta is rejected.
    private static UpdateChannel ChannelPackedOn(string? feedName) =>
        UpdateChannel.Named(feedName ?? UpdateChannel.Stable.FeedName)
        ?? throw new NotSupportedException($"This package was packed on the '{feedName}' channel, which is neither '{UpdateChannel.Stable}' nor '{UpdateChannel.Beta}'.");

    /// <inheritdoc />
    public async Task<PendingUpdate?> CheckAsync(UpdateChannel channel, CancellationToken cancellationToken)
    {
        // A new manager per check pins the requested channel. Downgrades are refused, so a channel
        // whose newest release is older than the installed one yields nothing.
        var manager = new UpdateManager(_feed, new Velopack.UpdateOptions
        {
            ExplicitChannel = channel.FeedName,
            AllowVersionDowngrade = false
        }, _locator);

        // The token only keeps the check from starting; once running, the check completes.
        var info = await Task.Run(() => manager.CheckForUpdatesAsync(), cancellationToken).ConfigureAwait(false);
        // The manager travels with the result so that download and apply use the same feed and
        // channel as the check.
        return info is null ? null : new VelopackPendingUpdate(manager, info);
    }

    /// <inheritdoc />
    public async Task DownloadAsync(PendingUpdate update, IProgress<int> progress, CancellationToken cancellationToken)
    {
        var pending = HandleFor(update);
        await pending.Manager.DownloadUpdatesAsync(pending.Info, progress.Report, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public Task<UpdateChannel?> StagedChannelAsync(CancellationToken cancellationToken) => Task.Run(() =>
    {
        var latest = _locator.GetLatestLocalFullPackage();
        // Only a package newer than the installed version counts as staged; one equal to it
        // belongs to the running install.
        if (latest is null || latest.Version <= _locator.CurrentlyInstalledVersion)
            return null;
        // The channel is read from the package itself, so an update fetched on another channel
        // reports that channel, and an unknown one throws.
        return ChannelPackedOn(new ZipPackage(Path.Combine(_locator.PackagesDir, latest.FileName)).Channel);
    }, cancellationToken);

    /// <inheritdoc />
    public Task DiscardStagedAsync(CancellationToken cancellationToken) => Task.Run(() =>
    {
        // Removes every local package above the installed version and keeps the ones at or below
        // it.
        foreach (var partial in _locator.GetLocalPackages().Where(p => p.Version > _locator.CurrentlyInstalledVersion))
            File.Delete(Path.Combine(_locator.PackagesDir, partial.FileName));
    }, cancellationToken);

    /// <inheritdoc />
    public void ApplyAndRestart(PendingUpdate update)
    {
        var pending = HandleFor(update);
        pending.Manager.ApplyUpdatesAndRestart(pending.Info.TargetFullRelease);
    }

    // The library's PendingUpdate carries no Velopack types, so this port is the
    // only caller that can fetch one back out; the cast is therefore a hard error
    // rather than a miss — anything else is a foreign implementation.
    private static VelopackPendingUpdate HandleFor(PendingUpdate update) =>
        update as VelopackPendingUpdate
        ?? throw new ArgumentException($"This port can only download and apply an update it found itself, not a {update.GetType().Name}.", nameof(update));

    private sealed record VelopackPendingUpdate(UpdateManager Manager, UpdateInfo Info)
        : PendingUpdate(Info.TargetFullRelease.Version.ToString(), Info.TargetFullRelease.Size);
}
