/*
 * Handles the shell's dialog requests by building ModalDialog instances and awaiting them in the
 * DialogHost that the provider delegate returns when each request runs. Most host-based methods
 * return without showing anything when the provider yields null, while the autosave and cover-fix
 * prompts report NotShown instead. Release notes bypass the host and open a ReleaseNotesWindow
 * modally, and feedback is handed to FeedbackForm with the same provider and endpoint. The two
 * public static factories build their dialogs without needing a host.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using ZalroNo.Desktop;
using ZalroNo.Desktop.ViewModels;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.ViewModels;
using ZalroNo.Section.WPF.Views.Dialogs;
using ZalroNo.Section.WPF.Windows;
using ZalroNo.Update;
using ZalroNo.UI.Dialogs;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// Dialog host service implementation for the WPF Section application.
/// Shows modal dialogs using the global DialogHost from MainWindow.
/// </summary>
public class DialogHostService : IDialogHostService
{
    /// <summary>
    /// Called anew by each Show method rather than once, so a host that appears or is replaced
    /// after construction is still found; each method handles a null result its own way.
    /// </summary>
    private readonly Func<DialogHost> _dialogHostProvider;
    private readonly ReleaseNotesService _releaseNotesService;
    private readonly IUpdateService _updateService;
    /// <summary>
    /// When null, ShowForceUpdateAsync skips its dialog entirely and shuts the application down
    /// only if there is also no host.
    /// </summary>
    private readonly UpdateOptions? _updateOptions;
    private readonly IApplicationLifecycleService _lifecycleService;
    /// <summary>
    /// These are factories rather than instances, so each License or Trial ended dialog gets
    /// whatever view model the factory returns for that call.
    /// </summary>
    private readonly Func<LicenseDialogViewModel> _licenseDialog;
    private readonly Func<LicenseRequestViewModel> _licenseRequest;
    /// <summary>Where the feedback form posts; null, the vendor's form.</summary>
    private readonly string? _feedbackEndpoint;

    public DialogHostService(Func<DialogHost> dialogHostProvider,
        ReleaseNotesService releaseNotesService,
        IApplicationLifecycleService lifecycleService,
        Func<LicenseDialogViewModel> licenseDialog,
        Func<LicenseRequestViewModel> licenseRequest,
        IUpdateService updateService,
        UpdateOptions? updateOptions = null,
        string? feedbackEndpoint = null)
    {
        _dialogHostProvider = dialogHostProvider;
        _releaseNotesService = releaseNotesService;
        _lifecycleService = lifecycleService;
        _licenseDialog = licenseDialog;
        _licenseRequest = licenseRequest;
        _updateService = updateService;
        _updateOptions = updateOptions;
        _feedbackEndpoint = feedbackEndpoint;
    }

    public async Task ShowAboutAsync()
    {
        var host = _dialogHostProvider();
        if (host == null)
            return;

        // The channel is read from the update service at the time the dialog opens.
        var dialog = new AboutDialogView(SectionAboutFactory.Create(_updateService.Channel));
        await new ModalDialog { Title = "About", Content = dialog, CloseButtonText = "Close" }.ShowAsync(host);
    }

    public async Task ShowLicenseAsync()
    {
        var host = _dialogHostProvider();
        if (host == null)
            return;

        // The view model comes from the injected factory.
        var licenseDialogVm = _licenseDialog();
        var content = new LicenseDialogContent { ViewModel = licenseDialogVm };
        await new ModalDialog { Title = "License", Content = content, CloseButtonText = "Close" }.ShowAsync(host);
    }

    public async Task ShowTrialEndedAsync()
    {
        var host = _dialogHostProvider();
        if (host == null)
            return;

        // Injected, like the License dialog above.
        var licenseVm = _licenseRequest();
        var content = new TrialEndedDialogContent { ViewModel = licenseVm };
        await new ModalDialog { Title = "Trial ended", Content = content, CloseButtonText = "Continue read-only" }
            .ShowAsync(host);
    }

    public async Task ShowTrialStartedAsync(string opening, string afterTheTrial)
    {
        var host = _dialogHostProvider();
        if (host == null)
            return;

        // The static factory keeps this dialog's definition in one place.
        await TrialStartedDialog(opening, afterTheTrial).ShowAsync(host);
    }

    /// <summary>
    /// The informational dialog shown when a trial starts. OK is the only
    /// button and also cancels; there is no Close button.
    /// </summary>
    public static ModalDialog TrialStartedDialog(string opening, string afterTheTrial) =>
        new()
        {
            Title = "Your trial has started",
            Content = new TrialStartedDialogContent(opening, afterTheTrial),
            PrimaryButtonText = "OK",
            PrimaryButtonAlsoCancels = true,
            CloseButtonText = null,
        };

    /// <summary>
    /// ShowReleaseNotesWindow blocks in ShowDialog until the window is closed. The version is
    /// therefore marked as seen only after the user closes it, and the returned task is already
    /// complete.
    /// </summary>
    public Task ShowWhatsNewAsync(bool markAsSeen = true)
    {
        ShowReleaseNotesWindow();
        if (markAsSeen)
            _releaseNotesService.MarkCurrentVersionAsSeen();
        return Task.CompletedTask;
    }

    public Task ShowReleaseNotesOfAsync(string version)
    {
        ShowReleaseNotesWindow(version);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Shows the release notes in their own window instead of the DialogHost. A null version leaves
    /// the choice of version to ReleaseNotesWindow.
    /// </summary>
    private static void ShowReleaseNotesWindow(string? openOnVersion = null)
    {
        var window = new ReleaseNotesWindow(openOnVersion);
        // Parent it to the main window when there is one.
        var owner = Application.Current.MainWindow;
        // When no main window existed, WPF makes the newly created window the MainWindow, and a
        // window cannot own itself, so that case is left without an owner.
        if (owner != null && owner != window)
            window.Owner = owner;
        window.ShowDialog();
    }

    public Task ShowFeedbackAsync(string? stateJson, string? attachmentFileName, FeedbackPrefill prefill)
    {
        // A new FeedbackForm is created for each call and given the provider itself rather than a
        // host, so it resolves the host when it shows.
        return new FeedbackForm(_dialogHostProvider, "ZalroNo Section Feedback", _feedbackEndpoint)
            .ShowAsync(stateJson, attachmentFileName, prefill);
    }

    /// <summary>
    /// With no update options and no host, the application shuts down at once. With no options but
    /// a host, nothing is shown and the application keeps running. With options but no host, the
    /// method just returns. Otherwise the dialog is shown, and the lifecycle service shuts the
    /// application down afterwards.
    /// </summary>
    public async Task ShowForceUpdateAsync(VersionPolicyEvaluation evaluation)
    {
        var host = _dialogHostProvider();
        
        if (_updateOptions == null)
        {
            if (host == null)
                System.Windows.Application.Current.Shutdown();
            return;
        }

        if (host == null)
            return;

        // The dialog's primary and secondary buttons are disabled and it has no Close button, so
        // all interaction comes from the ForceUpdateDialog content built on this view model.
        var viewModel = new ForceUpdateDialogViewModel(_updateService, _updateOptions, evaluation, _lifecycleService);
        var dialog = new ForceUpdateDialog(viewModel);

        var modalDialog = new ModalDialog
        {
            Title = "Update Required",
            Content = dialog,
            IsPrimaryButtonEnabled = false,
            IsSecondaryButtonEnabled = false,
            CloseButtonText = null  // no Close button
        };

        await modalDialog.ShowAsync(host);

        // This runs after ShowAsync completes, however the dialog was closed, so leaving the
        // force-update dialog ends the application through the lifecycle service.
        _lifecycleService.Shutdown();
    }

    public async Task<AutosaveRecoveryAnswer> ShowAutosaveRecoveryAsync(string fileName, string timeAgo)
    {
        var host = _dialogHostProvider();
        if (host == null)
            // No dialog host means there is no one to ask.
            return AutosaveRecoveryAnswer.NotShown;

        var dialog = AutosaveRecoveryDialog(fileName, timeAgo);
        var result = await dialog.ShowAsync(host);
        // Only a Primary result recovers the work; None and Secondary both yield Discard.
        return result switch
        {
            ModalDialogResult.Primary => AutosaveRecoveryAnswer.Recover,
            ModalDialogResult.None or ModalDialogResult.Secondary => AutosaveRecoveryAnswer.Discard,
        };
    }

    /// <summary>
    /// The recovery prompt. Closing it counts as discarding the recovered work.
    /// </summary>
    public static ModalDialog AutosaveRecoveryDialog(string fileName, string timeAgo) =>
        new()
        {
            Title = "Recover Unsaved Work",
            Content = $"Unsaved work was found for \"{fileName}\"{timeAgo}.\n\nWould you like to recover it?",
            PrimaryButtonText = "Recover",
            CloseButtonText = "Discard"
        };

    public async Task<CoverFixConsent> ShowCoverFixConsentAsync(CoverFixConsentRequest request)
    {
        var host = _dialogHostProvider();
        if (host == null)
            // No dialog host means there is no one to ask.
            return CoverFixConsent.NotShown;

        var view = new CoverFixConsentDialog(new CoverFixConsentDialogViewModel(request));
        // The primary button's label follows the request's direction: Increase offers to move bars
        // inward, and any other direction offers to move them outward.
        var fix = request.Direction == ZalroNo.Section.Core.Services.CoverFix.CoverRequirementChange.Increase ? "Move bars inward" : "Move bars outward";
        var result = await new ModalDialog { Title = "Cover demand changed", Content = view, PrimaryButtonText = fix, CloseButtonText = "Keep positions" }
            .ShowAsync(host);
        // As with autosave recovery, only Primary applies the fix; None or Secondary returns Skip.
        return result switch
        {
            ModalDialogResult.Primary => CoverFixConsent.Apply,
            ModalDialogResult.None or ModalDialogResult.Secondary => CoverFixConsent.Skip,
        };
    }
}
