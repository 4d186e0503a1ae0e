/*
 * Describes section geometry in metres: concrete outlines as point loops, the vertical extent, and
 * strands split into those kept in state order and those absent. Slab, topping, drawn strands and
 * bars are optional and default to empty. FrameBar turns its position into a rebar layer or, given
 * a stress, into a working reinforcement state.
 */
using System.Collections.Immutable;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.StageSteps;
using UnitsNet;

namespace ZalroNo.Section.Core.MemberEngine;

public sealed record SectionFrame(
    ImmutableArray<ImmutableArray<SectionPoint>> ConcreteLoops_m,
    double Top_m,
    double Bottom_m,
    ImmutableArray<FrameStrand> StrandsInStateOrder,
    ImmutableArray<FrameStrand> AbsentStrands) {

    public ImmutableArray<ImmutableArray<SectionPoint>> SlabLoops_m { get; init; }
        = ImmutableArray<ImmutableArray<SectionPoint>>.Empty;
    public ImmutableArray<FrameStrand> DrawnStrands { get; init; }
        = ImmutableArray<FrameStrand>.Empty;
    public ImmutableArray<ImmutableArray<SectionPoint>> ToppingLoops_m { get; init; }
        = ImmutableArray<ImmutableArray<SectionPoint>>.Empty;
    public ImmutableArray<FrameBar> Bars { get; init; }
        = ImmutableArray<FrameBar>.Empty;
    public ImmutableArray<FrameBar> ToppingBars { get; init; }
        = ImmutableArray<FrameBar>.Empty;
}

public sealed record FrameStrand(double X_m, double Y_m, double Area_m2);

public sealed record FrameBar(double X_m, double Y_m, double Area_m2, double Es_MPa) {
    public RebarLayer Layer => new(Y_m, Area_m2, Es_MPa);

    /// <summary>
    /// Strain is the stress negated and divided by the bar modulus, so 200 MPa with Es 200000 MPa
    /// gives -0.001.
    /// </summary>
    internal WorkingReinforcementState Working(double stress_MPa) =>
        new(new ZalroNo.Section.DomainObjects.Geometry.Point(Length.FromMeters(X_m), Length.FromMeters(Y_m)),
            Area.FromSquareMeters(Area_m2),
            -stress_MPa / Es_MPa, Pressure.FromMegapascals(stress_MPa));
}
