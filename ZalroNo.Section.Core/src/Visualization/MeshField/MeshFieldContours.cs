using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Models;

namespace ZalroNo.Section.Core.Visualization.MeshField;

/// <summary>
/// Cuts the mesh field's triangles into the polygons of its value bands. A
/// triangle whose values cross a band boundary is trimmed to each band it
/// spans, so each band comes out as closed polygons with no overlap,
/// which a renderer that cannot fill a self-intersecting path relies on.
/// </summary>
public static class MeshFieldContours
{
    /// <summary>
    /// Builds one <see cref="MeshFieldBand"/> per band of the scale from the
    /// field's triangles. A triangle that lies wholly inside a band is added
    /// to it as it is; one that spans several bands is clipped to each of them.
    /// </summary>
    /// <param name="triangles">Every triangle of the field to draw.</param>
    /// <param name="scale">The colour band layout the triangles are coloured by.</param>
    /// <param name="valueOf">Converts a field value from pascals into the unit the scale is drawn in.</param>
    /// <param name="ct">Checked periodically, since an imported mesh holds many triangles.</param>
    /// <returns>One band per scale band, lowest first, each possibly empty.</returns>
    public static IReadOnlyList<MeshFieldBand> Build(
        IEnumerable<FieldTriangle> triangles,
        MeshFieldScale scale,
        Func<double, double> valueOf,
        CancellationToken ct = default)
    {
        // Every band gets a list up front, so a band that no triangle reaches still comes out as a
        // band with no polygons.
        var polygons = new List<IReadOnlyList<Point2D>>[scale.Bands.Count];
        for (var index = 0; index < polygons.Length; index++)
        {
            polygons[index] = new List<IReadOnlyList<Point2D>>();
        }

        // One array is reused for every triangle. Each stored polygon is a new array or list of
        // points, so nothing stored refers to this array.
        var corners = new ValuedPoint[3];
        var arrived = 0;
        foreach (var triangle in triangles)
        {
            // Cancellation is checked once every 256 triangles, when the low eight bits of the
            // count wrap to zero.
            if ((++arrived & 0xFF) == 0)
            {
                ct.ThrowIfCancellationRequested();
            }

            corners[0] = ValuedPoint.From(triangle.A, valueOf);
            corners[1] = ValuedPoint.From(triangle.B, valueOf);
            corners[2] = ValuedPoint.From(triangle.C, valueOf);

            // Only the bands from the one holding the lowest corner to the one holding the highest
            // are visited, including every band between them.
            var low = Math.Min(corners[0].Value, Math.Min(corners[1].Value, corners[2].Value));
            var high = Math.Max(corners[0].Value, Math.Max(corners[1].Value, corners[2].Value));
            var first = BandOf(scale, low);
            var last = BandOf(scale, high);

            for (var index = first; index <= last; index++)
            {
                var (bandLower, bandUpper) = scale.Bands[index];
                // Both edges are inclusive here, unlike BandOf, so a triangle that only touches a
                // band's upper edge is still added uncut.
                if (low >= bandLower && high <= bandUpper)
                {
                    polygons[index].Add([corners[0].Point, corners[1].Point, corners[2].Point]);
                    continue;
                }

                // The first band is not cut below, so values under its lower edge stay in it as
                // BandOf places them.
                var clipped = index == 0
                    ? new List<ValuedPoint>(corners)
                    : ClipAtLeast(corners, bandLower);
                // The band that ends the range is not cut above, so values at its inclusive top
                // edge, or beyond it, stay in it as BandOf places them.
                if (!scale.EndsRange(index))
                {
                    clipped = ClipAtMost(clipped, bandUpper);
                }

                // Fewer than three points enclose no area, so such a remnant is skipped.
                if (clipped.Count >= 3)
                {
                    polygons[index].Add(clipped.ConvertAll(p => p.Point));
                }
            }
        }

        var bands = new MeshFieldBand[scale.Bands.Count];
        for (var index = 0; index < bands.Length; index++)
        {
            bands[index] = new MeshFieldBand(
                index,
                scale.Bands[index].Lower,
                scale.Bands[index].Upper,
                scale.RampPositionOfBand(index),
                polygons[index]);
        }

        return bands;
    }

    /// <summary>
    /// The band a value belongs to: the first one whose span it falls in, so
    /// a value exactly on a boundary goes to the band above it except at the
    /// top edge, which belongs to the last band.
    /// </summary>
    private static int BandOf(MeshFieldScale scale, double value)
    {
        for (var index = 0; index < scale.Bands.Count; index++)
        {
            // Only upper edges are tested, so a value below the first band's lower edge still
            // falls in band 0.
            if (value < scale.Bands[index].Upper
                || (value == scale.Bands[index].Upper && scale.EndsRange(index)))
            {
                return index;
            }
        }

        // A value above every band's upper edge is put in the last band.
        return scale.Bands.Count - 1;
    }

    /// <summary>
    /// The part of a convex polygon at or above a boundary, with the field
    /// values interpolated along the original edges so a shared edge of two
    /// triangles yields the same crossing points from both sides.
    /// </summary>
    private static List<ValuedPoint> ClipAtLeast(IReadOnlyList<ValuedPoint> polygon, double threshold)
        => Clip(polygon, threshold, keepAbove: true);

    /// <summary>
    /// The part of a convex polygon at or below a boundary.
    /// </summary>
    private static List<ValuedPoint> ClipAtMost(IReadOnlyList<ValuedPoint> polygon, double threshold)
        => Clip(polygon, threshold, keepAbove: false);

    /// <summary>
    /// Clips a convex polygon against a boundary value.
    /// </summary>
    /// <param name="keepAbove">
    /// Whether the kept side of the boundary is the part at or above it, the
    /// other being the part at or below.
    /// </param>
    private static List<ValuedPoint> Clip(
        IReadOnlyList<ValuedPoint> polygon, double threshold, bool keepAbove)
    {
        // Clipping a convex polygon at one boundary adds at most one vertex, so two spare slots
        // avoid regrowing the list.
        var kept = new List<ValuedPoint>(polygon.Count + 2);
        if (polygon.Count == 0)
        {
            return kept;
        }

        // Starting from the last vertex makes the closing edge, last to first, the first edge
        // tested, so the ring stays closed.
        var previous = polygon[^1];
        var previousInside = IsInside(previous.Value, threshold, keepAbove);
        foreach (var current in polygon)
        {
            var currentInside = IsInside(current.Value, threshold, keepAbove);
            // Equal counts as inside, so the two ends differ here only when their values differ,
            // and the interpolation below never divides by zero.
            if (currentInside != previousInside)
            {
                kept.Add(CrossingBetween(previous, current, threshold));
            }

            if (currentInside)
            {
                kept.Add(current);
            }

            previous = current;
            previousInside = currentInside;
        }

        return kept;
    }

    /// <summary>
    /// Whether a value lies on the kept side of the boundary. Equal lies on
    /// both sides, so a vertex sitting exactly on a boundary is kept and no
    /// crossing is invented there.
    /// </summary>
    private static bool IsInside(double value, double threshold, bool keepAbove)
        => keepAbove ? value >= threshold : value <= threshold;

    /// <summary>
    /// The point on the edge between two valued points where their field
    /// value reaches the threshold, found by interpolating along the edge.
    /// </summary>
    private static ValuedPoint CrossingBetween(ValuedPoint a, ValuedPoint b, double threshold)
    {
        // For example, a at 2, b at 6 and threshold 3 give t = 0.25, a quarter of the way from a
        // to b. The new point takes the threshold exactly, so a second clip starts from an exact
        // boundary value.
        var t = (threshold - a.Value) / (b.Value - a.Value);
        return new ValuedPoint(
            new Point2D(
                a.Point.X + (t * (b.Point.X - a.Point.X)),
                a.Point.Y + (t * (b.Point.Y - a.Point.Y))),
            threshold);
    }

    /// <summary>A section point paired with the field's value there, the two clipped together.</summary>
    private readonly record struct ValuedPoint(Point2D Point, double Value)
    {
        /// <summary>
        /// Reads a vertex's value through the supplied unit conversion.
        /// </summary>
        public static ValuedPoint From(FieldVertex vertex, Func<double, double> valueOf)
            => new(new Point2D(vertex.X, vertex.Y), valueOf(vertex.Value));
    }
}
