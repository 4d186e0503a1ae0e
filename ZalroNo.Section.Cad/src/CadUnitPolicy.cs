namespace ZalroNo.Section.Cad;

/// <summary>What to do when a drawing does not state the unit it is drawn in.</summary>
/// <remarks>
/// There is deliberately no default member. Choosing a unit on the caller's behalf would make section properties
/// wrong by orders of magnitude the moment the guess disagreed with the drawing, so the caller has to say which it is.
/// </remarks>
public abstract record CadUnitPolicy
{
    /// <summary>
    /// The constructor is private, so these two policies are the only ones a caller can choose.
    /// </summary>
    private CadUnitPolicy()
    {
    }

    public sealed record RefuseAnUnstatedUnit : CadUnitPolicy;

    public sealed record AssumeWhenUnstated(CadUnit Unit) : CadUnitPolicy;
}
