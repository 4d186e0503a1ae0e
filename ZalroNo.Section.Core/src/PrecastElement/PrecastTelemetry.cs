using System.Globalization;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.Services.Telemetry;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The analytics event payloads for the precast member.
/// </summary>
public static class PrecastTelemetry
{
    /// <summary>
    /// Invariant culture, so counts read the same whatever the machine's locale.
    /// </summary>
    private static string Count(int count) => count.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Math.Round rounds a midpoint to even before the cast: 2.5 ms gives 2 and 3.5 ms gives 4.
    /// </summary>
    private static string Milliseconds(TimeSpan duration) =>
        ((long)Math.Round(duration.TotalMilliseconds)).ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// There is no default arm, so a cause outside these six throws SwitchExpressionException.
    /// </summary>
    private static string ReasonOf(NotRunCause cause) => cause switch
    {
        NotRunCause.ProfileRefused => "ProfileRefused",
        NotRunCause.InputNotStated => "InputNotStated",
        NotRunCause.InputInvalid => "InputInvalid",
        NotRunCause.ProfileFailed => "ProfileFailed",
        NotRunCause.StepRefused => "StepRefused",
        NotRunCause.MemberRefused => "MemberRefused",
    };

    /// <summary>
    /// The element window has opened on the project: its membership counted.
    /// </summary>
    public static Dictionary<string, string> WindowOpened(PrecastProject project) => new()
    {
        ["MemberCount"] = Count(project.Members.Count),
    };

    /// <summary>
    /// A member run that has landed on screen: its timings, its queue and its outcome.
    /// </summary>
    public static Dictionary<string, string> Landed(MemberLanding landed, TimeSpan onScreen)
    {
        var attrs = new Dictionary<string, string>
        {
            ["DurationMs"] = Milliseconds(landed.Engine),
            ["QueueMs"] = Milliseconds(landed.QueueWait),
            ["UiMs"] = Milliseconds(onScreen),
            ["WaitMs"] = Milliseconds(landed.QueueWait + landed.Engine + onScreen),
            ["MembersQueued"] = Count(landed.Queued),
            ["HasTopping"] = landed.HasTopping ? "True" : "False",
        };

        switch (landed.State)
        {
            case MemberRunState.Ran ran:
                attrs["StationCount"] = Count(ran.StationCount);
                // A single failed station marks the run StationFailed. StationCount is still
                // recorded.
                attrs["Outcome"] = ran.FailedStationCount == 0 ? "Completed" : "StationFailed";
                break;
            case MemberRunState.NotRun notRun:
                attrs["Outcome"] = "NotRun";
                attrs["Reason"] = ReasonOf(notRun.Cause);
                break;
            case MemberRunState.Faulted:
                attrs["Outcome"] = "Faulted";
                // A null Failure becomes an empty Reason, so every value stays a non-null string.
                attrs["Reason"] = landed.Failure ?? string.Empty;
                break;
            // A run still in flight or cancelled is not a landing and is refused. Cancelled and
            // CancelledInQueue build the payloads for cancellation.
            case MemberRunState.Running or MemberRunState.Cancelled:
                throw new ArgumentException("A run that landed is neither running nor cancelled.", nameof(landed));
        }

        return attrs;
    }

    /// <summary>
    /// The user's escape from a job in flight: the wall time they waited, on its own account,
    /// distinct from the engine's.
    /// </summary>
    public static Dictionary<string, string> Cancelled(
        TimeSpan duration, TimeSpan queueWait, int queued, bool byEngineer) => new()
    {
        ["DurationMs"] = Milliseconds(duration),
        ["QueueMs"] = Milliseconds(queueWait),
        ["MembersQueued"] = Count(queued),
        ["Outcome"] = "Cancelled",
        ["CancelledIn"] = "Engine",
        ["CancelledBy"] = byEngineer ? "Engineer" : "NextEdit",
    };

    /// <summary>
    /// A job cancelled in the queue never ran: DurationMs is zero where the engine never began.
    /// </summary>
    public static Dictionary<string, string> CancelledInQueue(
        TimeSpan queueWait, int queued, bool byEngineer) => new()
    {
        ["DurationMs"] = Milliseconds(TimeSpan.Zero),
        ["QueueMs"] = Milliseconds(queueWait),
        ["MembersQueued"] = Count(queued),
        ["Outcome"] = "Cancelled",
        ["CancelledIn"] = "Queue",
        ["CancelledBy"] = byEngineer ? "Engineer" : "NextEdit",
    };

    /// <summary>The project saved to a file, with its membership counted.</summary>
    public static Dictionary<string, string> Saved(string path, PrecastProject project)
    {
        // Starts from the shared project-file payload at the current schema version, then adds the
        // member count on top.
        var attrs = ProjectFileTelemetry.Saved(path, PrecastProjectFile.CurrentSchemaVersion, null);
        attrs["MemberCount"] = Count(project.Members.Count);
        return attrs;
    }

    /// <summary>The machine the work ran on.</summary>
    public static Dictionary<string, string> Machine() => new()
    {
        ["LogicalCores"] = Count(Environment.ProcessorCount),
        ["MemoryMb"] = (GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024L * 1024L))
            .ToString(CultureInfo.InvariantCulture),
        ["OsVersion"] = Environment.OSVersion.Version.ToString(),
    };
}
