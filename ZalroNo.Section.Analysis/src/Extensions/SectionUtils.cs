using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.Analysis.Extensions;

/// <summary>
/// Ultimate strain queries on a neutral-axis strain plane.
/// </summary>
public static class SectionUtils
{
    /// <summary>
    /// Strain at <paramref name="point"/>, proportional to its local distance from the neutral axis
    /// after rotating both points by <paramref name="theta"/>.
    /// </summary>
    /// <param name="point">Point at which the strain is needed.</param>
    /// <param name="point_NA">A point on the neutral axis.</param>
    /// <param name="depth_NA">Neutral-axis depth.</param>
    /// <param name="theta">Axis rotation angle.</param>
    /// <param name="strain_ultimate">Strain at the distance <paramref name="depth_NA"/> from the neutral axis.</param>
    public static double GetUltimateStrain(
        Point point,
        Point point_NA,
        Length depth_NA,
        Angle theta,
        double strain_ultimate)
    {
        // Only the local y after rotation matters, measured perpendicular to the neutral axis.
        var (_, y_local) = point.ToLocal(theta);
        var (_, y_NA) = point_NA.ToLocal(theta);
        var lever = y_local - y_NA;
        // Linear through the neutral axis. Example: depth 0.3 m, strain 0.003 and lever 0.1 m give
        // 0.001. A zero depth yields an infinite or NaN double rather than an exception.
        return lever.Meters / depth_NA.Meters * strain_ultimate;
    }

    /// <summary>
    /// Allocation-free form on a precomputed <see cref="UltimateStrainPlane"/>: the local distance from
    /// the neutral axis times the curvature, or scaled to the extreme-fibre strain when concrete governs.
    /// </summary>
    public static double GetUltimateStrain(
        double pointX_Meters,
        double pointY_Meters,
        UltimateStrainPlane plane)
    {
        // This is the same rotation as ToLocal(theta) with cos and sin precomputed; PointNA_V is
        // the neutral axis's local y.
        var lever = PointExtensions.ToLocal(pointX_Meters, pointY_Meters, plane.CosTheta, plane.SinTheta).Item2 - plane.PointNA_V;
        // When steel governs, strain is lever times curvature. Example: 0.2 m × 0.01 /m = 0.002.
        if (!plane.ConcreteGoverns)
            return lever * plane.Curvature;

        // When concrete governs, this matches the first overload, scaled to the extreme-fibre
        // strain at the neutral-axis depth.
        return lever / plane.DepthNA_Meters * plane.ExtremeFibreStrain;
    }
}
