namespace ZalroNo.Section.Core.Projections;

using UnitsNet.Units;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Bending;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>
/// What the interaction plot marks as governing capacity for one case/angle, and what its
/// load-to-capacity ratio leg is measured to.
///
/// The radial intersection is the resultant's crossing of the N-M curve. Where the
/// resolver carries a failure state the marker points at the verified
/// (N_Rd, Mx_Rd, My_Rd) failure state, and is coloured by that same state's
/// utilization.
/// </summary>
public static class CapacityMarkerProjection
{
    /// <summary>
    /// A failure state takes precedence over the radial intersection. Its point carries no envelope
    /// state.
    /// </summary>
    public static Interaction3DPoint For(
        Interaction3DPoint radialIntersection,
        SelectedCaseBending? bending) =>
        bending?.Result.FailureState is { } failure
            ? new Interaction3DPoint(
                N_kN: failure.N_Rd.As(ForceUnit.Kilonewton),
                Mx_kNm: failure.Mx_Rd.As(TorqueUnit.KilonewtonMeter),
                My_kNm: failure.My_Rd.As(TorqueUnit.KilonewtonMeter),
                State: null)
            : radialIntersection;

    /// <summary>
    /// The load point for the 6.1 leg, whose moment is the one the resolver shifted. Where
    /// the resolver did not shift it, the design point is returned unchanged.
    /// </summary>
    public static Interaction3DPoint LoadPoint(
        Interaction3DPoint designPoint,
        BendingDesignResult? bending) =>
        bending?.TensileShift is not null
            ? designPoint with { Mx_kNm = bending.Mx_Ed.As(TorqueUnit.KilonewtonMeter) }
            : designPoint;

    /// <summary>
    /// The ratio the plot colours the marker by, kept beside the marker rather than
    /// re-derived next to it: when the curves move together the two must move together too.
    /// Null while no failure state exists.
    /// </summary>
    public static double? ColourRatio(SelectedCaseBending? bending) =>
        bending?.Result.FailureState is null ? null : bending.Result.UtilizationRatio;

    /// <summary>
    /// The 6.1/8.15 ratio leg for the governing basis. Without a failure state, and for
    /// a proportional basis, the leg runs from the origin through the load to the capacity.
    /// </summary>
    public static LoadPathLeg Leg(
        Interaction3DPoint load,
        Interaction3DPoint capacity,
        BendingDesignResult? bending)
    {
        // The leg's start point. Each basis below moves only its axial coordinate.
        var origin = new Interaction3DPoint(N_kN: 0, Mx_kNm: 0, My_kNm: 0, State: null);
        var failure = bending?.FailureState;
        if (failure is null)
        {
            return new LoadPathLeg(origin, load, capacity);
        }

        // There is no default arm, so a basis not listed here throws.
        return failure.Basis switch
        {
            UlsUtilizationBasis.ProportionalScale =>
                new LoadPathLeg(origin, load, capacity),

            // The projection keeps the load's axial coordinate.
            UlsUtilizationBasis.MomentAtHeldAxial =>
                new LoadPathLeg(origin with { N_kN = load.N_kN }, load, capacity),

            // Zero-moment projection: the load's axial coordinate against the axial
            // resistance at which bending capacity vanishes. Where the failure state carries
            // no axial resistance the move should not have been taken at all.
            UlsUtilizationBasis.AxialForce =>
                new LoadPathLeg(
                    origin,
                    origin with { N_kN = load.N_kN },
                    origin with { N_kN = ZeroMomentAxialResistance(failure).As(ForceUnit.Kilonewton) }),
        };
    }

    /// <summary>
    /// Throws rather than plot a leg to an undefined point.
    /// </summary>
    private static UnitsNet.Force ZeroMomentAxialResistance(UlsFailureState failure) =>
        failure.AxialResistance?.ReportedResistance
            ?? throw new System.InvalidOperationException(
                "The axial basis governs only where the resolver carried the axial resistance.");

    /// <summary>
    /// The sentence behind the reading above the curve: why the capacity displayed is not
    /// the governing one, or the pending explanation while no failure state exists.
    /// </summary>
    public static InlineMathProse? Explanation(BendingDesignResult? bending)
    {
        // Mirrors ColourRatio and For, which also fall back when no failure state exists.
        var failure = bending?.FailureState;
        if (failure is null)
        {
            return CapacityPointCopy.PendingExplanation;
        }

        // The no-moment-resistance case overrides the per-basis wording.
        return failure.HasNoMomentResistanceInTheLoadsSense
            ? CapacityPointCopy.NoMomentResistanceInTheLoadsDirection
            : CapacityPointCopy.Explanation(failure.Basis);
    }
}
