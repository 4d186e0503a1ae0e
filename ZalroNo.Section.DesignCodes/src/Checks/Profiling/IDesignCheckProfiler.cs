namespace ZalroNo.Section.DesignCodes.Checks.Profiling;

/// <summary>Receives the time each stage of a design-check run took.</summary>
public interface IDesignCheckProfiler
{
    void Record(DesignCheckStage stage, TimeSpan elapsed);
}
