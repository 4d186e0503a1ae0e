namespace ZalroNo.Persistence;

/// <summary>
/// Service for showing file dialogs.
/// </summary>
public interface IFileDialogService
{
    /// <summary>
    /// Shows an open file dialog and returns the selected path, or null if cancelled.
    /// </summary>
    string? ShowOpenDialog(string filter, string title = "Open");

    /// <summary>
    /// Shows a save file dialog and returns the selected path, or null if cancelled.
    /// </summary>
    string? ShowSaveDialog(string filter, string title = "Save As", string? defaultFileName = null, string? initialDirectory = null);
}
