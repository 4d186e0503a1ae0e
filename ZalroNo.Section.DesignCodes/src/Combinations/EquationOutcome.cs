using System.Collections.Immutable;
using ZalroNo.DesignCodes;

namespace ZalroNo.Section.DesignCodes.Combinations;

/// <summary>
/// The result of combining actions. It is either the <see cref="CombinationOfActions"/> that were enumerated, or a
/// <see cref="NothingCombined"/> that records why nothing was combined.
/// </summary>
public abstract record EquationOutcome
{
    /// <summary>
    /// Private, so only the nested records can derive, and Combined and NothingCombined are the
    /// only outcomes.
    /// </summary>
    private EquationOutcome()
    {
    }

    /// <summary>
    /// Both cases carry this list, so reading it needs no check of which case it is.
    /// </summary>
    public abstract ImmutableList<CombinationOfActions> Enumerated { get; init; }

    public sealed record Combined(ImmutableList<CombinationOfActions> Enumerated) : EquationOutcome;

    /// <summary>Nothing to combine, with the reason for this case.</summary>
    public sealed record NothingCombined(NothingToCombine Reason, ImmutableList<CombinationOfActions> Enumerated) : EquationOutcome;
}
