/*
 * Shows a crash dialog in one of two wordings, picked once in the constructor from the crash
 * outcome. The recovered wording also shows a Keep working button. That button is the only code
 * here that sets KeepWorking before closing, so a caller reads KeepWorking after ShowDialog
 * returns. Copy puts a plain-text summary of the crash record on the clipboard.
 */
using ZalroNo.Section.Core.Services.CrashReporting;
using System.Windows;

namespace ZalroNo.Section.WPF.Windows;

public partial class CrashWindow : Window
{
    private readonly CrashRecord _record;

    /// <summary>
    /// Stays false unless the user pressed Keep working, including when the window is closed any
    /// other way.
    /// </summary>
    public bool KeepWorking { get; private set; }

    public CrashWindow(CrashRecord record, CrashOutcome outcome = CrashOutcome.Terminal)
    {
        InitializeComponent();
        _record = record;

        // Any outcome other than Recovered gets the terminal wording, including the Terminal
        // default.
        if (outcome == CrashOutcome.Recovered)
        {
            ShowRecoveredCopy();
        }
        else
        {
            ShowTerminalCopy();
        }
    }

    private void ShowRecoveredCopy()
    {
        Title = "ZalroNo Section";
        HeadingText.Text = "Something went wrong";
        WhatHappenedText.Text =
            "Section could not finish what it was doing, and stopped that step rather " +
            "than carrying it half way through. Your project is still open and nothing " +
            "has been saved over.";
        WhatToDoText.Text =
            "If you were part-way through an edit, check that it took effect before you " +
            "carry on. Closing and reopening Section is the safest option if anything " +
            "looks wrong.";

        // Enter now triggers Keep working, and Close loses default status and takes the secondary
        // style. FindResource throws if that style key cannot be found.
        KeepWorkingButton.Visibility = Visibility.Visible;
        KeepWorkingButton.IsDefault = true;

        CloseAppButton.Content = "Close Section";
        CloseAppButton.IsDefault = false;
        CloseAppButton.Style = (Style)FindResource("CrashSecondaryButtonStyle");
    }

    /// <summary>
    /// Only the text is set here, so the buttons keep the state the XAML gives them.
    /// </summary>
    private void ShowTerminalCopy()
    {
        Title = "ZalroNo Section";
        HeadingText.Text = "ZalroNo Section has to close";
        WhatHappenedText.Text = "Something went wrong and Section cannot continue safely.";
        WhatToDoText.Text =
            "Your recent work is saved, and Section will offer to restore it the next " +
            "time you open it.";
    }

    private void OnKeepWorkingClick(object sender, RoutedEventArgs e)
    {
        KeepWorking = true;
        Close();
    }

    private void OnCopyClick(object sender, RoutedEventArgs e)
    {
        try
        {
            Clipboard.SetText(FormatDiagnostics(_record));
            // The label changes only after SetText returns, so a failed copy leaves it as it was.
            CopyButton.Content = "Copied";
        }
        catch
        {
            // Clipboard access can fail (e.g. RDP); this copy isn't worth failing the window over.
        }
    }

    private void OnCloseClick(object sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// Diagnostic details, formatted for the clipboard rather than for screen.
    /// </summary>
    private static string FormatDiagnostics(CrashRecord record)
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("ZalroNo Section - error details");
        sb.AppendLine();
        // UtcDateTime converts from whatever offset is stored, so the printed time matches its UTC
        // label.
        sb.AppendLine($"Time:    {record.CrashedAtUtc.UtcDateTime:yyyy-MM-dd HH:mm:ss} UTC");
        sb.AppendLine($"Version: {record.AppVersion}");
        sb.AppendLine($"OS:      {record.OsVersion}");
        sb.AppendLine($"Runtime: {record.RuntimeVersion}");
        sb.AppendLine($"Ref:     {record.Id:N}");
        sb.AppendLine();
        sb.AppendLine(record.Message);
        sb.AppendLine();
        sb.AppendLine(record.StackTrace);
        return sb.ToString();
    }
}
