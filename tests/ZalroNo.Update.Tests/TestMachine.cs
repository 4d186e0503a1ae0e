namespace ZalroNo.Update.Tests;

/// <summary>
/// Per-user folders (caches, packages) of the whole test run, under one temp folder.
/// </summary>
public static class TestMachine
{
    public static readonly string AppData = Directory.CreateTempSubdirectory("update-appdata").FullName;

    /// <summary>
    /// LocalApplicationData follows XDG_DATA_HOME on Linux.
    /// </summary>
    public static void Use() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", AppData);
}

/// <summary>
/// The host program's last-seen version, kept in memory.
/// </summary>
public sealed class LastSeen : ILastSeenVersionProvider
{
    public string? Version;
    public string? GetLastSeenVersion() => Version;
    public void SetLastSeenVersion(string version) => Version = version;
}
