namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Opens a document in the engineer's default application and returns
/// immediately rather than waiting for the other program to close.
/// </summary>
public interface IDocumentOpener {
    /// <summary>
    /// Returns before the document is closed and reports nothing back about it.
    /// </summary>
    void Open(string path);
}
