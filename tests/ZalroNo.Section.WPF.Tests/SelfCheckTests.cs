using System.Text.Json;
using ZalroNo.Section.Core.SelfCheck;
using ZalroNo.Section.WPF.Services;

namespace ZalroNo.Section.WPF.Tests;

public class SelfCheckTests
{
    private static (int ExitCode, JsonElement Report) SelfCheck(string report, params string[] job)
    {
        // App hands the host the parsed command line before anything else runs.
        var (exitCode, _) = UpdateSelfCheckHost.Run(UpdateSelfCheck.Parse(["ZalroNo.Section.exe", "--update-selfcheck", "--report", report, .. job])!);
        return (exitCode, JsonDocument.Parse(File.ReadAllText(report)).RootElement);
    }

    /// <summary>
    /// The update net's launch saves a new project where it is told and says so in its report; a second
    /// launch opens that project again.
    /// </summary>
    [Fact]
    public void TheSelfCheckSavesAProjectThatAnotherLaunchOpens()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var project = Path.Combine(folder, "saved", "check.asproj");

        var (saved, saveReport) = SelfCheck(Path.Combine(folder, "save.json"), "--save-project", project);
        var (opened, openReport) = SelfCheck(Path.Combine(folder, "open.json"), "--open-project", project);

        Assert.Equal((0, true, "save-project"), (saved, saveReport.GetProperty("ok").GetBoolean(), saveReport.GetProperty("step").GetString()));
        Assert.True(File.Exists(project));
        Assert.Equal((0, true, "open-project"), (opened, openReport.GetProperty("ok").GetBoolean(), openReport.GetProperty("step").GetString()));
    }

    /// <summary>A project that cannot be written is a failed check: exit code 1, and the report says why.</summary>
    [Fact]
    public void AProjectThatCannotBeSavedFailsTheCheck()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var aFile = Path.Combine(folder, "a-file");
        File.WriteAllText(aFile, "");

        var (exitCode, report) = SelfCheck(Path.Combine(folder, "report.json"), "--save-project", Path.Combine(aFile, "check.asproj"));

        Assert.Equal(1, exitCode);
        Assert.False(report.GetProperty("ok").GetBoolean());
        Assert.False(string.IsNullOrEmpty(report.GetProperty("detail").GetString()));
    }
}
