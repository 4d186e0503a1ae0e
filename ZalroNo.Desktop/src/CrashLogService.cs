/*
 * Appends crash reports to one text file per local calendar day in the given directory, and
 * deletes such files older than thirty days when the service is constructed. The constructor and
 * LogCrash both swallow every exception, so a logging failure never reaches the caller. Appends
 * from one instance are serialized through a private lock.
 */
using System;
using System.IO;
using System.Text;
using ZalroNo.Update;

namespace ZalroNo.Desktop;

public sealed class CrashLogService : ICrashLogService
{
    public string LogDirectory { get; }
    private const int RetentionDays = 30;

    private readonly object _writeLock = new();

    public CrashLogService(string logDirectory)
    {
        LogDirectory = logDirectory;

        // The directory must exist before pruning enumerates it; if either step fails, the error
        // is ignored and later writes may fail silently as well.
        try
        {
            Directory.CreateDirectory(logDirectory);
            PruneOldLogs();
        }
        catch
        {
        }
    }

    public void LogCrash(string source, Exception exception)
    {
        try
        {
            var timestamp = DateTime.Now;
            // Naming by local date sends every crash of one day into the same crash-yyyy-MM-dd.log
            // file, which the prune pattern then matches.
            var logPath = Path.Combine(LogDirectory, $"crash-{timestamp:yyyy-MM-dd}.log");
            var entry = BuildEntry(source, exception, timestamp);

            lock (_writeLock)
            {
                File.AppendAllText(logPath, entry);
            }
        }
        catch
        {
        }
    }

    private static string BuildEntry(string source, Exception exception, DateTime timestamp)
    {
        var builder = new StringBuilder();
        builder.AppendLine("==== CRASH ============================================================");
        builder.AppendLine($"Timestamp: {timestamp:yyyy-MM-dd HH:mm:ss}");
        builder.AppendLine($"Version:   {VersionHelper.GetCurrentVersion()}");
        builder.AppendLine($"OS:        {Environment.OSVersion}");
        builder.AppendLine($"Source:    {source}");
        builder.AppendLine(exception.ToString());
        builder.AppendLine();
        return builder.ToString();
    }

    private void PruneOldLogs()
    {
        var cutoff = DateTime.Now.AddDays(-RetentionDays);
        foreach (var file in Directory.EnumerateFiles(LogDirectory, "crash-*.log"))
        {
            try
            {
                // Age is judged by last write time, not the date in the name, so a file appended
                // to within thirty days is kept.
                if (File.GetLastWriteTime(file) < cutoff)
                {
                    File.Delete(file);
                }
            }
            catch
            {
            }
        }
    }
}
