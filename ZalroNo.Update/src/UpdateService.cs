using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using ZalroNo.Telemetry;
using Microsoft.Extensions.Logging;

namespace ZalroNo.Update;

/// <summary>
/// Automatic update checking, download, and application. Checks are coalesced,
/// so at most one runs at a time and a request made while one is running joins
/// it. Status is exposed through reactive observables.
/// </summary>
public sealed class UpdateService : IUpdateService, IDisposable
{
    private readonly IUpdatePort _port;
    private readonly UpdateChannelSource _channelSource;
    private readonly IRestartConfirmation _restartConfirmation;
    private readonly ITelemetryService _telemetry;
    private readonly ILogger<UpdateService> _logger;
    private readonly TimeProvider _timeProvider;
    private readonly int _failureThreshold;
    private readonly IReadOnlyList<TimeSpan> _downloadRetryDelays;
    private readonly ITimer _checkTimer;
    private readonly CancellationTokenSource _disposalCts = new();
    private readonly CancellationToken _disposalToken;

    /// <summary>
    /// The longest wait a retry may request - the longest delay Task.Delay accepts.
    /// </summary>
    private static readonly TimeSpan MaxRetryDelay = TimeSpan.FromMilliseconds(uint.MaxValue - 1);

    /// <summary>
    /// Guards <see cref="_checkInFlight"/>.
    /// </summary>
    private readonly Lock _checkLock = new();

    /// <summary>
    /// Guards the staged update and whether it is being applied.
    /// </summary>
    private readonly Lock _stageLock = new();

    /// <summary>
    /// The check currently running, which any further request joins.
    /// </summary>
    private Task<bool>? _checkInFlight;

    /// <summary>
    /// The downloaded update and the channel it came from. Only read and written
    /// inside <see cref="_stageLock"/>.
    /// </summary>
    private (PendingUpdate Update, UpdateChannel Channel)? _downloaded;
    private bool _applying;

    private readonly BehaviorSubject<UpdateStatus> _status = new(UpdateStatus.Idle);
    private readonly BehaviorSubject<AppUpdateInfo?> _availableUpdate = new(null);
    private readonly BehaviorSubject<int> _downloadProgress = new(0);
    private readonly Subject<string?> _updateFailureNotification = new();

    private int _consecutiveFailureCount;
    private int _disposed;

    /// <summary>
    /// Observable stream of update status changes.
    /// </summary>
    public IObservable<UpdateStatus> Status => _status.AsObservable();

    /// <summary>
    /// Observable stream of available update information. Emits update info when available, null when no update.
    /// </summary>
    public IObservable<AppUpdateInfo?> AvailableUpdate => _availableUpdate.AsObservable();

    /// <summary>
    /// Observable stream of download progress (0-100). Emits 0 when download starts, increasing to 100 when complete.
    /// </summary>
    public IObservable<int> DownloadProgress => _downloadProgress.AsObservable();

    /// <summary>
    /// Observable stream of update failure notifications. Emits an error message when failures reach threshold,
    /// suitable for showing a popup to the user.
    /// </summary>
    public IObservable<string?> UpdateFailureNotification => _updateFailureNotification.AsObservable();

    /// <summary>
    /// The installed version, or null when the app is running from a development build.
    /// </summary>
    public string? CurrentVersion => _port.IsInstalled ? _port.CurrentVersion : null;

    /// <inheritdoc />
    public bool IsInstalled => _port.IsInstalled;

    /// <summary>
    /// The channel a check would read right now.
    /// </summary>
    public UpdateChannel Channel => _channelSource.Override ?? _port.InstallChannel;

    /// <summary>
    /// Creates an UpdateService with the given options.
    /// </summary>
    public UpdateService(
        UpdateOptions options,
        UpdateChannelSource channelSource,
        IRestartConfirmation restartConfirmation,
        ITelemetryService telemetry,
        ILogger<UpdateService> logger,
        TimeProvider? timeProvider = null)
        : this(
            options,
            new VelopackUpdatePort(options.UpdateUrl, logger),
            channelSource,
            restartConfirmation,
            telemetry,
            logger,
            timeProvider)
    {
    }

    /// <summary>
    /// Creates an UpdateService performing updates through the supplied port.
    /// </summary>
    public UpdateService(
        UpdateOptions options,
        IUpdatePort port,
        UpdateChannelSource channelSource,
        IRestartConfirmation restartConfirmation,
        ITelemetryService telemetry,
        ILogger<UpdateService> logger,
        TimeProvider? timeProvider = null)
    {
        // Copied out once so later reads never touch the source, whose Token property throws once
        // the source has been disposed.
        _disposalToken = _disposalCts.Token;
        _port = port;
        _channelSource = channelSource;
        _restartConfirmation = restartConfirmation;
        _telemetry = telemetry;
        _logger = logger;
        _timeProvider = timeProvider ?? TimeProvider.System;
        _failureThreshold = options.FailureThreshold;
        // Validated here so a bad schedule fails construction rather than the first retry. An
        // empty list is valid and means a single download attempt with no retry.
        _downloadRetryDelays = ValidRetryDelays(options.DownloadRetryDelays);

        // A zero due time fires the first check right away, possibly before the constructor
        // returns, so every field the check reads is assigned above.
        _checkTimer = _timeProvider.CreateTimer(
            _ => RequestCheck(),
            null,
            TimeSpan.Zero,
            options.CheckInterval);

        _channelSource.Changed += CheckTheNewChannel;
    }

    /// <summary>
    /// Every wait must be positive and bounded, because a retry hands it to
    /// Task.Delay, which rejects anything longer.
    /// </summary>
    private static IReadOnlyList<TimeSpan> ValidRetryDelays(IReadOnlyList<TimeSpan> delays)
    {
        foreach (var wait in delays)
        {
            // The upper bound is uint.MaxValue - 1 milliseconds, 4,294,967,294 ms or about 49.7
            // days. A zero or negative wait is rejected too, not treated as an immediate retry.
            if (wait <= TimeSpan.Zero || wait > MaxRetryDelay)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(UpdateOptions.DownloadRetryDelays),
                    wait,
                    $"A download retry wait must be positive and no longer than {MaxRetryDelay}.");
            }
        }

        return delays;
    }

    /// <summary>
    /// Starts a check without waiting for it, logging it if it fails.
    /// </summary>
    private void RequestCheck()
    {
        // Only a fault is logged. Reading failed.Exception also marks the fault observed, so it is
        // not raised later as an unobserved task exception. RunCheckAsync catches the check's own
        // failures, so this sees only what escapes it.
        CheckForUpdatesAsync().ContinueWith(
            failed => _logger.LogWarning(failed.Exception, "Requested update check failed"),
            CancellationToken.None,
            TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
    }

    /// <summary>
    /// A channel change does not join a check already running on the old channel:
    /// it waits for that check to end and then starts one on the new channel.
    /// </summary>
    private void CheckTheNewChannel()
    {
        Task<bool>? running;
        lock (_checkLock)
        {
            // _checkInFlight keeps the last check after it completes, so only an unfinished one
            // counts as running.
            running = _checkInFlight is { IsCompleted: false } inFlight ? inFlight : null;
        }

        if (running is null)
        {
            RequestCheck();
            return;
        }

        // By the time this runs the old check has completed, so RequestCheck starts a fresh check
        // that reads Channel again, or joins one that another request started after the change.
        // The continuation runs whether the old check succeeded or failed.
        running.ContinueWith(
            _ => RequestCheck(),
            CancellationToken.None,
            TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
    }

    /// <summary>
    /// Checks for an update and downloads any that is found. A call made while a
    /// check is running returns that check. Completes with whether an update was found.
    /// </summary>
    public Task<bool> CheckForUpdatesAsync()
    {
        TaskCompletionSource<bool> run;
        lock (_checkLock)
        {
            // Tested inside the lock so a request either sees disposal and declines, or is
            // registered before Dispose reads _checkInFlight and has the token source's disposal
            // held back until it ends.
            if (Volatile.Read(ref _disposed) != 0)
            {
                return Task.FromResult(false);
            }

            if (_checkInFlight is { IsCompleted: false } inFlight)
            {
                return inFlight;
            }

            // Completing run asynchronously keeps awaiters' continuations off the thread that
            // settles the check, including RequestCheck calls queued by CheckTheNewChannel.
            run = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _checkInFlight = run.Task;
        }

        // run is published as the in-flight task before any of the check's code runs, and the
        // check itself runs outside the lock. SettleAsync routes every outcome into run, so its
        // own task needs no observer.
        _ = SettleAsync(run);
        return run.Task;
    }

    private async Task SettleAsync(TaskCompletionSource<bool> run)
    {
        try
        {
            run.SetResult(await RunCheckAsync().ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            run.SetException(ex);
        }
    }

    /// <summary>
    /// Publishes the status of each step, downloads any update found, and
    /// publishes Error if a step fails. Returns whether an update was found.
    /// </summary>
    private async Task<bool> RunCheckAsync()
    {
        // Returns false without publishing any status, so Status stays where it was.
        if (!_port.IsInstalled)
        {
            _logger.LogDebug("Skipping update check - the app was not installed by the updater");
            return false;
        }

        UpdateChannel? channel = null;
        try
        {
            _status.OnNext(UpdateStatus.Checking);

            // Read once, where the check reads it, so the news below refers to
            // the same channel as whatever the update then feeds from.
            channel = Channel;
            // Runs before the feed is read, so an update staged from another channel is gone
            // before this check can stage a new one. If it throws, the whole check fails as below.
            await DiscardStagedFromAnotherChannelAsync(channel).ConfigureAwait(false);

            var fromVersion = _port.CurrentVersion;
            // Disposal cancels this through _disposalToken. That surfaces as
            // OperationCanceledException and ends in the cancellation branch, not as an error.
            var update = await _port.CheckAsync(channel, _disposalToken).ConfigureAwait(false);

            if (update is null)
            {
                // A check that finds an update resets the count only once its download completes.
                _consecutiveFailureCount = 0;
                _status.OnNext(UpdateStatus.Idle);
                _logger.LogInformation("No updates available on {Channel}", channel);
                TrackVersions("Update.CheckSucceeded", channel, fromVersion, toVersion: null);
                return false;
            }

            // Published before the download starts and left in place if the download fails.
            _availableUpdate.OnNext(new(update.Version, update.Size, channel));
            _status.OnNext(UpdateStatus.Available);
            _logger.LogInformation("Update available on {Channel}: {Version}", channel, update.Version);
            TrackVersions("Update.CheckSucceeded", channel, fromVersion, update.Version);

            // DownloadUpdateAsync handles its own failures, publishing Error and counting them,
            // and returns normally. A found update therefore reports true even when every attempt
            // failed.
            await DownloadUpdateAsync(update, channel).ConfigureAwait(false);
            return true;
        }
        catch (OperationCanceledException)
        {
            // Neither Error nor a failure is recorded. Status keeps the step it had reached, and
            // Dispose completes the subjects.
            _logger.LogInformation("Update check cancelled - the app is shutting down");
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Update check failed");
            _status.OnNext(UpdateStatus.Error);
            // channel is still null if the failure came before it was read, and the Channel
            // property is then left out. The version is read again because the one above is scoped
            // to the try.
            TrackFailure("Update.CheckFailed", ex, channel, fromVersion: _port.CurrentVersion, toVersion: null, bytesTransferred: null);
            IncrementFailureCountAndNotify("Unable to check for updates. Please check your internet connection.");
            return false;
        }
    }

    /// <summary>
    /// Discards a staged update before the check runs when the install's record
    /// of it names another channel than the one being followed. A staged update
    /// of the same channel stands.
    /// </summary>
    private async Task DiscardStagedFromAnotherChannelAsync(UpdateChannel channel)
    {
        var staged = await _port.StagedChannelAsync(_disposalToken).ConfigureAwait(false);
        // null means nothing is staged. A staged update of the followed channel is kept.
        if (staged is null || staged == channel)
        {
            return;
        }

        lock (_stageLock)
        {
            if (_applying)
            {
                // A restart is already applying the staged update: discarding
                // now would pull its files from under it.
                return;
            }

            // Cleared in memory before the files are removed, so an apply that has not yet
            // acquired the stage can no longer match it at its re-check after the prompt.
            _downloaded = null;
        }

        // Published outside the lock so observers never run while _stageLock is held.
        _availableUpdate.OnNext(null);

        await _port.DiscardStagedAsync(_disposalToken).ConfigureAwait(false);
        _logger.LogInformation("Discarded the update staged from {Staged} - checks now read {Channel}", staged, channel);
    }

    /// <summary>
    /// Downloads the update the check found, retrying on the configured schedule,
    /// and records it as staged for its channel.
    /// </summary>
    private async Task DownloadUpdateAsync(
        PendingUpdate pendingUpdate,
        UpdateChannel channel)
    {
        var fromVersion = _port.CurrentVersion;

        var lastPercent = 0;
        var progress = new ImmediateProgress(p =>
        {
            // Negative reports still reach observers but never feed the transferred-bytes
            // estimate.
            if (p >= 0)
            {
                lastPercent = p;
            }

            _downloadProgress.OnNext(p);
        });

        // Reset before Downloading is published, so observers of that status never see the
        // previous download's 100.
        _downloadProgress.OnNext(0);
        _status.OnNext(UpdateStatus.Downloading);

        // A failed attempt n waits _downloadRetryDelays[n] before the next one. With delays of 5 s
        // and 30 s, the first two failures retry after 5 s and 30 s, and the third gives up: Count
        // + 1 attempts in all.
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                await _port.DownloadAsync(pendingUpdate, progress, _disposalToken).ConfigureAwait(false);
                // Recorded before ReadyToInstall is published, so an apply triggered by that
                // status finds the update staged.
                lock (_stageLock)
                {
                    _downloaded = (pendingUpdate, channel);
                }

                _status.OnNext(UpdateStatus.ReadyToInstall);
                _downloadProgress.OnNext(100);
                _logger.LogInformation("Update downloaded and ready to install");
                TrackVersions("Update.DownloadSucceeded", channel, fromVersion, pendingUpdate.Version);

                _consecutiveFailureCount = 0;
                break;
            }
            catch (OperationCanceledException)
            {
                // Shutdown propagates to RunCheckAsync without telemetry or a retry.
                throw;
            }
            catch (Exception ex)
            {
                // BytesTransferred on a failure is estimated from the download
                // size and the last progress percentage reported.
                TimeSpan? retryDelay = attempt < _downloadRetryDelays.Count ? _downloadRetryDelays[attempt] : null;
                // A 50,000,000-byte update last reported at 40% gives 20,000,000.
                var bytesTransferred = pendingUpdate.Size * lastPercent / 100;
                TrackDownloadFailure(ex, channel, fromVersion, pendingUpdate.Version, bytesTransferred, attempt, retryDelay);

                if (retryDelay is null)
                {
                    _logger.LogWarning(ex, "Update download failed after {Attempts} attempt(s)", attempt + 1);
                    _status.OnNext(UpdateStatus.Error);
                    IncrementFailureCountAndNotify("Unable to download update. Please check your internet connection.");
                    return;
                }

                _logger.LogInformation(
                    ex,
                    "Update download attempt {Attempt} failed - retrying in {Delay}",
                    attempt + 1,
                    retryDelay.Value);

                // The check stays in flight across the wait, so no other check
                // starts while the interval elapses.
                await Task.Delay(retryDelay.Value, _timeProvider, _disposalToken).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Applies the downloaded and staged update and restarts.
    /// </summary>
    public async Task<RestartOutcome> ApplyUpdateAndRestartAsync(UpdateSurface surface)
    {
        (PendingUpdate Update, UpdateChannel Channel)? downloaded;
        lock (_stageLock)
        {
            downloaded = _downloaded;
        }

        // Both must hold. A check in progress moves Status off ReadyToInstall, which blocks an
        // apply even while an earlier update is still recorded.
        if (_status.Value != UpdateStatus.ReadyToInstall || downloaded is not { } staged)
        {
            _logger.LogWarning("Cannot apply update - not ready");
            return RestartOutcome.NothingStaged;
        }

        var (update, channel) = staged;
        var fromVersion = _port.CurrentVersion;

        // The prompt is awaited outside any lock and may take as long as the user does. It runs
        // without ConfigureAwait, so the rest continues on the caller's context.
        if (!await AskToRestartAsync())
        {
            _logger.LogInformation("Restart declined - the update stays staged");
            TrackApply("Update.ApplyDeclined", surface, channel, fromVersion, update.Version);
            return RestartOutcome.Declined;
        }

        // The staged update may have been discarded or replaced while the user
        // was being asked; only the one offered is applied.
        bool acquired;
        lock (_stageLock)
        {
            // Matched by version and channel, so a re-download of the same version on the same
            // channel still counts as the one offered.
            acquired = _downloaded is { } current
                && current.Update.Version == update.Version
                && current.Channel == channel;
            // While _applying is true, a discard leaves the stage alone. It is cleared only if the
            // apply throws.
            _applying = acquired;
        }

        if (!acquired)
        {
            _logger.LogInformation("The update offered is no longer staged - nothing to apply");
            return RestartOutcome.NothingStaged;
        }

        try
        {
            _logger.LogInformation("Applying update and restarting...");

            // Tracked and flushed before the call, so the event is sent before the app restarts.
            TrackApply("Update.ApplySucceeded", surface, channel, fromVersion, update.Version);
            _telemetry.Flush();
            _port.ApplyAndRestart(update);
            return RestartOutcome.Restarting;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to apply update");
            lock (_stageLock)
            {
                // Cleared so a later check may again discard the stage.
                _applying = false;
            }
            _status.OnNext(UpdateStatus.Error);
            var properties = FailureProperties(ex, channel, fromVersion, update.Version, bytesTransferred: null);
            properties["Surface"] = UpdateTelemetry.SurfaceName(surface);
            _telemetry.TrackEvent("Update.ApplyFailed", properties);
            return RestartOutcome.Failed;
        }
    }

    /// <summary>
    /// A confirmation that fails is treated as declined, since restarting is the
    /// one thing that must not happen behind the user's back.
    /// </summary>
    private async Task<bool> AskToRestartAsync()
    {
        try
        {
            // Any exception from the confirmation, including one thrown before its task is
            // returned, lands in the catch below.
            return await _restartConfirmation.ConfirmRestartAsync();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Restart confirmation failed - treating it as declined");
            return false;
        }
    }

    /// <summary>
    /// Carries the auto-updater's version dimensions on a successful-update
    /// outcome, so a release can be watched for how many installs actually landed
    /// on it. Not part of the failure path, which is tracked separately with its
    /// own properties.
    /// </summary>
    private void TrackVersions(string eventName, UpdateChannel channel, string? fromVersion, string? toVersion)
    {
        _telemetry.TrackEvent(eventName, UpdateTelemetry.VersionProperties(channel, fromVersion, toVersion));
    }

    private void TrackApply(string eventName, UpdateSurface surface, UpdateChannel channel, string? fromVersion, string? toVersion)
    {
        var properties = UpdateTelemetry.VersionProperties(channel, fromVersion, toVersion);
        properties["Surface"] = UpdateTelemetry.SurfaceName(surface);
        _telemetry.TrackEvent(eventName, properties);
    }

    private void TrackFailure(string eventName, Exception ex, UpdateChannel? channel, string? fromVersion, string? toVersion, long? bytesTransferred)
    {
        _telemetry.TrackEvent(eventName, FailureProperties(ex, channel, fromVersion, toVersion, bytesTransferred));
    }

    private static Dictionary<string, string> FailureProperties(
        Exception ex,
        UpdateChannel? channel,
        string? fromVersion,
        string? toVersion,
        long? bytesTransferred)
    {
        var properties = new Dictionary<string, string>
        {
            ["ExceptionType"] = ex.GetType().Name,
            ["ExceptionMessage"] = ex.Message,
        };

        if (channel is not null)
        {
            properties["Channel"] = channel.FeedName;
        }

        if (fromVersion is not null)
        {
            properties["FromVersion"] = fromVersion;
        }

        if (toVersion is not null)
        {
            properties["ToVersion"] = toVersion;
        }

        if (bytesTransferred is { } bytes)
        {
            // Invariant culture keeps numbers in one format regardless of the user's locale.
            properties["BytesTransferred"] = bytes.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        return properties;
    }

    private void TrackDownloadFailure(
        Exception ex,
        UpdateChannel channel,
        string? fromVersion,
        string? toVersion,
        long? bytesTransferred,
        int attemptIndex,
        TimeSpan? retryDelay)
    {
        var properties = FailureProperties(ex, channel, fromVersion, toVersion, bytesTransferred);

        // Which try this was, and whether another is still coming - so a release
        // that keeps failing to complete a download but recovers on retry shows
        // up as WillRetry frequency rather than only as final failures.
        properties["Attempt"] = (attemptIndex + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
        // Spelled as lowercase literals rather than bool.ToString, which gives "True" and "False".
        properties["WillRetry"] = retryDelay is null ? "false" : "true";

        if (retryDelay is { } delay)
        {
            // "0.###" drops trailing zeros and keeps up to three decimals: 30 s gives "30", 2.5 s
            // gives "2.5", 1.23456 s gives "1.235".
            properties["RetryDelaySeconds"] = delay.TotalSeconds.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
        }

        _telemetry.TrackEvent("Update.DownloadFailed", properties);
    }

    private void IncrementFailureCountAndNotify(string message)
    {
        // With a threshold of 3, the third and sixth consecutive failures notify. A threshold of 1
        // or less notifies on every failure. A completed check or download resets the count.
        _consecutiveFailureCount++;

        // Notify at exactly the configured threshold, then restart the count so
        // a persistent problem notifies again every threshold-many failures
        // rather than never.
        if (_consecutiveFailureCount >= _failureThreshold)
        {
            _logger.LogWarning("Update failures reached threshold ({Threshold}), notifying user", _failureThreshold);
            _updateFailureNotification.OnNext(message);
            _consecutiveFailureCount = 0;
        }
    }

    public void Dispose()
    {
        // Only the first call proceeds; later calls return at once.
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
        {
            return;
        }

        // Unhooked first so a channel change during disposal starts no new check.
        _channelSource.Changed -= CheckTheNewChannel;

        _checkTimer.Dispose();

        _disposalCts.Cancel();

        // A check still unwinding may publish after this. A completed subject ignores further
        // OnNext calls.
        _status.OnCompleted();
        _availableUpdate.OnCompleted();
        _downloadProgress.OnCompleted();
        _updateFailureNotification.OnCompleted();

        Task<bool>? running;
        lock (_checkLock)
        {
            // Read under the lock so it pairs with the disposed test in CheckForUpdatesAsync: no
            // check can be registered after this read.
            running = _checkInFlight;
        }

        // A check still running holds the disposal token; the source is disposed
        // once that check has observed the cancellation and ended.
        if (running is not null && !running.IsCompleted)
        {
            running.ContinueWith(
                _ => _disposalCts.Dispose(),
                CancellationToken.None,
                TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
            return;
        }

        _disposalCts.Dispose();
    }

    /// <summary>
    /// Runs reports inline rather than posting them to a captured
    /// synchronization context.
    /// </summary>
    private sealed class ImmediateProgress : IProgress<int>
    {
        private readonly Action<int> _report;

        public ImmediateProgress(Action<int> report)
        {
            _report = report;
        }

        public void Report(int value) => _report(value);
    }
}
