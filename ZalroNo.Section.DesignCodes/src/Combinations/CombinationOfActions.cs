/*
 * Immutable record of one load combination: its equation, optional leading and accidental load
 * ids, and factors kept in term order.
 */
using System;
using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects;

namespace ZalroNo.Section.DesignCodes.Combinations;

/// <summary>
/// Represents a combination of actions.
/// </summary>
public sealed record CombinationOfActions
{
    public required CombinationEquationKey Equation { get; init; }

    /// <summary>
    /// Required though nullable, so callers must set it explicitly, even to null.
    /// </summary>
    public required Guid? LeadingVariableLoadId { get; init; }

    public required Guid? AccidentalLoadId { get; init; }

    public required ImmutableList<LoadFactor> FactorsInTermOrder { get; init; }
}
