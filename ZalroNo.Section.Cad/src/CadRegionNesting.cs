using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using ZalroNo.Section.DomainObjects.Geometry;
using NetTopologySuite.Geometries;

namespace ZalroNo.Section.Cad;

/// <summary>
/// How closed rings read from a drawing become the regions of it: one outline, its bars, and the boundaries inside
/// it, so no ring is claimed twice. Overlaps - boundaries traced twice over each other - are reported rather than
/// guessed at.
/// </summary>
internal static class CadRegionNesting
{
    /// <summary>
    /// Duplicates are reported, not returned as regions, and the regions come back largest outline
    /// first.
    /// </summary>
    public static (ImmutableArray<CadRegion> Regions, ImmutableArray<CadRejection> Overlaps) Group(IReadOnlyList<CadNamedRing> rings)
    {
        // Twins go first: neither can contain the other, since containment needs a strictly larger
        // area, so both copies would otherwise stand as separate outlines.
        var (kept, overlaps) = WithoutDuplicates(rings);
        var polygons = kept.Select(r => Polygonize(r.Ring)).ToList();

        // The immediate container of each ring, or -1 when it has none.
        var parents = new int[kept.Count];

        for (var i = 0; i < kept.Count; i++)
        {
            parents[i] = SmallestContainerOf(i, polygons);
        }

        var outline = OutlinesOf(kept, parents);
        var regions = ImmutableArray.CreateBuilder<CadRegion>();

        for (var i = 0; i < kept.Count; i++)
        {
            if (!outline[i])
            {
                continue;
            }

            // Only direct children join a region. A ring inside a void has the void as its parent
            // and forms its own region.
            var everything = Enumerable.Range(0, kept.Count)
                                       .Where(j => j == i || (parents[j] == i && !outline[j]))
                                       .Select(j => kept[j])
                                       .ToList();

            // The outline is left out by reference, so a member that merely equals it by value is
            // kept.
            var members = everything.Where(m => !ReferenceEquals(m, kept[i])).ToList();

            regions.Add(new CadRegion
            {
                Outline = kept[i].Ring,
                Holes = ImmutableCollectionsMarshal.AsImmutableArray(members.Where(m => !IsABar(m.Ring)).Select(m => m.Ring).ToArray()),
                Bars = ImmutableCollectionsMarshal.AsImmutableArray(members.Where(m => IsABar(m.Ring)).Select(m => new CadBar(m.Ring, m.Layer)).ToArray()),
                Layers = ImmutableCollectionsMarshal.AsImmutableArray(everything.Select(m => m.Layer).Distinct(StringComparer.OrdinalIgnoreCase).ToArray()),
                Closure = SummariseClosure(everything),
                RecordedClosures = ImmutableCollectionsMarshal.AsImmutableArray(everything.Select(m => m.Recorded).OfType<CadRecordedClosure>().ToArray())
            });
        }

        // Ordered by outline area, largest first, in square millimetres.
        return (ImmutableCollectionsMarshal.AsImmutableArray(regions.OrderByDescending(r => r.Outline.EnclosedArea.SquareMillimeters).ToArray()), overlaps);
    }

    /// <summary>A bar is a small circular region: its box is square and no wider than 32 mm, and its area is the circle's that fits the box.</summary>
    // Either test alone is not enough; requiring the two together misses neither.
    internal static bool IsABar(BoundaryRing ring)
    {
        var w = ring.Bounds.Width.Millimeters;
        var h = ring.Bounds.Height.Millimeters;

        // A degenerate ring with zero width or height is never a bar.
        if (w > 32 || h > 32 || w <= 0 || h <= 0)
        {
            return false;
        }

        // Square to within 2% of the larger side: 20 × 20.3 mm passes (0.3 ≤ 0.406), 20 × 21 mm
        // fails.
        if (Math.Abs(w - h) > 0.02 * Math.Max(w, h))
        {
            return false;
        }

        // A 20 mm box gives π·400/4 ≈ 314.2 mm², within ±6.3 mm². A 20 mm square, at 400 mm², is
        // rejected.
        var fromTheBounds = Math.PI * w * h / 4;
        return Math.Abs(ring.EnclosedArea.SquareMillimeters - fromTheBounds) <= 0.02 * fromTheBounds;
    }

    private static CadClosureSummary SummariseClosure(IReadOnlyList<CadNamedRing> members)
    {
        // A gap of zero means the ring closed exactly, and with no gaps at all the summary is
        // None.
        var gapped = members.Where(m => m.ClosureGap_mm > 0).ToList();
        return gapped.Count == 0 ? CadClosureSummary.None : new CadClosureSummary(gapped.Count, gapped.Max(m => m.ClosureGap_mm));
    }

    /// <summary>The smallest other region whose ring contains this one's interior, or -1 when it is a region of its own.</summary>
    private static int SmallestContainerOf(int i, IReadOnlyList<Polygon> polygons)
    {
        // A single interior point is enough for the containment test, as long as rings nest and do
        // not cross.
        var interior = polygons[i].InteriorPoint;
        var best = -1;

        for (var j = 0; j < polygons.Count; j++)
        {
            // Requiring a strictly larger area keeps rings of equal area from containing each
            // other.
            if (j == i || polygons[j].Area <= polygons[i].Area || !polygons[j].Contains(interior))
            {
                continue;
            }

            // The smallest container is the immediate parent, not some outer ancestor.
            if (best < 0 || polygons[j].Area < polygons[best].Area)
            {
                best = j;
            }
        }

        return best;
    }

    /// <summary>
    /// Which regions are outlines rather than voids in them. A region with no container is an outline, and so is one
    /// inside a void; one inside an outline is a void, unless it holds bars and is no bar itself - then it is the
    /// outline of the concrete they were drawn in, whatever its size.
    /// </summary>
    private static bool[] OutlinesOf(IReadOnlyList<CadNamedRing> rings, IReadOnlyList<int> parents)
    {
        var hosts = new bool[rings.Count];

        for (var i = 0; i < rings.Count; i++)
        {
            // Any ring with a bar directly inside it is a host.
            if (parents[i] >= 0 && IsABar(rings[i].Ring))
            {
                hosts[parents[i]] = true;
            }
        }

        var outline = new bool[rings.Count];

        // From the outermost regions down, so a region's own parent is decided before it is.
        foreach (var i in Enumerable.Range(0, rings.Count).OrderBy(i => DepthOf(i, parents)))
        {
            // Roles alternate with depth: an outline, then a void, then an island outline, unless
            // the host rule makes a ring an outline anyway.
            outline[i] = parents[i] < 0 || !outline[parents[i]] || (hosts[i] && !IsABar(rings[i].Ring));
        }

        return outline;
    }

    private static int DepthOf(int i, IReadOnlyList<int> parents)
    {
        var depth = 0;
        var p = parents[i];

        while (p >= 0)
        {
            depth++;
            p = parents[p];

            // A chain longer than the ring count can only be a cycle.
            if (depth > parents.Count)
            {
                throw new CadReadException(@"The boundaries in this drawing contain each other in a cycle, so which of them is a void cannot be decided. Nothing is wrong with the drawing - please send us the file.", null);
            }
        }

        return depth;
    }

    /// <summary>
    /// Boundaries traced over each other are one boundary: the first is kept, and each later one is reported as
    /// traced over it.
    /// </summary>
    private static (List<CadNamedRing> Kept, ImmutableArray<CadRejection> Overlaps) WithoutDuplicates(IReadOnlyList<CadNamedRing> rings)
    {
        var kept = new List<CadNamedRing>();
        var overlaps = ImmutableArray.CreateBuilder<CadRejection>();

        foreach (var candidate in rings)
        {
            // The first kept twin wins, so input order decides which entity is reported.
            var twinOf = kept.FirstOrDefault(k => AreTheSameBoundary(k.Ring, candidate.Ring));

            if (twinOf is null)
            {
                kept.Add(candidate);
                continue;
            }

            overlaps.Add(new CadRejection.Traced
            {
                Entity = candidate.Entity,
                Reason = "it traces the same boundary as " + twinOf.Entity + ", so it is read once and not twice. Remove one of the two if the drawing is not meant to carry both.",
                Path = TracedPath.OfRing(candidate.Ring),
                TheBoundaryWasStillRead = true
            });
        }

        return (kept, overlaps.ToImmutable());
    }

    private static bool AreTheSameBoundary(BoundaryRing a, BoundaryRing b)
    {
        var areaA = a.EnclosedArea.SquareMillimeters;
        var areaB = b.EnclosedArea.SquareMillimeters;

        // Areas must agree to one part in a million. Two zero areas pass on to the bounds test.
        if (Math.Abs(areaA - areaB) > 1e-6 * Math.Max(areaA, areaB))
        {
            return false;
        }

        var bounds = a.Bounds;
        var other = b.Bounds;
        // Every edge of the box must agree to within 0.001 mm.
        return Math.Abs(bounds.MinX.Millimeters - other.MinX.Millimeters) < 1e-3
            && Math.Abs(bounds.MinY.Millimeters - other.MinY.Millimeters) < 1e-3
            && Math.Abs(bounds.MaxX.Millimeters - other.MaxX.Millimeters) < 1e-3
            && Math.Abs(bounds.MaxY.Millimeters - other.MaxY.Millimeters) < 1e-3;
    }

    /// <summary>
    /// Coordinates are in millimetres, so NetTopologySuite areas are in mm², like EnclosedArea.
    /// </summary>
    private static Polygon Polygonize(BoundaryRing ring) => new(new LinearRing(ring.Points.Select(p => new Coordinate(p.X.Millimeters, p.Y.Millimeters)).ToArray()));

    /// <summary>The placed symbols within one region's outline and outside all of its voids.</summary>
    public static ImmutableArray<CadPlacedSymbol> MarksInside(CadRegion region, IReadOnlyList<CadPlacedSymbol> symbols) =>
        ImmutableCollectionsMarshal.AsImmutableArray(symbols.Where(s => region.Outline.Encloses(s.Position) && !region.Holes.Any(hole => hole.Encloses(s.Position))).ToArray());
}
