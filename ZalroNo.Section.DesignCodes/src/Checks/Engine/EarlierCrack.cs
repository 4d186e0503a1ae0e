namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// Whether a concrete section carries cracks from an earlier stage into the current analysis.
/// </summary>
public abstract record EarlierCrack
{
    /// <summary>
    /// Private so only None and In can derive, closing the set of cases.
    /// </summary>
    private EarlierCrack() { }

    /// <summary>No earlier stage.</summary>
    public sealed record None : EarlierCrack;

    /// <summary>Cracks carried in from the named earlier stage.</summary>
    public sealed record In(string Stage) : EarlierCrack;
}
