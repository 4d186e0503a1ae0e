/*
 * Keeps a newest-first list of opened file paths, capped at ten, in memory and mirrored to a
 * recent.json file in a per-product folder under local application data. The constructor loads the
 * file. Every change rewrites the file in full, and add, remove and clear also raise
 * RecentFilesChanged. Errors while loading or saving are swallowed, so the list in memory may
 * differ from the file. Added paths are also passed to the Windows jump list.
 */
using System.IO;

namespace ZalroNo.Persistence;

/// <summary>
/// Represents a recent file entry.
/// </summary>
public sealed record RecentFileEntry(string FilePath, DateTime LastAccessed);

/// <summary>
/// Service for managing recent files list.
/// </summary>
public class RecentFilesService : IRecentFilesService
{
    /// <summary>
    /// Cap on the number of entries kept. Adding a new entry beyond it drops the oldest ones.
    /// </summary>
    private const int MaxRecentFiles = 10;
    private readonly string _settingsFolder;
    private readonly string _recentFilesPath;
    /// <summary>
    /// Ordered newest first: index 0 is the most recently added path.
    /// </summary>
    private List<RecentFileEntry> _recentFiles = [];

    public event Action? RecentFilesChanged;

    /// <summary>
    /// Creates a new recent files service.
    /// </summary>
    /// <param name="productName">Product name for settings folder (e.g., "BoxBeam")</param>
    public RecentFilesService(string productName)
    {
        _settingsFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ZalroNo",
            productName);
        _recentFilesPath = Path.Combine(_settingsFolder, "recent.json");

        // This runs inside the constructor. Because load errors are caught, a corrupt or
        // unreadable file gives an empty list instead of a failed construction.
        LoadRecentFiles();
    }

    public void AddRecentFile(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        // Full paths let relative and absolute forms of one file match. The comparison ignores
        // case, so C:\A.proj and c:\a.proj count as one entry.
        var normalizedPath = Path.GetFullPath(path);

        // Remove existing entry if present
        _recentFiles.RemoveAll(f => string.Equals(f.FilePath, normalizedPath, StringComparison.OrdinalIgnoreCase));

        // Add to front
        _recentFiles.Insert(0, new RecentFileEntry(normalizedPath, DateTime.Now));

        // Trim to max
        if (_recentFiles.Count > MaxRecentFiles)
        {
            // Example: ten entries plus a new path make eleven, and RemoveRange(10, 1) drops the
            // oldest. Re-adding a path already listed only moves it to the front, so the count
            // stays the same.
            _recentFiles.RemoveRange(MaxRecentFiles, _recentFiles.Count - MaxRecentFiles);
        }

        SaveRecentFiles();
        RecentFilesChanged?.Invoke();

        // Add to Windows JumpList if supported
        try
        {
            // Any exception from the jump list is swallowed, so a failure there does not undo the
            // save or the event above.
            System.Windows.Shell.JumpList.AddToRecentCategory(normalizedPath);
        }
        catch
        {
            // JumpList may not be supported on all platforms
        }
    }

    public void RemoveRecentFile(string path)
    {
        var normalizedPath = Path.GetFullPath(path);
        // The list is saved and the event raised only when something was removed. A path not in
        // the list changes nothing.
        if (_recentFiles.RemoveAll(f => string.Equals(f.FilePath, normalizedPath, StringComparison.OrdinalIgnoreCase)) > 0)
        {
            SaveRecentFiles();
            RecentFilesChanged?.Invoke();
        }
    }

    public IReadOnlyList<RecentFileEntry> GetRecentFiles()
    {
        // Filter out files that no longer exist
        var validFiles = _recentFiles.Where(f => File.Exists(f.FilePath)).ToList();
        // Entries whose files no longer exist are pruned and the list is saved, but
        // RecentFilesChanged is not raised for this.
        if (validFiles.Count != _recentFiles.Count)
        {
            _recentFiles = validFiles;
            SaveRecentFiles();
        }

        // When pruning happened, the returned view wraps the same list the service now holds, so
        // later additions show through it. Otherwise it wraps a separate copy.
        return validFiles.AsReadOnly();
    }

    public void ClearRecentFiles()
    {
        _recentFiles.Clear();
        SaveRecentFiles();
        RecentFilesChanged?.Invoke();
    }

    private void LoadRecentFiles()
    {
        try
        {
            if (File.Exists(_recentFilesPath))
            {
                var json = File.ReadAllText(_recentFilesPath);
                var loaded = System.Text.Json.JsonSerializer.Deserialize<RecentFilesData>(json, JsonOptions);
                if (loaded?.Files != null)
                {
                    // Entries with blank paths are dropped. A file whose Files value is null or
                    // missing leaves the list empty.
                    _recentFiles = loaded.Files.Where(f => !string.IsNullOrWhiteSpace(f.FilePath)).ToList();
                }
            }
        }
        catch
        {
            // Any read or parse error resets the list to empty.
            _recentFiles = [];
        }
    }

    private void SaveRecentFiles()
    {
        try
        {
            // The product folder is created on the first save, never during loading.
            Directory.CreateDirectory(_settingsFolder);

            var data = new RecentFilesData { Files = _recentFiles };
            var json = System.Text.Json.JsonSerializer.Serialize(data, JsonOptions);
            // Any error, including a failed write, is swallowed and leaves the file as it was.
            File.WriteAllText(_recentFilesPath, json);
        }
        catch
        {
            // Silently fail - recent files is not critical
        }
    }

    /// <summary>
    /// There is no naming policy, so the properties are written as Files, FilePath and
    /// LastAccessed. RespectNullableAnnotations makes a null in a non-nullable value a
    /// deserialization error, which LoadRecentFiles turns into an empty list.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        RespectNullableAnnotations = true
    };

    /// <summary>
    /// Wrapper that gives the JSON an object root holding a Files array.
    /// </summary>
    private class RecentFilesData
    {
        public List<RecentFileEntry> Files { get; set; } = [];
    }
}
