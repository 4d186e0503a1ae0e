using ZalroNo.Telemetry;

namespace ZalroNo.Section.Core.Services.CrashReporting;

/// <summary>
/// Uploads crash records the next session found waiting.
///
/// <para>
/// Uploads run through the SAME <see cref="ITelemetryService"/> as every other event, not a
/// parallel client, so a crash has exactly the same eligibility as any other telemetry.
/// </para>
///
/// <para>
/// At-least-once with <see cref="CrashRecordStore.Delete"/> as the last step, so the worst race —
/// a crash between "uploaded" and "deleted" — produces a duplicate report carrying the same
/// <see cref="CrashRecord.Id"/>, never a lost one.
/// </para>
/// </summary>
public sealed class CrashReportUploader
{
    private readonly CrashRecordStore _store;
    private readonly ITelemetryService _telemetry;

    public CrashReportUploader(CrashRecordStore store, ITelemetryService telemetry)
    {
        _store = store;
        _telemetry = telemetry;
    }

    /// <summary>
    /// Uploads every pending record and deletes the ones successfully handed off. Returns how
    /// many were uploaded.
    ///
    /// Never throws: this runs on the startup path of a process that has already proven it can
    /// fail, and an upload failure must degrade to "the next session retries", never to "the
    /// app doesn't start".
    /// </summary>
    public int UploadPending()
    {
        var uploaded = 0;

        try
        {
            var pending = _store.DrainCandidates();
            if (pending.Count == 0)
                return 0;

            // A record that fails to report stays on disk and is offered again on each launch
            // until MaxRecordAge drops it.
            foreach (var (path, record) in pending)
            {
                if (!TryReport(record))
                    continue;

                // Deleted only after TryReport returned true. If the process dies in between, the
                // record is reported again with the same Id.
                _store.Delete(path);
                uploaded++;
            }

            // Flush once for the whole batch.
            if (uploaded > 0)
            {
                // One summary event per batch carries the count. Nothing is sent when no record
                // was handed off.
                _telemetry.TrackEvent("Stability.CrashReportUploaded",
                    new Dictionary<string, string> { ["Count"] = uploaded.ToString() });
                _telemetry.Flush();
            }
        }
        catch
        {
            // Deliberately swallowed. Records left undeleted retry on the next launch, which is
            // the correct behaviour for a transient upload failure.
        }

        return uploaded;
    }

    /// <summary>
    /// Hands one record to telemetry. Returns <see langword="false"/> when it could not be
    /// handed off, leaving the record in place for the next launch.
    /// </summary>
    private bool TryReport(CrashRecord record)
    {
        try
        {
            _telemetry.TrackException(new ReportedCrashException(record), new Dictionary<string, string>
            {
                ["Kind"] = record.Source == CrashSource.UnobservedTask ? "UnobservedTaskException" : "Crash",
                ["Source"] = record.Source.ToString(),
                ["IsTerminating"] = record.IsTerminating.ToString(),
                ["ExceptionType"] = record.ExceptionType,
                ["CrashedAtUtc"] = record.CrashedAtUtc.UtcDateTime.ToString("O"),
                ["CrashAppVersion"] = record.AppVersion,
                ["CrashOsVersion"] = record.OsVersion,
                ["CrashRuntimeVersion"] = record.RuntimeVersion,
                ["CrashSessionId"] = record.SessionId,

                // Distinguishes this copy of the event from one reported the instant it happened.
                ["ReportedOnLaterLaunch"] = "True",
            });
            return true;
        }
        catch
        {
            return false;
        }
    }
}

/// <summary>
/// A crash a later launch is reporting. Carries the original exception's type name, its redacted
/// message and its redacted stack trace, so every line reported is something the original
/// exception said.
/// </summary>
public sealed class ReportedCrashException : Exception
{
    private readonly string _stackTrace;

    /// <summary>
    /// Only this assembly builds one, always from a stored record.
    /// </summary>
    internal ReportedCrashException(CrashRecord record)
        : base(record.ExceptionType + ": " + record.Message)
    {
        _stackTrace = record.StackTrace;
    }

    // This exception is never thrown, so the stack trace is the recorded one.
    public override string StackTrace => _stackTrace;
}
