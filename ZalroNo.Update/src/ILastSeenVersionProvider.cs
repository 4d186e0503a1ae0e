namespace ZalroNo.Update;

/// <summary>
/// Keeps the version whose release notes the user has last seen.
/// </summary>
public interface ILastSeenVersionProvider
{
    /// <summary>
    /// The last seen version, or null when none was recorded.
    /// </summary>
    string? GetLastSeenVersion();

    /// <summary>
    /// Records <paramref name="version"/> as seen.
    /// </summary>
    void SetLastSeenVersion(string version);
}
