namespace ZalroNo.Section.Core.Services.CrashReporting;

/// <summary>
/// A persisted crash record together with the file it was read from, so the caller can delete the
/// file once it has been acted on without re-deriving the name from the record's Id.
/// </summary>
public sealed record PendingCrashRecord(string Path, CrashRecord Record);
