using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Cad;

/// <summary>
/// Coincident read-out corners are removed before the ring is built.
/// </summary>
/// <remarks>
/// <para>
/// A corner whose position coincides with the one kept before it is dropped. Its bulge is
/// carried over only when the kept corner has no bulge of its own.
/// </para>
/// <para>
/// Trailing corners that coincide with the first one are dropped the same way, since they are
/// the same corner drawn twice.
/// </para>
/// <para>
/// The tolerance is relative to the drawing, not a fixed number: it scales with the diagonal
/// of the corners' bounding box.
/// </para>
/// </remarks>
internal static class CadRingCorners
{
    /// <summary>
    /// Coincidence tolerance, as a fraction of the diagonal of the corners' bounding box.
    /// </summary>
    private const double RelativeTolerance = 1e-9;

    /// <summary>
    /// Builds a counterclockwise ring from the given corners.
    /// </summary>
    /// <returns>
    /// <see cref="CadRingResult.Built"/> if the corners bound an area. <br />
    /// <see cref="CadRingResult.RefusedTraced"/> if <see cref="BoundaryRing.Traced"/> throws an
    /// <see cref="ArgumentException"/>. And
    /// <see cref="CadRingResult.RefusedUntraced"/> if there were too few for an area.
    /// </returns>
    public static CadRingResult Ring(ImmutableArray<TracedVertex> vertices)
    {
        ImmutableArray<TracedVertex> distinct = WithoutRepeatedCorners(vertices);
        // Two corners are let through because a bulged edge between them can still enclose an
        // area. BoundaryRing.Traced decides whether they do.
        if (distinct.Length < 2)
            return new CadRingResult.RefusedUntraced(
                $"it has {distinct.Length} distinct corner(s), so it bounds no area.");

        // Bulged edges count in the area, so arcs alone can set the orientation. For (0,0) with
        // bulge 1, then (10,0): the shoelace gives 0 and the half circle gives +39.27 mm², so the
        // order is kept. A zero area is never reversed.
        ImmutableArray<TracedVertex> counterclockwise = SignedArea_mm2(distinct) < 0
            ? Reversed(distinct)
            : distinct;

        // Only ArgumentException becomes a refusal. Any other exception from Traced propagates.
        try
        {
            return new CadRingResult.Built(BoundaryRing.Traced(counterclockwise));
        }
        catch (ArgumentException ex)
        {
            return new CadRingResult.RefusedTraced(CadRefusalMessage.Of(ex), TracedPath.Closed(counterclockwise));
        }

    }

    /// <remarks>
    /// When two corners coincide, the bulge of the dropped one is kept only if the remaining
    /// corner has none.
    /// </remarks>
    private static ImmutableArray<TracedVertex> WithoutRepeatedCorners(ImmutableArray<TracedVertex> vertices)
    {
        // This returns early so no bounding box is taken over zero points.
        if (vertices.Length == 0)
            return vertices;

        // For example, a 3000 × 4000 mm box has a 5000 mm diagonal, which gives a tolerance of
        // 0.000005 mm.
        double tolerance_mm = BoundaryBox.Of(vertices.Select(v => v.Position))
            .Diagonal.Millimeters * RelativeTolerance;

        List<TracedVertex> kept = new(vertices.Length);
        foreach (TracedVertex vertex in vertices)
        {
            // The comparison is against the last kept corner, so a run of near-coincident corners
            // collapses onto its first one.
            if (kept.Count > 0 && Coincide(kept[^1].Position, vertex.Position, tolerance_mm))
            {
                if (kept[^1].Bulge == 0)
                    kept[^1] = kept[^1] with { Bulge = vertex.Bulge };
                continue;
            }
            kept.Add(vertex);
        }

        // The loop stops at one corner so the first corner is never removed against itself.
        while (kept.Count > 1 && Coincide(kept[^1].Position, kept[0].Position, tolerance_mm))
        {
            TracedVertex duplicate = kept[^1];
            kept.RemoveAt(kept.Count - 1);
            if (kept[^1].Bulge == 0)
                kept[^1] = kept[^1] with { Bulge = duplicate.Bulge };
        }

        return [.. kept];
    }

    /// <summary>
    /// The same loop walked the other way: each corner takes the negated bulge of the edge
    /// that now leaves it.
    /// </summary>
    private static ImmutableArray<TracedVertex> Reversed(ImmutableArray<TracedVertex> vertices)
    {
        int count = vertices.Length;
        TracedVertex[] reversed = new TracedVertex[count];
        for (int i = 0; i < count; i++)
        {
            // With count 4, i = 0 takes vertices[3] with the bulge of vertices[2], because edge
            // 2→3 is now walked 3→2. For i = 3, count - 2 - i is -1, and the second modulo wraps
            // it to 3.
            int next = ((count - 2 - i) % count + count) % count;
            reversed[i] = new TracedVertex(vertices[count - 1 - i].Position, -vertices[next].Bulge);
        }
        return [.. reversed];
    }

    /// <summary>
    /// The shoelace area, plus <b>every bulged edge's circular segment</b>, in square
    /// millimetres. Positive for a counterclockwise loop.
    /// </summary>
    private static double SignedArea_mm2(ImmutableArray<TracedVertex> vertices)
    {
        double shoelace = 0;
        double bulged = 0;
        for (int i = 0; i < vertices.Length; i++)
        {
            TracedVertex a = vertices[i];
            TracedVertex b = vertices[(i + 1) % vertices.Length];
            double ax = a.Position.X.Millimeters, ay = a.Position.Y.Millimeters;
            double bx = b.Position.X.Millimeters, by = b.Position.Y.Millimeters;
            shoelace += ax * by - bx * ay;
            if (a.Bulge != 0)
            {
                double chord = Math.Sqrt((bx - ax) * (bx - ax) + (by - ay) * (by - ay));
                double sweep = 4 * Math.Atan(a.Bulge);
                // The sweep follows from bulge = tan(sweep / 4). The segment term takes its sign
                // from the sweep.
                double radius = chord / (2 * Math.Sin(Math.Abs(sweep) / 2));
                bulged += radius * radius * (sweep - Math.Sin(sweep)) / 2;
            }
        }
        return shoelace / 2 + bulged;
    }

    private static bool Coincide(Point a, Point b, double tolerance)
    {
        double dx = a.X.Millimeters - b.X.Millimeters;
        double dy = a.Y.Millimeters - b.Y.Millimeters;
        return Math.Sqrt(dx * dx + dy * dy) <= tolerance;
    }
}
