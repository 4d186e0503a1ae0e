namespace ZalroNo.Telemetry;

/// <summary>
/// Centralized event name constants. Prevents typos and makes refactoring
/// safer than magic strings scattered across the codebase.
/// </summary>
public static class TelemetryEvents
{
    // --- Session lifecycle ---
    public const string SessionStarted = "Session.Started";
    /// <summary>
    /// This name must match the literal the service sends, since the service uses strings rather
    /// than these constants.
    /// </summary>
    public const string SessionEnded = "Session.Ended";
    /// <summary>
    /// Heartbeat is sent as a metric, not an event, so it is queried as a metric name.
    /// </summary>
    public const string Heartbeat = "Heartbeat";

    // --- User interaction ---
    public const string Command = "Command.Executed";
    /// <summary>
    /// Page views go through the client's own page-view call, so this name is not the one that
    /// appears on them.
    /// </summary>
    public const string PageView = "Page.View";
    public const string Exception = "Exception";

    // --- Domain actions ---
    public const string ProjectNew = "Project.New";
    public const string ProjectOpened = "Project.Opened";
    public const string ProjectSaved = "Project.Saved";
    public const string AnalysisCompleted = "Analysis.Completed";
    public const string ReportCreated = "Report.Created";
    public const string NationalAnnexChanged = "Material.NationalAnnexChanged";
}
