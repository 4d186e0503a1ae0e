#nullable disable
using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using System.Linq;

using NetTopologySuite.Operation.Union;

namespace ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// Functions to help with identifying web of concrete
/// </summary>
public static class ConcreteSlices
{
    /// <summary>
    /// Check if any horizontal slice of the concrete cuts through two or more webs - noting voids and post-tension cavities.
    /// </summary>
    /// <param name="concrete">Concrete pieces of the section</param>
    /// <param name="reinforcementCentroids">Reinforcements that may or may not fall into a void</param>
    /// <returns>True when some level crosses more than two edges of the united concrete outline.</returns>
    public static bool AnyLevelCutsTwoWebs(IEnumerable<CPGeom> concrete, IReadOnlyList<Point> reinforcementCentroids)
    {
        // The union merges touching or overlapping pieces, so their shared boundaries are not
        // counted as edges.
        var unionCrs = UnaryUnionOp.Union(concrete.Select(g => g.BridgeReinforcementCavities(reinforcementCentroids)).ToList());
        // Each ring segment becomes its Y span. Holes add edges too, and horizontal segments are
        // dropped.
        var edges = Enumerable.Range(0, unionCrs.NumGeometries).Select(unionCrs.GetGeometryN).OfType<Polygon>().SelectMany(p => p.InteriorRings.Prepend(p.ExteriorRing)).SelectMany(r => r.Coordinates.Zip(r.Coordinates.Skip(1),
                        (a, b) => (Lo: Math.Min(a.Y, b.Y), Hi: Math.Max(a.Y, b.Y))))
                     .Where(e => e.Hi > e.Lo).ToArray();
        var breaks = edges.SelectMany(e => new[] { e.Lo, e.Hi }).Distinct().Order().ToArray();
        // The crossing count is constant between adjacent vertex levels, so one midpoint per gap
        // is enough. A single solid web crosses twice, so more than two means a second web.
        return breaks.Zip(breaks.Skip(1), (low, high) => (low + high) / 2).Any(mid => edges.Count(e => e.Lo < mid && mid < e.Hi)>2);
    }
}
