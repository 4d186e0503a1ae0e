using System;
using System.Threading.Tasks;

namespace ZalroNo.Desktop;

/// <summary>
/// Cancel means the user wants to abort the pending action, not merely skip saving.
/// </summary>
public enum ConfirmationResult
{
    Save,
    DontSave,
    Cancel,
}

/// <summary>Shows user-facing error dialogs.</summary>
public interface IErrorDialogService
{
    /// <summary>Shows a modal error dialog with a headline title, message, and optional expandable details.</summary>
    Task ShowErrorAsync(string title, string message, string? details = null);

    /// <summary>Convenience overload that extracts message + stack trace from an exception.</summary>
    Task ShowExceptionAsync(string title, Exception exception);

    /// <summary>Shows a confirmation dialog for unsaved changes.</summary>
    /// <param name="fileName">The name of the unsaved file, or null if untitled.</param>
    /// <returns>The user's choice: Save, DontSave, or Cancel.</returns>
    Task<ConfirmationResult> ShowUnsavedChangesDialogAsync(string? fileName = null);
}
