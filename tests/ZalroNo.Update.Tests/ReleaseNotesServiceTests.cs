/*
 * Checks ReleaseNotesService against a local static file server. The first test reads the release
 * index and Markdown notes online, then reads them again from the stored copy once the host is
 * gone. The second test checks the last-seen version record that decides when notes count as
 * unseen.
 */
using StaticFileHost;

namespace ZalroNo.Update.Tests;

public class ReleaseNotesServiceTests
{
    public ReleaseNotesServiceTests() => TestMachine.Use();

    [Fact]
    public async Task ReadsTheIndexAndNotesFromTheHostThenFromTheCacheOffline()
    {
        // A fresh product name for each run gives the stored copy its own place, so nothing from
        // an earlier run can answer the offline reads.
        var options = new ReleaseNotesOptions { BlobBaseUrl = "", ProductName = "Notes" + Guid.NewGuid() };
        using (var host = new StaticFileServer())
        {
            File.WriteAllText(Path.Combine(host.Root, "releases.json"), """{ "releases": [ { "version": "1.1.0", "date": "2025-05-01", "title": "Solver" } ] }""");
            // The front matter here ends with \r\n followed by \n, mixing line endings before the
            // body.
            File.WriteAllText(Path.Combine(host.Root, "v1.1.0.md"), "---\ntitle: Solver\n---\r\n\n# Faster solver");
            var online = new ReleaseNotesService(options with { BlobBaseUrl = host.Url + "/" }, new LastSeen());

            var index = await online.GetReleaseIndexAsync();
            Assert.Equal(("1.1.0", "Solver"), (index!.Releases.Single().Version, index.Releases.Single().Title));
            // The front matter and the line breaks after it are dropped.
            Assert.Equal("# Faster solver", await online.GetReleaseNotesMarkdownAsync("1.1.0"));
            // A version with no notes file on the host gives null rather than an error.
            Assert.Null(await online.GetReleaseNotesMarkdownAsync("9.9.9"));
        }

        // The host is disposed by now and this address is not the host's, so both reads can only
        // succeed from the copy the online service stored.
        var offline = new ReleaseNotesService(options with { BlobBaseUrl = "http://127.0.0.1:9" }, new LastSeen());
        Assert.Equal("1.1.0", (await offline.GetReleaseIndexAsync())!.Releases.Single().Version);
        Assert.Equal("# Faster solver", await offline.GetReleaseNotesMarkdownAsync("1.1.0"));
    }

    [Fact]
    public void NotesAreUnseenOnlyAfterTheVersionChanged()
    {
        var lastSeen = new LastSeen();
        var notes = new ReleaseNotesService(new ReleaseNotesOptions { BlobBaseUrl = "http://127.0.0.1:9", ProductName = "Seen" }, lastSeen);

        // A first run records the running version and shows nothing.
        Assert.False(notes.HasUnseenReleaseNotes());
        Assert.Equal(VersionHelper.GetCurrentVersion(), lastSeen.Version);

        // Recording an older version makes it differ from the running one, which counts as unseen;
        // marking as seen records the running version again.
        lastSeen.Version = "0.0.1-older";
        Assert.True(notes.HasUnseenReleaseNotes());
        notes.MarkCurrentVersionAsSeen();
        Assert.False(notes.HasUnseenReleaseNotes());
    }
}
