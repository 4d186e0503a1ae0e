using System.Diagnostics;

namespace ZalroNo.Section.DesignCodes.Checks.Profiling;

/// <summary>
/// `using var _ = profiler.Stage(...)`. Disposal records the elapsed span.
/// Stopwatch.GetTimestamp/GetElapsedTime are plain static timestamp reads -
/// no allocation.
/// </summary>
public readonly struct StageTimer : IDisposable
{
    internal StageTimer(IDesignCheckProfiler profiler, DesignCheckStage stage)
    {
        _profiler = profiler;
        _stage = stage;
        // With no profiler the timestamp read is skipped and Dispose records nothing. A default
        // StageTimer behaves the same way.
        _start = profiler is null ? 0 : Stopwatch.GetTimestamp();
    }

    public void Dispose() => _profiler?.Record(_stage, Stopwatch.GetElapsedTime(_start));

    private readonly IDesignCheckProfiler _profiler;
    private readonly DesignCheckStage _stage;
    private readonly long _start;
}
