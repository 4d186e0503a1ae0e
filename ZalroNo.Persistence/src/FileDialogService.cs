/*
 * Wraps the Win32 open and save dialogs; each call returns the chosen path, or null when the user
 * cancels.
 */
using Microsoft.Win32;

namespace ZalroNo.Persistence;

/// <summary>
/// Shows the Windows open and save file dialogs.
/// </summary>
public sealed class FileDialogService : IFileDialogService
{
    public string? ShowOpenDialog(string filter, string windowTitle = "Open")
    {
        var dialog = new OpenFileDialog
        {
            Filter = filter,
            Title = windowTitle
        };

        // ShowDialog returns a nullable bool, and only an explicit true counts as a choice.
        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }

    public string? ShowSaveDialog(string filter, string windowTitle = "Save As", string? initialFileName = null, string? initialDirectory = null)
    {
        // Null initial name and folder become empty strings, the properties' unset values.
        var dialog = new SaveFileDialog
        {
            Filter = filter,
            Title = windowTitle,
            FileName = initialFileName ?? string.Empty,
            InitialDirectory = initialDirectory ?? string.Empty
        };

        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }
}
