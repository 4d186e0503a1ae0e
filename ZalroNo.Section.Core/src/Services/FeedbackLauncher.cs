using ZalroNo.Persistence;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Opens the feedback dialog with the project as it stands - serialized as an <c>.asproj</c>
/// document - and a file name for that document.
/// </summary>
public sealed class FeedbackLauncher(StateStore stateStore, IDialogHostService dialogHost)
{
    /// <summary>
    /// Both arguments are evaluated on every call, so the attachment reflects the state at the
    /// moment the dialog opens.
    /// </summary>
    public Task OpenAsync(FeedbackPrefill prefill) =>
        dialogHost.ShowFeedbackAsync(StateJson(), AttachmentFileName(), prefill);

    /// <summary>
    /// The project as it stands right now, straight off <see cref="StateStore"/>.
    /// </summary>
    private string StateJson() =>
        JsonMigrator.Serialize(new ProjectFile { State = stateStore.CurrentState }, ProjectFileJson.Options);

    /// <summary>
    /// The current <c>.asproj</c> filename when there is one; otherwise a local-time default
    /// for a model nobody has saved yet.
    /// </summary>
    private string AttachmentFileName()
    {
        var filePath = stateStore.CurrentFilePath;
        // A null or empty path falls back to a local-time name of minute precision, so two reports
        // within one minute share a name.
        return string.IsNullOrEmpty(filePath)
            ? $"BugReport_{DateTime.Now:yyyyMMdd_HHmm}.asproj"
            : Path.GetFileName(filePath);
    }
}
