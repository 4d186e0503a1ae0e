using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Strtree;

namespace ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// Cuts voids out of solids. Two paths.
///
/// <para><b>Attaching.</b> When every void sits strictly inside a single
/// solid, has no holes of its own and touches no other void, nothing has to
/// be subtracted: the voids become the solid's interior rings.</para>
///
/// <para><b>Subtracting one at a time.</b> Otherwise each void is subtracted
/// from each remaining solid separately, one void at a time.</para>
/// </summary>
public static class VoidSubtraction
{
    /// <summary>
    /// Cuts every void out of every solid, attaching instead of subtracting
    /// when the voids allow it. The result is the list of material parts that
    /// remain.
    /// </summary>
    public static IReadOnlyList<CPGeom> Apply(
        IReadOnlyCollection<CPGeom> solids,
        IReadOnlyList<CPGeom> voids,
        CancellationToken ct = default)
    {
        // The attach path is tried first. Its null result means the subtraction path applies.
        return TryAttachAsHoles(solids, voids, ct) ?? SubtractOneAtATime(solids, voids, ct);
    }

    /// <summary>
    /// The attach path, when it applies: a single solid, every void strictly
    /// inside it with no holes of its own, and no two voids touching. With no
    /// voids the solids come back unchanged; <c>null</c> when the path does not
    /// apply.
    /// </summary>
    public static IReadOnlyList<CPGeom>? TryAttachAsHoles(
        IReadOnlyCollection<CPGeom> solids,
        IReadOnlyList<CPGeom> voids,
        CancellationToken ct = default)
    {
        // This comes before the single-solid rule, so with no voids any number of solids comes
        // back as a copy.
        if (voids.Count == 0)
        {
            return solids.ToArray();
        }
        if (solids.Count != 1)
        {
            return null;
        }
        var solid = solids.First();
        // The solid is prepared once for the repeated containment tests.
        var prepared = NetTopologySuite.Geometries.Prepared.PreparedGeometryFactory.Prepare(solid.Polygon);
        foreach (var geom in voids)
        {
            ct.ThrowIfCancellationRequested();
            // Only a void's shell is attached below, so holes inside a void would be lost.
            if (geom.Polygon.NumInteriorRings != 0)
            {
                return null;
            }
            // ContainsProperly also rejects a void that touches the solid's boundary, not only one
            // reaching outside.
            if (!prepared.ContainsProperly(geom.Polygon))
            {
                return null;
            }
        }
        // Intersects counts boundary contact, so touching voids also fall back to subtraction.
        if (AnyVoidPairIntersects(voids, ct))
        {
            return null;
        }
        // The shell is wound clockwise and the holes counter-clockwise.
        var holes = new List<LinearRing>(solid.Polygon.NumInteriorRings + voids.Count);
        // The solid's own holes are kept and rewound alongside the new ones.
        foreach (var hole in solid.Polygon.Holes)
        {
            holes.Add(AsHoleRing(hole));
        }
        foreach (var geom in voids)
        {
            holes.Add(AsHoleRing(geom.Polygon.Shell));
        }
        // The material comes from the solid. The voids' materials play no part.
        var cut = new CPGeom(
            new Polygon(AsShellRing(solid.Polygon.Shell), holes.ToArray()),
            solid.Material);
        return [cut];
    }

    /// <summary>
    /// The subtraction path: each void subtracted from each remaining solid
    /// separately.
    /// </summary>
    public static IReadOnlyList<CPGeom> SubtractOneAtATime(
        IReadOnlyCollection<CPGeom> solids,
        IReadOnlyList<CPGeom> voids,
        CancellationToken ct = default)
    {
        var remaining = solids.ToList();
        foreach (var voidGeom in voids)
        {
            ct.ThrowIfCancellationRequested();
            // All parts returned by Subtract replace the solid and meet the next void, so a split
            // solid yields several parts and a removed one drops out.
            remaining = remaining.SelectMany(solid => solid.Subtract(voidGeom).Geometries).ToList();
        }
        return remaining;
    }

    /// <summary>
    /// Whether any two voids intersect — boundary touching counts. An STR-tree
    /// limits the pairs tested to those whose envelopes meet.
    /// </summary>
    private static bool AnyVoidPairIntersects(IReadOnlyList<CPGeom> voids, CancellationToken ct)
    {
        var tree = new STRtree<int>();
        for (var i = 0; i < voids.Count; i++)
        {
            // An STRtree builds itself on the first Query and accepts no inserts after that, so
            // every void is inserted before the loop below.
            tree.Insert(voids[i].Polygon.EnvelopeInternal, i);
        }
        for (var i = 0; i < voids.Count; i++)
        {
            ct.ThrowIfCancellationRequested();
            // A void's own envelope always returns it from the query, hence j != i. Each pair is
            // tested from both sides.
            foreach (var j in tree.Query(voids[i].Polygon.EnvelopeInternal))
            {
                if (j != i && voids[i].Polygon.Intersects(voids[j].Polygon))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>Clockwise, the sense NTS normalizes a polygon shell to.</summary>
    private static LinearRing AsShellRing(LinearRing ring) => Wound(ring, counterClockwise: false);

    /// <summary>Counter-clockwise, the sense NTS normalizes a hole to.</summary>
    private static LinearRing AsHoleRing(LinearRing ring) => Wound(ring, counterClockwise: true);

    /// <remarks>
    /// Returns a reversed copy when the ring runs the other way, otherwise a
    /// plain copy; the result never shares the ring's storage.
    /// </remarks>
    private static LinearRing Wound(LinearRing ring, bool counterClockwise)
    {
        // Reverse and Copy both return new geometries, so the cast applies to a fresh ring.
        return Orientation.IsCCW(ring.Coordinates) != counterClockwise
            ? (LinearRing)ring.Reverse()
            : (LinearRing)ring.Copy();
    }
}
