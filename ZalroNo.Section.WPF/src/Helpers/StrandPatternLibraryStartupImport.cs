using Microsoft.Extensions.DependencyInjection;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.StrandPatterns;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Imports the strand-pattern library file (.aslib) the application was started with, and says
/// what the import did.
/// </summary>
public static class StrandPatternLibraryStartupImport
{
    /// <summary>Does nothing when no library file was named at startup.</summary>
    public static void RunIfRequested()
    {
        if (App.StartupLibraryImportPath is not { } path)
            return;

        var import = App.Services.GetRequiredService<StrandPatternLibraryService>().Import(path);
        var (message, type) = StrandPatternImportReport.Describe(import);
        App.Services.GetRequiredService<IToastService>().Show(message, type);
    }
}
