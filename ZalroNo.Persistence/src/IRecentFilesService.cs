namespace ZalroNo.Persistence;

/// <summary>
/// Service for managing recent files list.
/// </summary>
public interface IRecentFilesService
{
    /// <summary>
    /// Event fired when the recent files list changes.
    /// </summary>
    event Action? RecentFilesChanged;

    /// <summary>
    /// Adds a file to the recent files list.
    /// </summary>
    void AddRecentFile(string path);

    /// <summary>
    /// Removes a file from the recent files list.
    /// </summary>
    void RemoveRecentFile(string path);

    /// <summary>
    /// Gets the list of recent files.
    /// </summary>
    IReadOnlyList<RecentFileEntry> GetRecentFiles();

    /// <summary>
    /// Clears all recent files.
    /// </summary>
    void ClearRecentFiles();
}
