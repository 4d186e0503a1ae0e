namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// Basis for the torsion check's minimum longitudinal rebar.
/// </summary>
public abstract record UncrackedShear
{
    /// <summary>
    /// Private so only Off, SingleSpanAssumed and SingleSpanMember can derive; no other basis
    /// exists outside this record.
    /// </summary>
    private UncrackedShear() { }

    /// <summary>No uncracked shear term.</summary>
    public sealed record Off : UncrackedShear;

    /// <summary>Shear assessed per span.</summary>
    public sealed record SingleSpanAssumed : UncrackedShear;

    /// <summary>Shear assessed on the real member.</summary>
    public sealed record SingleSpanMember : UncrackedShear;
}
