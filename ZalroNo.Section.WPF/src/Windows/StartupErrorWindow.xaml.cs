using System.Text;
using System.Windows;

namespace ZalroNo.Section.WPF.Windows;

// Shown when startup fails. It reports the exception's type, the messages of the whole inner-exception chain
// and the stack trace, and can copy a full diagnostic report of every exception in the chain to the clipboard.
public partial class StartupErrorWindow : Window
{
    private readonly string _fullErrorText;

    public StartupErrorWindow(Exception exception)
    {
        InitializeComponent();

        ExceptionTypeText.Text = exception.GetType().FullName;
        ErrorMessageText.Text = FormatExceptionMessages(exception);
        // Only the outermost exception's trace is shown; inner traces reach the user only through
        // the copied report.
        StackTraceText.Text = exception.StackTrace ?? "(no stack trace available)";
        // Built once here, so Copy always places the same report, covering every exception in the
        // chain, whatever the window later shows.
        _fullErrorText = FormatFullDiagnostics(exception);
    }

    private static string FormatExceptionMessages(Exception ex)
    {
        var builder = new StringBuilder();

        for (var current = ex; current != null; current = current.InnerException)
        {
            // Every message after the first goes on its own line prefixed "Inner: "; outer "A"
            // with inner "B" gives "A", a newline, then "Inner: B".
            if (builder.Length > 0)
            {
                builder.AppendLine().Append("Inner: ");
            }

            builder.Append(current.Message);
        }

        return builder.ToString();
    }

    private static string FormatFullDiagnostics(Exception ex)
    {
        var builder = new StringBuilder();
        builder.AppendLine("=== ZalroNo Section - Startup Error ===");
        builder.AppendLine();

        var current = ex;
        var depth = 0;

        while (current != null)
        {
            if (depth > 0)
            {
                builder.AppendLine().AppendLine($"--- Inner Exception ({depth}) ---");
            }

            builder.AppendLine($"Type: {current.GetType().FullName}");
            builder.AppendLine($"Message: {current.Message}");

            // An exception that was never thrown has no trace, so its trace section is left out.
            if (current.StackTrace != null)
            {
                builder.AppendLine("Stack Trace:");
                builder.AppendLine(current.StackTrace);
            }

            current = current.InnerException;
            depth++;
        }

        return builder.ToString();
    }

    private void OnCopyClick(object sender, RoutedEventArgs e)
    {
        try
        {
            Clipboard.SetText(_fullErrorText);
            CopyButton.Content = "Copied!";
        }
        catch
        {
            // Clipboard access can fail in rare environments; ignore silently.
        }
    }

    private void OnCloseClick(object sender, RoutedEventArgs e) => Close();
}
