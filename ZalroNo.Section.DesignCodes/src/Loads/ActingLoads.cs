using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Loads;

/// <summary>
/// Derivations shared by the acting loads.
/// </summary>
public static class ActingLoads
{
    /// <summary>Zero tolerances for the normal force (kN) and the moments (kNm).</summary>
    internal const double NTolKn   = 0.001;     // 1 N
    internal const double MTolKnm  = 0.001;     // 1 N·m
    /// <summary>
    /// Above 1000 kNm resultant this term governs; e.g. Mx = 3000 and My = 4000 give 5000 kNm and a
    /// threshold of 0.005 kNm.
    /// </summary>
    private const double  MRelTol  = 1e-6;      // relative, for large moments

    /// <summary>
    /// The moment-zero threshold (kNm) for a given applied moment.
    /// </summary>
    internal static double MomentZeroTolerance(double mxKnm, double myKnm) =>
        Math.Max(MTolKnm, MRelTol * Math.Sqrt(mxKnm * mxKnm + myKnm * myKnm));

    /// <summary>
    /// Bending axis of the applied moments, θ = −atan2(My, Mx). Zero moments give θ = 0.
    /// </summary>
    public static Angle BendingAxisFromLoads(Torque Mx_Ed, Torque My_Ed) =>
        Angle.FromRadians(BendingAxisRadians(
            Mx_Ed.KilonewtonMeters, My_Ed.KilonewtonMeters));

    /// <summary>
    /// θ = −atan2(My, Mx) in radians; a zero angle is returned as 0 and −π as π.
    /// </summary>
    internal static double BendingAxisRadians(double mxKnm, double myKnm)
    {
        var theta = -Math.Atan2(myKnm, mxKnm);
        // Negating atan2 of a zero My with positive Mx gives −0.0; this returns +0 instead.
        if (theta == 0) return 0;
        // Negation maps atan2's π to −π; flipping it back keeps θ in (−π, π].
        return theta == -Math.PI ? Math.PI : theta;
    }
}
