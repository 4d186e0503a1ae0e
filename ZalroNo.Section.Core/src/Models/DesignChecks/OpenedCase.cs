namespace ZalroNo.Section.Core.Models.DesignChecks;

public abstract record OpenedCase
{
    /// <summary>
    /// The private constructor lets only the nested records derive, so Combination and PseudoCase
    /// are the only kinds.
    /// </summary>
    private OpenedCase()
    {
    }

    /// <summary>
    ///     The result of one solved design combination.
    /// </summary>
    public sealed record Combination(string Name) : OpenedCase;

    /// <summary>
    ///     A result produced outside of the design combinations.
    /// </summary>
    public sealed record PseudoCase(string Name) : OpenedCase;
}
