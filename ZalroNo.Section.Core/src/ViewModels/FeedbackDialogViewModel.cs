using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using ZalroNo.Desktop;
using ZalroNo.Section.Core.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels;

/// <summary>
/// ViewModel for the feedback / bug-report dialog. Owns the form state
/// (type, subject, description, attachments), validation, and the
/// total-payload-bytes running tally used to gate adding more attachments
/// against the 4.5 MB request-body limit.
/// </summary>
public partial class FeedbackDialogViewModel : ReactiveObject
{
    /// <summary>
    /// Hard ceiling for the cumulative attachment bytes in a single submit
    /// call.
    /// </summary>
    public const long MaxPayloadBytes = 4_500_000;

    /// <summary>
    /// Once fewer than 50,000 bytes remain under the cap, CanAddMore turns false, so the add button
    /// is hidden from a total of 4,450,000 bytes. TryAddImage does not read it.
    /// </summary>
    private const long MinHeadroomBytes = 50_000;

    /// <summary>
    /// Observable collection of picked attachments. Bound directly by the
    /// attachments list; the dialog mutates this via
    /// <see cref="TryAddImage"/> and <see cref="RemoveAttachment"/> rather
    /// than holding a parallel list.
    /// </summary>
    public ObservableCollection<AttachmentItemViewModel> Attachments { get; } = new();

    /// <summary>
    /// The summary is computed before the subscriptions so the text is filled in from the start.
    /// WhenAnyValue also emits the current AttachProject at once, which recomputes the summary
    /// again.
    /// </summary>
    public FeedbackDialogViewModel()
    {
        RecomputePayloadSummary();

        // The attach-file default tracks the type (see AttachesTheProjectByDefault),
        // but only when the user switches type. Re-switching to the type the user is
        // already on changes nothing, by design: an explicit choice made after switching
        // must not be thrown away by re-selecting the same type. It is also why we skip the
        // first value — construction is not a user's switch, and must not override a value
        // restored from a saved draft by resetting it to the built-in default.
        this.WhenAnyValue(x => x.FeedbackType)
            .Skip(1)
            .Subscribe(type => AttachProject = AttachesTheProjectByDefault(type));

        // Recompute the payload summary whenever the project toggle flips so the
        // user sees immediately how much headroom remains under the cap.
        this.WhenAnyValue(x => x.AttachProject)
            .Subscribe(_ => RecomputePayloadSummary());
    }

    /// <summary>
    /// Whether a feedback type attaches the project file by default.
    /// </summary>
    /// <remarks>
    /// Bug reports attach it — so a project that reproduces the error can be derived,
    /// the steps can be found, and the fix can be verified. Every other type does not.
    /// </remarks>
    /// <param name="feedbackType">One of the <c>FeedbackType</c> values.</param>
    public static bool AttachesTheProjectByDefault(string feedbackType) => feedbackType == "Bug";

    /// <summary>True if the form has the required subject and description.</summary>
    public bool IsValid => !string.IsNullOrWhiteSpace(Subject) && !string.IsNullOrWhiteSpace(Description);

    /// <summary>
    /// The currently-loaded project state (passed in by the caller as JSON).
    /// Stored raw as UTF-8 bytes.
    /// </summary>
    public void SetProjectState(string jsonContent, string fileName)
    {
        // The byte length is what counts against the cap, not the character count. A non-ASCII
        // character such as "é" takes two bytes.
        _projectStateBytes = Encoding.UTF8.GetBytes(jsonContent);
        ProjectStateFileName = fileName;
        // The project bytes count only while AttachProject is on, but the summary is recomputed
        // either way so it stays current if the toggle flips later.
        RecomputePayloadSummary();
    }

    /// <summary>
    /// The project state bytes, if a project state has been set.
    /// </summary>
    private byte[]? _projectStateBytes;

    /// <summary>
    /// Attempts to add an image to the attachment list, preparing it via
    /// <see cref="ImageAttachmentHelper.PrepareImageForUpload"/>. Returns true
    /// if added, false if the addition would push the cumulative payload size
    /// over <see cref="MaxPayloadBytes"/>.
    /// </summary>
    public bool TryAddImage(byte[] bytes, string suggestedName)
    {
        // The image is prepared first so the cap check uses the prepared size, not the size of the
        // picked file. For example, a third image with a blank name is named "image-3.png".
        var prepared = ImageAttachmentHelper.PrepareImageForUpload(
            bytes,
            string.IsNullOrWhiteSpace(suggestedName)
                ? $"image-{Attachments.Count + 1}.png"
                : suggestedName);

        // The test is strictly greater than, so a total that lands exactly on the cap is accepted.
        // For example, 4,000,000 plus 500,000 fits.
        if (TotalRawBytesIncludingProject() + prepared.Bytes.Length > MaxPayloadBytes)
        {
            return false;
        }
        // Passing RemoveAttachment means an item removing itself still goes through the summary
        // recompute.
        Attachments.Add(new AttachmentItemViewModel(
            prepared.Bytes,
            prepared.FileName,
            prepared.MimeType,
            prepared.OriginalSizeBytes,
            removeFromParent: RemoveAttachment));
        RecomputePayloadSummary();
        return true;
    }

    /// <summary>Removes a previously-added attachment by reference.</summary>
    public void RemoveAttachment(AttachmentItemViewModel item)
    {
        Attachments.Remove(item);
        RecomputePayloadSummary();
    }

    /// <summary>
    /// Builds the attachment list for submitting, including the project file
    /// when the toggle is on. Files are passed through
    /// <see cref="FeedbackAttachment"/> without re-encoding.
    /// </summary>
    public IReadOnlyList<FeedbackAttachment> BuildAttachmentsForSubmit()
    {
        var list = new List<FeedbackAttachment>(Attachments.Count + 1);
        foreach (var item in Attachments)
        {
            list.Add(new FeedbackAttachment(item.FileName, item.Bytes, item.MimeType));
        }
        // This uses the same condition as TotalRawBytesIncludingProject, so what is submitted
        // matches what was checked against the cap. Images come first and the project comes last.
        if (AttachProject && _projectStateBytes is not null)
        {
            list.Add(new FeedbackAttachment(_projectStateFileName, _projectStateBytes, "application/json"));
        }
        return list;
    }

    /// <summary>
    /// Surfaces a validation error below the form. The dialog renders the
    /// banner only when <see cref="ShowValidation"/> is true.
    /// </summary>
    public void ShowValidationError(string message)
    {
        ValidationMessage = message;
        ShowValidation = true;
    }

    /// <summary>
    /// Only the flag is cleared. The old message stays in place, hidden.
    /// </summary>
    public void ClearValidationError() => ShowValidation = false;

    // ---- internals ----

    private long TotalRawBytesIncludingProject()
    {
        long sum = 0;
        foreach (var item in Attachments)
        {
            sum += item.Bytes.Length;
        }
        if (AttachProject && _projectStateBytes is not null)
        {
            sum += _projectStateBytes.Length;
        }
        return sum;
    }

    private void RecomputePayloadSummary()
    {
        long total = TotalRawBytesIncludingProject();
        TotalPayloadBytes = total;
        // The cap-gated "Add image…" button is disabled once we pass the
        // headroom floor, so the user can't pick more than the cap allows.
        CanAddMore = total + MinHeadroomBytes < MaxPayloadBytes;
        PayloadSummaryText = FormatSummary(total, Attachments.Count);
    }

    /// <summary>Produces the user-visible "x of y MB" summary text.</summary>
    private static string FormatSummary(long totalBytes, int itemCount)
    {
        // The count covers images only. The project file adds to the size but not to this label.
        var countLabel = itemCount switch
        {
            0 => "No images",
            1 => "1 image",
            _ => $"{itemCount} images",
        };

        var sizeLabel = FormatMegabytes(totalBytes);
        var capLabel = FormatMegabytes(MaxPayloadBytes);
        return $"{countLabel}, {sizeLabel} of {capLabel}";
    }

    private static string FormatMegabytes(long bytes)
    {
        // The unit is 1024 × 1024, while the cap is in decimal bytes, so 4,500,000 shows as "4.3
        // MB". Below 1,048,576 bytes the size shows as whole KB, for example "0 KB".
        if (bytes >= 1024 * 1024)
        {
            return $"{(double)bytes / (1024 * 1024):F1} MB";
        }
        return $"{(double)bytes / 1024:F0} KB";
    }

    /// <summary>
    /// Keep this default in step with the AttachesTheProjectByDefault argument at the
    /// _attachProject field. The constructor skips the first type value and will not correct a
    /// mismatch.
    /// </summary>
    [Reactive] private string _feedbackType = "General";
    [Reactive] private string _subject = "";
    [Reactive] private string _description = "";
    [Reactive] private string _email = "";
    // The default is not the same for every type — see AttachesTheProjectByDefault.
    [Reactive] private bool _attachProject = AttachesTheProjectByDefault("General");
    [Reactive] private string _validationMessage = "";
    [Reactive] private bool _showValidation;
    [Reactive] private long _totalPayloadBytes;
    [Reactive] private bool _canAddMore = true;
    [Reactive] private string _payloadSummaryText = "";
    [Reactive] private string _projectStateFileName = "CurrentState.asproj";
}
