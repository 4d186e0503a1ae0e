using System.Windows;

namespace ZalroNo.Desktop;

/// <summary>
/// Service for displaying error dialogs to the user.
/// </summary>
public class ErrorDialogService : IErrorDialogService
{
    /// <summary>
    /// Shows an error message dialog.
    /// </summary>
    /// <param name="title">The dialog title.</param>
    /// <param name="message">The error message to display.</param>
    /// <param name="details">Optional technical details (stack trace, etc.).</param>
    public virtual Task ShowErrorAsync(string title, string message, string? details = null)
    {
        // When details is null the message is shown alone. An empty details string still adds the
        // "Details:" header.
        var messageText = details != null ? $"{message}\n\nDetails:\n{details}" : message;
        MessageBox.Show(messageText, title, MessageBoxButton.OK, MessageBoxImage.Error);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Shows an error message for an exception.
    /// </summary>
    /// <param name="title">The dialog title.</param>
    /// <param name="exception">The exception to display.</param>
    public virtual Task ShowExceptionAsync(string title, Exception exception)
    {
        var message = GetUserFriendlyMessage(exception);
        // Details hold only the exception type name and message. The stack trace and inner
        // exceptions are not included.
        var details = $"{exception.GetType().Name}: {exception.Message}";
        return ShowErrorAsync(title, message, details);
    }

    /// <summary>
    /// Shows a dialog asking about unsaved changes.
    /// </summary>
    /// <param name="fileName">The name of the file with unsaved changes.</param>
    public virtual Task<ConfirmationResult> ShowUnsavedChangesDialogAsync(string? fileName = null)
    {
        var message = $"Do you want to save changes to '{fileName ?? "Untitled"}'?";

        var result = MessageBox.Show(
            message,
            "Unsaved Changes",
            MessageBoxButton.YesNoCancel,
            MessageBoxImage.Warning);

        // Any result other than Yes or No maps to Cancel, including closing the box. An unexpected
        // result therefore never discards changes.
        var confirmation = result switch
        {
            MessageBoxResult.Yes => ConfirmationResult.Save,
            MessageBoxResult.No => ConfirmationResult.DontSave,
            _ => ConfirmationResult.Cancel
        };

        return Task.FromResult(confirmation);
    }

    /// <summary>
    /// Gets a user-friendly message for an exception.
    /// </summary>
    protected virtual string GetUserFriendlyMessage(Exception exception)
    {
        // Arm order matters. FileNotFoundException and DirectoryNotFoundException derive from
        // IOException, so they must precede it. Subclasses such as ArgumentNullException fall into
        // the ArgumentException arm and show their own message.
        return exception switch
        {
            FileNotFoundException => "The requested file could not be found.",
            DirectoryNotFoundException => "The specified directory could not be found.",
            UnauthorizedAccessException => "Access denied. Please check file permissions.",
            IOException => "A file operation failed. The file may be in use by another process.",
            InvalidOperationException invalidOpException => invalidOpException.Message,
            ArgumentException argException => argException.Message,
            _ => "An unexpected error occurred."
        };
    }
}
