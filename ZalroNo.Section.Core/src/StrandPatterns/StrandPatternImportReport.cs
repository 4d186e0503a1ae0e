using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Materials.Services.PersistedLibraries;

namespace ZalroNo.Section.Core.StrandPatterns;

/// <summary>What resolving a delivered strand pattern file cost, in the words it is reported in, and which toast shows it.</summary>
public static class StrandPatternImportReport
{
    /// <summary>What to say and how to show it.</summary>
    public static (string Message, ToastType Type) Describe(StrandPatternImport import) => import switch
    {
        StrandPatternImport.Merged merged => Reported(merged),

        StrandPatternImport.Refused refused =>
            (Refused(refused.Reason), ToastType.Warning),

        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(import),
    };

    private static (string Message, ToastType Type) Reported(StrandPatternImport.Merged merged)
    {
        var message = SectionPickerCopy.StrandPatternsImported(merged.Added, merged.Updated);

        // The unreadable sentence is appended only when at least one pattern failed, so a clean
        // import says nothing about it.
        if (merged.CouldNotBeRead > 0)
        {
            message += SectionPickerCopy.SomeStrandPatternsCouldNotBeRead(merged.CouldNotBeRead);
        }

        if (!merged.Landed)
        {
            // This starts with a space because it is appended to the sentences before it.
            message += " The imported patterns could not be saved to your library. They will be gone when ZalroNo restarts.";
        }

        // Clear only when every pattern was read and the file was saved. Any shortfall shows a
        // warning even though patterns were added. An import that adds and updates nothing is
        // still Clear.
        return (message, merged is { CouldNotBeRead: 0, Landed: true } ? ToastType.Success : ToastType.Warning);
    }

    /// <summary>Why the file was not taken, in words that say what to do next.</summary>
    private static string Refused(ZalroNoLibraryRefusal reason) => reason switch
    {
        ZalroNoLibraryRefusal.UnknownKind unknown =>
            SectionPickerCopy.StrandPatternFileIsAnotherLibrary(unknown.StatedKind),

        ZalroNoLibraryRefusal.FileFault { Fault: LibraryFileFault.NewerThanThisBuild } =>
            "This file is from a newer version of ZalroNo. Update ZalroNo to import it.",

        ZalroNoLibraryRefusal.FileFault { Fault: LibraryFileFault.Unreadable } =>
            "This file could not be read. Your library is unchanged.",

        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(reason),
    };
}
