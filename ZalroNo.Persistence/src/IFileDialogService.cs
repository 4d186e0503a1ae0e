namespace ZalroNo.Persistence;

/// <summary>
/// Service for showing file dialogs.
/// </summary>
public interface IFileDialogService
{
    /// <summary>
    /// Shows an open file dialog and returns the selected path, or null if cancelled.
    /// </summary>
    string? ShowOpenDialog(string filter, string windowTitle = "Open");

    /// <summary>
    /// Shows a save file dialog and returns the selected path, or null if cancelled.
    /// </summary>
    string? ShowSaveDialog(string filter, string windowTitle = "Save As", string? initialFileName = null, string? initialDirectory = null);
}
