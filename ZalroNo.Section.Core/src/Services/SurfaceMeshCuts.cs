/*
 * Slices a 3D interaction surface, stored as ThetaCount curves of PointsPerCurve points each, into
 * 2D cuts by linear interpolation between mesh points. A constant-N cut takes at most one crossing
 * from each theta curve and returns an Mx–My loop in theta order. Constant-My and constant-Mx cuts
 * gather every crossing of the target moment, both between neighbouring theta curves at the same
 * point index and along each curve. They then pass the N–moment pairs to BuildMNCut, which merges
 * near-duplicates, orders them around their mean point and closes the outline. No state is kept
 * between calls.
 */
using ZalroNo.Section.DesignCodes.Common;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Mesh cuts of the 3D envelope surface.
///
/// Why a mesh and not the reference implementation's closed form: Parabola3D
/// makes every curve meet theta 0 and theta 90 at the same My, so the surface's
/// silhouette on both axes is one fixed parabola and can never look different
/// from CSN EN 1992-1-1 3.1.7. A mesh built from CSN 3.1.5 does, near the
/// axial load.
///
/// Both sides of a pair are identical by construction, the mesh is surface-annotated
/// everywhere and the annotation is metadata the cuts ignore, so these are the
/// same cuts the closed-form implementations return, parameterised over the
/// mesh's point type.
/// </summary>
public static class SurfaceMeshCuts
{
    /// <summary>
    /// A curve that never reaches targetN_kN is skipped, leaving a gap rather than failing.
    /// </summary>
    public static List<BiaxialPoint> AtConstantN(Interaction3DSurface surface, double targetN_kN)
    {
        var points = new List<BiaxialPoint>();

        for (var t = 0; t < surface.ThetaCount; t++)
        {
            var point = InterpolateAtN(surface.SurfacePoints[t], targetN_kN);
            if (point is not null)
                points.Add(new BiaxialPoint(point.Mx_kNm, point.My_kNm));
        }

        // Repeating the first point closes the ring; a cut with no crossings stays empty.
        if (points.Count > 0)
            points.Add(points[0]);

        return points;
    }

    public static List<InteractionPoint> AtConstantMy(Interaction3DSurface surface, double targetMy_kNm)
    {
        // Each tuple holds N and Mx, the moment that is not held constant.
        var pm = new List<(double N, double M)>();

        // Across neighbouring theta curves, at each point index.
        for (var p = 0; p < surface.PointsPerCurve; p++)
        {
            for (var t = 0; t < surface.ThetaCount; t++)
            {
                // The modulo wraps the last theta curve back to the first, treating the surface as
                // closed in theta.
                var nextT = (t + 1) % surface.ThetaCount;
                var pt1 = surface.SurfacePoints[t][p];
                var pt2 = surface.SurfacePoints[nextT][p];

                // A positive product means both points lie on the same side of the target. A zero
                // product counts as a crossing, so a point exactly on the target can be added by
                // two segments; BuildMNCut merges those duplicates.
                if ((pt1.My_kNm - targetMy_kNm) * (pt2.My_kNm - targetMy_kNm) > 0)
                    continue;

                var myRange = pt2.My_kNm - pt1.My_kNm;
                if (Math.Abs(myRange) > 1e-10)
                {
                    // Example: My of 10 and 30 with a target of 20 gives a factor of 0.5, the
                    // midpoint in both Mx and N.
                    var interpolationFactor = (targetMy_kNm - pt1.My_kNm) / myRange;
                    var mx = pt1.Mx_kNm + interpolationFactor * (pt2.Mx_kNm - pt1.Mx_kNm);
                    var n  = pt1.N_kN  + interpolationFactor * (pt2.N_kN  - pt1.N_kN);
                    pm.Add((n, mx));
                }
                else if (Math.Abs(pt1.My_kNm - targetMy_kNm) < 1e-10)
                {
                    // With equal My on both neighbours there is no line to interpolate, so a point
                    // is added only if it lies on the target itself.
                    pm.Add((pt1.N_kN, pt1.Mx_kNm));
                }
            }
        }

        // Along each theta curve.
        for (var t = 0; t < surface.ThetaCount; t++)
        {
            var curve = surface.SurfacePoints[t];
            for (var p = 0; p < surface.PointsPerCurve - 1; p++)
            {
                var pt1 = curve[p];
                var pt2 = curve[p + 1];

                if ((pt1.My_kNm - targetMy_kNm) * (pt2.My_kNm - targetMy_kNm) > 0)
                    continue;

                var myRange = pt2.My_kNm - pt1.My_kNm;
                // Unlike the pass across theta curves, a segment flat in My is skipped here and
                // contributes no point.
                if (Math.Abs(myRange) <= 1e-10) continue;

                var interpolationFactor = (targetMy_kNm - pt1.My_kNm) / myRange;
                var mx = pt1.Mx_kNm + interpolationFactor * (pt2.Mx_kNm - pt1.Mx_kNm);
                var n  = pt1.N_kN  + interpolationFactor * (pt2.N_kN  - pt1.N_kN);
                pm.Add((n, mx));
            }
        }

        return 
            BuildMNCut(pm, p => p.M, p => p.N);
    }

    /// <summary>
    /// Same two passes as AtConstantMy with the axes swapped: crossings of Mx are collected as N
    /// and My.
    /// </summary>
    public static List<InteractionPoint> AtConstantMx(Interaction3DSurface surface, double targetMx_kNm)
    {
        var pm = new List<(double N, double M)>();

        // Across neighbouring theta curves, at each point index.
        for (var p = 0; p < surface.PointsPerCurve; p++)
        {
            for (var t = 0; t < surface.ThetaCount; t++)
            {
                var nextT = (t + 1) % surface.ThetaCount;
                var pt1 = surface.SurfacePoints[t][p];
                var pt2 = surface.SurfacePoints[nextT][p];

                if ((pt1.Mx_kNm - targetMx_kNm) * (pt2.Mx_kNm - targetMx_kNm) > 0)
                    continue;

                var mxRange = pt2.Mx_kNm - pt1.Mx_kNm;
                if (Math.Abs(mxRange) > 1e-10)
                {
                    var interpolationFactor = (targetMx_kNm - pt1.Mx_kNm) / mxRange;
                    var my = pt1.My_kNm + interpolationFactor * (pt2.My_kNm - pt1.My_kNm);
                    var n  = pt1.N_kN  + interpolationFactor * (pt2.N_kN  - pt1.N_kN);
                    pm.Add((n, my));
                }
                else if (Math.Abs(pt1.Mx_kNm - targetMx_kNm) < 1e-10)
                {
                    pm.Add((pt1.N_kN, pt1.My_kNm));
                }
            }
        }

        // Along each theta curve.
        for (var t = 0; t < surface.ThetaCount; t++)
        {
            var curve = surface.SurfacePoints[t];
            for (var p = 0; p < surface.PointsPerCurve - 1; p++)
            {
                var pt1 = curve[p];
                var pt2 = curve[p + 1];

                if ((pt1.Mx_kNm - targetMx_kNm) * (pt2.Mx_kNm - targetMx_kNm) > 0)
                    continue;

                var mxRange = pt2.Mx_kNm - pt1.Mx_kNm;
                if (Math.Abs(mxRange) <= 1e-10) continue;

                var interpolationFactor = (targetMx_kNm - pt1.Mx_kNm) / mxRange;
                var my = pt1.My_kNm + interpolationFactor * (pt2.My_kNm - pt1.My_kNm);
                var n  = pt1.N_kN  + interpolationFactor * (pt2.N_kN  - pt1.N_kN);
                pm.Add((n, my));
            }
        }

        return 
            BuildMNCut(pm, p => p.M, p => p.N);
        
    }

    /// <summary>
    /// Only the first segment that brackets targetN_kN is used, so a curve whose N crosses the
    /// target more than once yields one point. The result is null for curves shorter than two
    /// points or curves that never reach the target.
    /// </summary>
    private static Interaction3DPoint? InterpolateAtN(Interaction3DPoint[] curve, double targetN_kN)
    {
        if (curve.Length < 2)
            return null;

        for (var p = 0; p < curve.Length - 1; p++)
        {
            var pt1 = curve[p];
            var pt2 = curve[p + 1];

            if ((pt1.N_kN - targetN_kN) * (pt2.N_kN - targetN_kN) > 0)
                continue;

            var nRange = pt2.N_kN - pt1.N_kN;
            // Both ends of a bracketing segment this flat lie within tolerance of the target, so
            // pt1 is returned without dividing.
            if (Math.Abs(nRange) < 1e-10)
                return pt1;

            var interpolationFactor = (targetN_kN - pt1.N_kN) / nRange;

            // N is fixed by construction, not "interpolated" from the bracketing points.
            return new Interaction3DPoint(
                targetN_kN,
                pt1.Mx_kNm + interpolationFactor * (pt2.Mx_kNm - pt1.Mx_kNm),
                pt1.My_kNm + interpolationFactor * (pt2.My_kNm - pt1.My_kNm));
        }

        return null;
    }

    private static List<InteractionPoint> BuildMNCut<T>(
        List<T> intersections,
        Func<T, double> getMoment,
        Func<T, double> getN)
    {
        if (intersections.Count == 0)
            return [];

        // Points whose N and moment agree to one decimal place are merged, keeping the one with
        // the lowest N, then the lowest moment.
        var uniquePoints = intersections
            .Select(p => (N: getN(p), M: getMoment(p)))
            .GroupBy(p => (Math.Round(p.N, 1), Math.Round(p.M, 1)))
            .Select(g => g.OrderBy(p => p.N).ThenBy(p => p.M).First())
            .ToList();

        if (uniquePoints.Count < 2)
            return [.. uniquePoints.Select(p => new InteractionPoint(p.N, p.M))];

        // Sorting by direction from the mean point turns the crossings into a loop around it.
        // Atan2 runs from -π to π, so the loop starts just past the negative-moment direction and
        // turns counterclockwise in the moment–N plane.
        var centroidM = uniquePoints.Average(p => p.M);
        var centroidN = uniquePoints.Average(p => p.N);

        var sortedPoints = uniquePoints
            .OrderBy(p => Math.Atan2(p.N - centroidN, p.M - centroidM))
            .ToList();

        var points = sortedPoints.Select(p => new InteractionPoint(p.N, p.M)).ToList();

        // Two points form a segment rather than a polygon, so only three or more get the closing
        // point.
        if (points.Count> 2)
            points.Add(points[0]);

        return points;
    }
    }
