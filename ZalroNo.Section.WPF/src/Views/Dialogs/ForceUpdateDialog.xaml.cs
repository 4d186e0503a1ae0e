using ZalroNo.Desktop.ViewModels;
using ZalroNo.Section.WPF.Helpers;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

#nullable enable

namespace ZalroNo.Section.WPF.Views.Dialogs;

/// <summary>
/// Code-behind for the force update dialog view.
/// Displayed when a mandatory update is required.
/// </summary>
public partial class ForceUpdateDialog : ReactiveUserControl<ForceUpdateDialogViewModel>
{
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the ForceUpdateDialog class.
    /// </summary>
    /// <param name="viewModel">The view model containing the dialog content.</param>
    public ForceUpdateDialog(ForceUpdateDialogViewModel viewModel)
    {
        // The view model is set before activation so the bindings registered in WhenActivated
        // start with a non-null source.
        ViewModel = viewModel;
        // Creates the named elements that the bindings below target.
        InitializeComponent();

        // Bindings are made on each activation and disposed through d on deactivation. The
        // progress panel shows only while downloading with no error, so a failure hides the
        // progress and leaves the error note in view.
        this.WhenActivated(d =>
        {
            // Bind details text properties
            this.OneWayBind(ViewModel, vm => vm.CurrentVersion, v => v.CurrentVersionText.Text)
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.RequiredVersion, v => v.RequiredVersionText.Text)
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.Message, v => v.MessageText.Text)
                .DisposeWith(d);

            // Bind update command
            this.BindCommand(ViewModel, vm => vm.UpdateCommand, v => v.UpdateButton)
                .DisposeWith(d);

            // Bind exit command
            this.BindCommand(ViewModel, vm => vm.ExitCommand, v => v.ExitButton)
                .DisposeWith(d);

            // Show progress panel while downloading (no error)
            this.WhenAnyValue(x => x.ViewModel.IsDownloading, x => x.ViewModel.HasError,
                    (downloading, failed) => downloading && !failed)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(show => ProgressPanel.Visibility = show.ToVisibility())
                .DisposeWith(d);

            // Bind download progress
            this.OneWayBind(ViewModel, vm => vm.DownloadProgress,
                    v => v.DownloadProgress.Value, progress => Math.Max(0, progress))
                .DisposeWith(d);

            // Bind IsProgressIndeterminate
            this.OneWayBind(ViewModel, vm => vm.IsProgressIndeterminate,
                    v => v.DownloadProgress.IsIndeterminate)
                .DisposeWith(d);

            // Bind progress text
            this.OneWayBind(ViewModel, vm => vm.ProgressText, v => v.ProgressText.Text)
                .DisposeWith(d);

            // Error panel visibility
            this.OneWayBind(ViewModel, vm => vm.HasError, v => v.ErrorPanel.Visibility,
                    hasError => hasError.ToVisibility())
                .DisposeWith(d);
            // ErrorPanel starts collapsed in the XAML, and only the HasError binding above makes
            // it visible, whatever ErrorMessage holds.
            this.OneWayBind(ViewModel, vm => vm.ErrorMessage, v => v.ErrorPanel.LiteralText)
                .DisposeWith(d);

        });
    }

    #endregion
}
