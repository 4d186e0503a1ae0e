/*
 * Runs UpdateService end to end against a local static file server that serves a Velopack feed
 * with one newer release. The static constructor starts Velopack once for the whole class, with a
 * test locator for an installed 1.0.0. The test waits for the staged notes cache, then checks the
 * offered update, its status, the downloaded package and the stored notes. It ends by checking
 * that a declined restart leaves the update staged.
 */
using System.IO.Compression;
using System.Reactive.Linq;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging.Abstractions;
using Velopack;
using Velopack.Locators;
using ZalroNo.Telemetry;
using StaticFileHost;

namespace ZalroNo.Update.Tests;

public class UpdateServiceTests
{
    /// <summary>
    /// Shared by the locator, the package file name and the nuspec id.
    /// </summary>
    private const string AppId = "ZalroNoUpdateTests";

    // The host program starts Velopack once with the install's locator; here the install is
    // version 1.0.0 with its packages in a temp folder.
    private static readonly string PackagesDir;

    static UpdateServiceTests()
    {
        TestMachine.Use();
        PackagesDir = Directory.CreateDirectory(Path.Combine(TestMachine.AppData, "packages")).FullName;
        VelopackApp.Build()
            .SetLocator(new TestVelopackLocator(AppId, "1.0.0", PackagesDir, null))
            .SetAutoApplyOnStartup(false)
            .Run();
    }

    /// <summary>
    /// Answers every restart prompt with no, so the apply call returns Declined.
    /// </summary>
    private sealed class Declines : IRestartConfirmation
    {
        public Task<bool> ConfirmRestartAsync() => Task.FromResult(false);
    }

    [Fact]
    public async Task FindsDownloadsAndStagesTheFeedsNewerReleaseWithItsNotes()
    {
        using var feed = new StaticFileServer();
        var package = Path.Combine(feed.Root, $"{AppId}-1.1.0-full.nupkg");
        using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry($"{AppId}.nuspec").Open()))
        {
            // The package is a zip holding only a nuspec with the id, version 1.1.0 and the win
            // channel.
            writer.Write($"<package><metadata><id>{AppId}</id><version>1.1.0</version><channel>win</channel></metadata></package>");
        }

        var bytes = File.ReadAllBytes(package);
        // The feed entry carries the real SHA1, SHA256 and size of the bytes just written, so the
        // download can be checked against it.
        File.WriteAllText(Path.Combine(feed.Root, "releases.win.json"), $$"""
            { "Assets": [ { "PackageId": "{{AppId}}", "Version": "1.1.0", "Type": "Full", "FileName": "{{Path.GetFileName(package)}}",
              "SHA1": "{{Convert.ToHexString(SHA1.HashData(bytes))}}", "SHA256": "{{Convert.ToHexString(SHA256.HashData(bytes))}}", "Size": {{bytes.Length}} } ] }
            """);
        File.WriteAllText(Path.Combine(feed.Root, "v1.1.0.md"), "---\ntitle: 1.1.0\n---\n# Faster solver");

        var product = "Update" + Guid.NewGuid();
        // The notes service reads from the same feed URL, so the v1.1.0.md placed there serves as
        // the release notes.
        var notes = new ReleaseNotesService(new ReleaseNotesOptions { BlobBaseUrl = feed.Url, ProductName = product }, new LastSeen());
        using var updates = new UpdateService(
            new UpdateOptions { UpdateUrl = feed.Url, DownloadRetryDelays = [] },
            new UpdateChannelSource(), new Declines(), new NullTelemetryService(), NullLogger<UpdateService>.Instance);
        using var staged = new StagedUpdateNotesCache(updates, notes);

        // The service checks as soon as it is built; the staged notes follow the download.
        var cached = await staged.Cached.FirstAsync().Timeout(TimeSpan.FromSeconds(30));

        Assert.Equal("1.1.0", cached);
        var offered = await updates.AvailableUpdate.FirstAsync();
        // The offered size equals the byte count written into the feed entry.
        Assert.Equal(("1.1.0", (long?)bytes.Length, UpdateChannel.Stable), (offered!.Version, offered.Size, offered.Channel));
        Assert.Equal(UpdateStatus.ReadyToInstall, await updates.Status.FirstAsync());
        // The downloaded package lands in the locator's packages folder, byte for byte.
        Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(PackagesDir, Path.GetFileName(package))));
        Assert.Equal("# Faster solver",
            File.ReadAllText(Path.Combine(TestMachine.AppData, "ZalroNo", product, "releases", "v1.1.0.md")).Split("---\n")[^1]);

        // A declined restart keeps the update staged and does not apply it.
        Assert.Equal(RestartOutcome.Declined, await updates.ApplyUpdateAndRestartAsync(UpdateSurface.Banner));
        Assert.Equal(UpdateStatus.ReadyToInstall, await updates.Status.FirstAsync());
    }
}
