/*
 * Starts a StageTimer for the stage; disposing it records the elapsed time.
 */
namespace ZalroNo.Section.DesignCodes.Checks.Profiling;

public static class DesignCheckProfilerExtensions
{
    public static StageTimer Stage(this IDesignCheckProfiler profiler, DesignCheckStage stage) =>
        new(profiler, stage);
}
