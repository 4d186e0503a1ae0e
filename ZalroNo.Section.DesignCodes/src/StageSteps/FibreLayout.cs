using System.Collections.Immutable;
using NetTopologySuite.Geometries;

namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>
/// A stage section's fibre discretisation. Each concrete is cut into horizontal strips between the lowest and highest points of its solids, with the voids taken out. Each strip
/// is one fibre at the centroid of its net area, and an empty strip reads at its middle. The concrete's rebar and tendons follow its strips as embedded fibres.
/// </summary>
/// <remarks>
/// Concrete 0 is the section's own concrete, and the later concretes follow in order, each with its own strip count and cut span. Areas and second moments come from the
/// polygons scaled to millimetres.
/// </remarks>
internal sealed class FibreLayout
{
    /// <summary>A fibre layout of the section's concrete and of every later concrete, each cut over its own span.</summary>
    public static FibreLayout Of(StageSection section)
    {
        List<Double> Y_mm = [], area_mm2 = [], ownI_mm4 = [];
        Int32 concreteCount = 1 + section.LaterConcretes.Length;
        Int32[] rangeEnd = new Int32[concreteCount];
        Double[] bottom_mm = new Double[concreteCount], top_mm = new Double[concreteCount];
        Int32[] strips = new Int32[concreteCount];
        // Tendons seated in a void take no concrete area, so only pretensioned tendons and grouted tendons in concrete become embedded fibres.
        (Double Y_m, Double Area_m2)[] embedded = [.. section.Rebar.Select(layer => (layer.Y_m, layer.Area_m2)), .. section.Tendons.Where(tendon => tendon.Bond switch
        {
            TendonBond.Pretensioned => true,
            TendonBond.PostTensionedGroutedAfterTransfer grouted => grouted.Seat switch { TendonSeat.InConcrete => true, TendonSeat.InVoid => false },
        }).Select(tendon => (tendon.Y_m, tendon.Area_m2))];
        (bottom_mm[0], top_mm[0]) = Append(section.Concrete, section.Strips, embedded, Y_mm, area_mm2, ownI_mm4);
        // Range ends are cumulative. Concrete i's fibres run from the previous end up to this one.
        rangeEnd[0] = Y_mm.Count;
        strips[0] = section.Strips;
        for (Int32 later = 0; later < section.LaterConcretes.Length; later++)
        {
            LaterConcrete concrete = section.LaterConcretes[later];
            (bottom_mm[later + 1], top_mm[later + 1]) = Append(concrete.Regions, concrete.Strips, [.. concrete.Rebar.Select(layer => (layer.Y_m, layer.Area_m2))], Y_mm, area_mm2, ownI_mm4);
            rangeEnd[later + 1] = Y_mm.Count;
            strips[later + 1] = concrete.Strips;
        }
        return new FibreLayout([.. Y_mm], [.. area_mm2], [.. ownI_mm4], rangeEnd, bottom_mm, top_mm, strips);
    }

    /// <summary>Appends one concrete's strips and embedded fibres to the layout being built and returns its cut span.</summary>
    private static (Double Bottom_mm, Double Top_mm) Append(ImmutableArray<ConcreteRegion> regions, Int32 stripCount, (Double Y_m, Double Area_m2)[] embedded, List<Double> allY, List<Double> allArea, List<Double> allOwnI)
    {
        Geometry[] solids = [.. regions.OfType<ConcreteRegion.SolidPolygon>().Select(solid => (Geometry)Polygon(solid.Vertices))];
        Geometry[] voids = [.. regions.OfType<ConcreteRegion.VoidPolygon>().Select(hole => (Geometry)Polygon(hole.Vertices))];
        ConcreteRegion.VoidCircle[] voidCircles = [.. regions.OfType<ConcreteRegion.VoidCircle>()];
        // Min and Max throw on an empty sequence, so every concrete needs at least one solid
        // polygon.
        Double low = solids.Min(solid => solid.EnvelopeInternal.MinY), high = solids.Max(solid => solid.EnvelopeInternal.MaxY);
        Double left = solids.Min(solid => solid.EnvelopeInternal.MinX), right = solids.Max(solid => solid.EnvelopeInternal.MaxX);
        Double stripHeight_mm = (high - low) / stripCount;
        Int32 innerCount = stripCount + embedded.Length;
        Double[] inner_mm = new Double[innerCount], innerArea_mm2 = new Double[innerCount], innerOwnI_mm4 = new Double[innerCount];
        for (Int32 strip = 0; strip < stripCount; strip++)
        {
            // The last strip ends exactly at the highest point, so rounding in low + strip·height
            // cannot leave a sliver uncut. With a 500 mm span and 10 strips, each strip is 50 mm.
            Double bottom = low + strip * stripHeight_mm, top = strip == stripCount - 1 ? high : bottom + stripHeight_mm;
            // The band is 1 mm wider than the solids on each side, so the clip never trims a
            // solid's side edges.
            Envelope band = new(left - 1, right + 1, bottom, top);
            List<Piece> pieces = [];
            // An intersection can be empty, a single polygon or a collection, so PolygonPieces
            // takes each part separately.
            foreach (Polygon solid in solids) pieces.AddRange(PolygonPieces(solid.Intersection(Factory.ToGeometry(band)), 1));
            foreach (Polygon hole in voids) pieces.AddRange(PolygonPieces(hole.Intersection(Factory.ToGeometry(band)), -1));
            foreach (ConcreteRegion.VoidCircle circle in voidCircles)
                if (CirclePiece(circle, bottom, top) is { } disc) pieces.Add(disc);
            Double area_mm2 = pieces.Sum(piece => piece.Area);
            // The tolerance scales with the strip's bounding box, so it keeps the same meaning at
            // any section size. Only a clearly negative net area throws; rounding noise around
            // zero does not.
            if (area_mm2 < -1e-9 * (right - left) * stripHeight_mm)
                throw new ArgumentException($"The voids between y = {bottom / 1000:0.###} m and {top / 1000:0.###} m take out more concrete than the solids hold there.");
            // A strip with no net concrete keeps zero area and zero own moment from the array
            // defaults, and only its height is set, at the middle.
            if (area_mm2 <= 1e-12 * (right - left) * stripHeight_mm)
                inner_mm[strip] = 0.5 * (bottom + top);
            else
            {
                Double centroid = pieces.Sum(piece => piece.Area * piece.Centroid) / area_mm2;
                inner_mm[strip] = centroid;
                innerArea_mm2[strip] = area_mm2;
                // Parallel-axis sum about the strip centroid. Void pieces carry negative area and
                // moment, so they subtract.
                innerOwnI_mm4[strip] = pieces.Sum(piece => piece.OwnI + piece.Area * (piece.Centroid - centroid) * (piece.Centroid - centroid));
            }
        }
        // Embedded fibres come after the strips, so index k below stripCount is strip k, which
        // StripAt relies on.
        for (Int32 fibre = 0; fibre < embedded.Length; fibre++)
        {
            inner_mm[stripCount + fibre] = embedded[fibre].Y_m * 1000;
            // The area is negative and converted from m² to mm² (×1e6), which takes the bar's area
            // out of the concrete around it.
            innerArea_mm2[stripCount + fibre] = -embedded[fibre].Area_m2 * 1e6;
        }
        // The negated test also rejects a NaN total.
        if (!(innerArea_mm2.Sum() > 0)) throw new ArgumentException("A stage section's net concrete area must be above zero.");
        allY.AddRange(inner_mm);
        allArea.AddRange(innerArea_mm2);
        allOwnI.AddRange(innerOwnI_mm4);
        return (low, high);
    }

    /// <summary>Each fibre's height, in millimetres.</summary>
    public Double[] Y_mm { get; }

    /// <summary>A fibre's own area. Negative on an embedded fibre, whose bar or strand area the integral swaps out of the solid it is found in; the net sum stays positive.</summary>
    public Double[] Area_mm2 { get; }

    /// <summary>A fibre's own second moment about its own <see cref="Y_mm"/>; zero for an embedded fibre and for an empty strip.</summary>
    public Double[] OwnI_mm4 { get; }

    /// <summary>The flat fibre count. Ranges scan it concrete by concrete, from zero up to each end.</summary>
    public Int32 Count => Y_mm.Length;

    /// <summary>Where the second concrete's fibres start — the first concrete's range end.</summary>
    public Int32 FirstCount => _rangeEnd[0];

    /// <summary>The first concrete's strip count.</summary>
    public Int32 StripCount { get; }

    /// <summary>The first concrete's cut span's foot and crown.</summary>
    public Double Bottom_mm { get; }

    /// <inheritdoc cref="Bottom_mm"/>
    public Double Top_mm { get; }

    /// <summary>The first concrete's strip height.</summary>
    public Double StripHeight_mm { get; }

    /// <summary>The first concrete's strip index of a height, clamped into the end strips.</summary>
    public Int32 StripAt(Double y_mm) => Math.Clamp((Int32)Math.Floor((y_mm - Bottom_mm) / StripHeight_mm), 0, StripCount - 1);

    private readonly Int32[] _rangeEnd;
    private readonly Double[] _bottom_mm, _top_mm;   // per concrete, the section's own first
    private readonly Int32[] _strips;                // the same
    private FibreLayout(Double[] y_mm, Double[] area_mm2, Double[] ownI_mm4, Int32[] rangeEnd, Double[] bottom_mm, Double[] top_mm, Int32[] strips)
    {
        Y_mm = y_mm;
        Area_mm2 = area_mm2;
        OwnI_mm4 = ownI_mm4;
        _rangeEnd = rangeEnd;
        _bottom_mm = bottom_mm;
        _top_mm = top_mm;
        _strips = strips;
        StripCount = strips[0];
        Bottom_mm = bottom_mm[0];
        Top_mm = top_mm[0];
        // This matches the strip height Append used for concrete 0, so StripAt finds the same
        // strips the layout was cut into.
        StripHeight_mm = (Top_mm - Bottom_mm) / StripCount;
    }

    /// <summary>Where a concrete's fibres start.</summary>
    public Int32 RangeStart(Int32 concrete) => concrete == 0 ? 0 : _rangeEnd[concrete - 1];

    /// <summary>Where a concrete's fibres end.</summary>
    public Int32 RangeEnd(Int32 concrete) => _rangeEnd[concrete];

    /// <summary>A concrete's foot and crown.</summary>
    public Double BottomOf_mm(Int32 concrete) => _bottom_mm[concrete];

    /// <inheritdoc cref="BottomOf_mm"/>
    public Double TopOf_mm(Int32 concrete) => _top_mm[concrete];

    /// <summary>A height's strip within a concrete, by that concrete's own cut span and strip height, as a flat fibre index.</summary>
    public Int32 StripAt(Int32 concrete, Double y_mm)
        => concrete == 0 ? StripAt(y_mm) : RangeStart(concrete) + Math.Clamp((Int32)Math.Floor((y_mm - _bottom_mm[concrete]) / ((_top_mm[concrete] - _bottom_mm[concrete]) / _strips[concrete])), 0, _strips[concrete] - 1);

    private static readonly GeometryFactory Factory = new();

    /// <summary>A signed area with its y-centroid and its second moment about that centroid.</summary>
    private readonly record struct Piece(Double Area, Double Centroid, Double OwnI);

    private static Polygon Polygon(IReadOnlyList<SectionPoint> vertices)
    {
        if (vertices.Count < 3) throw new ArgumentException($"A concrete polygon needs at least three vertices; got {vertices.Count}.");
        // The first vertex is repeated to close the ring, and coordinates are scaled from metres
        // to millimetres.
        Polygon polygon = Factory.CreatePolygon([.. vertices.Select(point => new Coordinate(point.X_m * 1000, point.Y_m * 1000)), new Coordinate(vertices[0].X_m * 1000, vertices[0].Y_m * 1000)]);
        if (!polygon.IsValid) throw new ArgumentException("A concrete polygon must not cross itself.");
        return polygon;
    }

    private static IEnumerable<Piece> PolygonPieces(Geometry clipped, Int32 sign)
    {
        for (Int32 index = 0; index < clipped.NumGeometries; index++)
            if (clipped.GetGeometryN(index) is Polygon piece && !(piece.Area <= 0))
                yield return new(sign * piece.Area, piece.Centroid.Y, sign * ZalroNo.Section.DomainObjects.Geometry.PolygonSecondMoments.AboutCentroid(piece).Item1);
    }

    // The part of a void circle inside a strip, negative as a void, from the antiderivatives of the chord width 2√(R²−z²): F₀ = ∫2√(R²−z²)dz, F₁ = ∫2z√(R²−z²)dz,
    // F₂ = ∫2z²√(R²−z²)dz, with z measured from the circle's centre.
    private static Piece? CirclePiece(ConcreteRegion.VoidCircle circle, Double y0_mm, Double y1_mm)
    {
        Double radius_mm = circle.Radius_m * 1000, centre_mm = circle.Centre.Y_m * 1000;
        Double u0 = Math.Clamp(y0_mm - centre_mm, -radius_mm, radius_mm), u1 = Math.Clamp(y1_mm - centre_mm, -radius_mm, radius_mm);   // heights from the circle's own centre
        // Clamping both heights into [−R, R] keeps the square roots and Asin in their domain. A
        // strip wholly above or below the circle collapses to u0 == u1 and gives no piece.
        if (u1 <= u0) return null;
        // Across the whole circle, F0(R) − F0(−R) = R²·π, so R = 100 mm gives 31 416 mm². F1 is
        // zero at both ends, so the centroid is the centre.
        Double area = F0(u1, radius_mm) - F0(u0, radius_mm);
        if (area <= 0) return null;
        Double centroid = (F1(u1, radius_mm) - F1(u0, radius_mm)) / area;
        // F2's difference is the second moment about the circle's centre, and the parallel-axis
        // term moves it to the piece's own centroid. Over the whole circle it is πR⁴/4, about
        // 7.854e7 mm⁴ for R = 100 mm. Area and moment are both negated because the circle is a
        // void.
        return new Piece(-area, centre_mm + centroid, -(F2(u1, radius_mm) - F2(u0, radius_mm) - area * centroid * centroid));
    }

    private static Double F0(Double u, Double r) => u * Math.Sqrt(r * r - u * u) + r * r * Math.Asin(u / r);

    private static Double F1(Double u, Double r) => -2d / 3 * Math.Pow(r * r - u * u, 1.5);

    private static Double F2(Double u, Double r) => (u * (2 * u * u - r * r) * Math.Sqrt(r * r - u * u) + r * r * r * r * Math.Asin(u / r)) / 4;
}
