using System;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.State;

/// <summary>One permutation of an ultimate-limit-state combination produced by
/// <see cref="SubCombinationExpander.Expand"/>: which variable-factor loads take their inferior factor, the factor
/// each load resolved to, and the resulting action totals.</summary>
public sealed record SubCombinationPermutation
{
    public required string Label { get; init; }                                       // A-to-Z label from SubCombinationExpander.LabelFor
    /// <summary>
    /// Sorted by Guid, not canonical load order; empty for the all-superior permutation labelled
    /// "a".
    /// </summary>
    public required ImmutableSortedSet<Guid> InferiorLoadIds { get; init; }           // Loads taking their inferior factor
    /// <summary>
    /// Holds every load id of the combination, including ones with no basic load; FactorEntries
    /// lists only loads found among the basic loads.
    /// </summary>
    public required ImmutableDictionary<Guid, double> ResolvedFactors { get; init; }  // Resolved factor per load id
    /// <summary>
    /// Each total sums a basic load's action times its resolved factor.
    /// </summary>
    public required double N_kN { get; init; }                                        // Axial force N (kN)
    public required double Mx_kNm { get; init; }                                      // Bending moment about local x (kN.m)
    public required double My_kNm { get; init; }                                      // Bending moment about local y (kN.m)
    public required double Vx_kN { get; init; }                                       // Shear force Vx (kN)
    public required double Vy_kN { get; init; }                                       // Shear force Vy (kN)
    public required double T_kNm { get; init; }                                       // Torsional moment T (kN.m)
    public required ImmutableList<FactorEntry> FactorEntries { get; init; }           // Per-load factor rows in canonical load order
}
