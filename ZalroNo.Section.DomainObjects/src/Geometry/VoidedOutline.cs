using NetTopologySuite.Geometries;
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// A section outline with voids (holes) cut through it, held as a
/// <c>NetTopologySuite</c> polygon together with its area, centroid, per-side
/// perimeters, narrowest web and second moment of area.
/// </summary>
public sealed class VoidedOutline
{
    /// <summary>
    /// Scaled by the outline's diagonal in PerSideOf, so the 45° test tracks the section's size: a
    /// 3 m × 4 m outline has a 5 m diagonal and a tolerance of 5e-9 m.
    /// </summary>
    private const double RelativeTolerance = 1e-9;

    private VoidedOutline(Polygon polygon, PerSidePerimeters perimeters)
    {
        Polygon = polygon;
        Area = Area.FromSquareMeters(polygon.Area);
        Centroid = new Point(
            Length.FromMeters(polygon.Centroid.X),
            Length.FromMeters(polygon.Centroid.Y));
        TopPerimeter = perimeters.Top;
        BottomPerimeter = perimeters.Bottom;
        LeftPerimeter = perimeters.Left;
        RightPerimeter = perimeters.Right;
        MinimumWebWidth = MinimumWebWidthOf(polygon);
        SecondMomentOfAreaX = AreaMomentOfInertia.FromMetersToTheFourth(PolygonSecondMoments.AboutCentroid(polygon).I_vv);
    }

    public Polygon Polygon { get; }

    public Area Area { get; }

    /// <summary>
    /// Centroid of the voided polygon. The voids cut the outline, so this moves
    /// off the outline's own centroid unless the voids are symmetric.
    /// </summary>
    public Point Centroid { get; }

    /// <summary>
    /// Length of the outline's edges that face up. An edge facing two sides
    /// equally (at 45°) counts half to each.
    /// </summary>
    public Length TopPerimeter { get; }

    public Length BottomPerimeter { get; }

    public Length LeftPerimeter { get; }

    public Length RightPerimeter { get; }

    /// <summary>
    /// Narrowest horizontal web section through the polygon, voids included.
    /// </summary>
    public Length MinimumWebWidth { get; }

    /// <summary>
    /// Second moment of area about the horizontal centroidal axis.
    /// </summary>
    public AreaMomentOfInertia SecondMomentOfAreaX { get; }

    /// <summary>
    /// Builds the voided outline. Throws when a void reaches outside the
    /// outline or two voids overlap.
    /// </summary>
    public static VoidedOutline Create(BoundaryRing outline, IReadOnlyList<BoundaryRing> voids)
    {
        ArgumentNullException.ThrowIfNull(outline);
        ArgumentNullException.ThrowIfNull(voids);

        var shell = ShellRing(outline);
        // Each void's point order is reversed. The outline's points are used as given.
        var holes = voids.Select(HoleRing).ToArray();
        // The check runs before the polygon is built, so no properties are ever computed for voids
        // that stick out or overlap.
        if (Refuse(FirstRefusal(shell, holes), shell) is { } refusal)
        {
            throw refusal;
        }
        return new VoidedOutline(new Polygon(shell, holes), PerSideOf(shell));
    }

    public static VoidedOutline Create(Length width, Length height, IReadOnlyList<BoundaryRing> voids)
    {
        return Create(BoundaryRing.Rectangle(width, height), voids);
    }

    /// <summary>
    /// Reports the first way the voids fail to fit the outline — a void
    /// reaching outside it or two voids overlapping — or
    /// <see cref="VoidNestingRefusal.None"/> when they fit.
    /// </summary>
    public static VoidNestingRefusal Inspect(BoundaryRing outline, IReadOnlyList<BoundaryRing> voids)
    {
        ArgumentNullException.ThrowIfNull(outline);
        ArgumentNullException.ThrowIfNull(voids);

        var shell = ShellRing(outline);
        // This runs the same checks as Create but reports the refusal instead of throwing. The
        // indices of the offending voids are dropped.
        var holes = voids.Select(HoleRing).ToList();
        return FirstRefusal(shell, holes).Refusal;
    }

    private static LinearRing ShellRing(BoundaryRing outline)
    {
        return new LinearRing(outline.Points
            .Select(p => new Coordinate(p.X.Meters, p.Y.Meters))
            .ToArray());
    }

    private static LinearRing HoleRing(BoundaryRing ring)
    {
        var ccw = ring.Points.Select(p => new Coordinate(p.X.Meters, p.Y.Meters)).Reverse().ToArray();
        return new LinearRing(ccw);
    }

    /// <summary>
    /// Whether the void lies inside the outline; touching its edge is allowed.
    /// </summary>
    private static bool SitsInside(Polygon outline, Polygon hole) => outline.Covers(hole);

    /// <summary>
    /// Whether two voids overlap or one covers the other.
    /// </summary>
    private static bool EatIntoEachOther(Polygon a, Polygon b) => a.Overlaps(b) || a.Covers(b) || b.Covers(a);

    /// <summary>
    /// First and Second are zero-based void indices. For a void outside the outline both hold that
    /// void's index; when nothing is refused both are -1.
    /// </summary>
    private readonly record struct Nesting(VoidNestingRefusal Refusal, int First, int Second);

    /// <summary>
    /// The first void outside the outline, else the first pair of voids that
    /// eat into each other, else none.
    /// </summary>
    private static Nesting FirstRefusal(LinearRing shell, IReadOnlyList<LinearRing> holes)
    {
        var outerPolygon = new Polygon(shell);
        var holePolygons = holes.Select(h => new Polygon(h)).ToArray();
        // Every void is checked against the outline before any pair is compared, so a void that
        // both sticks out and overlaps is reported as reaching outside.
        for (var i = 0; i < holePolygons.Length; i++)
        {
            if (!SitsInside(outerPolygon, holePolygons[i]))
            {
                return new Nesting(VoidNestingRefusal.ReachesOutsideOutline, i, i);
            }
        }
        for (var i = 0; i < holePolygons.Length; i++)
        {
            // Starting j at i + 1 tests each pair once, in index order: four voids give six tests.
            for (var j = i + 1; j < holePolygons.Length; j++)
            {
                // Overlaps is false when one void contains the other, and for boundary-only
                // contact. The Covers tests catch containment, while touching voids still pass.
                if (EatIntoEachOther(holePolygons[i], holePolygons[j]))
                {
                    return new Nesting(VoidNestingRefusal.HolesOverlap, i, j);
                }
            }
        }
        return new Nesting(VoidNestingRefusal.None, -1, -1);
    }

    /// <remarks>
    /// The exception for a refusal, naming the trouble and how to fix it;
    /// <c>null</c> when the voids fit.
    /// </remarks>
    private static ArgumentException? Refuse(Nesting found, LinearRing shell) => found.Refusal switch
    {
        VoidNestingRefusal.None => null,
        VoidNestingRefusal.ReachesOutsideOutline => new ArgumentException(
            $"Void {found.First + 1} reaches outside the " +
            $"{shell.EnvelopeInternal.Width * 1000:0.#} × {shell.EnvelopeInternal.Height * 1000:0.#} mm outline. " +
            "Move it inside, shrink it, or enlarge the outline.", "holes"),
        VoidNestingRefusal.HolesOverlap => new ArgumentException(
            $"Voids {found.First + 1} and {found.Second + 1} overlap, so the concrete between them does not exist. " +
            "Move them apart or reduce their diameters.", "holes"),
    };

    /// <summary>
    /// The height, above the outline's bottom, of the level that splits the
    /// voids' area in half. <c>null</c> when the scan finds no such level.
    /// </summary>
    public Length? A50Level()
    {
        return A50Level([this]);
    }

    /// <summary>
    /// One level shared by several outlines standing side by side, measured
    /// from the lowest bottom among them.
    /// </summary>
    public static Length? A50Level(IReadOnlyList<VoidedOutline> sideBySide)
    {
        // Min throws on an empty list. Every piece's level is measured from the single lowest
        // bottom.
        double bottom = sideBySide.Min(piece => piece.Polygon.EnvelopeInternal.MinY);
        // Only the exterior rings go in as strips. The voids of all pieces are pooled into one
        // list.
        var strips = sideBySide.Select(piece => piece.Polygon.ExteriorRing.Coordinates).ToList();
        var eachVoid = sideBySide.SelectMany(piece => piece.Polygon.InteriorRings.Select(r => r.Coordinates)).ToList();
        if (WebWidthScan.HalfVoidLevel(strips, eachVoid) is not { } level)
        {
            return null;
        }
        // The scan's level becomes a height above the lowest bottom: level 0.35 m with bottom 0.10
        // m gives 0.25 m.
        return Length.FromMeters(level - bottom);
    }

    /// <summary>
    /// The narrowest horizontal web section, scanned over the outline and
    /// every void ring between the polygon's lowest and highest points.
    /// </summary>
    private static Length MinimumWebWidthOf(Polygon polygon)
    {
        var outer = polygon.EnvelopeInternal;
        // The exterior ring goes first, followed by every void ring, scanned over the full height
        // of the envelope.
        var depth = WebWidthScan.Narrowest<HorizontalSlices>(
            [polygon.ExteriorRing.Coordinates, .. polygon.InteriorRings.Select(r => r.Coordinates)],
            outer.MinY,
            outer.MaxY);
        return Length.FromMeters(depth.Width);
    }

    /// <summary>
    /// Edge lengths per side, by each edge's outward normal. An edge whose
    /// normal points equally to two sides counts half to each.
    /// </summary>
    private static PerSidePerimeters PerSideOf(LinearRing shell)
    {
        var bounds = shell.EnvelopeInternal;
        var diagonal = Math.Sqrt((bounds.Width * bounds.Width) + (bounds.Height * bounds.Height));
        var agreement = diagonal * RelativeTolerance;
        double top = 0, bottom = 0, left = 0, right = 0;
        var coords = shell.Coordinates;
        // A LinearRing repeats its first point at the end, so stopping one short still covers the
        // closing edge.
        for (var i = 0; i < coords.Length - 1; i++)
        {
            var a = coords[i];
            var b = coords[i + 1];
            var dx = b.X - a.X;
            var dy = b.Y - a.Y;
            var length = Math.Sqrt((dx * dx) + (dy * dy));
            // The shell is counter-clockwise, so its outward normal is the
            // edge's direction rotated a quarter turn clockwise.
            var nx = dy;
            var ny = -dx;
            // Edge (0,0)→(1,1) gives normal (1,−1). Its length of √2 counts 0.707 to bottom and
            // 0.707 to right.
            if (Math.Abs(Math.Abs(ny) - Math.Abs(nx)) <= agreement)
            {
                var half = length / 2;
                // A zero-length edge from a repeated point also lands here, but it adds nothing.
                if (ny > 0)
                {
                    top += half;
                }
                else
                {
                    bottom += half;
                }
                if (nx > 0)
                {
                    right += half;
                }
                else
                {
                    left += half;
                }
            }
            else if (Math.Abs(nx) > Math.Abs(ny))
            {
                if (nx > 0)
                {
                    right += length;
                }
                else
                {
                    left += length;
                }
            }
            else if (ny > 0)
            {
                top += length;
            }
            else
            {
                bottom += length;
            }
        }
        return new PerSidePerimeters(
            Length.FromMeters(top), Length.FromMeters(bottom),
            Length.FromMeters(left), Length.FromMeters(right));
    }

    private readonly record struct PerSidePerimeters(
        Length Top, Length Bottom, Length Left, Length Right);
}
