/*
 * Flattens interaction or biaxial envelope points into one list of curve points tagged with their
 * arc, then resolves a pointer against that list. The Curve overloads go through Build to
 * EnvelopeBranchProjection.Classify. Snap works on that result in screen pixels, so the tolerance
 * means the same on both axes.
 */
using System;
using System.Collections.Generic;
using ZalroNo.Section.Core.Services;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Resolves one pointer position against one drawn envelope.
/// </summary>
public static class EnvelopeHoverSnap
{
    /// <summary>
    /// Radius in pixels. Snap compares squared distances, so 24 becomes 576.
    /// </summary>
    public const double DefaultTolerancePx = 24.0;

    public static IReadOnlyList<EnvelopeCurvePoint> Curve(
        IReadOnlyList<InteractionPoint> points)
    {
        return Build(
            points, p => p.M_kNm, p => p.N_kN, p => p.State);
    }

    public static IReadOnlyList<EnvelopeCurvePoint> Curve(
        IReadOnlyList<BiaxialPoint> points)
    {
        return Build(
            points, p => p.Mx_kNm, p => p.My_kNm, p => p.State);
    }

    public static IReadOnlyList<EnvelopeCurvePoint> Curve(
        IReadOnlyList<IReadOnlyList<InteractionPoint>> arcs)
    {
        return Build(
            arcs, p => p.M_kNm, p => p.N_kN, p => p.State);
    }

    public static IReadOnlyList<EnvelopeCurvePoint> Curve(
        IReadOnlyList<IReadOnlyList<BiaxialPoint>> arcs)
    {
        return Build(
            arcs, p => p.Mx_kNm, p => p.My_kNm, p => p.State);
    }

    public static EnvelopeHoverHit? Snap(
        IReadOnlyList<EnvelopeCurvePoint> curve,
        double x,
        double y,
        double xPerPixel,
        double yPerPixel,
        double tolerancePx = DefaultTolerancePx)
    {
        // A NaN tolerance also fails the > 0 test, so any unusable input gives no hit rather than
        // an exception.
        if (curve.Count == 0
            || !IsUsableScale(xPerPixel)
            || !IsUsableScale(yPerPixel)
            || !double.IsFinite(x)
            || !double.IsFinite(y)
            || !(tolerancePx > 0))
            return null;

        double tolerance = tolerancePx * tolerancePx;
        int nearest = -1;
        double nearestSquared = double.PositiveInfinity;
        bool reached = false;
        double previousX = 0, previousY = 0;
        for (int index = 0; index < curve.Count; index++) {
            // Offsets are relative to the pointer and in pixels: a vertex X of 10, a pointer x of
            // 4 and 0.5 units per pixel give dx 12.
            double dx = (curve[index].X - x) / xPerPixel;
            double dy = (curve[index].Y - y) / yPerPixel;
            double squared = dx * dx + dy * dy;
            // Non-finite distances are skipped. If every vertex is skipped, nearest stays -1 and
            // Snap returns null.
            if (double.IsFinite(squared) && squared < nearestSquared) {
                nearestSquared = squared;
                nearest = index;
            }

            // Once reached is true, no further tests run. The first vertex of each arc is tested
            // on its own, so no segment joins two separate arcs. Every other vertex tests the
            // segment from the previous vertex.
            if (!reached)
                reached = index == 0 || curve[index].Arc != curve[index - 1].Arc
                    ? squared <= tolerance
                    : SegmentDistanceSq(
                        previousX, previousY, dx, dy) <= tolerance;
            previousX = dx;
            previousY = dy;
        }

        // The hit is the nearest vertex overall, which need not be an end of the segment that came
        // within reach.
        if (!reached || nearest < 0) return null;
        return new EnvelopeHoverHit(nearest, curve[nearest]);
    }

    private static bool IsUsableScale(double unitsPerPixel)
        => double.IsFinite(unitsPerPixel) && unitsPerPixel > 0;

    private static double SegmentDistanceSq(
        double ax, double ay, double bx, double by)
    {
        // Both ends are relative to the pointer, so this projects the origin onto the segment. For
        // a (-3,4) and b (3,4): length 36, t 0.5, closest point (0,4), result 16.
        double dx = bx - ax;
        double dy = by - ay;
        double lengthSq = dx * dx + dy * dy;
        if (!double.IsFinite(lengthSq)) return double.PositiveInfinity;
        // A zero-length segment falls back to the distance to its single point.
        if (lengthSq <= 0) return ax * ax + ay * ay;

        double t = -(ax * dx + ay * dy) / lengthSq;
        t = Math.Clamp(t, 0, 1);
        double closestX = ax + t * dx;
        double closestY = ay + t * dy;
        return closestX * closestX + closestY * closestY;
    }

    private static IReadOnlyList<EnvelopeCurvePoint> Build<T>(
        IReadOnlyList<T> points,
        Func<T, double> x,
        Func<T, double> y,
        Func<T, EnvelopePointState> state)
    {
        // Wraps the single list so that all its points get arc 0.
        return Build([points], x, y, state);
    }

    private static IReadOnlyList<EnvelopeCurvePoint> Build<T>(
        IReadOnlyList<IReadOnlyList<T>> arcs,
        Func<T, double> x,
        Func<T, double> y,
        Func<T, EnvelopePointState> state)
    {
        var curve = new List<EnvelopeCurvePoint>();
        for (int arc = 0; arc < arcs.Count; arc++)
            foreach (var point in arcs[arc]) {
                var pointState = state(point);
                // One point without a state discards the whole curve. The result is an empty list,
                // which Snap rejects.
                if (pointState is null)
                    return Array.Empty<EnvelopeCurvePoint>();
                curve.Add(new EnvelopeCurvePoint(
                    x(point), y(point), pointState, Arc: arc));
            }

        return EnvelopeBranchProjection.Classify(curve);
    }
}
