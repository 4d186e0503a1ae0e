namespace ZalroNo.Section.Core.Services.CrashReporting;

/// <summary>
/// One captured crash, as persisted to disk between launches. Carries everything a later session
/// needs to attribute the failure: when it happened, where it was observed, which build produced
/// it, and the exception itself — already path-redacted at capture time so the file on disk never
/// holds the device owner's account name.
///
/// Stored as a versioned JSON file, deleted once it is consumed, written and read only through
/// <see cref="CrashRecordStore"/>.
/// </summary>
public sealed record CrashRecord
{
    /// <summary>Version of this on-disk shape. Records carry their own version forever.</summary>
    public const int CurrentSchemaVersion = 1;

    /// <inheritdoc cref="CurrentSchemaVersion"/>
    public required int SchemaVersion { get; init; }

    /// <summary>
    /// Also names the file on disk and identifies duplicate uploads of the same crash.
    /// </summary>
    public required Guid Id { get; init; }
    /// <summary>
    /// Set when the record is built. Retention is judged against this value, never against file
    /// timestamps.
    /// </summary>
    public required DateTimeOffset CrashedAtUtc { get; init; }
    /// <summary>
    /// Stored as the member name, not its number. Renaming a member makes older files unreadable,
    /// and they are then deleted on read.
    /// </summary>
    public required CrashSource Source { get; init; }

    /// <summary>
    /// <see langword="true"/> when the process was about to die; <see langword="false"/> when the
    /// crash was observed without ending the process.
    /// </summary>
    public required bool IsTerminating { get; init; }

    /// <summary>Runtime type of the exception, e.g. <c>System.ArgumentNullException</c>.</summary>
    public required string ExceptionType { get; init; }

    /// <summary>Full path-redacted message of the exception and every inner exception.</summary>
    public required string Message { get; init; }

    /// <summary>Path-redacted stack traces of the exception and every inner exception.</summary>
    public required string StackTrace { get; init; }

    /// <summary>Build that produced the crash — e.g. <c>Section 2.9.0</c>.</summary>
    public required string AppVersion { get; init; }

    /// <summary>OS name and version, e.g. <c>Microsoft Windows NT 10.0.26100.0</c> or <c>Unix …</c>.</summary>
    public required string OsVersion { get; init; }

    /// <summary>Runtime that ran the process, e.g. <c>.NET 10.0.0</c>.</summary>
    public required string RuntimeVersion { get; init; }

    /// <summary>Session that produced the crash, for correlating with that session's log.</summary>
    public required string SessionId { get; init; }
}
