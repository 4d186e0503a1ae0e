using NetTopologySuite.Geometries;

namespace ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// Area, first and second moments of a polygon with holes, taken from its
/// boundary with shoelace-style sums, so they are exact where the outline is exact.
/// Each ring's sums are normalised to a positive area whichever way the ring winds.
/// </summary>
public static class PolygonSecondMoments
{
    /// <summary>
    /// Sums are taken about the envelope centre and then shifted to the origin by the parallel-axis
    /// terms.
    /// </summary>
    public static (double I_vv, double I_uu, double I_uv) AboutOrigin(Polygon polygon)
    {
        var (local, x_ref, y_ref) = AboutEnvelopeCentre(polygon);
        return local.SecondMomentsAboutOrigin(x_ref, y_ref);
    }

    public static (double I_vv, double I_uu, double I_uv) AboutCentroid(Polygon polygon)
    {
        var (local, _, _) = AboutEnvelopeCentre(polygon);
        // This is the parallel-axis shift to the centroid, I - Q²/A. A zero-area polygon makes A
        // zero here and the results non-finite.
        return (
            local.I_vv - local.Q_v * local.Q_v / local.A,
            local.I_uu - local.Q_u * local.Q_u / local.A,
            local.I_uv - local.Q_u * local.Q_v / local.A);
    }

    /// <summary>
    /// The shoelace sums of a ring's edges about the reference point.
    /// </summary>
    /// <remarks>
    /// <paramref name="x"/> and <paramref name="y"/> carry one coordinate each and
    /// are read as a ring is read -- the last vertex running to the first closes it.
    /// </remarks>
    /// <exception cref="ArgumentException">
    /// The ring's two axes disagree on its size.
    /// </exception>
    public static LocalMoments RingMoments(
        ReadOnlySpan<double> x, ReadOnlySpan<double> y, double x_ref, double y_ref)
    {
        return RingMoments(new FlatRing(x, y), x_ref, y_ref);
    }

    /// <summary>
    /// A polygon's moments are its shell's minus each hole's, about the same point.
    /// Centred on the envelope's centre so the summed shoelace terms stay bounded
    /// by the solid's own size.
    /// </summary>
    private static (LocalMoments Local, double X, double Y) AboutEnvelopeCentre(Polygon polygon)
    {
        var envelope = polygon.EnvelopeInternal;
        var x_ref = 0.5 * (envelope.MinX + envelope.MaxX);
        var y_ref = 0.5 * (envelope.MinY + envelope.MaxY);

        var local = RingMoments(new CoordinateRing(polygon.Shell.Coordinates), x_ref, y_ref);
        // Each ring comes back with positive area, so holes are subtracted whichever way they
        // wind.
        foreach (var hole in polygon.Holes)
            local -= RingMoments(new CoordinateRing(hole.Coordinates), x_ref, y_ref);

        return (local, x_ref, y_ref);
    }

    private static LocalMoments RingMoments<TRing>(TRing ring, double x_ref, double y_ref)
        where TRing : IRingEdges, allows ref struct
    {
        double A = 0, qu = 0, qv = 0, iuu = 0, ivv = 0, iuv = 0;

        for (var i = 0; i < ring.EdgeCount; i++)
        {
            ring.Edge(i, out var x0, out var y0, out var x1, out var y1);
            var u1 = x0 - x_ref;
            var v1 = y0 - y_ref;
            var u2 = x1 - x_ref;
            var v2 = y1 - y_ref;
            // s is twice the signed area of the triangle formed by the reference point and the
            // edge.
            var s = u1 * v2 - u2 * v1;

            A += s;
            qu += (u1 + u2) * s;
            qv += (v1 + v2) * s;
            iuu += (u1 * u1 + u1 * u2 + u2 * u2) * s;
            ivv += (v1 * v1 + v1 * v2 + v2 * v2) * s;
            iuv += (u1 * v2 + 2 * u1 * v1 + 2 * u2 * v2 + u2 * v1) * s;
        }

        // Flipping every sum with the sign of A makes a clockwise ring give the same moments as
        // its counter-clockwise reverse. Example: the unit square (0,0),(1,0),(1,1),(0,1) about
        // the origin gives A = 1, Q_u = 0.5 and I_vv = 1/3.
        var sign = A < 0 ? -1 : 1;
        return new LocalMoments(
            sign * A / 2, sign * qu / 6, sign * qv / 6,
            sign * iuu / 12, sign * ivv / 12, sign * iuv / 24);
    }

    /// <summary>The edges of a closed coordinate ring, whose last coordinate repeats its first.</summary>
    private readonly struct CoordinateRing(Coordinate[] coordinates) : IRingEdges
    {
        /// <summary>
        /// The closing coordinate repeats the first, so n coordinates make n - 1 edges.
        /// </summary>
        public int EdgeCount => coordinates.Length - 1;

        public void Edge(int i, out double x0, out double y0, out double x1, out double y1)
        {
            x0 = coordinates[i].X;
            y0 = coordinates[i].Y;
            x1 = coordinates[i + 1].X;
            y1 = coordinates[i + 1].Y;
        }
    }

    private readonly ref struct FlatRing(ReadOnlySpan<double> x, ReadOnlySpan<double> y) : IRingEdges
    {
        /// <summary>
        /// Mismatched spans are refused when the ring is built, before any edge is read.
        /// </summary>
        private readonly ReadOnlySpan<double> _x = x.Length == y.Length
            ? x
            : throw new ArgumentException(
                $"A ring has as many y coordinates as x coordinates: {x.Length} x, {y.Length} y.");

        private readonly ReadOnlySpan<double> _y = y;

        public int EdgeCount => _x.Length;

        public void Edge(int i, out double x0, out double y0, out double x1, out double y1)
        {
            // The last vertex joins back to the first, so n coordinates make n edges, and empty
            // spans give all-zero moments.
            var next = i + 1 == _x.Length ? 0 : i + 1;
            x0 = _x[i];
            y0 = _y[i];
            x1 = _x[next];
            y1 = _y[next];
        }
    }

    /// <summary>
    /// All members are taken about the reference point the sums used, so adding or subtracting only
    /// holds for a shared point.
    /// </summary>
    public readonly record struct LocalMoments(
        double A, double Q_u, double Q_v, double I_uu, double I_vv, double I_uv)
    {
        public static LocalMoments operator +(LocalMoments left, LocalMoments right) =>
            new(left.A + right.A, left.Q_u + right.Q_u, left.Q_v + right.Q_v,
                left.I_uu + right.I_uu, left.I_vv + right.I_vv, left.I_uv + right.I_uv);

        public static LocalMoments operator -(LocalMoments left, LocalMoments right) =>
            new(left.A - right.A, left.Q_u - right.Q_u, left.Q_v - right.Q_v,
                left.I_uu - right.I_uu, left.I_vv - right.I_vv, left.I_uv - right.I_uv);

        /// <summary>The first moments shifted from the reference point to the origin.</summary>
        public (double Q_v, double Q_u) FirstMomentsAboutOrigin(double x_ref, double y_ref) =>
            (Q_v + y_ref * A, Q_u + x_ref * A);

        /// <summary>The second moments shifted from the reference point to the origin.</summary>
        public (double I_vv, double I_uu, double I_uv) SecondMomentsAboutOrigin(
            double x_ref, double y_ref) =>
            (
                I_vv + 2 * y_ref * Q_v + y_ref * y_ref * A,
                I_uu + 2 * x_ref * Q_u + x_ref * x_ref * A,
                I_uv + x_ref * Q_v + y_ref * Q_u + x_ref * y_ref * A
            );
    }

    private interface IRingEdges
    {
        int EdgeCount { get; }
        void Edge(int i, out double x0, out double y0, out double x1, out double y1);
    }
}
