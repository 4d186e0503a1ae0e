using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.NumericExtensions;
using MathNet.Numerics.LinearAlgebra.Double.Solvers;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Implementation;
using NetTopologySuite.Geometries.Prepared;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.Operation.Overlay;
using NetTopologySuite.Operation.Union;
using NetTopologySuite.Precision;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using UnitsNet;


namespace ZalroNo.Section.DomainObjects.Geometry;


public class CPGeom
{
    /// <summary>
    /// Prepared once, lazily, for the splitting line's intersection test and the split itself.
    /// </summary>
    private readonly Lazy<IPreparedGeometry> _prepared;
    private List<Point>? _points;
    private List<Point>? _exteriorPoints;
    private List<List<Point>>? _holes;

    /// <summary>
    /// Which of <see cref="Polygon"/>'s interior rings are reinforcement cavities, as bits,
    /// keyed by the exact set of reinforcement centroids.
    /// </summary>
    private ConcurrentDictionary<Occupancy, ulong>? _cavities;

    /// <summary>
    /// The most interior rings whose cavity flags fit in a <see cref="ulong"/>; beyond that the
    /// web scans are not memoized.
    /// </summary>
    private const int MaxBridgedCavityHoles = 64;

    /// <summary>
    /// The most entries either cache holds before it is cleared.
    /// </summary>
    private const int MaxWebScanCacheSize = 256;

    /// <summary>
    /// Memoized <see cref="NarrowestWebWidth(Length, Length, IReadOnlyList{Point})"/> and
    /// <see cref="NarrowestWebHeight"/> results, keyed by axis, the bit patterns of the limits
    /// and the cavity occupancy.
    /// </summary>
    private readonly ConcurrentDictionary<WebScanKey, (double Thinnest, double Widest)> _webScans;


    public CPGeom(Polygon polygon, IMaterial material)
    {
        Polygon = polygon;
        Material = material;
        // ExecutionAndPublication prepares the geometry once, even when several threads ask at the
        // same moment.
        _prepared = new Lazy<IPreparedGeometry>(() => PreparedGeometryFactory.Prepare(polygon), LazyThreadSafetyMode.ExecutionAndPublication);
        // Coordinates are read as metres, so the area is in square metres.
        Area = polygon.Area.SquareMeters();
        Centroid = polygon.Centroid.ToPoint();
        _webScans = new ConcurrentDictionary<WebScanKey, (double Thinnest, double Widest)>();
    }



    public Polygon Polygon { get; }
    public IMaterial Material { get; }
    private IPreparedGeometry Prepared => _prepared.Value;


    public List<Point> Points => _points ?? PublishOnce(ref _points, BuildPoints(Polygon));
    public List<Point> ExteriorPoints => _exteriorPoints ?? PublishOnce(ref _exteriorPoints, PointsAfterFirst(Polygon.ExteriorRing.Coordinates));
    public List<List<Point>> Holes => _holes ?? PublishOnce(ref _holes, BuildHoles(Polygon));

    /// <summary>
    /// The vertex lists are plain memoisation and the next call produces the same
    /// value, so whichever publication wins is the one everyone keeps.
    /// </summary>
    private static T PublishOnce<T>(ref T? field, T built)
        where T : class
        => Interlocked.CompareExchange(ref field, built, comparand: null) ?? built;


    private static List<Point> BuildPoints(Polygon polygon)
    {
        var exterior = polygon.ExteriorRing.Coordinates;
        // Each ring's closing coordinate repeats its first and is not counted. Math.Max keeps an
        // empty ring, with no coordinates, from subtracting one.
        var count = Math.Max(exterior.Length - 1, 0);
        for (int i = 0; i < polygon.NumInteriorRings; i++)
            count += Math.Max(polygon.GetInteriorRingN(i).Coordinates.Length - 1, 0);

        var points = new List<Point>(count);
        // The exterior list starts at the second vertex and ends on the first. Hole lists start at
        // their first vertex and drop the closing one.
        for (int i = 1; i < exterior.Length; i++)
            points.Add(exterior[i].ToPoint()); // drop duplicate closing coordinate

        for (int i = 0; i < polygon.NumInteriorRings; i++)
        {
            var hole = polygon.GetInteriorRingN(i).Coordinates;
            for (int j = 0; j < hole.Length - 1; j++)
                points.Add(hole[j].ToPoint());
        }
        return points;
    }

    /// <summary>
    /// Interior rings with the same dedup as <see cref="ExteriorPoints"/>.
    /// </summary>
    private static List<List<Point>> BuildHoles(Polygon polygon)
    {
        var holes = new List<List<Point>>(polygon.NumInteriorRings);
        for (int i = 0; i < polygon.NumInteriorRings; i++)
            holes.Add(PointsAfterFirst(polygon.GetInteriorRingN(i).Coordinates));
        return holes;
    }

    /// <summary>
    /// A closed five-coordinate rectangle ring yields four points, starting from its second vertex.
    /// </summary>
    private static List<Point> PointsAfterFirst(Coordinate[] ring)
    {
        var points = new List<Point>(Math.Max(ring.Length - 1, 0));
        for (int i = 1; i < ring.Length; i++)
            points.Add(ring[i].ToPoint());
        return points;
    }

    /// <summary>
    /// The piece's outline loops — the exterior ring and every interior ring that is not a
    /// reinforcement cavity.
    /// </summary>
    public List<List<Point>> SilhouetteLoops(IReadOnlyList<Point> reinforcementCentroids)
    {
        // Holes[i] is built from interior ring i, so the index matches the ring being tested.
        var loops = new List<List<Point>> { ExteriorPoints };
        for (int i = 0; i < Polygon.NumInteriorRings; i++)
        {
            if (!IsReinforcementCavity(Polygon.GetInteriorRingN(i), reinforcementCentroids))
                loops.Add(Holes[i]);
        }
        return loops;
    }

    // ── Outline widths ───────────────────────────────────────────────────────────────────────

    public Area Area { get; }
    public Point Centroid { get; }

    /// The piece's full extent across the horizontal line `y`: the span between its first and
    /// last boundary crossings.
    public Length OutlineWidthAt(Length y)
        => ExtentOf(RingCrossings(y.Meters, SliceAxis.Horizontal));

    /// <summary>
    /// The span between the piece's first and last contact with <c>y = <paramref name="y"/></c>,
    /// or null when it never crosses one.
    /// </summary>
    public (Length From, Length To)? OutlineSpanAt(Length y)
    {
        var crossings = RingCrossings(y.Meters, SliceAxis.Horizontal);
        // A line that only touches one vertex is crossed by both edges meeting there, so it gives
        // two equal crossings and a zero-length span rather than null.
        return crossings.Count < 2
            ? null
            : (crossings.Min().Meters(), crossings.Max().Meters());
    }

    public Length OutlineHeightAt(Length x)
        => ExtentOf(RingCrossings(x.Meters, SliceAxis.Vertical));


    // ── Bridged-material (web) widths ────────────────────────────────────────────────────────

    /// The piece's material width across `y`: the outline width minus the extent of every
    /// *genuine* hole (not a reinforcement cavity) the line crosses.
    public Length WebWidthAt(Length y, IReadOnlyList<Point> reinforcementCentroids)
        => ReduceOutlineByGenuineVoids(OutlineWidthAt(y), y.Meters, reinforcementCentroids, SliceAxis.Horizontal);

    /// The vertical counterpart: material height across `x`, genuine holes subtracted the
    /// same way.
    public Length WebHeightAt(Length x, IReadOnlyList<Point> reinforcementCentroids)
        => ReduceOutlineByGenuineVoids(OutlineHeightAt(x), x.Meters, reinforcementCentroids, SliceAxis.Vertical);



    /// <summary>
    /// Narrowest and widest bridged-material width across horizontal lines `lower ≤ y ≤ upper`
    /// for this piece alone.
    /// </summary>
    public (Length Thinnest, Length Widest) NarrowestWebWidth(
        Length lower, Length upper, IReadOnlyList<Point> reinforcementCentroids)
        => NarrowestWebWidth([this], lower, upper, reinforcementCentroids);

    /// <summary>
    /// Narrowest and widest bridged-material width across horizontal lines over one or more
    /// side-by-side pieces, with each piece's genuine holes kept and its reinforcement cavities
    /// bridged.
    /// </summary>
    public static (Length Thinnest, Length Widest) NarrowestWebWidth(
        IReadOnlyList<CPGeom> sideBySide, Length lower, Length upper, IReadOnlyList<Point> reinforcementCentroids)
    {
        // A single piece goes through its own memoized scan; several pieces are scanned
        // together over their material rings.
        var (thinnest, widest) = sideBySide.Count == 1
            ? sideBySide[0].Narrowest<HorizontalSlices>(lower.Meters, upper.Meters, reinforcementCentroids)
            : WebWidthScan.Narrowest<HorizontalSlices>(
                sideBySide.SelectMany(piece => piece.MaterialRings(reinforcementCentroids)), lower.Meters, upper.Meters);
        return (thinnest.Meters(), widest.Meters());
    }

    /// <summary>
    /// The smallest width at either end of any strip of the horizontal web profile taken over
    /// all the pieces' material rings.
    /// </summary>
    public static Length ThinnestWebWidth(IReadOnlyList<CPGeom> sideBySide, IReadOnlyList<Point> reinforcementCentroids)
        => WebWidthScan.Profile<HorizontalSlices>(
                sideBySide.SelectMany(piece => piece.MaterialRings(reinforcementCentroids)))
           .Aggregate(double.PositiveInfinity, (thinnest, strip) => Math.Min(thinnest, Math.Min(strip.WidthAtLow, strip.WidthAtHigh)))
           .Meters();

    /// <summary>
    /// The horizontal web-width profile over this piece's material rings.
    /// </summary>
    public IReadOnlyList<WebWidthStrip> WebWidthProfile(IReadOnlyList<Point> reinforcementCentroids)
        => WebWidthScan.Profile<HorizontalSlices>(MaterialRings(reinforcementCentroids));

    /// <summary>
    /// The vertical counterpart of <see cref="WebWidthProfile"/>.
    /// </summary>
    public IReadOnlyList<WebWidthStrip> WebHeightProfile(IReadOnlyList<Point> reinforcementCentroids)
        => WebWidthScan.Profile<VerticalSlices>(MaterialRings(reinforcementCentroids));

    /// <summary>
    /// The vertical (height) counterpart: narrowest and widest bridged-material height measured
    /// across vertical lines `lower ≤ x ≤ upper`.
    /// </summary>
    public (Length Thinnest, Length Widest) NarrowestWebHeight(
        Length lower, Length upper, IReadOnlyList<Point> reinforcementCentroids)
    {
        var (thinnest, widest) = Narrowest<VerticalSlices>(lower.Meters, upper.Meters, reinforcementCentroids);
        return (thinnest.Meters(), widest.Meters());
    }

    /// <summary>
    /// Memoizes the scan per axis, bit-exact limits and cavity occupancy, unless the piece has
    /// more interior rings than the occupancy bits can hold.
    /// </summary>
    private (double Thinnest, double Widest) Narrowest<TSlices>(double lower, double upper, IReadOnlyList<Point> reinforcementCentroids)
        where TSlices : IWebSlices
        => Polygon.NumInteriorRings > MaxBridgedCavityHoles
            ? WebWidthScan.Narrowest<TSlices>(MaterialRings(reinforcementCentroids), lower, upper)
            : Memoized<TSlices>(lower, upper, reinforcementCentroids);

    private (double Thinnest, double Widest) Memoized<TSlices>(double lower, double upper, IReadOnlyList<Point> reinforcementCentroids)
        where TSlices : IWebSlices
    {
        var cavities = CavitiesOf(reinforcementCentroids);
        // The limits are keyed by their bit patterns, so values that compare equal as doubles but
        // differ in bits, such as 0.0 and -0.0, get separate entries. The cavity bits make one
        // centroid set reuse the entry of any other set that marks the same rings.
        var key = new WebScanKey(typeof(TSlices) == typeof(VerticalSlices),
            BitConverter.DoubleToInt64Bits(lower), BitConverter.DoubleToInt64Bits(upper), cavities);
        if (_webScans.TryGetValue(key, out var cached))
            return cached;

        var scanned = WebWidthScan.Narrowest<TSlices>(RingsBridging(cavities), lower, upper);
        // Clearing drops every memoized scan once 256 are held. Another thread's add may land
        // between Clear and TryAdd, which only costs a recomputation because a key always yields
        // the same result.
        if (_webScans.Count >= MaxWebScanCacheSize)
            _webScans.Clear();
        // When two threads race on one key, both compute the same value and the second add is
        // ignored.
        _webScans.TryAdd(key, scanned);
        return scanned;
    }

    /// Which of the piece's interior rings are reinforcement cavities, as bits.
    private ulong CavitiesOf(IReadOnlyList<Point> reinforcementCentroids)
    {
        var key = new Occupancy(reinforcementCentroids);
        // This creates the dictionary on first use; concurrent first callers all receive the same
        // instance.
        var memo = LazyInitializer.EnsureInitialized(ref _cavities);

        if (memo.TryGetValue(key, out var hit))
            return hit;

        // Bit i stands for interior ring i, the same numbering RingsBridging reads. C# masks a
        // ulong shift count to six bits, so ring 64 would land on bit 0; Narrowest only reaches
        // this path with at most 64 interior rings.
        ulong cavities = 0;
        for (int i = 0; i < Polygon.NumInteriorRings; i++)
            if (IsReinforcementCavity(Polygon.GetInteriorRingN(i), reinforcementCentroids))
                cavities |= 1UL << i;

        // The same 256-entry bound as the web-scan cache, cleared whole rather than evicted one by
        // one.
        if (memo.Count >= MaxWebScanCacheSize)
            memo.Clear();

        memo.TryAdd(key, cavities);



        return cavities;
    }

    /// <summary>
    /// The piece's rings under <see cref="CavitiesOf"/>'s occupancy: the exterior ring, and
    /// the interior rings that bridging leaves in place.
    /// </summary>
    private IEnumerable<Coordinate[]> RingsBridging(ulong cavities)
        => new[] { Polygon.ExteriorRing.Coordinates }
            .Concat(Enumerable.Range(0, Polygon.NumInteriorRings)
                .Where(i => (cavities & (1UL << i)) == 0)
                .Select(i => Polygon.GetInteriorRingN(i).Coordinates));

    /// <summary>
    /// The exterior ring, plus the genuine interior rings (skip reinforcement cavities).
    /// </summary>
    private IEnumerable<Coordinate[]> MaterialRings(IReadOnlyList<Point> reinforcementCentroids)
        => new[] { Polygon.ExteriorRing.Coordinates }
            .Concat(Polygon.InteriorRings
                .Where(ring => !IsReinforcementCavity(ring, reinforcementCentroids))
                .Select(ring => ring.Coordinates));


    /// <summary>
    /// First moment of area of the part of the piece above the horizontal line `y`, taken
    /// about that same line — `A(y) · (ȳ(y) − y)`.
    /// </summary>
    public Volume FirstMomentOfAreaAbove(Length y)
        => FirstMomentOfAreaAbove(y, y);

    /// <summary>
    /// First moment of area of the part of the piece above the line <c>y</c>, taken
    /// about the line <c>about</c> — <c>Q = ∫(y − c) dA</c>.
    /// </summary>
    public Volume FirstMomentOfAreaAbove(Length y, Length about)
    {
        var level = y.Meters;
        var e = Polygon.EnvelopeInternal;
        // The cutter's bottom edge lies on the level, and it reaches 1 m past the envelope on the
        // other three sides, so it holds all of the piece above the line.
        var cutter = new Polygon(new LinearRing(new[]
        {
            new Coordinate(e.MinX - 1.0, level), new Coordinate(e.MaxX + 1.0, level),
            new Coordinate(e.MaxX + 1.0, e.MaxY + 1.0), new Coordinate(e.MinX - 1.0, e.MaxY + 1.0),
            new Coordinate(e.MinX - 1.0, level),
        }));

        var above = Polygon.Intersection(cutter);
        // This avoids taking a centroid of an empty or zero-area result, which happens when the
        // line is at or above the top of the piece or runs along an edge.
        if (above.IsEmpty || above.Area == 0.0)
            return Volume.Zero;

        // With 0.02 m² above the line, its centroid at y = 0.35 m and about = 0.25 m, Q = 0.002
        // m³. Q is negative when the centroid lies below about.
        return (above.Area * (above.Centroid.Y - about.Meters)).CubicMeters();
    }


    /// <summary>
    /// First moment of area of the piece right of vertical line `x`,
    /// taken about that same line.
    /// </summary>
    public Volume FirstMomentOfAreaRightOf(Length x)
    {
        var level = x.Meters;
        var e = Polygon.EnvelopeInternal;
        var ring = new[]
        {
            new Coordinate(level, e.MinY - 1.0), new Coordinate(e.MaxX + 1.0, e.MinY - 1.0),
            new Coordinate(e.MaxX + 1.0, e.MaxY + 1.0), new Coordinate(level, e.MaxY + 1.0),
            new Coordinate(level, e.MinY - 1.0)
        };
        var right = Polygon.Intersection(new Polygon(new LinearRing(ring)));

        if (right.IsEmpty || right.Area == 0.0)
            return Volume.Zero;

        // Measured from the cut line itself, so the moment is never negative for material on the
        // right.
        return (right.Area * (right.Centroid.X - level)).CubicMeters();

    }


    /// <summary>
    /// Clips this piece to the band between the lines at local heights
    /// <paramref name="firstLineLocalY"/> and <paramref name="secondLineLocalY"/> in the frame
    /// rotated by <paramref name="theta"/>, with its reinforcement cavities bridged first.
    /// </summary>
    public IReadOnlyList<CPGeom> ClipToBand(
        Angle theta,
        Length firstLineLocalY,
        Length secondLineLocalY,
        IReadOnlyList<Point> reinforcementCentroids)
    {
        // Sorting the two heights lets either argument be the lower line. Equal heights give no
        // pieces.
        var theta1 = Math.Min(firstLineLocalY.Meters, secondLineLocalY.Meters);
        var theta2 = Math.Max(firstLineLocalY.Meters, secondLineLocalY.Meters);
        if (theta2 - theta1 <= 0.0)
            return Array.Empty<CPGeom>();

        var cosTheta = Math.Cos(theta.Radians);
        var sinTheta = Math.Sin(theta.Radians);

        // Strip ends reach past the shell's local extent by that extent plus a metre, so the
        // strip spans the whole piece.
        var minLx = double.MaxValue;
        var maxLx = double.MinValue;
        // Only the shell is scanned, because interior rings lie inside it.
        foreach (var c in Polygon.Shell.Coordinates)
        {
            var (lx, _) = PointExtensions.ToLocal(c.X, c.Y, cosTheta, sinTheta);
            minLx = Math.Min(minLx, lx);
            maxLx = Math.Max(maxLx, lx);
        }
        // For local x from 0.2 to 0.7 m, ends is 1.5 m and the strip runs from -1.3 to 2.2 m along
        // the band.
        var ends = maxLx - minLx + 1.0;
        var (first, second) = (minLx - ends, maxLx + ends);

        var ringGlobal = new (double X, double Y)[]
            {
                (first, theta1), (second, theta1),
                (second, theta2), (first, theta2),
            }
            .Select(c => PointExtensions.ToGlobal(c.X, c.Y, cosTheta, sinTheta))
            .Select(g => new Coordinate(g.Item1, g.Item2))
            .ToList();
        // NetTopologySuite needs a closed ring, with its last coordinate equal to its first.
        ringGlobal.Add(ringGlobal[0]);

        var strip = Polygon.Factory.CreatePolygon(ringGlobal.ToArray());

        // Reinforcement cavities are bridged first, so the clipped pieces read them as solid.
        var bridged = BridgeReinforcementCavities(reinforcementCentroids);
        // A clip can return several polygons and stray lines; each polygon becomes its own piece
        // in the same material.
        return PolygonsOf(bridged.Intersection(strip)).Select(p => new CPGeom(p, Material)).ToList();
    }


    /// <summary>
    /// The polygonal parts an intersection result actually carries. Keep a non-empty polygon,
    /// recursing into a collection; drop any linework the clip also returns.
    /// </summary>
    private static IEnumerable<Polygon> PolygonsOf(NetTopologySuite.Geometries.Geometry geometry) => geometry switch
    {
        Polygon polygon when !polygon.IsEmpty && polygon.Area > 0.0 => [polygon],
        GeometryCollection collection => Enumerable.Range(0, collection.NumGeometries).SelectMany(i => PolygonsOf(collection.GetGeometryN(i))),
        _ => []
    };


    /// <summary>
    /// The piece's outline and any interior ring that is not one of the given reinforcement
    /// cavities, so such a cavity reads as solid.
    /// </summary>
    internal Polygon BridgeReinforcementCavities(IReadOnlyList<Point> reinforcementCentroids)
    {
        if (Polygon.NumInteriorRings == 0)
            return Polygon;

        var genuinelyInterior = Polygon.Holes
            .Where(hole => !IsReinforcementCavity(hole, reinforcementCentroids))
            .ToArray();

        // When no ring is bridged, the same Polygon instance is returned, not a rebuilt copy.
        return genuinelyInterior.Length == Polygon.NumInteriorRings
            ? Polygon
            : Polygon.Factory.CreatePolygon(Polygon.Shell, genuinelyInterior);
    }

    // ── Boundary crossings ───────────────────────────────────────────────────────────────────

    /// <summary>
    /// The positions along the line at which the line <c>level</c> on the given axis crosses
    /// the piece's rings, exterior and interior alike. Edges parallel to the line are skipped.
    /// </summary>
    private List<double> RingCrossings(double level, SliceAxis axis)
    {
        var crossings = new List<double>();
        CollectCrossings(Polygon.ExteriorRing.Coordinates, level, axis, crossings);
        foreach (var hole in Polygon.InteriorRings)
            CollectCrossings(hole.Coordinates, level, axis, crossings);
        return crossings;
    }

    private static void CollectCrossings(Coordinate[] ringCoordinates, double level, SliceAxis axis, List<double> crossings)
    {
        for (int i = 0; i < ringCoordinates.Length - 1; i++)
        {
            var p1 = ringCoordinates[i];
            var p2 = ringCoordinates[i + 1];

            var c1 = axis.Scan(p1);
            var c2 = axis.Scan(p2);

            // Each bound allows 1e-9 m of slack. An edge whose ends differ by less than that on
            // the scanned axis counts as parallel and is skipped, which also avoids dividing by a
            // near-zero span below.
            if (level < Math.Min(c1, c2) - 1E-9 || level > Math.Max(c1, c2) + 1E-9 || Math.Abs(c2 - c1) < 1E-9)
                continue;

            // For an edge from (1, 0) to (3, 2) and level 0.5, t = 0.25 and the crossing is at x =
            // 1.5. Within the slack, t may fall slightly outside 0 to 1.
            var t = (level - c1) / (c2 - c1);
            crossings.Add(axis.Report(p1) + t * (axis.Report(p2) - axis.Report(p1)));
        }
    }

    /// <summary>
    /// Only the first and last crossings count, so holes do not narrow this: crossings 0.1, 0.4,
    /// 0.6 and 0.9 give 0.8 m.
    /// </summary>
    private static Length ExtentOf(List<double> crossings)
        => crossings.Count < 2 ? Length.Zero : (crossings.Max() - crossings.Min()).Meters();


    /// <summary>
    /// Subtract from <paramref name="outline" /> the extent of every *genuine* interior ring
    /// (not a reinforcement cavity) that the line crosses.
    /// </summary>
    private Length ReduceOutlineByGenuineVoids(
        Length outline, double level, IReadOnlyList<Point> reinforcementCentroids, SliceAxis axis)
    {
        if (Polygon.NumInteriorRings == 0)
            return outline;

        var voided = 0.0;
        foreach (var ring in Polygon.InteriorRings)
        {
            if (IsReinforcementCavity(ring, reinforcementCentroids))
                continue;
            var crossings = new List<double>();
            CollectCrossings(ring.Coordinates, level, axis, crossings);
            voided += ExtentOf(crossings).Meters;
        }
        // With an outline of 0.8 m and one genuine hole crossed at 0.4 and 0.6, the web width is
        // 0.6 m. A hole the line misses has fewer than two crossings and subtracts nothing.
        return (outline.Meters - voided).Meters();
    }


    private static bool IsReinforcementCavity(LineString ring, IReadOnlyList<Point> reinforcementCentroids)
    {
        foreach (var centroid in reinforcementCentroids)
            if (NetTopologySuite.Algorithm.PointLocation.IsInRing(new Coordinate(centroid.X.Meters, centroid.Y.Meters), ring.Coordinates))
                return true;
        return false;
    }


    public CompoundGeometry Add(CPGeom other)
        => new CompoundGeometry([this, other]);

    public CompoundGeometry Subtract(CPGeom other)
    {
        try
        {
            var difference = Polygon.Difference(other.Polygon);
            if (difference is Polygon polygon)
                return new CompoundGeometry([new CPGeom(polygon, Material)]);

            if (difference is MultiPolygon multiPolygon)
            {
                var pieces = new List<CPGeom>();
                for (int i = 0; i < multiPolygon.NumGeometries; i++)
                    if (multiPolygon.GetGeometryN(i) is Polygon part)
                        pieces.Add(new CPGeom(part, Material));
                return new CompoundGeometry(pieces);
            }

            // This throw is inside the try, so it reaches callers wrapped by the catch below, like
            // every other failure.
            throw new InvalidOperationException("Result of the difference operation is not a polygon or multipolygon.");
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("Unable to perform difference operation.", ex);
        }
    }

    public CPGeom ShiftSection(Length xOffset, Length yOffset)
    {
        // Apply changes geometry in place. Copying first leaves this piece's polygon and
        // everything cached from it unchanged.
        var shifted = (Polygon)Polygon.Copy();
        shifted.Apply(new AffineTransformation().Translate(xOffset.Meters, yOffset.Meters));
        return new CPGeom(shifted, Material);
    }

    public CPGeom RotateSection(Angle theta, Point rotationCenter = default)
    {
        var rotated = (Polygon)Polygon.Copy();
        var transformation = new AffineTransformation();
        // The default point means rotating about the origin. Transforms compose in call order:
        // move the centre to the origin, rotate, then move back.
        if (rotationCenter != default)
            transformation.Translate(-rotationCenter.X.Meters, -rotationCenter.Y.Meters);
        transformation.Rotate(theta.Radians);
        if (rotationCenter != default)
            transformation.Translate(rotationCenter.X.Meters, rotationCenter.Y.Meters);
        rotated.Apply(transformation);
        return new CPGeom(rotated, Material);
    }

    public (List<CPGeom>, List<CPGeom>) SplitSection(Point point, Angle theta)
        => SplitSection(point, theta, Math.Cos(theta.Radians), Math.Sin(theta.Radians));

    /// <summary>
    /// Splits the piece along the line through <paramref name="point"/> in the direction
    /// (<paramref name="cosTheta"/>, <paramref name="sinTheta"/>) and returns the pieces on
    /// either side; the order of the two lists flips when <paramref name="theta"/> lies outside ±π/2.
    /// </summary>
    public (List<CPGeom>, List<CPGeom>) SplitSection(Point point, Angle theta, double cosTheta, double sinTheta)
    {
        var direction = new Point(cosTheta.Meters(), sinTheta.Meters());
        var segment = CreateLineSegment(point, direction, Polygon.EnvelopeInternal);
        // A line that misses the piece leaves it whole, on one side.
        List<CPGeom> pieces = Prepared.Intersects(segment)
            ? Prepared.Split(segment).Select(p => new CPGeom(p, Material)).ToList()
            : [this];

        var (above, below) = SortPolys(pieces, point, direction);
        // For theta = π the direction is (-1, 0), so the pieces below the point come first.
        return theta.Radians is <= Math.PI / 2 and >= -Math.PI / 2
            ? (above, below)
            : (below, above);
    }

    /// <summary>
    /// Sorts the pieces by which side of the line through <paramref name="point"/> their
    /// interior point lies on: those at or above it first, those below it second.
    /// </summary>
    private static (List<CPGeom>, List<CPGeom>) SortPolys(List<CPGeom> geoms, Point point, Point direction)
    {
        var above = new List<CPGeom>();
        var below = new List<CPGeom>();
        // The slope is used only in the first branch, so an infinite or NaN value from a zero x
        // component is never read.
        var slope = direction.Y.Meters / direction.X.Meters;

        if (Math.Abs(direction.X.Meters) > 1e-12)
        {
            foreach (var geom in geoms)
            {
                // InteriorPoint always lies inside the polygon, unlike the centroid of an L- or
                // C-shaped piece.
                var interior = geom.Polygon.InteriorPoint;
                var lineY = point.Y.Meters + (interior.X - point.X.Meters) * slope;
                // A piece whose interior point sits exactly on the line goes to the above list.
                if (interior.Y < lineY)
                    below.Add(geom);
                else
                    above.Add(geom);
            }
        }
        else
        {
            foreach (var geom in geoms)
            {
                // For a vertical line, pieces left of the point count as below.
                if (geom.Polygon.InteriorPoint.X < point.X.Meters)
                    below.Add(geom);
                else
                    above.Add(geom);
            }
        }
        return (above, below);
    }

    /// <summary>
    /// The segment of the line through <paramref name="point"/> in <paramref name="direction"/>
    /// that spans <paramref name="bounds"/>, reaching a hair past them.
    /// </summary>
    private static LineString CreateLineSegment(Point point, Point direction, Envelope bounds)
    {
        // Ending 1e-6 m past the envelope lets the split cut fully through the piece instead of
        // stopping at its boundary.
        var tolerance = 1e-6;
        Coordinate start, end;
        // Directions with an x component of at most 1e-12 are treated as vertical.
        if (Math.Abs(direction.X.Meters) > 1e-12)
        {
            var minX = bounds.MinX - tolerance;
            var maxX = bounds.MaxX + tolerance;
            var slope = direction.Y.Meters / direction.X.Meters;
            start = new Coordinate(minX, slope * (minX - point.X.Meters) + point.Y.Meters);
            end = new Coordinate(maxX, slope * (maxX - point.X.Meters) + point.Y.Meters);
        }
        else
        {
            // For direction (0, 1) the inverse slope is 0, so both ends share the point's x.
            var inverseSlope = direction.X.Meters / direction.Y.Meters;
            var minY = bounds.MinY - tolerance;
            var maxY = bounds.MaxY + tolerance;
            start = new Coordinate(inverseSlope * (minY - point.Y.Meters) + point.X.Meters, minY);
            end = new Coordinate(inverseSlope * (maxY - point.Y.Meters) + point.X.Meters, maxY);
        }
        return new LineString(new[] { new Coordinate(start.X, start.Y), new Coordinate(end.X, end.Y) });
    }

    public override string ToString() => $"CPGeom: {Material.GetType()}";


    /// <summary>How a piece's boundary is swept: which coordinate the line's level is measured
    /// on, and which one a crossing is reported along.</summary>
    private sealed record SliceAxis(Func<Coordinate, double> Scan, Func<Coordinate, double> Report)
    {
        /// <summary>Scan <c>y</c> to report <c>x</c>: a horizontal line.</summary>
        public static readonly SliceAxis Horizontal = new(c => c.Y, c => c.X);

        /// <summary>Scan <c>x</c> to report <c>y</c>: a vertical line.</summary>
        public static readonly SliceAxis Vertical = new(c => c.X, c => c.Y);
    }

    /// <summary>
    /// A set of reinforcement centroids, compared bit for bit. The positions are copied, so a
    /// caller's list cannot change the key after it is stored.
    /// </summary>
    private sealed class Occupancy : IEquatable<Occupancy>
    {
        private readonly long[] _bits;
        private readonly int _hash;


        public Occupancy(IReadOnlyList<Point> centroids)
        {
            // Each centroid takes two slots, x then y, so order matters: the same centroids in
            // another order form a different key.
            _bits = new long[2 * centroids.Count];
            var hash = new HashCode();
            for (int i = 0; i < centroids.Count; i++)
            {
                _bits[2 * i] = BitConverter.DoubleToInt64Bits(centroids[i].X.Meters);
                _bits[2 * i + 1] = BitConverter.DoubleToInt64Bits(centroids[i].Y.Meters);
                hash.Add(_bits[2 * i]);
                hash.Add(_bits[2 * i + 1]);
            }
            _hash = hash.ToHashCode();
        }


        /// <summary>
        /// Equal hashes alone never match; the full bit sequences must agree.
        /// </summary>
        public bool Equals(Occupancy? other)
            => other is not null && _bits.AsSpan().SequenceEqual(other._bits);

        public override bool Equals(object? obj) => Equals(obj as Occupancy);

        public override int GetHashCode() => _hash;
    }

    /// <summary>
    /// One entry of <see cref="_webScans"/>: the axis, the clip limits (bit-exact), and the
    /// cavity occupancy that shaped the rings.
    /// </summary>
    private readonly record struct WebScanKey(bool Vertical, long Lower, long Upper, ulong Cavities);

}
