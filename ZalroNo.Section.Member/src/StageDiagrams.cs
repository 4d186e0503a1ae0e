using System;
using System.Collections.Immutable;

namespace ZalroNo.Section.Member;

/// <summary>Topping self-weight: unit weights and distributions while wet and once hardened.</summary>
public sealed record ToppingWeight(
    double WetUnitWeight_kNPerM3,
    double HardenedUnitWeight_kNPerM3,
    SelfWeightAlong Wet,
    SelfWeightAlong Hardened);

/// <summary>Vertical support reactions of a simple span. kN, positive up.</summary>
public sealed record SupportReactions(double Left_kN, double Right_kN)
{
    /// <summary>
    /// Zero reactions, the starting value for accumulating with Plus: None.Plus(new(10, 6), 1.35)
    /// gives (13.5, 8.1).
    /// </summary>
    public static SupportReactions None { get; } = new(0d, 0d);
    /// <summary>
    /// Sum of both supports, positive up. By vertical equilibrium of a simple span it balances the
    /// total vertical load, e.g. (13.5, 8.1) totals 21.6 kN.
    /// </summary>
    public double Total_kN => Left_kN + Right_kN;

    /// <summary>Signed accumulate: this + factor·other.</summary>
    public SupportReactions Plus(SupportReactions other, double factor)
        => new(Left_kN + factor * other.Left_kN, Right_kN + factor * other.Right_kN);
}

/// <summary>One load's isolated diagram, decision-relevant forces, unfactored (factor 1).</summary>
public sealed record LoadDiagram(Guid LoadId, LoadSpread Spread, ImmutableArray<SectionForces> Forces, SupportReactions Reactions);

/// <summary>One ULS combination's diagram — the exact linear superposition of its loads.</summary>
public sealed record CombinationDiagram(MemberCombination Combination, ImmutableArray<SectionForces> Forces,
    SupportReactions Reactions, double Load_kN);

/// <summary>One stage's diagrams: supports, per-load, per-combination, sustained, deflection.</summary>
public sealed record StageDiagrams(
    StageSupports Supports,
    ImmutableArray<LoadDiagram> Loads,
    ImmutableArray<CombinationDiagram> Combinations,
    ImmutableArray<SectionForces> Sustained,
    StageDeflection Deflection);
