namespace ZalroNo.Persistence.Tests;

// AddRecentFile also calls the WPF JumpList, whose assembly is not on Linux, so these tests start
// from a list file as the program keeps it and exercise reading, pruning and removal.
public class RecentFilesServiceTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("recent-tests").FullName;

    public RecentFilesServiceTests()
    {
        // LocalApplicationData follows XDG_DATA_HOME on Linux, so the list is kept in the temp folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_dir, "appdata"));
    }

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void ListKeepsItsOrderDropsMissingFilesAndSavesRemovals()
    {
        var (a, gone, b) = (Path.Combine(_dir, "a.json"), Path.Combine(_dir, "gone.json"), Path.Combine(_dir, "b.json"));
        File.WriteAllText(a, "{}");
        File.WriteAllText(b, "{}");
        var listFile = Path.Combine(_dir, "appdata", "ZalroNo", "Tests", "recent.json");
        Directory.CreateDirectory(Path.GetDirectoryName(listFile)!);
        File.WriteAllText(listFile, $$"""
            { "Files": [
              { "FilePath": "{{a}}", "LastAccessed": "2025-03-03T10:00:00" },
              { "FilePath": "{{gone}}", "LastAccessed": "2025-03-02T10:00:00" },
              { "FilePath": "{{b}}", "LastAccessed": "2025-03-01T10:00:00" } ] }
            """);

        var service = new RecentFilesService("Tests");
        var changes = 0;
        service.RecentFilesChanged += () => changes++;

        // gone.json does not exist, so it is dropped; a stays ahead of b.
        Assert.Equal([a, b], service.GetRecentFiles().Select(e => e.FilePath));

        service.RemoveRecentFile(a);
        service.RemoveRecentFile(a);

        // Only the first removal changed the list.
        Assert.Equal(1, changes);
        Assert.Equal([b], new RecentFilesService("Tests").GetRecentFiles().Select(e => e.FilePath));
    }
}
