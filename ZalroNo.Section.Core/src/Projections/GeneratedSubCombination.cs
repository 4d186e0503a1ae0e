using System;
using System.Collections.Immutable;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// A generated sub-combination: one permutation of inferior-load pairings expanded from an
/// envelope combination. It is an independent combination (own identity, name, and
/// forces) but carries the parent envelope's limit state.
/// </summary>
public sealed record GeneratedSubCombination
{
    /// <summary>
    /// The sub-combination's generation identity: the envelope's equation key, leading/accidental
    /// load ids, and this permutation's inferior loads (<c>InferiorLoadIds</c>); its
    /// <see cref="GeneratedSubCombinationIdentity.DeterministicId"/> is the id.
    /// </summary>
    public required GeneratedSubCombinationIdentity Identity { get; init; }
    /// <summary>
    /// The id comes from Identity, which adds this pairing's inferior loads to the parent
    /// envelope's identity.
    /// </summary>
    public Guid Id => Identity.DeterministicId;
    public required string Label { get; init; }
    public required string Name { get; init; }
    public required LimitState LimitState { get; init; }
    public required ImmutableDictionary<Guid, double> ResolvedFactors { get; init; }
    /// <summary>
    /// Forces are in kN or kNm, as the suffix says. They are compared with double.Equals, so NaN
    /// equals NaN, unlike ==.
    /// </summary>
    public required double N_kN { get; init; }
    public required double Mx_kNm { get; init; }
    public required double My_kNm { get; init; }
    public required double Vx_kN { get; init; }
    public required double Vy_kN { get; init; }
    public required double T_kNm { get; init; }
    /// <summary>
    /// FactorEntries and ResolvedFactors are left out of Equals and GetHashCode. Sub-combinations
    /// that differ only in those compare equal.
    /// </summary>
    public required ImmutableList<FactorEntry> FactorEntries { get; init; }

    /// <summary>
    /// Structural equality: identity, label, name, limit state, and forces. ResolvedFactors
    /// and FactorEntries are not compared.
    /// </summary>
    public bool Equals(GeneratedSubCombination? other)
        => other is not null
            && Identity == other.Identity
            && Label == other.Label
            && Name == other.Name
            && LimitState == other.LimitState
            && N_kN.Equals(other.N_kN)
            && Mx_kNm.Equals(other.Mx_kNm)
            && My_kNm.Equals(other.My_kNm)
            && Vx_kN.Equals(other.Vx_kN)
            && Vy_kN.Equals(other.Vy_kN)
            && T_kNm.Equals(other.T_kNm);

    /// <summary>Hash combining identity with force values for consistent behavior.</summary>
    public override int GetHashCode()
        => HashCode.Combine(Identity, Label, Name, LimitState,
            HashCode.Combine(N_kN, Mx_kNm, My_kNm),
            HashCode.Combine(Vx_kN, Vy_kN, T_kNm));
}
