using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// The geometric corner count of a column outline, and how many of those
/// corners a cage's bars actually hold.
/// </summary>
/// <remarks>
/// The outline is scaled to millimetres and read counter-clockwise. A corner
/// lies where the outline turns by at least <see cref="MinimumCornerTurn"/>
/// and by less than a half turn. The walk starts on an edge long enough to
/// seat a bar (at least twice the cage cover). It passes any shorter edges
/// and ends on the next edge that is long enough. A bar holds a corner when
/// its centre lies inside both faces, within the cover budget, and nearer the
/// corner than the centroid is. Each bar holds at most one corner.
/// </remarks>
internal static class ColumnCornerBars
{
    public static (int GeometricCorners, int CornersHeld) Count(Polygon outline,
        IReadOnlyList<DetailingBar> bars, double cageCover_mm,
        double? fireAxisDistance_mm)
    {
        // Only the outline is scaled; bar centres are read as they stand, so they must already be
        // in millimetres.
        var coordinates = outline.ExteriorRing.Coordinates.Select(
            c => new Coordinate(c.X * MmPerM, c.Y * MmPerM)).ToArray();

        // Normalized to counter-clockwise winding first, so every corner
        // reads the same way round regardless of which direction the outline
        // was traced.
        if (!Orientation.IsCCW(coordinates))
        {
            Array.Reverse(coordinates);
        }

        // The exterior ring is closed, so n coordinates give n − 1 edges, and the last edge ends
        // where the first begins.
        var edges = coordinates.Zip(coordinates.Skip(1),
            (p, q) => new LineSegment(p, q)).ToArray();
        var edgeCount = edges.Length;
        var centroid = new Coordinate(outline.Centroid.X * MmPerM, outline.Centroid.Y * MmPerM);

        var candidates = new List<int[]>();

        // Each qualifying start edge gives at most one corner. With only one qualifying edge, the
        // walk wraps back to it, the turns sum to a full turn, and no corner is counted.
        for (var startIndex = 0; startIndex < edgeCount; startIndex++)
        {
            // Only an edge long enough to seat a bar starts a corner.
            if (!QualifiesOnAPossibleCoverRun(edges, cageCover_mm, i: startIndex))
            {
                continue;
            }

            // Walks onward past any edges too short to seat a bar, totalling
            // the turn at each vertex it crosses, to the next edge that is
            // long enough.
            var endIndex = (startIndex + 1) % edgeCount;
            var turned = AngleAt(edges[startIndex], edges[endIndex]);

            while (!QualifiesOnAPossibleCoverRun(edges, cageCover_mm, i: endIndex))
            {
                var following = (endIndex + 1) % edgeCount;
                turned += AngleAt(edges[endIndex], edges[following]);
                endIndex = following;
            }

            // Example: a square corner turns about 1.571 rad and counts; a 20° step stays below
            // 0.436 and does not. A reflex corner turns negatively on the counter-clockwise
            // outline and is skipped, as is a near-reversal.
            if (turned < MinimumCornerTurn || turned > Math.PI - HalfTurnTolerance)
            {
                continue;
            }

            var f1 = edges[startIndex];
            var f2 = edges[endIndex];
            // The corner is where the two long faces' lines meet, not a vertex, so a chamfer's
            // short edges are bridged. The turn limits keep the faces from being parallel.
            var corner = f1.LineIntersection(f2);

            candidates.Add(Enumerable.Range(0, bars.Count).Where(j => CornerBarHits(
                    bars[j], f1, f2, corner, centroid, cageCover_mm, fireAxisDistance_mm))
                .ToArray());
        }

        // The geometric count includes corners that no bar holds.
        return (candidates.Count, CornersHeld(candidates, bars.Count));
    }

    /// <summary>
    /// How many corners the bars can hold at once — Kuhn's bipartite
    /// matching, with each corner wanting one of the bars that could hold it
    /// and each bar taking at most one corner.
    /// </summary>
    private static int CornersHeld(List<int[]> candidates, int barCount)
    {
        var holder = Enumerable.Repeat(-1, barCount).ToArray();

        bool Claim(int corner, bool[] tried)
        {
            foreach (var bar in candidates[corner])
            {
                if (tried[bar]) continue;

                tried[bar] = true;

                // An occupied bar is taken only if its current corner can move to another bar.
                // Sharing the tried flags across one search visits each bar at most once.
                if (holder[bar] >= 0 && !Claim(holder[bar], tried)) continue;

                holder[bar] = corner;
                return true;
            }

            return false;
        }

        var held = 0;

        for (var corner = 0; corner < candidates.Count; corner++)
        {
            // Each corner starts with fresh flags; earlier assignments may still be rerouted.
            if (Claim(corner, new bool[barCount])) held++;
        }

        return held;
    }

    /// <summary>The least turn, 25° in radians, that makes a corner.</summary>
    private static readonly double MinimumCornerTurn = 0.4363323129985824;

    private const double MmPerM = 1000;

    /// <summary>How far short of a half turn a corner's turn must stay.</summary>
    private const double HalfTurnTolerance = 1e-6;

    /// <summary>Whether an edge is long enough to seat a bar: at least twice
    /// the cage cover.</summary>
    private static bool QualifiesOnAPossibleCoverRun(LineSegment[] edges, double cageCover_mm, int i)
        => edges[i].Length >= 2 * cageCover_mm;

    /// <summary>
    /// How far from each face a bar's centre may lie: twice the cage cover
    /// plus the bar's diameter, or the fire axis distance plus half the bar's
    /// diameter where that is larger.
    /// </summary>
    private static double CoverBudget_mm(double cageCover_mm, double? fireAxisDistance_mm, double barDiameter_mm)
    {
        // Example: cover 30 and a 20 mm bar give 80 mm. A fire axis distance of 80 gives 90
        // instead.
        var budget_mm = 2 * cageCover_mm + barDiameter_mm;
        return fireAxisDistance_mm is { } axis
            ? Math.Max(budget_mm, axis + barDiameter_mm / 2)
            : budget_mm;
    }

    /// <summary>
    /// The normalized turn from one edge's direction to the next's; positive
    /// where the counter-clockwise outline turns left.
    /// </summary>
    private static double AngleAt(LineSegment from, LineSegment to)
        => AngleUtility.Normalize(to.Angle - from.Angle);

    /// <summary>
    /// Whether a bar could hold the corner between two faces: its centre lies
    /// inside both faces within the cover budget, and the bar is nearer the
    /// corner than the centroid is.
    /// </summary>
    private static bool CornerBarHits(
        DetailingBar bar, LineSegment f1, LineSegment f2, Coordinate corner, Coordinate centroid,
        double cageCover_mm, double? fireAxisDistance_mm)
    {
        var centre = new Coordinate(bar.X, bar.Y);
        var budget = CoverBudget_mm(cageCover_mm, fireAxisDistance_mm, bar.Diameter_mm);
        bool WithinBudget(LineSegment face)
        {
            var distance = face.DistancePerpendicularOriented(centre);
            // The oriented distance is positive on the left of the face, which is inside on a
            // counter-clockwise outline. A bar on or outside the face line never holds the corner.
            return distance > 0 && distance <= budget;
        }

        // Half the diameter is added so the whole bar, not just its centre, lies nearer the corner
        // than the centroid does.
        return WithinBudget(f1) && WithinBudget(f2) && centre.Distance(corner) + bar.Diameter_mm / 2
            < centroid.Distance(corner);
    }
}
