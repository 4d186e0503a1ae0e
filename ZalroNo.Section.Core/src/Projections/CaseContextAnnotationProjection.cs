namespace ZalroNo.Section.Core.Projections;

using ZalroNo.Section.DesignCodes.Loads;

/// <summary>A line on the M–N chart, from (M1, N1) to (M2, N2).</summary>
public readonly record struct MNChartLine(
    double M1_kNm, double N1_kN,
    double M2_kNm, double N2_kN);

/// <summary>The extent of one plane of the chart. The floor ray is drawn out to it, so it meets the
/// plot edge instead of leaving a gap.</summary>
public readonly record struct MNPlaneExtent(
    double MinM_kNm, double MaxM_kNm,
    double MinN_kN, double MaxN_kN)
{
    /// <summary>
    /// With every bound at zero, each scale factor falls back to 1 and the ray stops at the load
    /// point.
    /// </summary>
    public static MNPlaneExtent None => new(0.0, 0.0, 0.0, 0.0);
}

/// <summary>One plane's annotation, <c>null</c> when it has none to draw.</summary>
public sealed record MNPlaneAnnotations(MNChartLine? EccentricityFloor, string? FloorExplanation)
{
    public static MNPlaneAnnotations Empty { get; } = new(null, null);
}

/// <summary>The load case's annotations resolved into the chart's own coordinates, one per plane,
/// alongside the capacity point: an annotation tells <em>why</em> the loads are what they are,
/// where the point tells <em>how safely</em> they carry.</summary>
public sealed record CaseContextAnnotations(MNPlaneAnnotations MxN, MNPlaneAnnotations MyN)
{
    public static CaseContextAnnotations Empty { get; } = new(MNPlaneAnnotations.Empty, MNPlaneAnnotations.Empty);
}

/// <summary>
/// Turns a <see cref="UlsDesignActions"/> into the chart's two bending planes — resolving the
/// minimum moment's arm into the bending it produces, dropping any plane where it produces none,
/// and re-aiming the line where the case reports a different bending.
/// </summary>
public static class CaseContextAnnotationProjection
{
    /// <summary>
    /// Shared by Bends and FloorRay.
    /// </summary>
    private const double MomentEpsilon = 0.001; // kN·m — anything smaller draws nothing

    /// <param name="actions">The case's loads; <c>null</c> before any ULS has run.</param>
    /// <param name="reportedSense">The bending <c>M</c>'s diagram reports; see
    /// <see cref="NMMPointProjection.ReportedArm"/>.</param>
    public static CaseContextAnnotations For(
        UlsDesignActions? actions,
        MinimumMomentSense? reportedSense,
        MNPlaneExtent mxN, MNPlaneExtent myN,
        string? clause)
    {
        // Before any ULS has run, both planes stay empty.
        if (actions == null)
            return CaseContextAnnotations.Empty;

        // The floor must tell the same story the diagram does, so it is taken from the arm the diagram reports.
        var arm = NMMPointProjection.ReportedArm(actions, reportedSense);

        double n = actions.N.Kilonewtons;
        var bendingFloor = Bends(arm, arm.Mx);
        // Falls back to the case's own floor when the reported arm has no applied floor that bends
        // this plane.
        var aboutX = Plane(n, bendingFloor ?? AboutX(actions), mxN, clause);

        bendingFloor = Bends(arm, arm.My);
        var aboutY = Plane(n, bendingFloor ?? AboutY(actions), myN, clause);

        return new CaseContextAnnotations(aboutX, aboutY);
    }

    /// <summary>The arm's floor with the moment it bends, where the floor was applied and the moment
    /// is not negligible.</summary>
    private static (double Moment_kNm, MinimumEccentricityApplication Floor)? Bends(
        UlsDesignActions arm, UnitsNet.Torque moment)
    {
        var floor = arm.EccentricityFloor;
        // Written as !(… >= …) so that a NaN moment is rejected as well.
        if (floor is not { WasApplied: true } || !(System.Math.Abs(moment.KilonewtonMeters) >= MomentEpsilon))
            return null;

        return (moment.KilonewtonMeters, floor);
    }

    /// <summary>The case's own applied floor, bending about x.</summary>
    private static (double Moment_kNm, MinimumEccentricityApplication Floor)? AboutX(UlsDesignActions actions)
    {
        var floor = actions.EccentricityFloor;
        if (floor is not { WasApplied: true })
            return null;

        return (actions.Mx.KilonewtonMeters, floor);
    }

    /// <summary>The floor bending about y: the first alternate whose applied floor acts about
    /// <c>My</c>, otherwise the case's own applied floor.</summary>
    private static (double Moment_kNm, MinimumEccentricityApplication Floor)? AboutY(UlsDesignActions actions)
    {
        // When several alternates qualify, the first one wins. When none does, the case's own
        // floor decides.
        var alternate = actions.Alternates.FirstOrDefault(a => a.EccentricityFloor is { WasApplied: true, Sense: MinimumMomentSense.PositiveAboutY or MinimumMomentSense.NegativeAboutY });
        if (alternate?.EccentricityFloor is { } floor)
            return (alternate.My.KilonewtonMeters, floor);

        if (actions.EccentricityFloor is not { WasApplied: true })
            return null;

        // Unlike the alternates above, the case's own floor is not filtered by Sense here.
        return (actions.My.KilonewtonMeters, actions.EccentricityFloor);
    }

    /// <summary>
    /// One plane's annotation: the floor ray for the floored moment with its explanation, or none
    /// where there is no ray to draw.
    /// </summary>
    private static MNPlaneAnnotations Plane(
        double n_kN, (double Moment_kNm, MinimumEccentricityApplication Floor)? arm,
        MNPlaneExtent extent, string? clause)
    {
        if (arm is not { } floored) return MNPlaneAnnotations.Empty;
        // Null for tensile or zero N, or a negligible moment. In that case the plane shows neither
        // a line nor its text, even though a floor was applied.
        var ray = FloorRay(n_kN, floored.Moment_kNm, extent);

        return ray is not { } line ? MNPlaneAnnotations.Empty : new MNPlaneAnnotations(
            line,
            CaseContextAnnotationCopy.FloorExplanation(floored.Floor.E0.Millimeters, floored.Floor.SectionDepth.Millimeters, clause));
    }

    /// <summary>The floor line: from the origin through the case's loads, out to the first bound it
    /// leaves the chart by. Drawn only where the case is in compression.</summary>
    private static MNChartLine? FloorRay(double n_kN, double moment_kNm, MNPlaneExtent extent)
    {
        // Compression is negative N here, so zero or tensile N draws no floor. A moment under
        // MomentEpsilon gives the ray no direction to aim along.
        if (n_kN >= 0 || System.Math.Abs(moment_kNm) < MomentEpsilon)
            return null;

        // This scale factor takes the moment to the M edge on its own side. 50 kN·m with MaxM 200
        // gives 4, and −50 with MinM −200 also gives 4.
        double bound = Forward(moment_kNm > 0 ? extent.MaxM_kNm / moment_kNm : extent.MinM_kNm / moment_kNm);
        // N is negative, so a negative MinN gives a positive factor: −1000 kN with MinN −3000
        // gives 3.
        double axial = Forward(extent.MinN_kN / n_kN);
        // The smaller factor is the edge reached first. It is never below 1, so the line always
        // reaches at least the load itself, even when the load lies outside the extent.
        double toEdge = System.Math.Max(1.0, System.Math.Min(bound, axial));

        // The floor moment is N × e0, which is proportional to N, so the line starts at the
        // origin.
        return new MNChartLine(0.0, 0.0, moment_kNm * toEdge, n_kN * toEdge);
    }

    /// <summary>A positive, finite scale factor as it is; anything else as 1.</summary>
    private static double Forward(double t) =>
        double.IsFinite(t) && t > 0 ? t : 1.0;
}
