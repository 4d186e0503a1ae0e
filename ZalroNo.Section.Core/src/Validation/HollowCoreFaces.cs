using ZalroNo.Section.PrefabCatalog;
using NetTopologySuite.Geometries;

namespace ZalroNo.Section.Core.Validation;

/// <summary>A hollow-core section's faces, picked out of the member's outline: the flats at its
/// top and bottom, the joint faces, the cores and the sawn end.</summary>
/// <remarks>Faces are picked by their place: a flat is a horizontal run at one of the outline's
/// vertical extremes; a sawn face is a vertical run on the sawn end; a core is an outline hole;
/// every other run is a joint face.</remarks>
public sealed class HollowCoreFaces
{
    private const double MmPerM = 1000d;
    /// <summary>
    /// In metres like the outline; runs within it count as level or as on the sawn line.
    /// </summary>
    private const double Level_m = 0.0005d; // half a millimetre

    private readonly Geometry _outline;
    private readonly Geometry _joint;
    private readonly Geometry _core;
    private readonly Geometry _sawn;

    HollowCoreFaces(Geometry outline, Geometry exposed, Geometry joint, Geometry core, Geometry sawn)
    {
        _outline = outline;
        Exposed = exposed;
        _joint = joint;
        _core = core;
        _sawn = sawn;
    }

    /// <summary>The flats at the outline's top and bottom.</summary>
    public Geometry Exposed { get; }

    /// <summary>Picks the faces out of the gross outline, null when it has no flat at its top or
    /// none at its bottom.</summary>
    public static HollowCoreFaces? Of(Geometry outline, SawnEdge? sawnEdge)
    {
        // The envelope spans all polygons, so flats must sit at the whole outline's extremes.
        var e = outline.EnvelopeInternal;
        var factory = outline.Factory;

        // A run's two end points, joined in drawn order.
        LineString Join(Coordinate a, Coordinate b) => factory.CreateLineString([a, b]);

        var flats = new List<LineString>();
        var joints = new List<LineString>();
        var cores = new List<LineString>();
        var sawnRuns = new List<LineString>();

        // The x of the sawn end; none when the unit is unsawn.
        var sawnX = sawnEdge switch
        {
            null => double.NaN,
            SawnEdge.Left => e.MinX,
            SawnEdge.Right => e.MaxX,
        };
        var hasUpper = false;
        var hasLower = false;

        for (var i = 0; i < outline.NumGeometries; i++)
        {
            if (outline.GetGeometryN(i) is not Polygon polygon) continue;

            var ring = polygon.ExteriorRing.Coordinates;
            // The ring is closed, its last point repeating the first, so Length - 1 runs cover it.
            for (var c = 0; c < ring.Length - 1; c++)
            {
                var a = ring[c];
                var b = ring[c + 1];

                var flat = System.Math.Abs(a.Y - b.Y) < Level_m;
                // upper marks a flat at the least y, lower one at the greatest.
                var upper = flat && System.Math.Max(a.Y, b.Y) < e.MinY + Level_m;
                var lower = flat && System.Math.Min(a.Y, b.Y) > e.MaxY - Level_m;
                // A flat at an extreme is filed before a sawn run; with sawnX NaN every
                // comparison fails, so an unsawn unit has no sawn runs.
                var onSawnEnd = System.Math.Abs(a.X - b.X) < Level_m
                    && System.Math.Abs(a.X - sawnX) < Level_m
                    && System.Math.Abs(b.X - sawnX) < Level_m;

                (upper || lower ? flats : onSawnEnd ? sawnRuns : joints).Add(Join(a, b));
                hasUpper |= upper;
                hasLower |= lower;
            }

            // The polygon's holes are its cores.
            cores.AddRange(polygon.InteriorRings);
        }

        // Without a flat at both extremes no faces are returned.
        if (!hasUpper || !hasLower) return null;

        return new(outline, factory.CreateMultiLineString(flats.ToArray()), factory.CreateMultiLineString(joints.ToArray()), factory.CreateMultiLineString(cores.ToArray()), factory.CreateMultiLineString(sawnRuns.ToArray()));
    }

    /// <summary>A disc's clearance from each of the faces, with the least of the exposed, joint
    /// and core clearances and the face it belongs to.</summary>
    public FaceClearances Clearances(double x_mm, double y_mm, double footprint_mm)
    {
        var centre = _outline.Factory.CreatePoint(new Coordinate(x_mm / MmPerM, y_mm / MmPerM));
        var sign = _outline.Covers(centre) ? 1d : -1d;

        // An empty group is infinitely far, so it never wins the least below.
        double Clear(Geometry faces) => faces.IsEmpty
            ? double.PositiveInfinity
            : sign * faces.Distance(centre) * MmPerM - footprint_mm / 2d;

        var e = Clear(Exposed);
        var j = Clear(_joint);
        var v = Clear(_core);
        var s = Clear(_sawn);

        // Ties go to exposed, then joint; sawn stays out of the least and is returned apart.
        var (limit, face) = e <= j && e <= v ? (e, HollowCoreFace.Exposed)
            : j <= v ? (j, HollowCoreFace.Joint)
            : (v, HollowCoreFace.Core);

        return new(e, limit, face, s);
    }
}
