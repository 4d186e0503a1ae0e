/*
 * Describes the cracking state of a topped section as one of two cases: a crack confined to the
 * slab, or one reaching the topping, which carries linear stress planes for slab and topping plus
 * strand and bar stresses.
 */
using System;
using System.Collections.Generic;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

public abstract record ToppedCrackingState {
    /// <summary>
    /// The private constructor means only the nested records can derive, so every value is one of
    /// these two cases.
    /// </summary>
    private ToppedCrackingState() { }

    public sealed record InTheSlab(PrestressedCrackingState Slab) : ToppedCrackingState;

    public sealed record ReachesTheTopping(ConcreteStressPlane Slab,
                                           ConcreteStressPlane Topping,
                                           bool FirstCrackInTheTopping,
                                           IReadOnlyList<StrandStress> BondedStrandStresses,
                                           Func<StrandGeometry, Pressure> StressInTheCrackOf,
                                           IReadOnlyList<StagedSteel> Bars) : ToppedCrackingState;
}

/// <summary>
/// Bending concrete stress plane with uniform gradient.
/// </summary>
public sealed record ConcreteStressPlane(Pressure AtOrigin, double AlongX_PascalsPerMetre, double AlongY_PascalsPerMetre) {
    /// <summary>
    /// Stress varies linearly: with AtOrigin 1 MPa and AlongX 2e6 Pa/m, a point at X 0.5 m, Y 0
    /// gives 2 MPa.
    /// </summary>
    public Pressure At(Point location) =>
        AtOrigin + Pressure.FromPascals(AlongX_PascalsPerMetre * location.X.Meters + AlongY_PascalsPerMetre * location.Y.Meters);
}

public sealed record StagedSteel(CPGeom Geom, StagedStress Stress);

public sealed record StagedStresses(
    System.Collections.Immutable.ImmutableArray<StagedFibre> Slab,
    System.Collections.Immutable.ImmutableArray<StagedFibre> Topping,
    System.Collections.Immutable.ImmutableArray<StagedSteel> Strands,
    System.Collections.Immutable.ImmutableArray<StagedSteel> Bars);
