using System.Collections.Immutable;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// A closed boundary around a section region, wound counter-clockwise and tracing itself without
/// crossings.
/// </summary>
/// <remarks>
/// <para>
/// A <see cref="BoundaryRing"/> is wound counter-clockwise — interior on the left — and it ends
/// where it began.
/// </para>
/// <para>
/// <see cref="EnclosedArea"/> is a signed area, positive for the counter-clockwise ring and negative
/// for the clockwise ring, where the shoelace formula — the cross product of each pair of
/// consecutive corners, halved — carries the orientation it was wound in. <see cref="Create"/>
/// refuses a clockwise ring rather than silently reversing it, exactly as it refuses one that is
/// not closed and one whose sides cross, so the corners the caller held are the corners the ring
/// keeps, with only the closing point set exactly onto the first.
/// </para>
/// <para>
/// A <see cref="BoundaryRing"/> carries no material, by design.
/// </para>
/// <para>
/// It is immutable.
/// </para>
/// </remarks>
public sealed class BoundaryRing
{
    // How close two figures may come before the question is not "which is bigger" but "is the
    // smaller one real": a shoelace over corners that coincide or lie on one line cancels in
    // floating point and returns roundoff instead of zero.
    //
    // Relative to the ring rather than an absolute millimetre difference: a bed is a metre across
    // and a rebar ring is centimetres across, and an absolute tolerance sized for one is the wrong
    // answer for the other.
    private const double RelativeTolerance = 1e-9;

    private BoundaryRing(IReadOnlyList<Point> points, double signedArea_mm2, BoundaryBox bounds)
    {
        Points = points;
        EnclosedArea = Area.FromSquareMillimeters(signedArea_mm2);
        Bounds = bounds;
    }

    /// <summary>
    /// The corners the boundary is traced through. Closed, and wound counter-clockwise.
    /// </summary>
    public IReadOnlyList<Point> Points { get; }

    /// <summary>
    /// The smallest axis aligned rectangle with every corner of the boundary inside.
    /// </summary>
    /// <remarks>
    /// Held rather than computed, so a boundary asked where it lies does not walk its corners again.
    /// </remarks>
    public BoundaryBox Bounds { get; }

    /// <summary>
    /// The size of the enclosed region, with its orientation carried in the sign. Positive means
    /// counter-clockwise, which is how a valid <see cref="BoundaryRing"/> is wound.
    /// </summary>
    /// <remarks>
    /// Held rather than computed because a boundary is asked how much it encloses far more often
    /// than it is built, and re-deriving an area from the corners on every one of those questions
    /// is a walk a caller should not have to repeat or to know how to do.
    /// </remarks>
    public Area EnclosedArea { get; }

    /// <summary>
    /// Builds a boundary ring, refusing points that do not trace one plainly.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The points must number at least four — three corners plus the repeat of the first that
    /// closes the ring — and the last must lie on the first within a tolerance relative to the
    /// ring's size; the ring keeps the first point exactly in its place.
    /// </para>
    /// <para>
    /// The corners must not all lie on one line, the sides must neither cross nor touch one another
    /// anywhere but where adjacent sides join, and the ring must be wound counter-clockwise. Each
    /// refusal is named by <see cref="BoundaryRingRefusal"/> and reported as an
    /// <see cref="ArgumentException"/>.
    /// </para>
    /// </remarks>
    public static BoundaryRing Create(IReadOnlyList<Point> points)
    {
        ArgumentNullException.ThrowIfNull(points);

        var inspection = Look(points);

        switch (inspection.Refusal)
        {
            case BoundaryRingRefusal.TooFewCorners:

                throw new ArgumentException(
                    $"A boundary ring needs at least three distinct corners plus a repeat of the " +
                    $"first point to close it; got {points.Count}. Add the missing corners.",
                    nameof(points));

            case BoundaryRingRefusal.NotClosed:

                // Reached only with at least four points, so indexing the first and last is in
                // range.
                throw new ArgumentException(
                    $"A boundary ring must be closed: repeat its first point {points[0]} as its " +
                    $"last point (it currently ends at {points[^1]}).",
                    nameof(points));

            case BoundaryRingRefusal.NoArea:

                throw new ArgumentException(
                    $"A boundary ring must enclose an area: these points are collinear or coincident. " +
                    $"Give the ring corners that do not all lie on one line.",
                    nameof(points));

            case BoundaryRingRefusal.SelfCrossing:

                throw new ArgumentException(
                    "A boundary ring must not cross itself. Reorder its corners so the boundary is " +
                    "traced once, without crossings.",
                    nameof(points));

            case BoundaryRingRefusal.Clockwise:

                throw new ArgumentException(
                    "A boundary ring must be wound counter-clockwise, like every other section " +
                    "outline. Reverse its point order.",
                    nameof(points));

            case BoundaryRingRefusal.None:

                return new BoundaryRing(
                    inspection.Closed,
                    inspection.SignedArea_mm2,
                    BoundaryBox.Of(inspection.Closed));

            // Reached only by a BoundaryRingRefusal value with no case above; it throws rather
            // than build a ring from an inspection whose Closed may be empty.
            default:

                throw new System.Runtime.CompilerServices.SwitchExpressionException(inspection.Refusal);
        }
    }

    /// <summary>
    /// What <see cref="Create"/> would refuse about these points, and why.
    /// </summary>
    /// <remarks>
    /// The same inspection the factory runs, without the construction and so without the throw.
    /// </remarks>
    public static BoundaryRingRefusal Inspect(IReadOnlyList<Point> points)
    {
        ArgumentNullException.ThrowIfNull(points);

        return Look(points).Refusal;
    }

    private static Inspection Look(IReadOnlyList<Point> points)
    {
        // Counted first because every later step indexes the first and last points; a list of
        // three or fewer stops here before any indexing.
        if (points.Count < 4)
        {
            return Inspection.Refused(BoundaryRingRefusal.TooFewCorners);
        }

        // The scale is the bounding-box diagonal of the points as given, so both tolerances grow
        // with the ring: a 1000 mm by 1000 mm bed has a diagonal of about 1414 mm, so its closing
        // point may sit up to about 1.4e-6 mm off the first.
        var scale = BoundaryBox.Of(points).Diagonal.Millimeters;

        if (!IsClosed(points, scale))
        {
            return Inspection.Refused(BoundaryRingRefusal.NotClosed);
        }

        // The closing point only lies within tolerance of the first: replace it with the first
        // point exactly, so the ring closes on itself.
        var closed = points.Take(points.Count - 1).Append(points[0]).ToArray();

        // Checked before the winding, because over collinear corners the shoelace sum is roundoff
        // and its sign would choose between Clockwise and None arbitrarily.
        if (IsCollinear(closed, scale))
        {
            return Inspection.Refused(BoundaryRingRefusal.NoArea);
        }

        // Runs on the exactly closed corners: NetTopologySuite's LinearRing rejects coordinates
        // that do not end on their first or that number fewer than four, and the checks above
        // guarantee both.
        if (!IsSimple(closed))
        {
            return Inspection.Refused(BoundaryRingRefusal.SelfCrossing);
        }

        // Only a simple ring reaches here, so the sign reflects one consistent winding rather than
        // lobes cancelling one another.
        var signedArea_mm2 = SignedArea_mm2(closed);

        return signedArea_mm2 < 0d
            ? Inspection.Refused(BoundaryRingRefusal.Clockwise)
            : new Inspection(BoundaryRingRefusal.None, closed, signedArea_mm2);
    }

    /// <summary>
    /// A circle of the given diameter, polygonised into <paramref name="sides"/> sides, wound
    /// counter-clockwise.
    /// </summary>
    /// <remarks>
    /// The polygon is sized from the area of a circle of the requested diameter, through
    /// <c>SectionFactory.CalculateBarDiameter</c>, rather than inscribed in that circle.
    /// </remarks>
    public static BoundaryRing Circle(Point center, Length diameter, int sides)
    {
        // The sign of Value is the same in every unit, so the check holds whatever unit the
        // diameter was given in.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(diameter.Value);
        ArgumentOutOfRangeException.ThrowIfLessThan(sides, 3);

        // The area passed is that of the true circle: a 20 mm diameter gives π·20²/4 ≈ 314.16 mm²,
        // and the radius is half the diameter returned for that area and side count.
        var radius = SectionFactory.CalculateBarDiameter(
            Area.FromSquareMillimeters(Math.PI * diameter.Millimeters * diameter.Millimeters / 4.0),
            sides).Millimeters / 2.0;
        var ring = RegularPolygonRing.Closed(center.X.Millimeters, center.Y.Millimeters, radius, sides);

        var points = new List<Point>();

        points.AddRange(ring.Select(c => new Point(
            Length.FromMillimeters(c.X),
            Length.FromMillimeters(c.Y))));

        return Create(points);
    }

    /// <summary>
    /// A ring traced exactly through a set of positioned vertices.
    /// </summary>
    /// <remarks>
    /// The corners become one <see cref="TracedPath"/>, which resolves the arcs between them into
    /// points; the ring is then closed on its first point and built through <see cref="Create"/>.
    /// </remarks>
    /// <param name="vertices">
    /// The positioned vertices, in the order the boundary passes through them, each carrying the
    /// curve it has with the one after it — and, with two vertices, the one going back.
    /// </param>
    /// <exception cref="ArgumentException">
    /// Fewer than three corners, counting the midpoint added when two vertices are joined by an
    /// arc — a ring has to enclose something, and one traced through nothing cannot.
    /// </exception>
    public static BoundaryRing Traced(IReadOnlyList<TracedVertex> vertices)
    {
        ArgumentNullException.ThrowIfNull(vertices);

        // Only exactly two vertices get a midpoint; zero or one fall through to the count check
        // below and are refused.
        var corners = vertices.Count == 2 ? WithTheLargerArcSplit(vertices) : vertices;

        // Two coincident vertices come back from the split unchanged, so they are refused here.
        if (corners.Count < 3)
        {
            throw new ArgumentException(
                "A traced boundary needs at least three corners, or two with an arc joining them; " +
                $"got {vertices.Count}. Give the corners the boundary runs through.",
                nameof(vertices));
        }

        var ring = TracedPath.Closed(corners).Resolve().ToList();
        // The first resolved point is appended exactly, so Create's closure test measures zero
        // distance.
        ring.Add(ring[0]);

        return Create(ring);
    }

    /// <summary>
    /// Two vertices, joined by an arc each way, traced as the two of them with a midpoint — the
    /// arc with the larger bulge is split at its midpoint, and both of its halves carry the
    /// halved bulge. Where the two vertices coincide, they are returned as they are.
    /// </summary>
    private static IReadOnlyList<TracedVertex> WithTheLargerArcSplit(IReadOnlyList<TracedVertex> vertices)
    {
        // The comparison is strict: on equal bulge magnitudes the arc leaving vertices[0] is the
        // one split.
        var largerLast = Math.Abs(vertices[0].Bulge) < Math.Abs(vertices[1].Bulge);

        // far starts the arc to be split and last ends it; the other arc, from last back to far,
        // keeps its own bulge.
        var (far, last) = largerLast ? (vertices[1], vertices[0]) : (vertices[0], vertices[1]);

        if (ArcMidpoint(far.Position, last.Position, far.Bulge) is not { } middle)
        {
            return vertices;
        }

        // The formula treats a bulge as the tangent of a quarter of the arc's included angle, so
        // halving the arc halves that quarter angle: a semicircle's bulge of 1 becomes tan(π/8) ≈
        // 0.4142 for each quarter circle. Atan and Tan keep the sign, so both halves bend the same
        // way.
        var halved = Math.Tan(Math.Atan(far.Bulge) / 2.0);

        // Both branches keep vertices[0] first, so tracing starts where the caller's did, with the
        // midpoint placed right after the split arc's start.
        return largerLast
            ? [last, far with { Bulge = halved }, new(middle, halved)]
            : [far with { Bulge = halved }, new(middle, halved), last];
    }

    private static Point? ArcMidpoint(Point start, Point end, double bulge)
    {
        var x0 = start.X.Millimeters;
        var y0 = start.Y.Millimeters;
        var x1 = end.X.Millimeters;
        var y1 = end.Y.Millimeters;
        var dx = x1 - x0;
        var dy = y1 - y0;

        // Coincident ends have no chord to bisect, so there is no midpoint. Otherwise the chord
        // midpoint is pushed along (dy, −dx) by the bulge times half the chord: from (0, 0) to
        // (10, 0) with bulge 1 this gives (5, −5), the far point of a semicircle of radius 5 on
        // the right of the travel.
        return dx == 0d && dy == 0d
            ? null
            : new Point(
                Length.FromMillimeters((x0 + x1) / 2.0 + bulge * dy / 2.0),
                Length.FromMillimeters((y0 + y1) / 2.0 - bulge * dx / 2.0));
    }

    /// <summary>
    /// An ellipse as a ring traced through its own parametrisation with the given number of sides.
    /// </summary>
    public static BoundaryRing Ellipse(EllipseFrame frame, int sides)
    {
        ArgumentNullException.ThrowIfNull(frame);

        var ring = TracedPath.Ellipse(frame, sides).Resolve();

        // The first resolved point is appended exactly, so the closure test measures zero
        // distance.
        return Create([.. ring, ring[0]]);
    }

    /// <summary>
    /// A rectangle whose near corner sits at the local origin and whose far corner is offset from
    /// it by the given dimensions — the footprint a rectangular concrete section spans.
    /// </summary>
    public static BoundaryRing Rectangle(Length width, Length height)
    {
        // The sign of Value is the same in every unit, so these checks hold whatever units the
        // sides were given in.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(width.Value);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(height.Value);

        var zero = Length.Zero;

        // Listed (0,0), (w,0), (w,h), (0,h) so the interior lies on the left and the winding test
        // passes; a 100 by 50 rectangle encloses +5000 mm².
        return Create([
            new(zero, zero),
            new(width, zero),
            new(width, height),
            new(zero, height),
            new(zero, zero),
        ]);
    }

    /// <summary>
    /// This boundary moved along each axis, every corner carried the same distance so the shape
    /// is unchanged, and the boundary's <see cref="Bounds"/> moved with it rather than stale.
    /// </summary>
    public BoundaryRing Translated(Length dx, Length dy) =>
        Create([.. Points.Select(p => new Point(p.X + dx, p.Y + dy))]);

    /// <summary>
    /// The fraction of the boundary's convex hull the boundary encloses: 1.0 for a convex shape, and
    /// below for anything with a notch in it — an I-section's web, a wall cut for a window, a slab
    /// hole. Reported, never a gate: the answer is the section's to refuse or not, because plenty of
    /// sections are non-convex on purpose.
    /// </summary>
    public double Solidity
    {
        get
        {
            var hull = new NetTopologySuite.Algorithm.ConvexHull(
                Points.Select(p => new NetTopologySuite.Geometries.Coordinate(
                    p.X.Millimeters, p.Y.Millimeters)).ToArray(),
                NetTopologySuite.Geometries.GeometryFactory.Default).GetConvexHull();

            // A zero hull area returns 0 rather than dividing by it. The hull is rebuilt on every
            // read. A 100 mm square with a 50 mm square notched from one corner encloses 7500 mm²
            // against a hull of 8750 mm², a solidity of about 0.857.
            return hull.Area <= 0.0 ? 0.0 : EnclosedArea.SquareMillimeters / hull.Area;
        }
    }

    /// <summary>
    /// Whether this point falls inside the boundary or on it, as NetTopologySuite classifies a
    /// point against a ring.
    /// </summary>
    public bool Encloses(Point point) =>
        NetTopologySuite.Algorithm.PointLocation.IsInRing(
            new NetTopologySuite.Geometries.Coordinate(point.X.Millimeters, point.Y.Millimeters),
            Points.Select(p => new NetTopologySuite.Geometries.Coordinate(
                p.X.Millimeters, p.Y.Millimeters)).ToArray());

    /// <summary>
    /// The corners flattened as millimetre <c>x, y</c> pairs in order, the form
    /// <see cref="FromFlatMillimeters"/> reads back.
    /// </summary>
    public ImmutableArray<double> ToFlatMillimeters() =>
        [.. Points.SelectMany(p => new[] { p.X.Millimeters, p.Y.Millimeters })];

    /// <summary>
    /// Rebuilds a ring from <see cref="ToFlatMillimeters"/>'s form, through the same validation
    /// <see cref="Create"/> applies to anything else.
    /// </summary>
    public static BoundaryRing FromFlatMillimeters(ImmutableArray<double> boundary, string parameterName)
    {
        // IsDefault is tested first because reading Length of a default ImmutableArray throws. An
        // empty array passes the even-length test and is then refused by Create as TooFewCorners.
        if (boundary.IsDefault || boundary.Length % 2 != 0)
        {
            throw new ArgumentException(
                "A boundary is stored as x, y pairs in millimetres, so it has an even length; this one " +
                $"has {(boundary.IsDefault ? 0 : boundary.Length)}.",
                parameterName);
        }

        var points = new List<Point>(boundary.Length / 2);

        for (var i = 0; i < boundary.Length; i += 2)
        {
            points.Add(new Point(Length.FromMillimeters(boundary[i]), Length.FromMillimeters(boundary[i + 1])));
        }

        return Create(points);
    }

    /// <summary>
    /// The shoelace sum, halved; positive for counter-clockwise winding in the mathematical sense
    /// (y up) — see <see cref="EnclosedArea"/>.
    /// </summary>
    private static double SignedArea_mm2(IReadOnlyList<Point> points)
    {
        var doubled = 0.0;

        // Stops one short because the ring is closed: the last pair already runs from the final
        // corner back onto the first, so no wrap-around term is needed. For (0,0), (100,0),
        // (100,50), (0,50), (0,0) the terms are 0, 5000, 5000 and 0, giving 5000 mm².
        for (var i = 0; i < points.Count - 1; i++)
        {
            var (x1, y1) = (points[i].X.Millimeters, points[i].Y.Millimeters);
            var (x2, y2) = (points[i + 1].X.Millimeters, points[i + 1].Y.Millimeters);

            doubled += (x1 * y2) - (x2 * y1);
        }

        return doubled / 2.0;
    }

    private static bool IsClosed(IReadOnlyList<Point> points, double scale)
    {
        var (dx, dy) = (
            points[^1].X.Millimeters - points[0].X.Millimeters,
            points[^1].Y.Millimeters - points[0].Y.Millimeters);

        return Math.Sqrt((dx * dx) + (dy * dy)) <= scale * RelativeTolerance;
    }

    /// <summary>
    /// Whether every triangle the first corner spans with two consecutive corners is negligible
    /// against the ring's own squared size — the corners then lie on one line, and a shoelace over
    /// them would return roundoff rather than zero.
    /// </summary>
    private static bool IsCollinear(IReadOnlyList<Point> points, double scale)
    {
        // A zero diagonal means every point coincides, so there is nothing to measure and the ring
        // is refused as NoArea.
        if (scale <= 0.0)
        {
            return true;
        }

        var (x0, y0) = (points[0].X.Millimeters, points[0].Y.Millimeters);
        var tallest = 0.0;

        // Triangles fan out from the first corner; the last one ends on the closing point, which
        // equals the first, so it adds nothing. The largest is kept, so one non-negligible
        // triangle is enough to pass. For a 1414 mm diagonal the threshold is about 0.002 mm² of
        // doubled area.
        for (var i = 1; i < points.Count - 1; i++)
        {
            var (dx, dy) = (points[i].X.Millimeters - x0, points[i].Y.Millimeters - y0);
            var (dnx, dny) = (
                points[i + 1].X.Millimeters - x0, points[i + 1].Y.Millimeters - y0);

            tallest = Math.Max(tallest, Math.Abs((dx * dny) - (dy * dnx)));
        }

        // The cross product is twice the area of the triangle the corners span, so it is
        // measured against the ring's own squared size.
        return tallest <= scale * scale * RelativeTolerance;
    }

    /// <summary>
    /// Whether the ring's sides meet only where adjacent ones join, with NetTopologySuite's answer
    /// as the authority.
    /// </summary>
    /// <remarks>
    /// <c>IsSimple</c> follows the NetTopologySuite answer exactly: a ring that touches itself
    /// comes back non-simple, not just one with genuine crossings.
    /// </remarks>
    private static bool IsSimple(IReadOnlyList<Point> points)
    {
        var ring = new NetTopologySuite.Geometries.LinearRing(
            points.Select(p => new NetTopologySuite.Geometries.Coordinate(
                p.X.Millimeters, p.Y.Millimeters)).ToArray());

        return ring.IsSimple;
    }

    /// <summary>
    /// Everything <see cref="Create"/> reads out of one set of points to decide whether it builds
    /// a ring — inspected once rather than re-measured at every test, with the closed corners and
    /// the enclosed area carried out for the ring that passes.
    /// </summary>
    private readonly record struct Inspection(
        BoundaryRingRefusal Refusal,
        IReadOnlyList<Point> Closed,
        double SignedArea_mm2)
    {
        /// <summary>
        /// Only a None inspection carries corners and an area; a refused one holds an empty array
        /// and zero, so Refusal must be read before Closed.
        /// </summary>
        public static Inspection Refused(BoundaryRingRefusal refusal) =>
            new(refusal, Array.Empty<Point>(), 0.0);
    }
}
