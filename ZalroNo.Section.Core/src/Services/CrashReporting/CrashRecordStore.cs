using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.Services.CrashReporting;

/// <summary>
/// Persists captured crashes as one small JSON file apiece under <c>CrashReports</c>, so that the
/// NEXT session uploads them.
///
/// The writer (<see cref="TryWrite"/>) runs inside the faulting process. The reader / deleter
/// (<see cref="DrainCandidates"/>, <see cref="Delete"/>) runs at a later startup.
///
/// Paths, not names, leave a crash record: every message and stack trace is passed through
/// <see cref="CrashPathRedactor"/> before write, so a device owner's account name never lands in
/// the file. <see cref="DefaultDirectory"/> itself is the ONE place a username survives — locally,
/// on the device that owns it — because the store is per-device by design.
/// </summary>
public sealed class CrashRecordStore
{
    /// <summary>
    /// Shared by write and read, so both sides agree on the enum-as-name form. Null in a
    /// non-nullable property, or a missing required one, fails deserialization and the file is
    /// discarded.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
        RespectNullableAnnotations = true
    };

    /// <summary>
    /// How many records a single launch will return. Both capture handlers can fire in one storm,
    /// and a directory of thousands of files would turn every subsequent launch's
    /// <see cref="DrainCandidates"/> into a stall; anything past the cap is deleted.
    /// </summary>
    public const int MaxPendingRecords = 20;

    /// <summary>
    /// Records older than this, by their own timestamp, are dropped without being shown or
    /// uploaded — a crash from a release or two ago is no longer actionable.
    /// By the embedded timestamp, not file <c>CreationTime</c>: a file restored by a backup
    /// restore keeps neither date, so only the embedded timestamp is trustworthy.
    /// </summary>
    public static readonly TimeSpan MaxRecordAge = TimeSpan.FromDays(30);

    /// <summary>
    /// Only files with this suffix are ever read or deleted. Anything else in the directory is left
    /// alone.
    /// </summary>
    private const string FileExtension = ".crash.json";

    private readonly string _directory;

    /// <summary>
    /// <c>%LocalAppData%\ZalroNo\Section\CrashReports</c> — per-device and per-profile, NOT
    /// roaming: a crash log on a roaming profile would follow the user onto a machine whose build,
    /// OS and plugins it has nothing to do with.
    /// </summary>
    public static string DefaultDirectory => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ZalroNo", "Section", "CrashReports");

    /// <summary>Directory this store reads and writes.</summary>
    public string Directory => _directory;

    /// <summary>
    /// The directory is neither created nor checked here. TryWrite creates it on first write.
    /// </summary>
    public CrashRecordStore(string directory)
    {
        _directory = directory;
    }

    /// <summary>
    /// Builds a record from a captured exception, path-redacting the message and every stack trace
    /// so the record is safe to persist and to report.
    /// </summary>
    public static CrashRecord Capture(Exception exception, CrashSource source, bool isTerminating, string appVersion, string sessionId)
        => new()
        {
            SchemaVersion = CrashRecord.CurrentSchemaVersion,
            Id = Guid.NewGuid(),
            CrashedAtUtc = DateTimeOffset.UtcNow,
            Source = source,
            IsTerminating = isTerminating,
            ExceptionType = exception.GetType().FullName ?? exception.GetType().Name,
            Message = CrashPathRedactor.Redact(FlattenMessages(exception)),
            StackTrace = CrashPathRedactor.Redact(FlattenStackTraces(exception)),
            AppVersion = appVersion,
            OsVersion = Environment.OSVersion.ToString(),
            RuntimeVersion = RuntimeInformation.FrameworkDescription,
            SessionId = sessionId,
        };

    /// <summary>
    /// Writes one crash record. Runs inside a process that is about to die, so it never throws —
    /// a failure to PERSIST the news must not add a second crash on top of the one being reported.
    ///
    /// Creates the directory on first use; <see cref="File.WriteAllText(string, string)"/>
    /// replaces rather than appends.
    /// </summary>
    public bool TryWrite(CrashRecord record)
    {
        try
        {
            System.IO.Directory.CreateDirectory(_directory);
            // Guid format "N" gives 32 hex digits with no hyphens, so each crash gets its own file
            // and a write only replaces on a Guid collision.
            var path = Path.Combine(_directory, record.Id.ToString("N") + FileExtension);
            File.WriteAllText(path, JsonSerializer.Serialize(record, SerializerOptions));
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Reads every candidate record, newest first, and drops the ones that fall outside the
    /// retention window. Deliberately does NOT delete what it returns: the caller deletes a record
    /// only once it has acted on it.
    ///
    /// An undeserializable or schema-unknown file is deleted on sight: re-reading the same
    /// unparseable file every startup would never heal it.
    ///
    /// Retention age is measured against the record's embedded <see cref="CrashRecord.CrashedAtUtc"/>,
    /// never the file timestamps. At most <see cref="MaxPendingRecords"/> records are returned, and
    /// anything past that bound gets deleted rather than retained for the next launch.
    /// </summary>
    public IReadOnlyList<PendingCrashRecord> DrainCandidates()
    {
        try
        {
            if (!System.IO.Directory.Exists(_directory))
                return [];

            // Computed once, so every file is judged against the same instant. With 30 days, a
            // record stamped 31 days before this launch is dropped.
            var cutoff = DateTimeOffset.UtcNow - MaxRecordAge;
            var records = new List<PendingCrashRecord>();

            foreach (var path in System.IO.Directory.EnumerateFiles(_directory, "*" + FileExtension))
            {
                var record = TryRead(path);
                // A record written under any other schema version, newer ones included, is deleted
                // rather than kept.
                if (record is null || record.SchemaVersion != CrashRecord.CurrentSchemaVersion)
                {
                    Delete(path);
                    continue;
                }

                // A timestamp in the future, as with a skewed clock, is never older than the
                // cutoff and is kept.
                if (record.CrashedAtUtc < cutoff)
                {
                    Delete(path);
                    continue;
                }

                records.Add(new PendingCrashRecord(path, record));
            }

            // Newest first, so the cap below keeps the most recent records.
            records.Sort(static (a, b) => b.Record.CrashedAtUtc.CompareTo(a.Record.CrashedAtUtc));

            // Past the cap, shed the oldest now rather than leaving them for the next launch: the
            // newest records are the ones most likely to still be actionable.
            for (var i = MaxPendingRecords; i < records.Count; i++)
                Delete(records[i].Path);

            // At most MaxPendingRecords entries are returned, e.g. 25 valid files yield the newest
            // 20 and the other 5 are deleted.
            return records.Count > MaxPendingRecords ? records.Take(MaxPendingRecords).ToList() : records;
        }
        catch
        {
            return [];
        }
    }

    /// <summary>
    /// Removes a record the caller has finished with. Never throws.
    /// </summary>
    public void Delete(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch
        {
            // Best effort: a file that cannot be removed is left behind for the next launch and
            // is dropped there once it is older than MaxRecordAge.
        }
    }

    private static CrashRecord? TryRead(string path)
    {
        try
        {
            return JsonSerializer.Deserialize<CrashRecord>(File.ReadAllText(path), SerializerOptions);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// "Type: message" for the exception and every inner exception, one per line. An
    /// aggregate-/target-invocation- exception routinely carries the interesting type one level
    /// down, and a single <see cref="Exception.Message"/> would hide it.
    /// </summary>
    private static string FlattenMessages(Exception exception)
        => string.Join(Environment.NewLine + " ---> ", Enumerate(exception)
            .Select(e => e.GetType().FullName + ": " + e.Message));

    private static string FlattenStackTraces(Exception exception)
        => string.Join(Environment.NewLine + "--- inner exception ---" + Environment.NewLine,
            Enumerate(exception).Select(e => e.StackTrace ?? "(no stack trace available)"));

    private static IEnumerable<Exception> Enumerate(Exception exception)
    {
        yield return exception;

        if (exception is AggregateException aggregate)
        {
            foreach (var inner in aggregate.InnerExceptions.SelectMany(Enumerate))
                yield return inner;
            // An AggregateException's InnerException is one of its InnerExceptions, so also
            // walking InnerException would list that exception twice.
            yield break;
        }

        if (exception.InnerException is not null)
            foreach (var inner in Enumerate(exception.InnerException))
                yield return inner;
    }
}
