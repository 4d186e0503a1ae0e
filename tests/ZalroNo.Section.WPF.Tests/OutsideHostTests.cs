using System.Reactive.Linq;
using StaticFileHost;
using ZalroNo.Section.WPF.Services;
using ZalroNo.Update;

namespace ZalroNo.Section.WPF.Tests;

/// <summary>The outside hosts the program names, pointed by their settings at stand-ins on this machine.</summary>
public class OutsideHostTests
{
    /// <summary>What's new in the running version is read from the host Update:ReleaseNotesUrl names.</summary>
    [Fact]
    public async Task WhatsNewIsReadFromTheReleaseNotesHostTheSettingNames()
    {
        using var host = new StaticFileServer();
        File.WriteAllText(Path.Combine(host.Root, $"v{VersionHelper.GetCurrentVersion()}.md"), "# Faster solver");
        using var app = new SectionApp($"--{SectionReleaseNotes.BaseUrlKey}={host.Url}");

        Assert.Equal("# Faster solver", await app.Get<ReleaseNotesService>().GetCurrentVersionNotesAsync());
    }

    /// <summary>
    /// A hard minimum above the running version, fetched from the host Update:VersionPolicyUrl names, forces an update;
    /// the next launch is stopped at start by it, before any fetch and with the host gone.
    /// </summary>
    [Fact]
    public async Task AVersionBelowTheMinimumIsForcedToUpdateAtTheNextStart()
    {
        SectionApp.DeleteUserFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalroNo", "Section", "version-policy.json"));
        using (var host = new StaticFileServer())
        {
            File.WriteAllText(Path.Combine(host.Root, "version-policy.json"), """{ "minimumVersion": "999.0.0", "enforcementLevel": "HardMinimum" }""");
            using var first = new SectionApp($"--{AppServices.VersionPolicyUrlKey}={host.Url}version-policy.json");
            Assert.True(first.Get<VersionPolicyService>().CurrentEvaluation.IsAllowed);
            await first.Get<VersionPolicyService>().PolicyEvaluation.FirstAsync().Timeout(TimeSpan.FromSeconds(20));
        }

        using var next = new SectionApp($"--{AppServices.VersionPolicyUrlKey}=http://127.0.0.1:9/version-policy.json");
        var atStart = next.Get<VersionPolicyService>().CurrentEvaluation;

        Assert.Equal((false, EnforcementLevel.HardMinimum, "999.0.0"), (atStart.IsAllowed, atStart.EnforcementLevel, atStart.RequiredVersion));
    }
}
