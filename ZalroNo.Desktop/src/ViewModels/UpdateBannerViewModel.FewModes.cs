/*
 * Controls a single in-app banner that switches between an update-ready, update-failed,
 * enforcement-warning and soft-block mode. Three streams feed it on the main thread: update status
 * combined with the available update, update-failure messages, and optional policy evaluations.
 * Each handler checks the current mode and visibility before replacing them, so a visible failure
 * or enforcement banner is not overwritten by a plain status change. A shared dismissed flag stops
 * banners from reappearing, and dismissing a soft-block banner starts a one-shot 15-minute timer
 * that clears the flag and shows the banner again. Hard-block evaluations are not shown here; they
 * are passed on through HardBlockDetected.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Update;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.UI.Controls;

namespace ZalroNo.Desktop.ViewModels;

public partial class UpdateBannerViewModel : ReactiveObject, IDisposable
{
    private readonly IUpdateService _updateService;
    private readonly string? _manualDownloadUrl;
    private readonly System.Reactive.Disposables.CompositeDisposable _disposables = new();
    /// <summary>
    /// Set by DismissCommand; cleared by ClearFailureState, by an approved policy evaluation and by
    /// the nag timer.
    /// </summary>
    private bool _hasBeenDismissed;
    /// <summary>
    /// Holds at most one pending nag timer; StartNagTimer replaces it.
    /// </summary>
    private IDisposable? _nagTimerSubscription;

    [Reactive]
    private bool _isVisible;
    [Reactive]
    private string _message = "A new version is ready. Restart to apply.";
    [Reactive]
    private string _actionButtonText = "Restart Now";
    [Reactive]
    private string _dismissButtonText = "Later";
    [Reactive]
    private BannerMode _bannerMode = BannerMode.UpdateReady;
    [Reactive]
    private string? _linkUrl;
    [Reactive]
    private string _linkText = "Download manually";

    public ReactiveCommand<Unit, Unit> RestartCommand { get; }
    public ReactiveCommand<Unit, Unit> DismissCommand { get; }
    public IObservable<VersionPolicyEvaluation> HardBlockDetected { get; }

    // Default nag interval - refresh banner every 15 minutes if soft-blocked and user dismissed
    private static readonly TimeSpan NagInterval = TimeSpan.FromMinutes(15);

    public UpdateBannerViewModel(
        IUpdateService updateService,
        UpdateOptions updateOptions,
        IObservable<VersionPolicyEvaluation>? policyEvaluation = null)
    {
        _updateService = updateService;
        _manualDownloadUrl = updateOptions.ManualDownloadUrl;

        // Initialize the command
        RestartCommand = ReactiveCommand.Create(() =>
        {
            // Applies the update and restarts; no check on the banner mode is made here.
            _updateService.ApplyUpdateAndRestart();
        });

        // Dismiss command
        DismissCommand = ReactiveCommand.Create(() =>
        {
            _hasBeenDismissed = true;
            IsVisible = false;

            // Start nag timer for soft blocks
            if (BannerMode == BannerMode.VersionBlocked)
            {
                StartNagTimer();
            }
        });

        // Without an evaluation stream this completes without emitting anything.
        HardBlockDetected = policyEvaluation != null
            ? policyEvaluation.Where(e => e.EnforcementLevel == EnforcementLevel.HardBlock && !e.IsAllowed)
            : Observable.Empty<VersionPolicyEvaluation>();

        // Subscribe to update status combined with the available update, observed on the main thread
        _updateService.Status
            .CombineLatest(_updateService.AvailableUpdate, (status, updateInfo) => (status, updateInfo))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(tuple => HandleUpdateStatus(tuple.status, tuple.updateInfo))
            .DisposeWith(_disposables);

        // Subscribe to update failures (download/extraction failed, but logic says update available)
        _updateService.UpdateFailureNotification
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(HandleUpdateFailure)
            .DisposeWith(_disposables);

        // Subscribe to policy evaluation for enforcement banners
        if (policyEvaluation != null)
        {
            policyEvaluation
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(HandlePolicyEvaluation)
                .DisposeWith(_disposables);
        }
    }

    private void HandleUpdateStatus(UpdateStatus status, AppUpdateInfo? updateInfo)
    {
        // Clear failure state when update succeeds
        if (BannerMode == BannerMode.UpdateFailed && status == UpdateStatus.Ready)
        {
            // A Ready status after a failure returns to ready mode and clears the dismissal, so
            // the ready banner can show below.
            ClearFailureState();
        }

        // Don't override policy enforcement banners
        if (BannerMode != BannerMode.UpdateReady && IsVisible)
        {
            return;
        }

        // Any status other than Ready, or a dismissed banner, hides the banner.
        var shouldShow = status == UpdateStatus.Ready && !_hasBeenDismissed;

        if (shouldShow)
        {
            BannerMode = BannerMode.UpdateReady;
            ActionButtonText = "Restart Now";
            DismissButtonText = "Later";
            LinkUrl = null;
            Message = updateInfo != null
                ? $"Version {updateInfo.Version} is ready. Restart to apply."
                : "A new version is ready. Restart to apply.";
        }

        IsVisible = shouldShow;
    }

    private void HandleUpdateFailure(string failureMessage)
    {
        BannerMode = BannerMode.UpdateFailed;
        Message = "Automatic update failed. Please download the latest version manually.";
        LinkUrl = _manualDownloadUrl;
        // Shows host and path without a trailing slash; a URL that is not absolute is shown as it
        // is.
        LinkText = Uri.TryCreate(_manualDownloadUrl, UriKind.Absolute, out var uri)
            ? uri.Host + uri.AbsolutePath.TrimEnd('/') 
            : _manualDownloadUrl!;
        ActionButtonText = "";
        DismissButtonText = "Dismiss";
        // Shown even after a dismissal, because failures ignore the dismissed flag.
        IsVisible = true;
    }

    private void ClearFailureState()
    {
        BannerMode = BannerMode.UpdateReady;
        LinkUrl = null;
        _hasBeenDismissed = false;
    }

    private void HandlePolicyEvaluation(VersionPolicyEvaluation evaluation)
    {
        // Hard blocks are exposed through HardBlockDetected instead of a banner.
        if (evaluation.EnforcementLevel == EnforcementLevel.HardBlock && !evaluation.IsAllowed)
        {
            // Hard blocks are handled by ForceUpdateDialogViewModel, don't show banner
            return;
        }

        // Don't override failure banner
        if (BannerMode == BannerMode.UpdateFailed && IsVisible)
        {
            return;
        }

        if (!evaluation.ShowWarning)
        {
            // Version is approved, clear any banner state
            if (BannerMode != BannerMode.UpdateReady && 
                BannerMode != BannerMode.UpdateFailed)
            {
                BannerMode = BannerMode.UpdateReady;
                _hasBeenDismissed = false;
                StopNagTimer();
            }
            return;
        }

        // Enforcement levels other than these two leave the banner unchanged.
        switch (evaluation.EnforcementLevel)
        {
            case EnforcementLevel.Warning:
                ShowWarningBanner(evaluation);
                break;
            case EnforcementLevel.SoftBlock:
                ShowSoftBlockBanner(evaluation);
                break;
        }
    }

    private void ShowWarningBanner(VersionPolicyEvaluation evaluation)
    {
        // A dismissed warning stays hidden until something clears the flag.
        if (_hasBeenDismissed) return;

        BannerMode = BannerMode.EnforcementWarning;
        Message = evaluation.Message ?? $"Version {evaluation.RequiredVersion} is recommended. Please update soon.";
        ActionButtonText = "Update Now";
        DismissButtonText = "Remind Me Later";
        LinkUrl = null;
        IsVisible = true;
    }

    private void ShowSoftBlockBanner(VersionPolicyEvaluation evaluation)
    {
        BannerMode = BannerMode.VersionBlocked;
        Message = evaluation.Message ?? $"Version {evaluation.RequiredVersion} is required. Please update.";
        ActionButtonText = "Update Now";
        DismissButtonText = "Dismiss";
        LinkUrl = null;

        // Don't reset _hasBeenDismissed - preserve dismissed state from nag timer
        // User was already dismissed, so don't show again
        if (!_hasBeenDismissed)
        {
            IsVisible = true;
        }
    }

    private void StartNagTimer()
    {
        // Stopping first keeps a second dismissal from leaving two timers running.
        StopNagTimer();

        // Fires once after NagInterval and shows the banner with whatever mode and text are
        // current at that time.
        _nagTimerSubscription = Observable
            .Timer(NagInterval)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ =>
            {
                // After nag interval, show banner again for soft blocks
                _hasBeenDismissed = false;
                IsVisible = true;
            });
    }

    private void StopNagTimer()
    {
        _nagTimerSubscription?.Dispose();
        _nagTimerSubscription = null;
    }

    public void Dispose()
    {
        // The nag timer is not in the composite disposable, so it is stopped separately.
        StopNagTimer();
        _disposables.Dispose();
    }
}
