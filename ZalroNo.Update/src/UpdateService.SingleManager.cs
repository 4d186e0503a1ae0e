/*
 * Periodically checks a Velopack web source for a newer release, downloads any release it finds,
 * and reports status, the found update, download progress and failure notices through observables.
 * A timer started in the constructor runs CheckForUpdatesAsync after InitialCheckDelay and then
 * every CheckInterval. A found update goes straight into DownloadUpdateAsync, which stores the
 * asset that ApplyUpdateAndRestart requires. Check and download failures share one counter, which
 * emits a message once it reaches FailureThreshold.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Microsoft.Extensions.Logging;
using Velopack;
using Velopack.Sources;

namespace ZalroNo.Update;

/// <summary>
/// Service for checking and applying application updates via Velopack.
/// </summary>
public sealed class UpdateService : IUpdateService, IDisposable
{
    private readonly UpdateManager _updateManager;
    /// <summary>
    /// BehaviorSubject replays the latest value to new subscribers and exposes Value, which
    /// ApplyUpdateAndRestart reads to gate installation.
    /// </summary>
    private readonly BehaviorSubject<UpdateStatus> _status = new(UpdateStatus.Idle);
    private readonly BehaviorSubject<AppUpdateInfo?> _availableUpdate = new(null);
    private readonly BehaviorSubject<int> _downloadProgress = new(0);
    /// <summary>
    /// A plain Subject does not replay, so a subscriber only receives failure messages raised after
    /// it subscribes.
    /// </summary>
    private readonly Subject<string> _updateFailureNotification = new();
    private readonly ILogger<UpdateService> _logger;
    private readonly int _failureThreshold;
    private readonly IDisposable _periodicCheckSubscription;
    /// <summary>
    /// Set only after a download completes without error; ApplyUpdateAndRestart refuses to run
    /// while it is null.
    /// </summary>
    private VelopackAsset? _downloadedAsset;
    /// <summary>
    /// Counts failures across checks and downloads, including across periodic runs; a success or a
    /// notification sets it back to zero.
    /// </summary>
    private int _consecutiveFailureCount;

    /// <inheritdoc />
    public IObservable<UpdateStatus> Status => _status.AsObservable();

    /// <inheritdoc />
    public IObservable<AppUpdateInfo?> AvailableUpdate => _availableUpdate.AsObservable();

    /// <inheritdoc />
    public IObservable<int> DownloadProgress => _downloadProgress.AsObservable();

    /// <inheritdoc />
    public IObservable<string> UpdateFailureNotification => _updateFailureNotification.AsObservable();

    /// <inheritdoc />
    public string? CurrentVersion => _updateManager.IsInstalled ? _updateManager.CurrentVersion?.ToString() : null;

    /// <inheritdoc />
    public bool IsInstalled => _updateManager.IsInstalled;

    /// <summary>
    /// Initializes a new instance of the UpdateService class.
    /// </summary>
    /// <param name="options">Configuration options for the update service.</param>
    /// <param name="logger">Logger for diagnostic output.</param>
    public UpdateService(UpdateOptions options, ILogger<UpdateService> logger)
    {
        _logger = logger;
        _failureThreshold = options.FailureThreshold;
        var source = new SimpleWebSource(options.UpdateUrl);
        _updateManager = new UpdateManager(source);

        // Each timer tick starts a fresh CheckForUpdatesAsync call. That method catches its own
        // exceptions, so the error handler only sees failures outside it, and any error reaching
        // it ends the subscription and stops further periodic checks.
        _periodicCheckSubscription = Observable
            .Timer(options.InitialCheckDelay, options.CheckInterval)
            .SelectMany(_ => Observable.FromAsync(CheckForUpdatesAsync))
            .Subscribe(
                _ => { },
                ex => _logger.LogWarning(ex, "Periodic update check failed"));
    }

    /// <inheritdoc />
    public async Task<bool> CheckForUpdatesAsync()
    {
        // Returns false without changing status or the failure count.
        if (!_updateManager.IsInstalled)
        {
            _logger.LogDebug("Skipping update check - app not installed via Velopack");
            return false;
        }

        try
        {
            _status.OnNext(UpdateStatus.Checking);

            var updateInfo = await _updateManager.CheckForUpdatesAsync();

            if (updateInfo == null)
            {
                // A check that finds no update resets the count here; one that finds an update resets
                // it only once its download completes.
                _consecutiveFailureCount = 0;
                _status.OnNext(UpdateStatus.Idle);
                _logger.LogInformation("No updates available");
                return false;
            }

            var info = new AppUpdateInfo(
                updateInfo.TargetFullRelease.Version.ToString(),
                updateInfo.TargetFullRelease.Size);

            _availableUpdate.OnNext(info);
            _status.OnNext(UpdateStatus.Available);
            _logger.LogInformation("Update available: {Version}", info.Version);

            // Returns true once an update is found, even if the download then fails, because
            // DownloadUpdateAsync catches and reports its own errors.
            await DownloadUpdateAsync(updateInfo);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Update check failed");
            _status.OnNext(UpdateStatus.Error);
            IncrementFailureCountAndNotify("Unable to check for updates. Please check your internet connection.");
            return false;
        }
    }

    private async Task DownloadUpdateAsync(UpdateInfo updateInfo)
    {
        try
        {
            _status.OnNext(UpdateStatus.Downloading);
            _downloadProgress.OnNext(0);

            await _updateManager.DownloadUpdatesAsync(updateInfo, progress =>
            {
                _downloadProgress.OnNext(progress);
            });

            _downloadedAsset = updateInfo.TargetFullRelease;
            _status.OnNext(UpdateStatus.ReadyToInstall);
            // Progress is forced to 100 after completion, whatever value the callback last
            // reported.
            _downloadProgress.OnNext(100);

            _logger.LogInformation("Update downloaded and ready to install");
            _consecutiveFailureCount = 0;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Update download failed");
            _status.OnNext(UpdateStatus.Error);
            IncrementFailureCountAndNotify("Unable to download update. Please check your internet connection.");
        }
    }

    /// <inheritdoc />
    public void ApplyUpdateAndRestart()
    {
        // Both checks are needed: status alone could read ReadyToInstall while no asset has been
        // stored.
        if (_status.Value != UpdateStatus.ReadyToInstall || _downloadedAsset == null)
        {
            _logger.LogWarning("Cannot apply update - not ready");
            return;
        }

        try
        {
            _logger.LogInformation("Applying update and restarting...");
            // Only a failure returns here; the catch marks the status as Error so the UI can
            // react.
            _updateManager.ApplyUpdatesAndRestart(_downloadedAsset);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to apply update");
            _status.OnNext(UpdateStatus.Error);
        }
    }

    private void IncrementFailureCountAndNotify(string message)
    {
        // With a threshold of 3, failures one and two stay silent, the third emits the message and
        // resets the count, so the next notice needs three more failures. A threshold of 1 or less
        // notifies on every failure.
        _consecutiveFailureCount++;
        if (_consecutiveFailureCount >= _failureThreshold)
        {
            _logger.LogWarning("Update failures reached threshold ({Threshold}), notifying user", _failureThreshold);
            _updateFailureNotification.OnNext(message);
            _consecutiveFailureCount = 0;
        }
    }

    /// <summary>
    /// Releases resources used by the update service.
    /// </summary>
    public void Dispose()
    {
        // The timer subscription is disposed first so no further check can push values into
        // subjects that are already disposed.
        _periodicCheckSubscription.Dispose();
        _status.Dispose();
        _availableUpdate.Dispose();
        _downloadProgress.Dispose();
        _updateFailureNotification.Dispose();
    }
}
