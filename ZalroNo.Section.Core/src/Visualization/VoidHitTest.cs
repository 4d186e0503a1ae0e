using ZalroNo.Section.Core.Models;
namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// Hit-testing for void-hatch suppression. Pure ray-casting so it is unit-testable without a canvas.
/// </summary>
public static class VoidHitTest
{
    /// <summary>Whether a section-local point falls inside any of the given void rings (even-odd rule per ring).</summary>
    public static bool IsOverVoid(Point2D point, IReadOnlyList<IReadOnlyList<Point2D>> voids)
    {
        foreach (var ring in voids)
        {
            // The first ring that contains the point returns true, so overlapping rings never
            // cancel each other out.
            if (IsInsideRing(point, ring))
                return true;
        }
        return false;
    }

    private static bool IsInsideRing(Point2D p, IReadOnlyList<Point2D> ring)
    {
        if (ring.Count < 3)
            return false;
        var inside = false;
        for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
        {
            var a = ring[i];
            var b = ring[j];
            // Only edges that straddle the horizontal through p count. The half-open test stops a
            // vertex on that line being counted twice and keeps b.Y - a.Y non-zero in the
            // division.
            if ((a.Y > p.Y) != (b.Y > p.Y) &&
                p.X < ((b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y)) + a.X)
            {
                inside = !inside;
            }
        }
        return inside;
    }
}
