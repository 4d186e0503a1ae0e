/*
 * Records a crash with its source and exception, and exposes the log directory.
 */
namespace ZalroNo.Desktop;

public interface ICrashLogService
{
    string LogDirectory { get; }

    void LogCrash(string source, Exception exception);
}
