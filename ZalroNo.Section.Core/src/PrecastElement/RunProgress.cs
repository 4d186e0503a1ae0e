namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// Where the current whole-project run stands: Running while a run is in flight,
/// Idle between runs.
/// </summary>
public abstract record RunProgress
{
    /// <summary>
    /// Private constructor means Idle and Running, nested here, are the only kinds of RunProgress.
    /// </summary>
    private RunProgress()
    {
    }

    public sealed record Idle : RunProgress;

    public sealed record Running(
        int MembersDone,
        int MembersQueued,
        int SectionsDone,
        int SectionsTotal,
        double Share,
        long StartedAt) : RunProgress;
}
