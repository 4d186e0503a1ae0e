using System.IO;
using System.Text;

namespace BeamEC2.WPF.Services;

/// <summary>
/// Lists the documents the Windows shell keeps in the user's Recent folder, where every opened
/// project leaves a shortcut named after it (see MostRecentlyUsedList).
/// </summary>
public static class MostRecentUsedFileService
{
    private const int MaximumCount = 10;

    /// <summary>
    /// Full paths of the recent documents matching <paramref name="searchPattern"/>, newest first.
    /// </summary>
    public static List<string> GetMostRecentDocs(string searchPattern)
    {
        var recentFolder = Environment.GetFolderPath(Environment.SpecialFolder.Recent);
        if (string.IsNullOrEmpty(recentFolder) || !Directory.Exists(recentFolder))
            return [];

        return new DirectoryInfo(recentFolder)
            .EnumerateFiles(searchPattern + ".lnk")
            .OrderByDescending(shortcut => shortcut.LastWriteTimeUtc)
            .Select(shortcut => ReadShortcutTarget(shortcut.FullName))
            .OfType<string>()
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Take(MaximumCount)
            .ToList();
    }

    /// <summary>
    /// The local path a shell link points to, read from its LinkInfo block; null when the link
    /// holds none or cannot be read.
    /// </summary>
    private static string? ReadShortcutTarget(string shortcutPath)
    {
        try
        {
            var bytes = File.ReadAllBytes(shortcutPath);
            const int headerSize = 0x4C;
            var linkFlags = BitConverter.ToUInt32(bytes, 0x14);
            var offset = headerSize;

            // HasLinkTargetIDList: the ID list comes first and is skipped by its size.
            if ((linkFlags & 0x1) != 0)
                offset += 2 + BitConverter.ToUInt16(bytes, offset);

            // HasLinkInfo: without it the link has no local path.
            if ((linkFlags & 0x2) == 0)
                return null;

            var linkInfoHeaderSize = BitConverter.ToInt32(bytes, offset + 4);
            var linkInfoFlags = BitConverter.ToUInt32(bytes, offset + 8);
            // VolumeIDAndLocalBasePath
            if ((linkInfoFlags & 0x1) == 0)
                return null;

            string basePath;
            string suffix;
            if (linkInfoHeaderSize >= 0x24)
            {
                basePath = ReadUnicodeString(bytes, offset + BitConverter.ToInt32(bytes, offset + 0x1C));
                suffix = ReadUnicodeString(bytes, offset + BitConverter.ToInt32(bytes, offset + 0x20));
            }
            else
            {
                basePath = ReadAnsiString(bytes, offset + BitConverter.ToInt32(bytes, offset + 0x10));
                suffix = ReadAnsiString(bytes, offset + BitConverter.ToInt32(bytes, offset + 0x18));
            }

            var target = basePath + suffix;
            return target.Length > 0 ? target : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static string ReadAnsiString(byte[] bytes, int start)
    {
        var end = Array.IndexOf(bytes, (byte)0, start);
        return Encoding.Default.GetString(bytes, start, end - start);
    }

    private static string ReadUnicodeString(byte[] bytes, int start)
    {
        var end = start;
        while (bytes[end] != 0 || bytes[end + 1] != 0)
            end += 2;
        return Encoding.Unicode.GetString(bytes, start, end - start);
    }
}
