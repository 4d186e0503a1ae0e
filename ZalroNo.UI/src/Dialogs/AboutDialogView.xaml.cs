using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics;

namespace ZalroNo.UI.Dialogs;

/// <summary>
/// View data for the About dialog, bound as the <see cref="AboutDialogView"/>'s data context.
/// </summary>
public sealed class AboutDialogViewModel
{
    public required string ProductName { get; init; }
    public required string AppIconUri { get; init; }
    public required string VersionText { get; init; }
    public string? BuildDateText { get; init; }
    public string? BetaBadgeText { get; init; }
    public string? BetaDisclaimer { get; init; }
    public required string Description { get; init; }
    public bool ShowCompanyLogo { get; init; } = true;
    public required string CopyrightLine { get; init; }
    public required string WebsiteUrl { get; init; }
    public required string WebsiteDisplayText { get; init; }
    public required string SupportEmail { get; init; }
    public Action? OnAcknowledgementsClicked { get; init; }
    public Action? OnOpenCrashLogClicked { get; init; }
}

/// <summary>
/// Reusable custom About dialog content.
/// </summary>
public partial class AboutDialogView : UserControl
{
    /// <summary>
    /// Initializes the view with the supplied <see cref="AboutDialogViewModel"/>,
    /// binds it to <see cref="FrameworkElement.DataContext"/>, and toggles visibility of
    /// the acknowledgements and crash-log lines based on whether their callbacks are set.
    /// </summary>
    /// <param name="viewModel">View model exposing branding, links, and event callbacks.</param>
    public AboutDialogView(AboutDialogViewModel viewModel)
    {
        InitializeComponent();
        // The click handlers cast DataContext back to AboutDialogViewModel. Replacing it with
        // another type makes them throw InvalidCastException.
        DataContext = viewModel;

        // A null callback hides the whole line, so its hyperlink cannot be clicked. The handler's
        // ?. still covers a null callback.
        AcknowledgementsLine.Visibility = viewModel.OnAcknowledgementsClicked == null
            ? Visibility.Collapsed
            : Visibility.Visible;

        CrashLogLine.Visibility = viewModel.OnOpenCrashLogClicked == null
            ? Visibility.Collapsed
            : Visibility.Visible;
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // UseShellExecute must be true so the URI opens in the shell's default handler. With
        // false, Process.Start would try to run the URI as an executable.
        Process.Start(new ProcessStartInfo
        {
            FileName = e.Uri.AbsoluteUri,
            UseShellExecute = true
        });

        // Marking the event handled stops an enclosing navigation host from also acting on the
        // same request.
        e.Handled = true;
    }

    private void Acknowledgements_Click(object sender, RoutedEventArgs e)
    {
        AboutDialogViewModel viewModel = (AboutDialogViewModel)DataContext;
        viewModel.OnAcknowledgementsClicked?.Invoke();
    }

    private void OpenCrashLog_Click(object sender, RoutedEventArgs e)
    {
        AboutDialogViewModel viewModel = (AboutDialogViewModel)DataContext;
        viewModel.OnOpenCrashLogClicked?.Invoke();
    }

    private void Privacy_Click(object sender, RoutedEventArgs e)
    {
        AboutDialogViewModel viewModel = (AboutDialogViewModel)DataContext;
        // When the view is not hosted in a window, the main window becomes the owner. If neither
        // exists, Owner is null.
        PrivacyNoticeWindow window = new(viewModel.AppIconUri) { Owner = Window.GetWindow(this) ?? Application.Current?.MainWindow };
        window.ShowDialog();
    }
}
