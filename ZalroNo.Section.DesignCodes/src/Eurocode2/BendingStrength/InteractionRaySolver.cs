using ZalroNo.Section.Analysis;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>
/// Ray geometry for the directional bending checks. The load is scaled along its own ray until it
/// reaches the interaction surface of the section. That surface is read either off constant-axial
/// slices of the interaction volume or off 2D <c>UltimateBendingCapacity</c> solves about a fixed
/// bending axis.
/// </summary>
internal static class InteractionRaySolver
{
    /// <summary>
    /// Relative tolerance the radial intercept is bracketed to.
    /// </summary>
    internal const double RadialScaleTolerance = 1e-7;

    /// <summary>
    /// Scale multiplies the whole load (N, Mx, My) together.
    /// </summary>
    internal readonly record struct BiaxialRadialSolution(double Scale, Angle FailureBendingAxis);

    /// <summary>
    /// The radial intercept of the loading direction on the constant-axial slices of the
    /// interaction volume. It is the scale at which the scaled moment magnitude leaves the slice's
    /// moment band along the load azimuth. The in-plane bending axis of the governing band face
    /// is returned with it.
    /// </summary>
    internal static BiaxialRadialSolution? FindRadialScaleBiaxial(
        ConcreteSection section,
        double nKn,
        double mxKnm,
        double myKnm,
        CancellationToken ct)
    {
        double phi = UlsFailureStateResolver.LoadAzimuthRadians(mxKnm, myKnm);
        double mEd = Math.Sqrt(mxKnm * mxKnm + myKnm * myKnm);
        // Below 1e-3 kNm the load azimuth is not meaningful, so no ray is defined.
        if (mEd < 1e-3) return null;

        // Pure bending: the ray is read directly off the N = 0 slice along the load azimuth.
        if (Math.Abs(nKn) < 1e-3)
        {
            if (DirectionalMomentCapacity(section, 0.0, phi, ct) is not DirectionalReading.Crossed c ||
                c.MagnitudeKnm <= 0) return null;
            // Capacity 300 kNm with mEd 120 kNm gives scale 2.5.
            return new BiaxialRadialSolution(c.MagnitudeKnm / mEd, c.FailureBendingAxis);
        }

        Angle failureAxis = Angle.Zero;
        double? G(double scale)
        {
            var slice = section.GetSlicedInteractionCurve(
                new InteractionSliceConstraint.ConstantAxial(Force.FromKilonewtons(scale * nKn)), ct);
            // An axial level outside the section's range counts as beyond the surface, which
            // drives the bracket toward smaller scales.
            if (slice.OutOfRangeCause != null) return double.PositiveInfinity;
            var ring = slice.ClosedRing;
            // A missing ring aborts the whole search, unlike the out-of-range case.
            if (ring == null) return null;
            if (BandAlong(ring, phi) is not { } band) return double.PositiveInfinity;
            // The residual is negative only while scale*mEd lies strictly between Near and Far.
            // With Near 0, Far 200 and mEd 50, scale 2 gives max(-100, -100) = -100 (inside), and
            // scale 5 gives +50 (outside).
            double far = scale * mEd - band.Far, near = band.Near - scale * mEd;
            // failureAxis keeps the face from the most recent G call. The returned midpoint
            // therefore carries the axis of the last probe, not one evaluated at the midpoint
            // itself.
            failureAxis = far >= near ? band.FarAxis : band.NearAxis;
            return Math.Max(far, near);
        }

        // Geometric bracket search: the ray half-extent is monotonic in the scale (convexity).
        double? g1 = G(1.0);
        if (g1 == null) return null;
        double lo, hi;
        if (g1.Value <= 0)
        {
            lo = 1.0; hi = 1.0;
            bool bracketed = false;
            for (int i = 0; i < 60; i++)
            {
                // 60 growth steps of 1.4 reach a scale of about 6e8 before giving up.
                hi *= 1.4;
                double? gh = G(hi);
                if (gh == null) return null;
                if (gh.Value >= 0) { bracketed = true; break; }
                lo = hi;
            }
            if (!bracketed) return null;
        }
        else
        {
            hi = 1.0; lo = 1.0;
            bool bracketed = false;
            for (int i = 0; i < 60; i++)
            {
                lo /= 1.4;
                double? gl = G(lo);
                if (gl == null) return null;
                if (gl.Value <= 0) { bracketed = true; break; }
                hi = lo;
            }
            if (!bracketed) return null;
        }

        for (int i = 0; i < 24; i++)
        {
            double mid = 0.5 * (lo + hi);
            // The stop width is relative to the midpoint. A 1.4 bracket (width 0.4·lo) needs about
            // 12 halvings, so 24 is a cap.
            if (hi - lo < 1e-4 * mid)
                return new BiaxialRadialSolution(mid, failureAxis);
            double? gm = G(mid);
            if (gm == null) return null;
            if (gm.Value < 0) lo = mid; else hi = mid;
        }
        return new BiaxialRadialSolution(0.5 * (lo + hi), failureAxis);
    }

    /// <summary>
    /// The moment-branch band along the ray from the origin at azimuth <paramref name="phiRad"/>:
    /// the distances of the near and far ring crossings, each with its in-plane moment direction.
    /// When the ring encloses the origin the band starts at the origin. Null when the ray has no
    /// crossing, or no far crossing beyond the first one.
    /// </summary>
    private static Band? BandAlong(IReadOnlyList<SolvedEnvelopePoint> ring, double phiRad)
    {
        var mx = new double[ring.Count];
        var my = new double[ring.Count];
        var theta = new double[ring.Count];
        for (int s = 0; s < ring.Count; s++)
        {
            mx[s] = ring[s].Forces.M_x.KilonewtonMeters;
            my[s] = ring[s].Forces.M_y.KilonewtonMeters;
            theta[s] = ring[s].Theta.Radians;
        }
        // Close the polyline.
        mx[^1] = mx[0];
        // RayHits and EnclosesOrigin only walk consecutive pairs, so the arrays must end where
        // they start.
        my[^1] = my[0];

        var hits = RayHits(mx, my, Math.Cos(phiRad), Math.Sin(phiRad))
            .OrderBy(h => h.Distance).ToList();
        if (hits.Count == 0) return null;
        var first = hits[0];

        // Interior origin: the band runs from the origin to the first crossing.
        if (EnclosesOrigin(mx, my))
            return new Band(0.0, first.Distance, AxisAt(first), AxisAt(first));

        // Exterior origin: the first hit is the near face of the moment branch; its far face is
        // the first hit beyond the first one.
        var far = hits.FirstOrDefault(h => h.Distance > first.Distance * (1 + 1e-9));
        // FirstOrDefault yields a default RayHit with Distance 0 when nothing lies beyond the
        // first hit. Real hits always have t > 1e-10, so Distance <= 0 means there is no far face.
        if (far.Distance <= 0) return null;
        return new Band(first.Distance, far.Distance, AxisAt(first), AxisAt(far));

        // SegmentIndex + 1 is always valid because hits only come from segments i < Length - 1.
        Angle AxisAt(RayHit hit) => Angle.FromRadians(
            WrapToPi(theta[hit.SegmentIndex] + hit.SegmentFraction *
                     ShortestAngleStep(theta[hit.SegmentIndex], theta[hit.SegmentIndex + 1])));
    }

    /// <summary>A moment-branch band along a ray: near/far signed distances, with each face's in-plane moment direction.</summary>
    private readonly record struct Band(double Near, double Far, Angle NearAxis, Angle FarAxis);

    private static bool EnclosesOrigin(double[] mx, double[] my)
    {
        double total = 0;
        for (int s = 0; s + 1 < mx.Length; s++)
        {
            double cross = mx[s] * my[s + 1] - my[s] * mx[s + 1];
            double dot = mx[s] * mx[s + 1] + my[s] * my[s + 1];
            total += Math.Atan2(cross, dot);
        }
        // Signed turning angles sum to about ±2π around an enclosed origin and about 0 otherwise,
        // so π splits the two cases.
        return Math.Abs(total) > Math.PI;
    }

    /// <summary>The forward-ray reading at one axial slice: the moment capacity along the load and its in-plane bending axis.</summary>
    internal abstract record DirectionalReading
    {
        /// <summary>
        /// The private constructor limits the hierarchy to the three nested cases.
        /// </summary>
        private DirectionalReading()
        {
        }

        /// <summary>The section does not fail along the load's own ray at this axial.</summary>
        public sealed record NoneAlongTheLoad : DirectionalReading;

        /// <summary>The ray crosses the slice ring; the closest crossing is reported.</summary>
        public sealed record Crossed(double MagnitudeKnm, Angle FailureBendingAxis) : DirectionalReading;

        /// <summary>No admissible ring at this axial (section cannot carry it).</summary>
        public sealed record NoRing : DirectionalReading;
    }

    private readonly record struct RayHit(double Distance, int SegmentIndex, double SegmentFraction);

    /// <summary>
    /// The moment capacity along the load azimuth on the constant-axial slice at
    /// <paramref name="nKn"/>: the closest forward crossing of the slice ring, with the in-plane
    /// bending axis interpolated at the crossing.
    /// </summary>
    internal static DirectionalReading DirectionalMomentCapacity(
        ConcreteSection section, double nKn, double phiRad, CancellationToken ct)
    {
        var ring = section.GetSlicedInteractionCurve(
            new InteractionSliceConstraint.ConstantAxial(Force.FromKilonewtons(nKn)), ct).ClosedRing;
        if (ring == null) return new DirectionalReading.NoRing();

        var mx = new double[ring.Count];
        var my = new double[ring.Count];
        var theta = new double[ring.Count];
        for (int s = 0; s < ring.Count; s++)
        {
            mx[s] = ring[s].Forces.M_x.KilonewtonMeters;
            my[s] = ring[s].Forces.M_y.KilonewtonMeters;
            theta[s] = ring[s].Theta.Radians;
        }
        // The direction is a unit vector, so Distance is the moment magnitude in kNm.
        var hit = FindRayPolylineIntersection(mx, my, Math.Cos(phiRad), Math.Sin(phiRad));
        if (hit == null || hit.Value.Distance <= 0) return new DirectionalReading.NoneAlongTheLoad();
        double thetaA = theta[hit.Value.SegmentIndex];
        // Interpolating along the shortest rotation keeps a segment from 3.0 to -3.0 rad on the
        // short 0.283 rad arc through π, not the long way through 0.
        double step = ShortestAngleStep(thetaA, theta[hit.Value.SegmentIndex + 1]);
        return new DirectionalReading.Crossed(
            hit.Value.Distance,
            Angle.FromRadians(WrapToPi(thetaA + hit.Value.SegmentFraction * step)));
    }

    /// <summary>
    /// Signed smallest rotation taking direction <paramref name="fromRad"/> to
    /// <paramref name="toRad"/>, in (-pi, pi].
    /// </summary>
    private static double ShortestAngleStep(double fromRad, double toRad)
    {
        return WrapToPi(toRad - fromRad);
    }

    private static double WrapToPi(double rad)
    {
        // C# % keeps the dividend's sign, giving (-2π, 2π). The two corrections map it into (-π,
        // π]; for example, -4 becomes 2.283.
        double d = rad % (2 * Math.PI);
        if (d > Math.PI) d -= 2 * Math.PI;
        if (d <= -Math.PI) d += 2 * Math.PI;
        return d;
    }

    /// <summary>
    /// Radial scale: the smallest scale along (nKn, |m|) at which the ray meets the (N, signed M)
    /// polyline of the curve, or null when the ray has no intersection.
    /// </summary>
    internal static double? FindRadialScale(
        List<UltimateBendingResults> curve, double nKn, double mxKnm, double myKnm)
    {
        var nB = new double[curve.Count];
        var mB = new double[curve.Count];
        for (int i = 0; i < curve.Count; i++)
        {
            nB[i] = -curve[i].N.Kilonewtons;
            // Capacity moments are signed by whether they point with or against the load moment. A
            // zero dot product counts as positive.
            mB[i] = MagnitudeSignedAlong(curve[i].M_x.KilonewtonMeters, curve[i].M_y.KilonewtonMeters, mxKnm, myKnm);
        }
        // The direction (nKn, mEd) is not normalised, so Distance is a load scale factor; t = 1
        // means the unscaled load sits on the curve.
        var hit = FindRayPolylineIntersection(nB, mB, nKn, Math.Sqrt(mxKnm * mxKnm + myKnm * myKnm));
        return hit?.Distance;
    }

    /// <summary>
    /// Fixed-axis radial scale: at each trial scale a single 2D UltimateBendingCapacity problem is
    /// solved about <paramref name="bendingAxis"/> for the scaled axial force, and the scaled
    /// moment magnitude is compared with the capacity. The sign change is bracketed outward or
    /// inward from <paramref name="chordScale"/> and refined by an Illinois regula falsi; the
    /// returned scale is the feasible end of the bracket. Null when no bracket is found or the
    /// analysis fails.
    /// </summary>
    internal static double? RadialScaleAtFixedAxial(
        ConcreteSection section, Angle bendingAxis, double nKn,
        double mxKnm, double myKnm, double chordScale, CancellationToken ct)
    {
        double mEd = Math.Sqrt(mxKnm * mxKnm + myKnm * myKnm);
        double? Residual(double scale)
        {
            UltimateBendingResults r;
            try
            {
                r = section.UltimateBendingCapacity(Force.FromKilonewtons(scale * nKn), bendingAxis, ct);
            }
            catch (AxialCapacityExceededError)
            {
                // Exceeding the axial capacity counts as outside the surface, so the bracket keeps
                // shrinking the scale.
                return double.PositiveInfinity;
            }
            catch (AnalysisError)
            {
                // Any other analysis failure aborts the whole search with null.
                return null;
            }
            return scale * mEd - MagnitudeSignedAlong(
                r.M_x.KilonewtonMeters, r.M_y.KilonewtonMeters, mxKnm, myKnm);
        }

        double? g0 = Residual(chordScale);
        if (g0 == null) return null;
        // An exact zero residual means the chord scale already lies on the capacity.
        if (g0.Value == 0) return chordScale;

        double lo, hi, gLo, gHi;
        bool bracketed = false;
        if (g0.Value < 0)
        {
            // Inside the capacity at the chord scale: expand outward until the residual turns non-negative.
            lo = chordScale; gLo = g0.Value;
            hi = double.NaN; gHi = double.NaN;
            // Steps run 0.01, 0.02, ... 40.96, which is 13 probes. The farthest probe is about
            // 41.96 times chordScale.
            for (double step = 0.01; step <= 64.0; step *= 2)
            {
                double probe = chordScale * (1.0 + step);
                double? gp = Residual(probe);
                if (gp == null) return null;
                if (gp.Value >= 0) { hi = probe; gHi = gp.Value; bracketed = true; break; }
                lo = probe; gLo = gp.Value;
            }
        }
        else
        {
            // Outside the capacity at the chord scale: contract toward 0 until the residual turns non-positive.
            hi = chordScale; gHi = g0.Value;
            lo = double.NaN; gLo = double.NaN;
            for (double step = 0.01; step <= 64.0; step *= 2)
            {
                // The same 13 steps inward reach chordScale / 41.96 at the closest.
                double probe = chordScale / (1.0 + step);
                double? gp = Residual(probe);
                if (gp == null) return null;
                if (gp.Value <= 0) { lo = probe; gLo = gp.Value; bracketed = true; break; }
                hi = probe; gHi = gp.Value;
            }
        }
        if (!bracketed) return null;

        // Illinois regula falsi; falls back to bisection while the upper residual is unbounded.
        int side = 0;
        for (int i = 0; i < 100; i++)
        {
            // lo is only ever moved to a point with residual <= 0, so the returned scale never
            // lies on the failing side of the bracket.
            if (hi - lo <= RadialScaleTolerance * hi) return lo;
            // An infinite gHi comes from AxialCapacityExceededError. The secant formula is
            // unusable then, so the step bisects.
            double x = double.IsFinite(gHi) ? lo - gLo * (hi - lo) / (gHi - gLo) : 0.5 * (lo + hi);
            // Falls back to bisection when the secant point is not strictly inside (lo, hi). This
            // includes NaN, for which both comparisons are false.
            if (!(x > lo) || !(x < hi)) x = 0.5 * (lo + hi);
            double? gx = Residual(x);
            if (gx == null) return null;
            if (gx.Value <= 0)
            {
                lo = x; gLo = gx.Value;
                // Illinois step: when the same end is kept twice, halving the stale residual pulls
                // the next secant point toward it. Without this, one end can stall.
                if (side == -1) gHi *= 0.5;
                side = -1;
            }
            else
            {
                hi = x; gHi = gx.Value;
                if (side == 1) gLo *= 0.5;
                side = 1;
            }
        }
        return lo;
    }

    internal static double MagnitudeSignedAlong(double mx, double my, double alongX, double alongY)
    {
        double magnitude = Math.Sqrt(mx * mx + my * my);
        return (mx * alongX + my * alongY < 0) ? -magnitude : magnitude;
    }

    /// <summary>Closest ray–polyline crossing, or null when the ray misses (r = 0, or all parallel).</summary>
    private static RayHit? FindRayPolylineIntersection(double[] nSamples, double[] mSamples, double rN, double rM)
    {
        RayHit? best = null;
        foreach (var hit in RayHits(nSamples, mSamples, rN, rM))
            if (best == null || hit.Distance < best.Value.Distance) best = hit;
        return best;
    }

    /// <summary>Every ray–segment crossing of the direction (rN, rM), in segment order.</summary>
    private static IEnumerable<RayHit> RayHits(double[] nSamples, double[] mSamples, double rN, double rM)
    {
        if (Math.Abs(rN) < 1e-15 && Math.Abs(rM) < 1e-15) yield break;
        for (int i = 0; i < nSamples.Length - 1; i++)
        {
            if (TryIntersectRayWithSegment(rN, rM, nSamples[i], mSamples[i], nSamples[i + 1], mSamples[i + 1],
                    out double t, out double s))
                yield return new RayHit(t, i, Math.Clamp(s, 0.0, 1.0));
        }
    }

    private static bool TryIntersectRayWithSegment(
        double rN, double rM, double x0, double y0, double x1, double y1, out double t, out double s)
    {
        double ex = x1 - x0, ey = y1 - y0;
        double denom = rM * ex - rN * ey;
        if (Math.Abs(denom) < 1e-14) { t = 0; s = 0; return false; }
        t = (y0 * ex - x0 * ey) / denom;
        s = (rN * y0 - rM * x0) / denom;
        // The s tolerance lets a crossing through a shared vertex count on both adjacent segments.
        // BandAlong's 1e-9 relative filter skips that duplicate when it looks for the far face. t
        // > 1e-10 drops crossings at or behind the origin.
        return t > 1e-10 && s >= -1e-10 && s <= 1.0 + 1e-10;
    }
}
