using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

using ZalroNo.Desktop;
using ZalroNo.Section;
using ZalroNo.UI;
using ZalroNo.UI.Dialogs;
using ZalroNo.Update;

using Microsoft.Extensions.DependencyInjection;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// Section app-specific AboutDialogViewModel factory.
/// Encapsulates all Section About content: logo asset, acknowledgements, copyright owner, and website.
/// </summary>
internal static class SectionAboutFactory
{
    // WPF pack URI for the logo resource.
    private const string LogoUri = "pack://application:,,,/Assets/SectionEC2_logo.png";
    private const string WebsiteUrl = "https://www.vendor.example/";
    /// <summary>
    /// The URL without its scheme and trailing slash; keep it in step with WebsiteUrl.
    /// </summary>
    private const string WebsiteDisplay = "www.vendor.example";
    private const string ProductName = "ZalroNo Section";
    private const string AcknowledgementsTitle = "Open-Source Acknowledgements";

    /// <summary>
    /// Creates the Section About configuration consumed by the app-side dialog.
    /// </summary>
    public static AboutDialogViewModel Create(UpdateChannel channel) => new()
    {
        ProductName = ProductName,
        AppIconUri = LogoUri,
        VersionText = AboutCopy.VersionLine(VersionHelper.GetCurrentVersion(), channel),
        BuildDateText = TryGetPublishedText(),
        BetaBadgeText = "BETA",
        BetaDisclaimer = "This is a beta release. Features may change and results should be independently verified.",
        Description = "A structural engineering analysis application for reinforced and prestressed concrete section design to Eurocode 2.",
        CopyrightLine = $"© {DateTime.Now.Year} ZalroNo, Sampletown",
        WebsiteUrl = WebsiteUrl,
        WebsiteDisplayText = WebsiteDisplay,
        SupportEmail = "support@vendor.example",
        OnAcknowledgementsClicked = OpenAcknowledgements,
        OnOpenCrashLogClicked = OpenCrashLogFolder,
    };

    // Opens the folder holding the crash logs so that users need not know where it lives.
    private static void OpenCrashLogFolder()
    {
        // GetService rather than GetRequiredService, so with no crash log service the button does
        // nothing instead of throwing.
        var directory = App.Services.GetService<ICrashLogService>()?.LogDirectory;
        if (directory is null)
        {
            return;
        }

        // Explorer opens the folder passed to it as its argument.
        Process.Start(new ProcessStartInfo("explorer.exe", directory) { UseShellExecute = true });
    }

    /// <summary>
    /// The publish date of the build, if one is known; otherwise nothing.
    /// </summary>
    private static string? TryGetPublishedText() => VersionHelper.GetPublishDate() is { } date ? $"Published {date}" : null;

    /// <summary>
    /// Opens acknowledgements dialog with the Section NOTICE.txt content.
    /// </summary>
    private static void OpenAcknowledgements()
    {
        // Looks next to the application's files, not in the current working directory.
        string noticePath = Path.Combine(System.AppContext.BaseDirectory, "NOTICE.txt");
        // A missing file shows a message in the dialog instead of throwing.
        string content = File.Exists(noticePath)
            ? File.ReadAllText(noticePath)
            : "NOTICE.txt is missing from the application directory.";

        // The main window at the moment of the click becomes the owner, so the modal dialog sits
        // over it.
        var ownerWindow = System.Windows.Application.Current.MainWindow;
        var dialog = new ZalroNo.UI.Dialogs.AcknowledgementsWindow(
            AcknowledgementsTitle,
            LogoUri,
            content) { Owner = ownerWindow };
        // Blocks until the acknowledgements dialog is closed.
        dialog.ShowDialog();
    }
}
