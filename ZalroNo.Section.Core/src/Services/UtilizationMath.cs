using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

namespace ZalroNo.Section.Core.Services;

public static class UtilizationMath
{
    private const double NoMomentCapacityAlongTheLoad = 0.0;

    public static UtilizationRay? TryComputeRay(Interaction3DPoint load, Interaction3DSurface surface, double zScale, double warningThreshold, double failureThreshold)
    {
        // Fewer than two meridians, or fewer than two points per meridian, cannot form a triangle.
        // Such a surface goes to the 2D walk, which does its own zero-load check.
        if (surface.ThetaCount < 2 || surface.PointsPerCurve < 2)
        {
            return TryComputeRayChordWalk(load, surface, zScale, warningThreshold, failureThreshold);
        }

        if (IsZeroLoad(load, zScale))
        {
            return null;
        }

        double dxLoad = load.Mx_kNm;
        double dyLoad = load.My_kNm;
        double dzLoad = load.N_kN * zScale;

        Interaction3DPoint[][] pts = surface.SurfacePoints;
        int nTheta = surface.ThetaCount;
        int nPts = surface.PointsPerCurve;

        double tMin = double.PositiveInfinity;

        for (int t = 0; t < nTheta; t++)
        {
            // Wraps the last meridian back to the first so the triangulated surface closes around
            // the axial axis.
            int tNext = (t + 1) % nTheta;
            Interaction3DPoint[] curA = pts[t];
            Interaction3DPoint[] curB = pts[tNext];

            for (int k = 0; k < nPts - 1; k++)
            {
                double ax0 = curA[k].Mx_kNm, ay0 = curA[k].My_kNm, az0 = curA[k].N_kN * zScale;
                double bx0 = curB[k].Mx_kNm, by0 = curB[k].My_kNm, bz0 = curB[k].N_kN * zScale;
                double ax1 = curA[k + 1].Mx_kNm, ay1 = curA[k + 1].My_kNm, az1 = curA[k + 1].N_kN * zScale;
                double bx1 = curB[k + 1].Mx_kNm, by1 = curB[k + 1].My_kNm, bz1 = curB[k + 1].N_kN * zScale;

                // Each quad between neighbouring meridians is split into two triangles that share
                // the diagonal from curA[k] to curB[k+1]. Both are tested, and the nearest hit is
                // kept.
                if (RayTriangleIntersect(0, 0, 0, dxLoad, dyLoad, dzLoad, ax0, ay0, az0, bx0, by0, bz0, bx1, by1, bz1, out double t1))
                {
                    if (t1 < tMin) tMin = t1;
                }

                if (RayTriangleIntersect(0, 0, 0, dxLoad, dyLoad, dzLoad, ax0, ay0, az0, bx1, by1, bz1, ax1, ay1, az1, out double t2))
                {
                    if (t2 < tMin) tMin = t2;
                }
            }
        }

        if (double.IsPositiveInfinity(tMin))
        {
            return null;
        }

        // The direction is the load itself, not normalised, so tMin is the factor the load can
        // grow by before it reaches the surface. tMin 2 gives ratio 0.5; tMin 0.8 gives 1.25.
        double ratio = 1.0 / tMin;
        // Built from the unscaled load, so N comes back in kN rather than on the zScale-scaled
        // axis used for the intersection.
        Interaction3DPoint intersection = new(load.N_kN * tMin, load.Mx_kNm * tMin, load.My_kNm * tMin);
        UtilizationStatus status = GetUtilizationStatus(ratio, warningThreshold, failureThreshold);
        return new UtilizationRay(load, intersection, ratio, status);
    }

    public static double? TryComputeRatio(Interaction3DPoint load, Interaction3DSurface surface, double zScale)
    {
        if (IsZeroLoad(load, zScale))
        {
            return 0.0;
        }

        // The 1.0 thresholds only fill the status arguments; just the ratio is read. A zero load
        // reports 0.0 above, while a ray that misses still gives null.
        return TryComputeRay(load, surface, zScale, 1.0, 1.0)?.Ratio;
    }

    private static bool IsZeroLoad(Interaction3DPoint load, double zScale)
    {
        double dz = load.N_kN * zScale;
        // Compares the squared length against 1e-20, so any scaled load shorter than 1e-10 counts
        // as zero.
        return load.Mx_kNm * load.Mx_kNm + load.My_kNm * load.My_kNm + dz * dz < 1e-20;
    }

    /// <summary>
    /// Exact ray–surface intersection for a section whose axial force does not change with the beam
    /// location: every load on the beam's centreline carries the design E<sub>d</sub>, so its scaled
    /// axial coordinate is fixed and the ray from the origin through the applied moment meets the
    /// surface once — along the waist where that constant position crosses it.
    /// </summary>
    /// <param name="load">The non-zero applied bending moment, kN·m.</param>
    /// <param name="surface">The triangulated axial-moment surface.</param>
    /// <param name="zScale">The axial injection scale <c>kZ</c>.</param>
    /// <returns>
    /// The ray parameter of the single intersection, or <see langword="null"/> when the ray does
    /// not meet the surface — the design E<sub>d</sub> / ϰ* pair leaves the diagram, and the
    /// capacity is read from the section's limit axial force instead.
    /// </returns>
    public static double? TryComputeConstantAxialScale(Interaction3DPoint load, Interaction3DSurface surface, double zScale)
    {
        if (surface.ThetaCount < 2 || surface.PointsPerCurve < 2)
        {
            return null;
        }

        double dxLoad = load.Mx_kNm;
        double dyLoad = load.My_kNm;
        // With no moment the horizontal ray has no direction, so no scale can be read.
        if (dxLoad * dxLoad + dyLoad * dyLoad < 1e-20)
        {
            return null;
        }

        double dz = load.N_kN * zScale;
        Interaction3DPoint[][] pts = surface.SurfacePoints;

        double tMin = double.PositiveInfinity;

        for (int t = 0; t < surface.ThetaCount; t++)
        {
            int tNext = (t + 1) % surface.ThetaCount;
            Interaction3DPoint[] curA = pts[t];
            Interaction3DPoint[] curB = pts[tNext];

            for (int k = 0; k < surface.PointsPerCurve - 1; k++)
            {
                double ax0 = curA[k].Mx_kNm, ay0 = curA[k].My_kNm, az0 = curA[k].N_kN * zScale;
                double bx0 = curB[k].Mx_kNm, by0 = curB[k].My_kNm, bz0 = curB[k].N_kN * zScale;
                double ax1 = curA[k + 1].Mx_kNm, ay1 = curA[k + 1].My_kNm, az1 = curA[k + 1].N_kN * zScale;
                double bx1 = curB[k + 1].Mx_kNm, by1 = curB[k + 1].My_kNm, bz1 = curB[k + 1].N_kN * zScale;

                // The ray starts at the load's scaled axial level and moves only in moment, so
                // tMin is the factor the moment can grow by at constant N. A tMin of 1.25 leaves
                // 25% more moment.
                if (RayTriangleIntersect(0, 0, dz, dxLoad, dyLoad, 0, ax0, ay0, az0, bx0, by0, bz0, bx1, by1, bz1, out double t1) && t1 < tMin)
                {
                    tMin = t1;
                }

                if (RayTriangleIntersect(0, 0, dz, dxLoad, dyLoad, 0, ax0, ay0, az0, bx1, by1, bz1, ax1, ay1, az1, out double t2) && t2 < tMin)
                {
                    tMin = t2;
                }
            }
        }

        if (!double.IsPositiveInfinity(tMin))
        {
            return tMin;
        }

        // The ray does not meet the surface through its closed caps: it grazes the limb axis itself,
        // where the two μ-sweeps are both flat, or its moment points back the way it came and it
        // leaves through the same gap. A load held within the balanced compression and tension must
        // cross — when the axial force is held crossing, the point that anchors the crossing lies on
        // the ray — but a pair with the same sign on both sides says out of reach, and the section is
        // then read against its axial limit.
        return HeldWithinEveryMeridian(surface, load.N_kN) ? 0.0 : null;
    }

    /// <summary>Whether the axial force is held, in its own sense, by every meridian's capped limbs.</summary>
    private static bool HeldWithinEveryMeridian(Interaction3DSurface surface, double nEdKn)
    {
        int sign = Math.Sign(nEdKn);
        if (sign == 0)
        {
            return false;
        }

        foreach (Interaction3DPoint[] meridian in surface.SurfacePoints)
        {
            // The comparison is strict: a meridian whose largest same-sense force only equals
            // nEdKn does not hold it. With no meridians at all the check returns true.
            if (!meridian.Any(point => Math.Sign(point.N_kN) == sign && Math.Abs(point.N_kN) > Math.Abs(nEdKn)))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The capacity a section whose surface holds no meeting with its design load's bend still has
    /// in that loaded sense: the strongest axial force any meridian of it carries, alone and with
    /// no moment at all — on the limb a negative E<sub>d</sub> is read against, the compression
    /// limit, where the ratio keeps falling instead of sticking.
    /// </summary>
    /// <returns>
    /// The supporting strongest axial force, kN, or <see langword="null"/> when no meridian
    /// carries a force with the load's sense — a zero axial load is no basis for saying one
    /// remains.
    /// </returns>
    public static double? TryReadAxialCapacity(Interaction3DSurface surface, double nEdKn)
    {
        int sign = Math.Sign(nEdKn);
        if (sign == 0)
        {
            return null;
        }

        // Starting at zero means only forces in the load's sense can replace it. The signed value
        // is kept, so for nEdKn -300 and points at -900 and -1200 the result is -1200.
        double strongest = 0.0;
        foreach (Interaction3DPoint[] meridian in surface.SurfacePoints)
        {
            foreach (Interaction3DPoint point in meridian)
            {
                if (Math.Sign(point.N_kN) == sign && Math.Abs(point.N_kN) > Math.Abs(strongest))
                {
                    strongest = point.N_kN;
                }
            }
        }

        return strongest == 0.0 ? null : strongest;
    }

    /// <summary>
    /// Möller–Trumbore ray-triangle intersection. Returns the parametric
    /// distance <paramref name="t"/> along the ray from origin (<paramref name="ox"/>, <paramref name="oy"/>, <paramref name="oz"/>).
    /// </summary>
    private static bool RayTriangleIntersect(
        double ox, double oy, double oz,
        double dx, double dy, double dz,
        double v0x, double v0y, double v0z,
        double v1x, double v1y, double v1z,
        double v2x, double v2y, double v2z,
        out double t)
    {
        t = 0.0;
        const double eps = 1e-12;

        double e1x = v1x - v0x, e1y = v1y - v0y, e1z = v1z - v0z;
        double e2x = v2x - v0x, e2y = v2y - v0y, e2z = v2z - v0z;

        double px = dy * e2z - dz * e2y;
        double py = dz * e2x - dx * e2z;
        double pz = dx * e2y - dy * e2x;

        double det = e1x * px + e1y * py + e1z * pz;
        // A near-zero determinant means the ray runs parallel to the triangle's plane or the
        // triangle is degenerate, for example when two surface points coincide.
        if (Math.Abs(det) < eps)
        {
            return false;
        }

        double invDet = 1.0 / det;
        double tx = ox - v0x, ty = oy - v0y, tz = oz - v0z;

        double u = (tx * px + ty * py + tz * pz) * invDet;
        const double eps2 = 1e-9;
        // The 1e-9 slack on the barycentric bounds keeps a ray that passes exactly through a
        // shared edge or vertex from slipping between two adjacent triangles.
        if (u < -eps2 || u > 1.0 + eps2)
        {
            return false;
        }

        double qx = ty * e1z - tz * e1y;
        double qy = tz * e1x - tx * e1z;
        double qz = tx * e1y - ty * e1x;

        double v = (dx * qx + dy * qy + dz * qz) * invDet;
        if (v < -eps2 || u + v > 1.0 + eps2)
        {
            return false;
        }

        // Because the direction is never normalised here, t counts multiples of the direction
        // vector, not length. Callers read it directly as a load multiplier.
        t = (e2x * qx + e2y * qy + e2z * qz) * invDet;
        // Hits at or behind the ray origin are rejected, so only a crossing in the load's own
        // sense counts.
        return t > 1e-10;
    }

    private static UtilizationRay? TryComputeRayChordWalk(Interaction3DPoint load, Interaction3DSurface surface, double zScale, double warningThreshold, double failureThreshold)
    {
        if (surface.ThetaCount < 1 || surface.PointsPerCurve < 1)
        {
            return null;
        }

        RayCastResult rayRes = RayCast(load, surface, zScale);
        if (rayRes.DLoad < 1e-10 || !rayRes.HitSegment)
        {
            return null;
        }

        // T is a distance along the unit ray direction and DLoad is the load's length in the same
        // scaled plane. With DLoad 50 and T 200 the ratio is 0.25, and failScale 4 puts the
        // intersection at four times the load.
        double ratio = rayRes.DLoad / rayRes.T;
        double failScale = rayRes.T / rayRes.DLoad;
        Interaction3DPoint intersection = new(load.N_kN * failScale, load.Mx_kNm * failScale, load.My_kNm * failScale);
        UtilizationStatus status = GetUtilizationStatus(ratio, warningThreshold, failureThreshold);
        return new UtilizationRay(load, intersection, ratio, status);
    }

    /// <summary>
    /// Calculates the axial scale factor (<c>alpha</c>) for the injective 3D space.
    /// In EN 1992-1-1 sectional analyses, N is usually an order of magnitude larger 
    /// than Mx and My, which would skew the angular heatmap and radar polylines.
    /// Therefore, we inject an alpha shift = max(Moment) / max(Axial) to 
    /// proportionally disperse points in 3D for rendering purposes without affecting 
    /// true engineering magnitudes.
    /// </summary>
    public static double CalculateZScale(Interaction3DSurface surface)
    {
        double maxM = 0;
        double maxN = 0;

        foreach (Interaction3DPoint[] curve in surface.SurfacePoints)
        {
            foreach (Interaction3DPoint p in curve)
            {
                maxM = Math.Max(maxM, Math.Max(Math.Abs(p.Mx_kNm), Math.Abs(p.My_kNm)));
                maxN = Math.Max(maxN, Math.Abs(p.N_kN));
            }
        }

        // With maxM 300 kN·m and maxN 3000 kN the scale is 0.1. A surface with no moment spread or
        // no axial spread keeps 1.0, which avoids dividing by zero and flattening N.
        return maxM > 0 && maxN > 0 ? maxM / maxN : 1.0;
    }

    public static UtilizationStatus GetUtilizationStatus(double utilization, double warningThreshold,
        double failureThreshold)
    {
        // Failure is tested first, so it wins when both thresholds are equal, and reaching a
        // threshold exactly already counts. A NaN utilization matches neither check and reads
        // Safe.
        if (utilization >= failureThreshold)
        {
            return UtilizationStatus.Failure;
        }

        if (utilization >= warningThreshold)
        {
            return UtilizationStatus.Warning;
        }

        return UtilizationStatus.Safe;
    }

    /// <summary>
    /// HitSegment false with a non-zero DLoad marks a miss. T only carries meaning when HitSegment
    /// is true.
    /// </summary>
    internal readonly record struct RayCastResult(bool HitSegment, double T, double DLoad, double MaxProjection);

    internal static RayCastResult RayCast(Interaction3DPoint load, Interaction3DSurface surface,
        double zScale)
    {
        double dx = load.Mx_kNm;
        double dy = load.My_kNm;
        double dz = load.N_kN;

        // This check uses the unscaled components, each below 1e-10. The zero DLoad it returns
        // makes the chord walk report null.
        if (Math.Abs(dx) < 1e-10 && Math.Abs(dy) < 1e-10 && Math.Abs(dz) < 1e-10)
        {
            return new RayCastResult(false, 0.0, 0.0, 0.0);
        }

        // ULS failure state binds along the applied moment's own bending axis — the direction the
        // section ends up shortening along once its extreme fibre yields, which is not the
        // compressed corner's bearing and, for an unsymmetric section, not the direction the
        // moment happens to point either. Firstly determine the continuous angle θ along which this axis lies.
        double momentAngleDeg = UlsFailureStateResolver.BendingAxisRadians(dx, dy) * 180.0 / Math.PI;
        if (momentAngleDeg < 0) momentAngleDeg += 360.0;

        // Put reference to angle by TOTAL buckets count in interaction.
        double exactBucket = momentAngleDeg * surface.ThetaCount / 360.0;
        // The modulo maps a bucket equal to ThetaCount back to 0; this happens when a tiny
        // negative angle becomes 360.0 after the shift. With 36 meridians and 95°, exactBucket is
        // 9.5, b1 is 9, b2 is 10 and tLerp is 0.5.
        int b1 = (int)Math.Floor(exactBucket) % surface.ThetaCount;
        int b2 = (b1 + 1) % surface.ThetaCount;
        double tLerp = exactBucket - Math.Floor(exactBucket);

        // The injection fits into 3D heatmap
        Interaction3DPoint[] curve1 = surface.SurfacePoints[b1];
        Interaction3DPoint[] curve2 = surface.SurfacePoints[b2];

        double mLoad = Math.Sqrt(dx * dx + dy * dy);
        double nLoadScaled = dz * zScale;
        double d = Math.Sqrt(mLoad * mLoad + nLoadScaled * nLoadScaled);
        // A pure axial load with zScale 0 ends here, since its scaled length is zero.
        if (d < 1e-10)
        {
            return new RayCastResult(false, 0.0, 0.0, 0.0);
        }

        // The surface may carry fewer discretisation points than the count the bucket curve is
        // meant to have, e.g. a surface generated in a previous session.
        int segments = Math.Min(curve1.Length, curve2.Length);

        // Using actual entry projected, never overwrite the projection of load type constantly with 0.
        Interaction3DPoint p1 = curve1[0];
        Interaction3DPoint p2 = curve2[0];

        // Each point of the interpolated curve goes into a 2D plane. Its x is the moment's signed
        // magnitude along the load's moment direction and its z is the scaled axial force,
        // matching the ray direction (mLoad, nLoadScaled).
        double mx = p1.Mx_kNm + tLerp * (p2.Mx_kNm - p1.Mx_kNm);
        double my = p1.My_kNm + tLerp * (p2.My_kNm - p1.My_kNm);
        double n = p1.N_kN + tLerp * (p2.N_kN - p1.N_kN);

        double x0 = InteractionRaySolver.MagnitudeSignedAlong(mx, my, dx, dy);
        double z0 = n * zScale;

        // Thanks to the absence of `0` as the forcibly initiated starting point,
        // Maximum projection achieved here confirms precisely the theoretical fail point maximum.
        double maxProj = (x0 * (mLoad / d)) + (z0 * (nLoadScaled / d));

        for (int kk = 1; kk < segments; kk++)
        {
            p1 = curve1[kk];
            p2 = curve2[kk];

            mx = p1.Mx_kNm + tLerp * (p2.Mx_kNm - p1.Mx_kNm);
            my = p1.My_kNm + tLerp * (p2.My_kNm - p1.My_kNm);
            n = p1.N_kN + tLerp * (p2.N_kN - p1.N_kN);

            double x1 = InteractionRaySolver.MagnitudeSignedAlong(mx, my, dx, dy);
            double z1 = n * zScale;

            double thisProj = (x1 * (mLoad / d)) + (z1 * (nLoadScaled / d));
            if (thisProj > maxProj) maxProj = thisProj;

            // The first crossing in point order is returned, not the nearest. maxProj then covers
            // only the points walked so far.
            if (TryIntersectRaySegment(mLoad, nLoadScaled, x0, z0, x1, z1, out double tLambda))
            {
                return new RayCastResult(true, tLambda, d, maxProj);
            }

            x0 = x1;
            z0 = z1;
        }

        // Total Miss okay returns tracking specific MaxProjection sizes.
        return new RayCastResult(false, 0.0, d, maxProj);
    }

    /// <summary>
    /// Intersect ray with origin (0,0) and direction (rx,rz) with segment p0 + s(p1-p0).
    /// Returns true if the intersection lies on the segment; t is the distance along the ray.
    /// </summary>
    private static bool TryIntersectRaySegment(double rx, double rz, double x0, double y0, double x1, double y1,
        out double t)
    {
        // Segment: p = p0 + t(p1 - p0)
        // Ray: P = t' * R
        // t' * rx = x0 + t * dx
        // t' * rz = y0 + t * dy
        // Cross product det: rx * dy - rz * dx = R x D

        double dx = x1 - x0;
        double dy = y1 - y0;

        // Normalize ray direction to avoid large numbers
        double len = Math.Sqrt(rx * rx + rz * rz);
        // The direction is normalised so that t comes out as a Euclidean distance. Callers must
        // pass a non-zero direction, which RayCast ensures by rejecting d below 1e-10.
        double nx = rx / len;
        double nz = rz / len;

        double det = nx * (-dy) - nz * (-dx);
        if (Math.Abs(det) < 1e-10)
        {
            t = 0;
            return false; // Parallel or collinear
        }

        t = (y0 * dx - x0 * dy) / det;
        double s = (y0 * nx - x0 * nz) / det; // Position along segment

        // The 1e-10 slack on s lets a crossing at the shared endpoint of two consecutive chords
        // count. t must be positive, so the origin itself is never a hit.
        return t > 1e-10 && s >= -1e-10 && s <= 1.0 + 1e-10;
    }
}
