using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using ZalroNo.Persistence;
using ZalroNo.Section.Core.State;
using ZalroNo.Update;

namespace ZalroNo.Section.Core.SelfCheck;

/// <summary>
/// What a launch asked the net to do about updating, read straight off the command line.
/// The absence of <see cref="UpdateSelfCheck.Switch"/> is its own answer — <c>null</c>.
/// </summary>
public abstract record UpdateSelfCheckCommand
{
    /// <summary>
    /// The private constructor closes the hierarchy, so Run and Malformed are the only cases Match
    /// has to cover.
    /// </summary>
    private UpdateSelfCheckCommand()
    {
    }

    public sealed record Run(UpdateSelfCheckRequest Request) : UpdateSelfCheckCommand
    {
        public override TResult Match<TResult>(
            Func<UpdateSelfCheckRequest, TResult> run,
            Func<string, TResult> malformed) => run(Request);
    }

    public sealed record Malformed(string Error) : UpdateSelfCheckCommand
    {
        public override TResult Match<TResult>(
            Func<UpdateSelfCheckRequest, TResult> run,
            Func<string, TResult> malformed) => malformed(Error);
    }

    public abstract TResult Match<TResult>(
        Func<UpdateSelfCheckRequest, TResult> run,
        Func<string, TResult> malformed);
}

/// <summary>
/// The update net's launch protocol. One switch and one report file are the whole of it: the net
/// passes <see cref="Switch"/> with a path of its own choosing, this process runs the asked job, and
/// its answer is written to that path.
///
/// No command line means no switch, so the ordinary launch pays nothing for any of this.
/// </summary>
public static class UpdateSelfCheck
{
    public const string Switch = "--update-selfcheck";

    private const string ReportOption = "--report";
    private const string SaveProjectOption = "--save-project";
    private const string OpenProjectOption = "--open-project";
    private const string UpdateFromOption = "--update-from";

    /// <summary>
    /// Property names go out camelCase and indented. Nullable annotations are honoured, so a null
    /// in a non-nullable member fails serialisation.
    /// </summary>
    private static readonly JsonSerializerOptions ReportJson = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true,
        RespectNullableAnnotations = true,
    };

    /// <summary>
    /// <c>null</c> when the switch is absent, so an ordinary launch carries on to the window; a
    /// <see cref="UpdateSelfCheckCommand.Run"/> to do as asked; and <see cref="UpdateSelfCheckCommand.Malformed"/>
    /// when the report path is missing or two jobs are asked for at once — which is worth a recorded
    /// refusal rather than a silent choice of one.
    /// </summary>
    public static UpdateSelfCheckCommand? Parse(IReadOnlyList<string> args)
    {
        // The switch may appear anywhere in the arguments and in any letter case; the options
        // below are matched the same way.
        if (!args.Any(a => string.Equals(a, Switch, StringComparison.OrdinalIgnoreCase)))
        {
            return null;
        }

        var reportPath = Value(args, ReportOption);
        if (string.IsNullOrWhiteSpace(reportPath))
        {
            return new UpdateSelfCheckCommand.Malformed($"{Switch} needs {ReportOption} <path>.");
        }

        var jobs = new List<UpdateSelfCheckJob>();
        jobs.AddRange(Job(args, SaveProjectOption, path => new UpdateSelfCheckJob.SaveProject(path)));
        jobs.AddRange(Job(args, OpenProjectOption, path => new UpdateSelfCheckJob.OpenProject(path)));
        jobs.AddRange(Job(args, UpdateFromOption, url => new UpdateSelfCheckJob.ApplyUpdateFrom(url)));

        var asked = jobs.ToArray();
        // A job option repeated counts once, since Value takes only its first occurrence; it takes
        // two different job options to be refused here.
        if (asked.Length > 1)
        {
            return new UpdateSelfCheckCommand.Malformed(
                $"{Switch} was given {asked.Length} jobs at once; the net drives one per launch.");
        }

        // No job option at all means the run only reports the version.
        var job = asked.SingleOrDefault() ?? new UpdateSelfCheckJob.ReportVersion();
        return new UpdateSelfCheckCommand.Run(new UpdateSelfCheckRequest(reportPath, job));
    }

    /// <summary>
    /// Runs the job and returns the process's exit code. Every path out of here records the answer by
    /// calling <paramref name="publishReport"/>, so a job that can name its own failure always gets it
    /// said; an unexpected throw is caught at the bottom and said as a plain line rather than dropped.
    ///
    /// The running update service is supplied rather than reached for.
    /// </summary>
    public static async Task<int> RunAsync(
        UpdateSelfCheckRequest request,
        string version,
        Func<string, IUpdateService> updateServiceFor,
        Action<UpdateSelfCheckReport> publishReport)
    {
        // Read before the try so the catch can still name which step failed.
        var step = request.Job.Step;

        try
        {
            return await request.Job.Match(
                () =>
                {
                    publishReport(new UpdateSelfCheckReport(true, step, version, null, null, null));
                    return Task.FromResult(0);
                },
                path =>
                {
                    SaveProject(path);
                    publishReport(new UpdateSelfCheckReport(true, step, version, null, null, null));
                    return Task.FromResult(0);
                },
                path =>
                {
                    // A null detail means the project opened; any text is the refusal and becomes
                    // exit code 1.
                    var detail = OpenProject(path);
                    if (detail is null)
                    {
                        publishReport(new UpdateSelfCheckReport(true, step, version, null, null, null));
                        return Task.FromResult(0);
                    }

                    publishReport(new UpdateSelfCheckReport(false, step, version, null, detail, null));
                    return Task.FromResult(1);
                },
                feedUrl => UpdateAsync(feedUrl, version, updateServiceFor, publishReport)).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            publishReport(new UpdateSelfCheckReport(false, step, version, null, ex.Message, null));
            return 1;
        }
    }

    public static void WriteReport(string path, UpdateSelfCheckReport report)
    {
        // A bare file name has an empty directory part, so there is nothing to create; otherwise
        // missing parent folders are made first.
        var directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        File.WriteAllText(path, JsonSerializer.Serialize(report, ReportJson));
    }

    /// <summary>
    /// The whole lifecycle, and the one the window never draws: ask the feed, wait for the answer, then
    /// take the offered update down and stage it to run on exit.
    /// </summary>
    private static async Task<int> UpdateAsync(
        string feedUrl,
        string version,
        Func<string, IUpdateService> updateServiceFor,
        Action<UpdateSelfCheckReport> publishReport)
    {
        using (var updateService = updateServiceFor(feedUrl))
        {
            AppUpdateInfo? offered = null;
            UpdateStatus status = UpdateStatus.Idle;
            string? failure = null;

            // Subscribed before the check starts so nothing emitted during it is missed. A later
            // null does not erase an offer already seen.
            using var offers = updateService.AvailableUpdate.Subscribe(
                update => offered = update ?? offered);
            using var statuses = updateService.Status.Subscribe(s => status = s);
            using var failures = updateService.UpdateFailureNotification.Subscribe(message => failure = message);

            var checking = updateService.CheckForUpdatesAsync();

            if (!updateService.IsInstalled)
            {
                publishReport(new UpdateSelfCheckReport(
                    false, "check", version, null,
                    "this build was not installed by the updater, so it can never update itself.", null));
                return 1;
            }

            var checked_ = await checking.ConfigureAwait(false);

            // A failure message from the service is preferred over the generic line.
            if (!checked_)
            {
                publishReport(new UpdateSelfCheckReport(
                    false, "check", version, offered?.Version,
                    failure ?? $"the feed at {feedUrl} offered no update to a build reporting {version}.", null));
                return 1;
            }

            // Only the last status seen counts: anything other than Downloaded means the download
            // did not finish, even if an offer was made.
            if (status != UpdateStatus.ReadyToInstall)
            {
                publishReport(new UpdateSelfCheckReport(
                    false, "download", version, offered?.Version,
                    failure ?? $"{offered?.Version} was offered but the download stopped at {status}.", null));
                return 1;
            }

            // Settled here, not after the install: the process has not exited when this is the last
            // word the report gets, and anything the restart is about to shut down would otherwise say
            // the download had not.
            publishReport(new UpdateSelfCheckReport(true, "apply", version, offered?.Version, null, null));

            var outcome = await updateService
                .ApplyUpdateAndRestartAsync(UpdateSurface.Unattended)
                .ConfigureAwait(false);

            // Anything but Restarted returns here, still running, after the answer has been recorded.
            var decline = outcome switch
            {
                RestartOutcome.Restarting => null,
                RestartOutcome.Declined => "a headless run has no unsaved work to decline over.",
                RestartOutcome.NothingStaged => "the download left nothing installable.",
                RestartOutcome.Failed => "the updater refused the staged update.",
                _ => throw new SwitchExpressionException(outcome),
            };

            // Restarted exits 0 without a further report; the success report above is the final
            // one.
            if (decline is null)
            {
                return 0;
            }

            var detail = $"the apply returned {outcome}: {decline}";
            publishReport(new UpdateSelfCheckReport(
                false, "apply", version, offered?.Version, failure is null ? detail : detail + " " + failure, null));
            return 1;
        }
    }

    private static void SaveProject(string path)
    {
        var state = ApplicationState.CreateDefault();
        var document = new ProjectFile { State = state };
        var directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        File.WriteAllText(path, JsonMigrator.Serialize(document, ProjectFileJson.Options));
    }

    private static string? OpenProject(string path)
    {
        // A missing or unreadable file throws here and is reported by the catch in RunAsync.
        var text = File.ReadAllText(path);
        var opened = ProjectFileReader.Open(text, DesignCodeState.Empty, ConcreteRateSeed.SwedishDefault);
        return opened.Match(
            (_, _) => null,
            refusal => $"{refusal.Message} {refusal.Detail}");
    }

    private static IEnumerable<UpdateSelfCheckJob> Job(
        IReadOnlyList<string> args, string option, Func<string, UpdateSelfCheckJob> make)
    {
        var value = Value(args, option);
        if (value is not null)
        {
            yield return make(value);
        }
    }

    private static string? Value(IReadOnlyList<string> args, string option)
    {
        // Stops one short of the end, because an option needs a following value. An option given
        // as the last argument counts as absent, so "--update-from" with no URL falls back to the
        // version report. The first occurrence wins.
        for (int i = 0; i < args.Count - 1; i++)
        {
            if (string.Equals(args[i], option, StringComparison.OrdinalIgnoreCase))
            {
                return args[i + 1];
            }
        }

        return null;
    }
}
