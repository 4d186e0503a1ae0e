using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// A calculated combination, carrying its full generation identity (equation key plus
/// leading-load / accidental guids), so that its visibility can be saved and restored
/// by that identity.
/// </summary>
public sealed record EnvelopeCombination
{
    /// <summary>
    /// The generation identity this combination carries (equation key + leading/accidental
    /// load ids). Its <see cref="GeneratedCombinationIdentity.EquationKey"/> is the
    /// combination's provenance.
    /// </summary>
    public required GeneratedCombinationIdentity Identity { get; init; }

    /// <summary>
    /// The id comes from Identity, so it changes only when the equation key or the
    /// leading/accidental load ids change.
    /// </summary>
    public Guid Id => Identity.DeterministicId;
    public required string Name { get; init; }
    public required LimitState LimitState { get; init; }

    /// <summary>
    /// Display formula built from the factors and the load names.
    /// </summary>
    public required string Formula { get; init; }

    /// <summary>
    /// Factor pairs keyed by load id.
    /// </summary>
    public required ImmutableDictionary<Guid, LoadFactorPair> FactorPairs { get; init; }

    /// <summary>
    /// Expands the envelope's factor pairs into sub-combinations. Delegates to
    /// <see cref="SubCombinationExpander"/>.
    /// <para>
    /// Each <see cref="GeneratedSubCombination"/> is an independent combination with its own
    /// identity (a derived identity whose <c>InferiorLoadIds</c> encode that pairing's
    /// inferior loads) and pre-resolved factor data.
    /// </para>
    /// </summary>
    /// <param name="basicLoads">Basic loads keyed by id (for type lookup).</param>
    /// <returns>
    /// <c>null</c> when the expansion yields no permutations;
    /// <see cref="CombinationExpansion.NotExpanded"/> when the expansion exceeds its limit;
    /// <see cref="CombinationExpansion.Expanded"/> with ≥1 sub-combination otherwise,
    /// named with <c>({Label})</c> suffix only for multi-permutation expansions.
    /// </returns>
    public CombinationExpansion ExpandSubCombinations(
        IReadOnlyDictionary<Guid, BasicLoadState> basicLoads)
        => SubCombinationExpander.Expand(FactorPairs, basicLoads)
            .Match<CombinationExpansion>(
                expanded: permutations => permutations.IsEmpty
                    ? null!
                    : new CombinationExpansion.Expanded(ToSubCombinations(permutations)),
                notExpanded: (loadCount, limit) => new CombinationExpansion.NotExpanded(loadCount, limit));

    /// <summary>
    /// Structural equality that handles ImmutableDictionary correctly.
    /// Two EnvelopeCombinations are equal iff they have the same Identity, Name,
    /// LimitState, Formula, and factor pairs (same keys with matching pair values).
    /// </summary>
    public bool Equals(EnvelopeCombination? other)
        => other is not null
            && Identity == other.Identity
            && Name == other.Name
            && LimitState == other.LimitState
            && Formula == other.Formula
            && FactorPairs.Count == other.FactorPairs.Count
            && FactorPairs.All(kv => other.FactorPairs.TryGetValue(kv.Key, out var v) && v == kv.Value);

    /// <summary>Hash code combining Identity, Name, LimitState, Formula, and factor pair contents.</summary>
    public override int GetHashCode()
    {
        var h = new HashCode();
        h.Add(Identity);
        h.Add(Name);
        h.Add(LimitState);
        h.Add(Formula);
        // Pairs are hashed in key order, so two equal dictionaries hash the same whatever their
        // enumeration order. This matches Equals, which ignores order.
        foreach (var (k, v) in FactorPairs.OrderBy(kv => kv.Key))
        {
            h.Add(k);
            h.Add(v);
        }
        return h.ToHashCode();
    }

    /// <summary>
    /// Each sub-combination takes the parent's identity plus its own inferior loads. Limit state
    /// comes from the parent; forces and factors come from the permutation.
    /// </summary>
    private ImmutableList<GeneratedSubCombination> ToSubCombinations(
        ImmutableList<SubCombinationPermutation> permutations)
    {
        // A single permutation keeps the parent name unchanged. With two permutations labelled A
        // and B, a parent named X gives "X (A)" and "X (B)".
        bool lone = permutations.Count == 1;
        return ImmutableList.Create(permutations.Select(p => new GeneratedSubCombination
        {
            Identity = Identity.WithInferiorLoads(p.InferiorLoadIds),
            Label = p.Label,
            Name = lone ? Name : $"{Name} ({p.Label})",
            LimitState = LimitState,
            ResolvedFactors = p.ResolvedFactors,
            N_kN = p.N_kN,
            Mx_kNm = p.Mx_kNm,
            My_kNm = p.My_kNm,
            Vx_kN = p.Vx_kN,
            Vy_kN = p.Vy_kN,
            T_kNm = p.T_kNm,
            FactorEntries = p.FactorEntries
        }).ToArray());
    }
}
