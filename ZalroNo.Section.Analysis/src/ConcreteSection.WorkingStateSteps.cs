/*
 * Supports the working-state solve for a section. The strain plane u = [strain at the elastic
 * centroid, curvature multiplying y, curvature multiplying x] is evaluated over the outline
 * vertices. Helpers solve the 3×3 tangent system K·du = r, judge step size, descent and relative
 * residual, and package a converged plane as a WorkingState. Before that, ConvergedOrOutside
 * checks that the load lies inside the ultimate limit: against the constant-axial interaction
 * envelope when the integrand substitutes the stress block, otherwise against the ultimate
 * concrete strain. State shared across calls is the lazily built outline arrays and the single
 * cached integrand entry.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Numerics;
using System.Threading;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using UnitsNet;
using UnitsNet.Units;

using static System.Linq.Enumerable;
using static ZalroNo.Section.NumericExtensions.UnitsNetExtensions;

namespace ZalroNo.Section.Analysis;


public partial class ConcreteSection
{
    /// <summary>
    /// Gives the largest plane strain over the outline vertices, or the largest magnitude when
    /// absolute is set, read from OutlineOffsets as centroid-relative (x, y) pairs.
    /// </summary>
    private double OutlineStrainMax(ReadOnlySpan<double> u, bool absolute)
    {
        var offsets = OutlineOffsets;
        var u0 = u[0];
        var u1 = u[1];
        var u2 = u[2];

        double StrainAt(int i)
        {
            // For example, u = [0.001, 0.01, 0] at a vertex with y = 0.2 m gives 0.001 + 0.01·0.2
            // = 0.003.
            var e = u0 + u1 * offsets[i + 1] + u2 * offsets[i];
            return absolute ? Math.Abs(e) : e;
        }

        var result = StrainAt(0);
        if (double.IsNaN(result))
        {
            return result;
        }

        // Steps by two because each vertex takes an x and a y slot, and starts at the second
        // vertex because the first seeds the result.
        for (var i = 2; i < offsets.Length; i += 2)
        {
            var e = StrainAt(i);
            if (e > result)
            {
                result = e;
            }
            else if (double.IsNaN(e))
            {
                return e;
            }
        }

        return result;
    }

    /// <summary>
    /// Projects each vertex onto the direction (−sin θ, cos θ) and returns the spread between the
    /// extremes; a spread does not depend on the origin, so absolute coordinates serve, and θ = 0
    /// gives the section's y extent.
    /// </summary>
    private double OutlineDepthNormalTo(Angle theta)
    {
        var meters = OutlineMeters;
        var cosT = Math.Cos(theta.Radians);
        var sinT = Math.Sin(theta.Radians);
        var min = double.MaxValue;
        var result = double.MinValue;
        for (var i = 0; i < meters.Length; i += 2)
        {
            var depth = meters[i + 1] * cosT - meters[i] * sinT;
            result = Math.Max(result, depth);
            min = Math.Min(min, depth);
        }

        return result - min;
    }

    /// <summary>
    /// Built on first read from Points. It must keep x before y in each pair, because StrainAt
    /// reads index i as x and i + 1 as y.
    /// </summary>
    private double[] OutlineOffsets =>
        _outlineOffsets ??= Points.SelectMany(p => new[] { (p.X - ElasticCentroid.X).Meters, (p.Y - ElasticCentroid.Y).Meters }).ToArray();

    private double[] OutlineMeters =>
        _outlineMeters ??= Points.SelectMany(p => new[] { p.X.Meters, p.Y.Meters }).ToArray();

    /// <summary>
    /// Returns the cached working state integrand, built on first need.
    /// </summary>
    /// <param name="stressBlockParabola">The idealised concrete profile; identifies the cache entry, so passing a different parabola rebuilds against it.</param>
    /// <returns>The integrand for that profile.</returns>
    private WorkingStateIntegrand WorkingIntegrandFor(ParabolicRectangularProfile stressBlockParabola)
    {
        // The volatile read and write publish the entry across threads. Two threads that miss at
        // once both build an entry, the last write stays cached, and each returns the integrand it
        // built.
        var entry = Volatile.Read(ref _workingIntegrand);
        if (entry is not null && entry.Parabola == stressBlockParabola)
        {
            return entry.Integrand;
        }

        entry = new WorkingIntegrandEntry(stressBlockParabola, WorkingStateIntegrand.TryCreate(this, stressBlockParabola));
        Volatile.Write(ref _workingIntegrand, entry);
        return entry.Integrand;
    }

    private bool PastUltimate(ReadOnlySpan<double> u)
    {
        // The 1.0001 factor lets a limit strain of 0.0035 reach 0.00350035 before the plane counts
        // as past ultimate.
        return OutlineStrainMax(u, false) > ConcreteUltimateStrain * 1.0001;
    }

    private WorkingStateOutcome ConvergedOrOutside(WorkingStateIntegrand integrand, ReadOnlySpan<double> u, WorkingStateSums sums, Force N, Torque M_x, Torque M_y, CancellationToken ct)
    {
        // With a substituted stress block the envelope is checked in moment space at the applied
        // axial force; otherwise the peak outline strain alone decides.
        var side = integrand.SubstitutesStressBlock
            ? SideOfEnvelope(N, M_x.NewtonMeters, M_y.NewtonMeters, ct)
            : PastUltimate(u) ? EnvelopeSide.Outside : EnvelopeSide.Inside;

        if (side == EnvelopeSide.Outside)
        {
            return new WorkingStateOutcome.NoEquilibrium();
        }

        if (side == EnvelopeSide.Unknown)
        {
            AnalysisLog.NonConvergence("SolveWorkingState", N.Newtons, null, null);
            return new WorkingStateOutcome.NonConvergence();
        }

        // Only an inside verdict lets the solved plane be reported as converged.
        return Converged(integrand, u, in sums);
    }

    private WorkingStateOutcome.Converged Converged(WorkingStateIntegrand integrand, ReadOnlySpan<double> u, in WorkingStateSums sums)
    {
        var plane = new WorkingStrainPlane(u[0], u[1], u[2], ElasticCentroid);
        var maxStrain = OutlineStrainMax(u, false);
        var kappa = Math.Sqrt(u[1] * u[1] + u[2] * u[2]);
        // The angle is chosen so that OutlineDepthNormalTo's coordinate rises with strain, making
        // its spread times κ the strain range over the outline; with no curvature the angle
        // defaults to zero.
        var theta = kappa > 0d ? (-Math.Atan2(u[2], u[1])).Radians() : Angle.Zero;
        var depth = OutlineDepthNormalTo(theta);
        // Strain changes by κ per metre normal to the axis, so 0.0035 at κ = 0.01/m puts the axis
        // 0.35 m away. At zero curvature the distance is unbounded (UnitsNet holds no infinite
        // length), signed by the uniform strain.
        var neutralAxisDistance = kappa > 0d
            ? maxStrain / kappa
            : maxStrain >= 0d ? UnboundedDepth_m : -UnboundedDepth_m;

        // The fifth value is the least outline strain: with a peak of 0.0035, κ = 0.01/m and a
        // depth of 0.5 m it is 0.0035 − 0.005 = −0.0015.
        return new WorkingStateOutcome.Converged(new WorkingState(
            plane,
            theta,
            neutralAxisDistance.Meters(),
            maxStrain,
            maxStrain - kappa * depth,
            Resultant(sums.CompressionN, sums.CompressionMx, sums.CompressionMy),
            Resultant(sums.TensionN, sums.TensionMx, sums.TensionMy),
            integrand.Reinforcement(u),
            integrand.SubstitutesStressBlock));
    }

    private WorkingStateResultant? Resultant(double n, double mx, double my)
    {
        if (n != 0d)
        {
            // The moment sums divided by the force place the resultant relative to the elastic
            // centroid: n = 1000 N with my = 50 N·m gives an x offset of 0.05 m. A zero force has
            // no defined location, so null is returned.
            return new WorkingStateResultant((-n).Newtons(), new Point(ElasticCentroid.X + (my / n).Meters(), ElasticCentroid.Y + (mx / n).Meters()));
        }

        return null;
    }

    private double Reach(ReadOnlySpan<double> u)
    {
        return OutlineStrainMax(u, true);
    }

    private static bool StepSmall(ReadOnlySpan<double> a, ReadOnlySpan<double> b)
    {
        // A step is small only when all three components are within their floors, the strain term
        // against the strain floor and both curvatures against the curvature floor.
        return Math.Abs(a[0] - b[0]) <= WorkingStrainFloor &&
               Math.Abs(a[1] - b[1]) <= WorkingCurvatureFloor_PerMetre &&
               Math.Abs(a[2] - b[2]) <= WorkingCurvatureFloor_PerMetre;
    }

    private static bool Climbed(ReadOnlySpan<double> from, ReadOnlySpan<double> residualFrom, ReadOnlySpan<double> to, ReadOnlySpan<double> residualTo)
    {
        double overlap = 0;
        for (var k = 0; k < 3; k++)
        {
            // Trapezoidal rule on −r·du over the step: the residuals at both ends are summed and
            // dotted with the change. With residuals [1, 0, 0] at both ends, a step of +0.1 in the
            // first component gives −0.2 (false), and −0.1 gives +0.2 (true).
            overlap -= (residualFrom[k] + residualTo[k]) * (to[k] - from[k]);
        }

        return overlap > 0;
    }

    private static double RelativeResidual(ReadOnlySpan<double> residual, ReadOnlySpan<double> target, in WorkingStateSums sums)
    {
        // A zero residual counts as zero even when the scale is zero, which avoids 0/0. A nonzero
        // residual over a zero scale gives infinity.
        static double Ratio(double magnitude, double scale) => magnitude == 0 ? 0 : magnitude / scale;
        // Each scale is the larger of the target and the summed absolute contribution, so a
        // near-zero target is still measured against the forces the section develops.
        var nScale = Math.Max(Math.Abs(target[0]), sums.AbsoluteN);
        var mScale = Math.Max(Math.Max(Math.Abs(target[1]), Math.Abs(target[2])), sums.AbsoluteM);
        return Math.Max(Ratio(Math.Abs(residual[0]), nScale), Ratio(Math.Max(Math.Abs(residual[1]), Math.Abs(residual[2])), mScale));
    }

    private static bool TrySolveTangent(in WorkingStateSums k, ReadOnlySpan<double> r, Span<double> du)
    {
        // Scales K by its diagonal to a unit-diagonal matrix and solves that by a 3×3 Cholesky
        // factorisation. It refuses a non-positive diagonal or a pivot at or below the floor. For
        // example, diagonal [4, 9, 1] with zero off-diagonals and r = [8, 9, 1] gives du = [2, 1,
        // 1].
        if (k.K00 <= 0d
            || k.K11 <= 0d
            || k.K22 <= 0d)
        {
            return false;
        }

        var sqrt00 = Math.Sqrt(k.K00);
        var sqrt11 = Math.Sqrt(k.K11);
        var sqrt22 = Math.Sqrt(k.K22);

        var l10 = k.K01 / (sqrt00 * sqrt11);
        var l20 = k.K02 / (sqrt00 * sqrt22);
        var l21 = k.K12 / (sqrt11 * sqrt22);

        // s11 and s22 are the Cholesky pivots of the scaled matrix, so strongly coupled rows,
        // where they approach zero, are rejected rather than inverted.
        var s11 = 1d - l10 * l10;
        if (s11 <= TurningPlaneStrainFloor)
        {
            return false;
        }

        var d11 = Math.Sqrt(s11);
        var m21 = (l21 - l20 * l10) / d11;
        var s22 = 1d - l20 * l20 - m21 * m21;
        if (s22 <= TurningPlaneStrainFloor)
        {
            return false;
        }

        var d22 = Math.Sqrt(s22);

        var w0 = r[0] / sqrt00;
        var w1 = (r[1] / sqrt11 - l10 * w0) / d11;
        // Dividing by d22 twice fuses the last forward-substitution step with the first
        // back-substitution step; t1 and t0 finish the back substitution before the diagonal
        // scaling is undone.
        var w2 = (r[2] / sqrt22 - l20 * w0 - m21 * w1) / d22 / d22;
        var t1 = (w1 - m21 * w2) / d11;
        var t0 = w0 - l10 * t1 - l20 * w2;
        du[0] = t0 / sqrt00;
        du[1] = t1 / sqrt11;
        du[2] = w2 / sqrt22;
        return true;
    }

    private static WorkingStateSums Regularised(in WorkingStateSums k, in WorkingStateSums initial)
    {
        var result = k;
        // Adds a millionth of the initial stiffness to every stiffness term and leaves the other
        // sums as they are.
        result.K00 += 1e-6 * initial.K00;
        result.K01 += 1e-6 * initial.K01;
        result.K02 += 1e-6 * initial.K02;
        result.K11 += 1e-6 * initial.K11;
        result.K12 += 1e-6 * initial.K12;
        result.K22 += 1e-6 * initial.K22;
        return result;
    }

    private ConcreteSection.EnvelopeSide SideOfEnvelope(Force N, double mx, double my, CancellationToken ct)
    {
        try
        {
            var slice = SolveConstantAxialSlice(new InteractionSliceConstraint.ConstantAxial(N), ct);
            if (slice.OutOfRangeCause is not null)
            {
                return EnvelopeSide.Outside;
            }

            var ring = slice.ClosedRing;
            if (ring is null)
            {
                return EnvelopeSide.Unknown;
            }

            var boundary = ring.Select(v => new BoundaryPoint(v.Theta.Radians, v.Forces.M_x.NewtonMeters, v.Forces.M_y.NewtonMeters)).ToArray();
            // The closing vertex takes the first vertex's moments but keeps its own angle, so the
            // ring closes exactly in moment space while angle bisection on the last arc stays
            // between its two end angles.
            boundary[^1] = boundary[0] with { Theta = boundary[^1].Theta };
            var arcs = boundary.AsSpan(0, boundary.Length - 1);
            // The ray starts at the mean of the distinct vertices, without the closing duplicate,
            // and passes through the applied moments.
            double centroidX = 0, centroidY = 0;
            foreach (var arc in arcs)
            {
                centroidX += arc.Mx;
                centroidY += arc.My;
            }

            var ray = new EnvelopeRay(centroidX / arcs.Length, centroidY / arcs.Length, mx, my);

            var spanned = false;
            // The first straddled arc that BeyondArc does not place beyond the target gives
            // Inside. Straddled arcs that all fall short give Outside, and a ray that straddles no
            // arc gives Unknown.
            for (var i = 0; i + 1 < boundary.Length; i++)
            {
                if (!ray.Straddles(boundary[i], boundary[i + 1]))
                {
                    continue;
                }

                spanned = true;

                if (BeyondArc(N, ray, boundary[i], boundary[i + 1], ct))
                {
                    continue;
                }

                return EnvelopeSide.Inside;
            }

            return spanned ? EnvelopeSide.Outside : EnvelopeSide.Unknown;
        }
        catch (AnalysisError)
        {
            // A failed slice or capacity solve leaves the side Unknown, which the caller reports
            // as non-convergence.
            return EnvelopeSide.Unknown;
        }
    }

    /// <summary>Settles an arc crossing the ray's direction by bisection, evaluating <see cref="UltimateBendingCapacity" /> at the fixed axial load.</summary>
    private bool BeyondArc(Force N, EnvelopeRay ray, BoundaryPoint lo, BoundaryPoint hi, CancellationToken ct)
    {
        // Each halving evaluates the capacity at the mid angle and keeps the half whose end points
        // lie on opposite sides of the ray. It stops early with false once CrossingOf for the
        // current pair reaches 1.
        for (var halving = 0; halving < EnvelopeArcBisections; halving++)
        {
            if (ray.CrossingOf(lo, hi) >= 1d)
            {
                return false;
            }

            var theta = 0.5 * (lo.Theta + hi.Theta);
            var capacity = UltimateBendingCapacity(N, theta.Radians(), ct);
            var mid = new BoundaryPoint(theta, capacity.M_x.NewtonMeters, capacity.M_y.NewtonMeters);
            if (Math.Sign(ray.Side(mid)) == Math.Sign(ray.Side(lo)))
            {
                lo = mid;
                continue;
            }

            hi = mid;
        }

        // After all halvings, the 0.9999 threshold sits just below 1, so a crossing within that
        // tolerance of 1 counts as not beyond.
        return ray.CrossingOf(lo, hi) < 0.9999;
    }

    private static readonly double[] SharesProbedOnTheScan = [0.5, 0.125, 0.875];

    /// <summary>
    /// After 0.5, each pair sits symmetrically about the middle and half as far from the ends as
    /// the pair before it.
    /// </summary>
    private static readonly double[] SharesProbedBesideACorner = [0.5, 0.25, 0.75, 0.125, 0.875, 0.0625, 0.9375, 0.03125, 0.96875];
    private static readonly double[] TheMiddleShare = [0.5];

    /// <summary>
    /// Orders by Depth from largest to smallest and ignores Point, so equal depths compare as
    /// equal.
    /// </summary>
    private static readonly Comparer<(double Depth, EnvelopeControlPoint Point)> DescendingDepthComparer = Comparer<(double Depth, EnvelopeControlPoint Point)>.Create((a, b) => b.Depth.CompareTo(a.Depth));

    private readonly record struct ChordProbe(LinkedListNode<SolvedEnvelopePoint> From, UltimateBendingResults State);

    private readonly record struct FurthestInside(UltimateBendingResults State, double Excess);

    /// <summary>
    /// As a record struct it has value equality over all four fields, so keys with equal values and
    /// units are equal and hash alike.
    /// </summary>
    private readonly record struct UltimateCapacityKey(long N, ForceUnit NUnit, long Theta, AngleUnit ThetaUnit);

    private sealed record SteelFamily(ElasticSteel Steel, StiffnessTensor Tensor, IReadOnlyList<CPGeom> Members);

    private readonly partial record struct SliceRoot;
}
