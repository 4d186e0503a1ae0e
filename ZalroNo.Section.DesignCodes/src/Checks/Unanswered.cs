namespace ZalroNo.Section.DesignCodes.Checks;

public abstract record Unanswered
{
    /// <summary>
    /// Private, so only the nested records can derive from this and the set of reasons stays
    /// closed.
    /// </summary>
    private Unanswered()
    { }

    protected Unanswered(Unanswered original)
    { }

    /// <summary>
    /// The section has no bending resistance (`MRd = 0`).
    /// </summary>
    public sealed record NoBendingResistance : Unanswered;
    /// <summary>
    /// The analysis stopped before it reached an answer.
    /// </summary>
    public sealed record AnalysisStopped : Unanswered;
}
