/*
 * Provides logging and timing calls that do nothing, so callers can keep their instrumentation in
 * place. ThreadTag returns an empty string, and Time returns one shared disposable whose Dispose
 * is empty.
 */
namespace ZalroNo.Section.DesignCodes.Common;

/// <summary>
/// A no-op performance logger.
/// </summary>
public static class PerformanceLogger
{
    public static string ThreadTag() => "";
    public static IDisposable Time(string operation, string? context = null) => NoOpDisposable.Instance;
    public static void LogStep(string operation, string step, long startTimestamp) { }
    public static void LogInfo(string message) { }
    public static void LogCount(string operation, int count) { }
    public static void LogEdit(string editName, string cause) { }

    private sealed class NoOpDisposable : IDisposable
    {
        public static readonly NoOpDisposable Instance = new();
        public void Dispose() { }
    }
}
