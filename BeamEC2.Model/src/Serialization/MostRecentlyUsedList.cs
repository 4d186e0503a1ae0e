/*
 * Adds a file path to the Windows shell's recent-documents list by calling shell32 directly.
 */
using System.Runtime.InteropServices;

namespace BeamEC2.Model.Serialization;

public static class MostRecentlyUsedList
{
    [DllImport("shell32.dll", CharSet = CharSet.Ansi)]
    private static extern void SHAddToRecentDocs(ShellAddToRecentDocsFlags flag, string path);

    private enum ShellAddToRecentDocsFlags
    {
        Pidl = 0x00000001,
        Path = 0x00000002
    }

    public static void AddToRecentlyUsedDocs(string path)
    {
        // The Path flag tells the shell that the argument is a file path, not an item ID list;
        // with ANSI marshalling the path is passed as a narrow string.
        SHAddToRecentDocs(ShellAddToRecentDocsFlags.Path, path);
    }
}
