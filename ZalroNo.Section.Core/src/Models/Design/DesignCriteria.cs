using ZalroNo.DesignCodes;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// Everything a design search is given, gathered into one value.
/// </summary>
public sealed record DesignCriteria
{
    /// <summary>What to minimise while keeping the section feasible.</summary>
    public required DesignObjective Objective { get; init; }

    /// <summary>The search restrictions.</summary>
    public required DesignRestrictions Restrictions { get; init; }

    /// <summary>How sizes are rounded.</summary>
    public required RoundSize RoundSize { get; init; }

    /// <summary>The material rates.</summary>
    public required MaterialRateResolution Rates { get; init; }

    /// <summary>Search budget and seed.</summary>
    public required GeneticAlgorithm Algorithm { get; init; }
}
