using System;
using System.Threading.Tasks;
using ZalroNo.Desktop;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Views.Dialogs;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// The Section shell's "Send Feedback" form: the FeedbackDialogContent, the Submit
/// loop and the thank-you notice, shown as modal dialogs.
/// </summary>
public sealed class FeedbackForm
{
    /// <summary>Configuration key of the feedback endpoint's address; unset, the vendor's.</summary>
    public const string EndpointKey = "Feedback:Endpoint";

    private readonly Func<DialogHost?> _host;
    private readonly string _senderName;
    private readonly string? _apiEndpoint;

    /// <param name="apiEndpoint">Where the feedback is posted; null posts it to the vendor's form.</param>
    public FeedbackForm(Func<DialogHost?> host, string senderName, string? apiEndpoint = null)
    {
        _host = host;
        _senderName = senderName;
        _apiEndpoint = apiEndpoint;
    }

    /// <summary>
    /// Show the form, submit it (attaching the snapshot) and confirm. Returns silently
    /// when there is no host to show it in. Section attaches the serialised project
    /// (<paramref name="stateJson"/>); a null state leaves nothing to attach.
    /// </summary>
    /// <param name="prefill">The defaults the form opens on, the user's to change.</param>
    public async Task ShowAsync(string? stateJson, string? attachmentFileName, FeedbackPrefill prefill)
    {
        // Checked before the host, so a null prefill throws even when nothing would be shown.
        ArgumentNullException.ThrowIfNull(prefill);

        var dialogHost = _host();
        if (dialogHost == null)
            return;

        var content = new FeedbackContent();
        var vm = content.ViewModel;
        // Both values are needed; if either is null, no project state is set.
        if (stateJson is not null && attachmentFileName is not null)
            vm.SetProjectState(stateJson, attachmentFileName);
        vm.FeedbackType = prefill.FeedbackType;
        vm.Subject = prefill.Subject;
        vm.AttachProject = prefill.AttachProject;

        var dialog = new ModalDialog
        {
            Title = "Send Feedback",
            Content = content,
            PrimaryButtonText = "Submit",
            CloseButtonText = "Cancel"
        };

        // The same dialog and view model are shown again after an invalid submit, so the user's
        // entries survive. Cancel or closing ends the loop without sending.
        while (await dialog.ShowAsync(dialogHost) == ModalDialogResult.Primary)
        {
            if (vm.IsValid)
            {
                await SubmitAsync(vm, dialogHost);
                return;
            }

            vm.ShowValidationError("Please fill in both Subject and Description fields.");
        }
    }

    /// <summary>Fire the submission off the UI thread, then tell the user we got it.</summary>
    private async Task SubmitAsync(FeedbackDialogViewModel feedback, DialogHost dialogHost)
    {
        var confirmation = new ModalDialog
        {
            CloseButtonText = "OK",
            Title = "Feedback Sent",
            Content = new FeedbackSuccessContent()
        };

        // Read here on the UI thread, so the background task uses only these copies and never
        // touches the view model.
        var feedbackType = feedback.FeedbackType;
        var subject = feedback.Subject;
        var description = feedback.Description;
        var email = feedback.Email;
        // BuildAttachmentsForSubmit returns the project only when attachment is enabled.
        var attachments = feedback.BuildAttachmentsForSubmit();

        // Fire and forget: the submission runs in the background.
        _ = Task.Run(async () =>
        {
            // The result is discarded, and the confirmation below does not wait for it.
            var (_, _) = await new FeedbackService(new FeedbackOptions
            {
                ApiEndpoint = _apiEndpoint ?? "https://feedback.example/api/Contact",
                SenderName = _senderName
            }).SubmitFeedbackAsync(feedbackType, subject, description, email, attachments);
        });

        // Shown at once, while the submission may still be running.
        await confirmation.ShowAsync(dialogHost);
    }
}
