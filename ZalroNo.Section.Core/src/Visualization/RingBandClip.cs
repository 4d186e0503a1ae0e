using ZalroNo.Section.Core.Models;

namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// Clips polygon outlines to a horizontal (Y) band.
/// </summary>
public static class RingBandClip
{
    /// <summary>Closed paths of the rings clipped to <paramref name="top"/> ≤ y ≤ <paramref name="bottom"/>; rings with fewer than three remaining points are dropped.</summary>
    public static IReadOnlyList<SectionFigure.Path> Paths(
        IEnumerable<IReadOnlyList<Point2D>> rings,
        double top,
        double bottom)
    {
        // When top exceeds bottom, no point passes both clips and every ring is dropped.
        return [.. rings.Select(ring => Ring(ring, top, bottom))
            .Where(clipped => clipped.Count >= 3)
            .Select(clipped => new SectionFigure.Path(clipped, true, true))];
    }

    /// <summary>Clip one ring to the band; empty when nothing remains.</summary>
    public static List<Point2D> Ring(IReadOnlyList<Point2D> ring, double top, double bottom) =>
        ClipHalfPlane(ClipHalfPlane(ring, top, keepBelow: false), bottom, keepBelow: true);

    private static List<Point2D> ClipHalfPlane(IReadOnlyList<Point2D> ring, double y, bool keepBelow)
    {
        // Points exactly on the line count as inside, so they are kept.
        bool Inside(Point2D p) => keepBelow ? p.Y <= y : p.Y >= y;

        var output = new List<Point2D>(ring.Count + 4);
        if (ring.Count == 0)
            return output;

        // Starting from the last vertex lets the first pass handle the closing edge back to
        // ring[0].
        var previous = ring[^1];
        var previousInside = Inside(previous);

        foreach (var vertex in ring)
        {
            var inside = Inside(vertex);
            if (inside != previousInside)
            {
                // Sides differ only when the two Ys differ, so the divisor is never zero. For
                // example, previous.Y 0, vertex.Y 10 and y 4 give t 0.4.
                var t = (y - previous.Y) / (vertex.Y - previous.Y);
                output.Add(new Point2D(
                    previous.X + t * (vertex.X - previous.X),
                    y));
            }

            if (inside)
                output.Add(vertex);

            previous = vertex;
            previousInside = inside;
        }

        return output;
    }
}
