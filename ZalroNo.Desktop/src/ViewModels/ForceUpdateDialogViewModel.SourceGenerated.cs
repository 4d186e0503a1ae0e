/*
 * Drives the blocking update dialog: it copies the current and required versions from the update
 * service and policy evaluation, builds the update and exit commands, and subscribes to the
 * service's status and download-progress streams on the main-thread scheduler. Every status change
 * goes through OnStatusChanged, which sets the downloading, ready and error flags the view binds
 * to. The update command either applies an update that is already ready and restarts, or starts an
 * update check and reports failures in ErrorMessage. The manual download link is exposed only
 * while HasError is true, and Dispose ends the subscriptions held in the composite disposable.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ZalroNo.Update;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Desktop.ViewModels;

/// <summary>
/// ViewModel for the force update dialog shown when hard block is enforced
/// </summary>
public partial class ForceUpdateDialogViewModel : ReactiveObject, IDisposable
{
    private readonly IUpdateService _updateService;

    [Reactive]
    private string _currentVersion = "0.0.0";

    [Reactive]
    private string _requiredVersion = "1.0.0";

    [Reactive]
    private string _message = "Your version is outdated. Please update to continue.";

    [Reactive]
    private bool _isDownloading;

    [Reactive]
    private int _downloadProgress;

    [Reactive]
    private string _progressText = "Checking for updates...";

    [Reactive]
    private bool _hasError;

    [Reactive]
    private string _errorMessage = "";

    [Reactive]
    private bool _canUpdate = true;

    [Reactive]
    private bool _isReadyToInstall;

    [Reactive]
    private string _manualDownloadUrl;

    private readonly System.Reactive.Disposables.CompositeDisposable _disposables = new();

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> UpdateCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ExitCommand { get; }

    public ForceUpdateDialogViewModel(
        IUpdateService updateService,
        UpdateOptions updateOptions,
        VersionPolicyEvaluation evaluation,
        IApplicationLifecycleService lifecycleService)
    {
        _updateService = updateService;
        CurrentVersion = updateService.CurrentVersion ?? "0.0.0";
        RequiredVersion = evaluation.RequiredVersion;
        Message = evaluation.Message ?? "Your version is outdated. Please update to continue.";

        // Can only update if we're not already updating
        var canUpdate = this.WhenAnyValue(x => x.CanUpdate, x => x.IsDownloading,
            (canUpdate, isDownloading) => canUpdate && !isDownloading);

        // Disabled while CanUpdate is false or a download is running, so pressing it again during
        // a download does nothing.
        UpdateCommand = ReactiveCommand.CreateFromTask(ExecuteUpdateAsync, canUpdate);

        // Exit command shuts down the application
        ExitCommand = ReactiveCommand.Create(() => lifecycleService.Shutdown());

        // Subscribe to update status changes
        _updateService.Status
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(OnStatusChanged)
            .DisposeWith(_disposables);

        // Subscribe to download progress
        _updateService.DownloadProgress
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(progress =>
            {
                DownloadProgress = progress;
                // Values of 100 or more switch to the preparing text; a progress of 42 shows
                // "Downloading... 42%".
                ProgressText = progress < 100
                    ? $"Downloading... {progress}%"
                    : "Preparing to install...";
            })
            .DisposeWith(_disposables);

        // Update status when error occurs, store the manual download URL
        this.WhenAnyValue(x => x.HasError)
            .Subscribe(hasError =>
            {
                // WhenAnyValue emits the current value at once, so the link starts as null and
                // follows HasError from then on.
                ManualDownloadUrl = hasError
                    ? updateOptions.ManualDownloadUrl 
                    : null;
            })
            .DisposeWith(_disposables);

        // Apply the current update status immediately
        CheckInitialStatus();
    }

    private void CheckInitialStatus()
    {
        // Wait blocks the constructor until Status emits its first value, so the dialog reflects
        // the status immediately instead of waiting for the asynchronous main-thread subscription
        // above.
        var currentStatus = _updateService.Status.Take(1).Wait();
        OnStatusChanged(currentStatus);
    }

    private void OnStatusChanged(UpdateStatus status)
    {
        // Only Ready sets IsReadyToInstall, and no case clears it again.
        switch (status)
        {
            case UpdateStatus.Ready:
                IsReadyToInstall = true;
                IsDownloading = false;
                HasError = false;
                ProgressText = "Update ready to install";
                break;

            case UpdateStatus.Downloading:
                IsDownloading = true;
                HasError = false;
                break;

            case UpdateStatus.Initial:
            case UpdateStatus.Checking:
            case UpdateStatus.UpToDate:
                IsDownloading = false;
                HasError = false;
                break;

            case UpdateStatus.Failed:
                IsDownloading = false;
                HasError = true;
                // Setting HasError also exposes the manual download URL through the constructor
                // subscription.
                ErrorMessage = "Update download failed. You can download the latest version manually.";
                break;
        }
    }

    private async Task ExecuteUpdateAsync()
    {
        // Clearing the error here also clears the manual download link.
        HasError = false;

        // Once Ready has been seen, pressing the button installs instead of checking again.
        if (IsReadyToInstall)
        {
            // Restart to install the update
            ProgressText = "Installing update...";
            _updateService.ApplyUpdateAndRestart();
            return;
        }

        // Setting this disables UpdateCommand until a status change or an error below clears it.
        IsDownloading = true;
        ProgressText = "Checking for updates...";

        try
        {
            var hasUpdate = await _updateService.CheckForUpdatesAsync();

            // A check that finds an update leaves IsDownloading true, so later Downloading, Ready
            // or Failed statuses decide what the dialog shows.
            if (!hasUpdate)
            {
                HasError = true;
                ErrorMessage = "No update available. Please try again later or download manually.";
                IsDownloading = false;
            }
        }
        catch (Exception ex)
        {
            // Any exception from the check is shown with its message, and the button is enabled
            // again.
            HasError = true;
            ErrorMessage = $"Failed to download update: {ex.Message}";
            IsDownloading = false;
        }
    }

    public void Dispose()
    {
        // Ends the status, progress and error subscriptions.
        _disposables.Dispose();
    }
}
