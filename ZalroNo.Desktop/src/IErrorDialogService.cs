/*
 * Async dialogs for errors, exceptions, and an unsaved-changes prompt returning a
 * ConfirmationResult.
 */
namespace ZalroNo.Desktop;

public interface IErrorDialogService
{
    Task ShowErrorAsync(string title, string message, string? details = null);

    Task ShowExceptionAsync(string title, Exception exception);

    Task<ConfirmationResult> ShowUnsavedChangesDialogAsync(string? fileName = null);
}
