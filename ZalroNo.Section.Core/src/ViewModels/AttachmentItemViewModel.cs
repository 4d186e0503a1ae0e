using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels;

/// <summary>
/// One file attached to a decision, shown as a row: a thumbnail when the file is an image, an
/// icon when it is not, its name, its size, and a control to remove it.
/// </summary>
/// <remarks>
/// It wraps the payload plus display metadata and treats the bytes as immutable (only the remove
/// command is exposed).
/// </remarks>
public partial class AttachmentItemViewModel : ReactiveObject
{
    private readonly Action<AttachmentItemViewModel> _removeFromParent;

    public AttachmentItemViewModel(
        byte[] bytes,
        string fileName,
        string mimeType,
        long? originalSizeBytes,
        Action<AttachmentItemViewModel> removeFromParent)
    {
        Bytes = bytes;
        FileName = fileName;
        MimeType = mimeType;
        OriginalSizeBytes = originalSizeBytes;
        _removeFromParent = removeFromParent;
        // Sized from the prepared bytes, not from the original size.
        SizeText = FormatSize(bytes.Length);
        // Only set when an original size is given.
        CompressedFootnote = originalSizeBytes is { } original
            ? $"compressed from {FormatSize(original)}"
            : null;
    }

    /// <summary>The (prepared) attachment content.</summary>
    public byte[] Bytes { get; }

    public string FileName { get; }
    public string MimeType { get; }

    /// <summary>The file's size before compression, for the "compressed from …" footnote.</summary>
    public long? OriginalSizeBytes { get; }

    /// <summary>The prepared size, pre-formatted for the row.</summary>
    public string SizeText { get; }

    public string? CompressedFootnote { get; }

    /// <summary>Whether the thumbnail should render this attachment as an image.</summary>
    public bool IsImage => MimeType.StartsWith("image/", StringComparison.OrdinalIgnoreCase);

    public bool HasCompressedFootnote => CompressedFootnote is not null;

    [ReactiveCommand]
    private void Remove() => _removeFromParent(this);

    /// <summary>
    /// Uses the current culture, so 1536 bytes reads "2 KB" and 1,572,864 bytes reads "1.5 MB" with
    /// the local decimal separator.
    /// </summary>
    private static string FormatSize(long bytes) => bytes switch
    {
        < 1024 => $"{bytes} B",
        < 1024 * 1024 => $"{bytes / 1024.0:F0} KB",
        _ => $"{bytes / (1024.0 * 1024):F1} MB",
    };
}
