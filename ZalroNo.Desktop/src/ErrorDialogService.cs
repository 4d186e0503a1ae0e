/*
 * Shows modal Windows message boxes for errors, exceptions and unsaved-change prompts, behind
 * virtual methods that return already completed tasks once the box closes. ShowExceptionAsync
 * turns the exception into a friendly sentence, then hands that and the type name plus raw message
 * as details to ShowErrorAsync. Subclasses can override any step, including the mapping from
 * exception to sentence.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace ZalroNo.Desktop;

public class ErrorDialogService : IErrorDialogService
{
    public virtual Task ShowErrorAsync(string title, string message, string? details = null)
    {
        // With details, the message is followed by a blank line, a Details heading and the details
        // text; a null details shows the message alone.
        var content = details != null ? $"{message}\n\nDetails:\n{details}" : message;
        
        MessageBox.Show(
            content,
            title,
            MessageBoxButton.OK,
            MessageBoxImage.Error);

        return Task.CompletedTask;
    }

    public virtual Task ShowExceptionAsync(string title, Exception exception)
    {
        var friendlyMessage = GetUserFriendlyMessage(exception);
        var details = $"{exception.GetType().Name}: {exception.Message}";
        
        return ShowErrorAsync(title, friendlyMessage, details);
    }

    public virtual Task<ConfirmationResult> ShowUnsavedChangesDialogAsync(string? fileName = null)
    {
        fileName ??= "Untitled";
        
        var result = MessageBox.Show(
            $"Do you want to save changes to '{fileName}'?",
            "Unsaved Changes",
            MessageBoxButton.YesNoCancel,
            MessageBoxImage.Warning);

        // Any result other than Yes or No, such as Cancel or closing the box, becomes Cancel.
        var confirmationResult = result switch
        {
            MessageBoxResult.Yes => ConfirmationResult.Save,
            MessageBoxResult.No => ConfirmationResult.DontSave,
            _ => ConfirmationResult.Cancel
        };

        return Task.FromResult(confirmationResult);
    }

    protected virtual string GetUserFriendlyMessage(Exception exception)
    {
        // Arm order matters: the two not-found exceptions derive from IOException and must come
        // before it, and InvalidOperationException and ArgumentException pass their own message
        // text through unchanged.
        return exception switch
        {
            FileNotFoundException => "The requested file could not be found.",
            DirectoryNotFoundException => "The specified directory could not be found.",
            UnauthorizedAccessException => "Access denied. Please check file permissions.",
            IOException => "A file operation failed. The file may be in use by another process.",
            InvalidOperationException ioe => ioe.Message,
            ArgumentException ae => ae.Message,
            _ => "An unexpected error occurred."
        };
    }
}
