/*
 * Stores the last seen version string in a text file under the local application data folder,
 * swallowing any exception on read or write.
 */
using System.IO;
using ZalroNo.Update;

namespace BeamEC2.WPF.Services;

public class LastSeenVersionProvider : ILastSeenVersionProvider
{
    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ZalroNo",
        "BeamEC2",
        "last-seen-version.txt");

    public string? GetLastSeenVersion()
    {
        // A missing or unreadable file yields null; surrounding whitespace is trimmed.
        try { return File.Exists(FilePath) ? File.ReadAllText(FilePath).Trim() : null; }
        catch { return null; }
    }

    public void SetLastSeenVersion(string version)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, version ?? string.Empty);
        }
        catch { /* best-effort */ }
    }
}
