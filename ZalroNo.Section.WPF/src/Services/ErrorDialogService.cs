/*
 * Overrides the desktop error dialog service so that errors, exceptions and the unsaved-changes
 * prompt appear as ModalDialogs in the DialogHost. When no host is available, it falls back to the
 * base behaviour or to an injected fallback. Exceptions become a friendly message plus a one-line
 * type-and-message detail, with AnalysisError messages preferred, and any details come with a
 * button that copies them to the clipboard.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ZalroNo.Desktop;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.WPF.Controls;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// Error dialog service implementation for the WPF Section application.
/// Shows modal dialogs using the global DialogHost from MainWindow.
/// </summary>
public class ErrorDialogService : ZalroNo.Desktop.ErrorDialogService
{
    private readonly Func<DialogHost> _dialogHostProvider;

    private readonly Func<string?, Task<ConfirmationResult>> _unsavedChangesFallback;

    /// <param name="unsavedChangesFallback">
    /// The confirmation route taken when no <see cref="DialogHost"/> is available
    /// or it is already showing a dialog. It defaults to the base implementation.
    /// </param>
    public ErrorDialogService(Func<DialogHost> dialogHostProvider,
        Func<string?, Task<ConfirmationResult>>? unsavedChangesFallback = null)
    {
        _dialogHostProvider = dialogHostProvider;
        // The method group base.ShowUnsavedChangesDialogAsync binds to the base implementation,
        // not this override, so the default fallback cannot loop back into this class.
        _unsavedChangesFallback = unsavedChangesFallback ?? base.ShowUnsavedChangesDialogAsync;
    }

    public override async Task ShowErrorAsync(string title, string message, string? details = null)
    {
        var host = _dialogHostProvider();
        if (host == null)
        {
            // With no host, the base class shows the error in its own way.
            await base.ShowErrorAsync(title, message, details);
            return;
        }
        await new ModalDialog { Title = title, Content = BuildContent(message, details), CloseButtonText = "OK" }.ShowAsync(host);
    }

    /// <summary>
    /// Returns the wrapped message alone when details is null. Otherwise it stacks the message
    /// above a Copy details button, both capped at 400 pixels wide.
    /// </summary>
    private static UIElement BuildContent(string message, string? details)
    {
        var text = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 400 };
        if (details is null)
            return text;
        var copy = new Button
        {
            Content = "Copy details",
            Margin = new Thickness(0, 12, 0, 0),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left
        };
        // A resource reference, so the style is looked up by key from the element's resources and
        // follows later changes to those resources.
        copy.SetResourceReference(FrameworkElement.StyleProperty, "SecondaryButtonStyle");
        copy.Click += (sender, _) =>
        {
            try
            {
                // The toast is anchored to the clicked button and appears only if copying
                // succeeded.
                Clipboard.SetText(details);
                if (sender is FrameworkElement anchor)
                    AnchoredToastHelper.Show("Copied to clipboard", anchor);
            }
            catch
            {
                // Clipboard access can be refused.
            }
        };
        return new StackPanel { MaxWidth = 400, Children = { text, copy } };
    }

    public override async Task ShowExceptionAsync(string title, Exception exception)
    {
        var message = GetUserFriendlyMessage(exception);
        // For example, an InvalidOperationException with the message "Sequence contains no
        // elements" yields the details "InvalidOperationException: Sequence contains no elements";
        // inner exceptions and the stack trace are not included.
        var details = $"{exception.GetType().Name}: {exception.Message}";
        await ShowErrorAsync(title, message, details);
    }

    public override async Task<ConfirmationResult> ShowUnsavedChangesDialogAsync(string? fileName = null)
    {
        var host = _dialogHostProvider();
        // Content already set means the host is showing another dialog, so the fallback is used
        // instead of competing for the same host.
        if (host == null || host.Content != null)
            return await _unsavedChangesFallback(fileName);

        var name = fileName ?? "Untitled";
        var result = await new ModalDialog
        {
            Title = "Unsaved Changes",
            Content = $"Do you want to save changes to '{name}'?",
            PrimaryButtonText = "Save",
            SecondaryButtonText = "Don't Save",
            CloseButtonText = "Cancel"
        }.ShowAsync(host);

        return result switch
        {
            ModalDialogResult.Primary => ConfirmationResult.Save,
            ModalDialogResult.Secondary => ConfirmationResult.DontSave,
            ModalDialogResult.None => ConfirmationResult.Cancel,
        };
    }

    /// <summary>
    /// Only the direct inner exceptions of an AggregateException are searched. For an aggregate of
    /// an IOException and an AnalysisError, the AnalysisError's message is shown; any other
    /// exception gets the base message.
    /// </summary>
    protected override string GetUserFriendlyMessage(Exception exception)
        => exception switch
        {
            AnalysisError ae => ae.Message,
            AggregateException ag when ag.InnerExceptions.Any(e => e is AnalysisError) =>
                ag.InnerExceptions.First(e => e is AnalysisError).Message,
            _ => base.GetUserFriendlyMessage(exception),
        };
}
