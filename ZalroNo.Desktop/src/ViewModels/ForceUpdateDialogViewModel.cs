/*
 * View model for a blocking update dialog that shows current and required versions, offers Update
 * and Exit commands, and mirrors the update service's status and download-progress streams into
 * bindable properties. Status changes drive IsDownloading, HasError and IsReadyToInstall, and
 * HasError in turn controls whether the manual download link is exposed. The Update command checks
 * for and downloads an update; once the service reports ReadyToInstall, the next invocation
 * installs and restarts instead. Later status values and all progress values are handled on the
 * main-thread scheduler, and Dispose releases every subscription.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Update;

namespace ZalroNo.Desktop.ViewModels
{
    public partial class ForceUpdateDialogViewModel : ReactiveObject, IDisposable
    {
        private readonly IUpdateService _updateService;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        [Reactive] private string _currentVersion = "0.0.0";
        [Reactive] private string _requiredVersion = "1.0.0";
        [Reactive] private string _message = "Your version is outdated. Please update to continue.";
        [Reactive] private bool _isDownloading;
        [Reactive] private int _downloadProgress;
        [Reactive] private bool _isProgressIndeterminate;
        [Reactive] private string _progressText = "Checking for updates...";
        [Reactive] private bool _hasError;
        [Reactive] private string _errorMessage = "";
        [Reactive] private bool _canUpdate = true;
        [Reactive] private bool _isReadyToInstall;
        [Reactive] private string? _manualDownloadUrl;

        public ReactiveCommand<Unit, Unit> UpdateCommand { get; }
        public ReactiveCommand<Unit, Unit> ExitCommand { get; }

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

            // Update is enabled only while CanUpdate is true and no download is running, so the
            // button stays disabled for the whole download.
            var canUpdate = this.WhenAnyValue(
                x => x.CanUpdate,
                x => x.IsDownloading,
                (canUpdate, isDownloading) => canUpdate && !isDownloading);

            UpdateCommand = ReactiveCommand.CreateFromTask(
                ExecuteUpdateAsync,
                canUpdate);

            ExitCommand = ReactiveCommand.Create(() =>
            {
                lifecycleService.Shutdown();
            });

            // The first status value is handled directly on whatever thread delivers it, so
            // initial state is set without waiting for the scheduler; every later value is queued
            // to the main thread.
            _updateService.Status
                .Select((status, index) => (status, isInitial: index == 0))
                .Subscribe(x =>
                {
                    if (x.isInitial)
                        OnStatusChanged(x.status);
                    else
                        RxSchedulers.MainThreadScheduler.Schedule(() => OnStatusChanged(x.status));
                })
                .DisposeWith(_disposables);

            _updateService.DownloadProgress
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(progress =>
                {
                    DownloadProgress = progress;
                    // A negative value means the size is unknown and switches the bar to
                    // indeterminate mode.
                    IsProgressIndeterminate = progress < 0;
                    // Text changes only while downloading, so a late progress value cannot
                    // overwrite the ready-to-install or error text. For example, 42 shows
                    // "Downloading... 42%", 100 or more shows "Preparing to install...", and -1
                    // shows "Downloading...".
                    if (IsDownloading)
                    {
                        ProgressText = progress switch
                        {
                            >= 0 and < 100 => $"Downloading... {progress}%",
                            >= 100 => "Preparing to install...",
                            _ => "Downloading...",
                        };
                    }
                })
                .DisposeWith(_disposables);

            this.WhenAnyValue(x => x.HasError)
                .Subscribe(hasError =>
                {
                    // The link is cleared whenever HasError turns false, such as at the start of
                    // each Update click.
                    ManualDownloadUrl = hasError ? updateOptions.ManualDownloadUrl : null;
                })
                .DisposeWith(_disposables);
        }

        private void OnStatusChanged(UpdateStatus status)
        {
            // Each status maps to (isDownloading, hasError); any unlisted enum value throws inside
            // the subscriber.
            var (isDownloading, hasError) = status switch
            {
                UpdateStatus.Downloading      => (true, false),
                UpdateStatus.Error            => (false, true),
                UpdateStatus.Idle             => (false, false),
                UpdateStatus.Checking       => (false, false),
                UpdateStatus.Available      => (false, false),
                UpdateStatus.ReadyToInstall => (false, false),
                _ => throw new SwitchExpressionException(status)
            };
            IsDownloading = isDownloading;
            HasError = hasError;

            // ReadyToInstall switches the Update button into install mode for the next
            // ExecuteUpdateAsync call.
            if (status == UpdateStatus.ReadyToInstall)
            {
                IsReadyToInstall = true;
                ProgressText = "Update ready to install";
            }
            else if (hasError)
            {
                ErrorMessage = "Update download failed. You can download the latest version manually.";
            }
        }

        private async Task ExecuteUpdateAsync()
        {
            // Clearing the error also clears ManualDownloadUrl through the HasError subscription.
            HasError = false;

            if (IsReadyToInstall)
            {
                ProgressText = "Installing update...";
                var outcome = await _updateService.ApplyUpdateAndRestartAsync(UpdateSurface.ForceUpdateDialog);

                // Declined keeps install mode so the user can retry the install. Failed returns to
                // download mode, so the next click checks for updates again. Any other outcome
                // leaves state unchanged.
                switch (outcome)
                {
                    case RestartOutcome.Declined:
                        ProgressText = "Update ready to install";
                        break;
                    case RestartOutcome.Failed:
                        IsReadyToInstall = false;
                        ProgressText = "";
                        break;
                }
            }
            else
            {
                // On success IsDownloading stays true here and is cleared later by the status
                // stream. It is reset directly only on the failure paths below.
                IsDownloading = true;
                ProgressText = "Checking for updates...";
                try
                {
                    var updated = await _updateService.CheckForUpdatesAsync();
                    // A false result is shown as an error and re-enables the button.
                    if (!updated)
                    {
                        HasError = true;
                        ErrorMessage = "No update available. Please try again later or download manually.";
                        IsDownloading = false;
                    }
                }
                catch (Exception ex)
                {
                    HasError = true;
                    ErrorMessage = $"Failed to download update: {ex.Message}";
                    IsDownloading = false;
                }
            }
        }

        public void Dispose() => _disposables.Dispose();
    }
}
