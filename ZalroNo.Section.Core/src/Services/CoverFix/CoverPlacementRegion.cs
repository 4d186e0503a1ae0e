using ZalroNo.Section.Core.Validation;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Prepared;
using NetTopologySuite.Operation.Distance;

namespace ZalroNo.Section.Core.Services.CoverFix;

/// <summary>
/// Where a bar centre can sit in a section: the concrete inset by cover plus half the bar diameter,
/// minus a keep-out around every other bar already placed.
///
/// Millimetres in, millimetres out, with the suffix on every member; the geometry itself is held
/// in metres.
/// </summary>
public sealed class CoverPlacementRegion
{
    /// <summary>
    /// The geometry is held in metres, so every millimetre input is divided by this on the way in
    /// and multiplied on the way out.
    /// </summary>
    private const double MmPerM = 1000.0;

    /// <summary>Arc fidelity for the buffered keep-outs.</summary>
    private const int KeepOutSegmentsPerQuadrant = 32;

    private readonly Geometry _concrete;
    private readonly IPreparedGeometry _preparedConcrete;
    /// <summary>
    /// Null, never an empty geometry, means no room at this cover; IsEmpty and NearestPositionFor
    /// rely on that.
    /// </summary>
    private readonly Geometry? _region;
    private readonly GeometryFactory _factory;

    private CoverPlacementRegion(Geometry concrete, Geometry? region)
    {
        _concrete = concrete;
        // Prepared once because every reachability test runs Covers against the same concrete.
        _preparedConcrete = PreparedGeometryFactory.Prepare(concrete);
        _region = region;
        _factory = concrete.Factory;
    }

    /// <summary>
    /// <paramref name="concrete"/> is the section's concrete in metres.
    /// </summary>
    public static CoverPlacementRegion Of(Geometry concrete, double cover_mm, double barDiameter_mm)
        => new(concrete, ConcreteInset.Inward(concrete, cover_mm + barDiameter_mm / 2.0));

    /// <summary>
    /// As above, and where the exposed cover is larger than the cover, also keeps bars that far from
    /// <paramref name="exposedFaces"/>.
    /// </summary>
    public static CoverPlacementRegion Of(Geometry concrete, Geometry exposedFaces, double exposedCover_mm,
                                          double cover_mm, double barDiameter_mm)
    {
        // For example, a cover of 30 mm and a 16 mm bar inset by 30 + 16 / 2 = 38 mm.
        Geometry? region = ConcreteInset.Inward(concrete, cover_mm + barDiameter_mm / 2.0);

        // When the exposed cover is not larger, only the ordinary inset applies.
        if (region is not null && exposedCover_mm > cover_mm)
        {
            // An exposed cover of 45 mm with a 16 mm bar keeps centres 53 mm, which is 0.053 m,
            // from the exposed faces.
            region = region.Difference(exposedFaces.Buffer(
                (exposedCover_mm + barDiameter_mm / 2.0) / MmPerM, KeepOutSegmentsPerQuadrant));

            // An empty difference becomes null so it reads as no room in the section.
            if (region.IsEmpty)
                region = null;
        }

        return new CoverPlacementRegion(concrete, region);
    }

    public bool IsEmpty => _region is null;

    /// <summary>
    /// The nearest position for the bar that is clear of the other bars and can be reached from the
    /// bar's current centre along a straight line inside the concrete.
    ///
    /// <paramref name="strandSpacing_mm"/>: the minimum centre distance between two strands; between
    /// strands the larger of it and the ordinary clear spacing applies.
    /// </summary>
    public CoverPlacement NearestPositionFor(OccupancyDisk bar,
        IReadOnlyList<OccupancyDisk> obstacles)
        => NearestPositionFor(bar, obstacles, 0.0);

    public CoverPlacement NearestPositionFor(OccupancyDisk bar, IReadOnlyList<OccupancyDisk> obstacles,
        double strandSpacing_mm)
    {
        // This is decided before neighbours or reachability are looked at.
        if (_region is null)
            return new CoverPlacement.NoPositionInSection();

        Point centre = Point(bar.X_mm, bar.Y_mm);
        Geometry? free = Free(bar, obstacles, strandSpacing_mm);

        if (free is not null && NearestReachablePoint(free, centre) is { } reachable)
            return new CoverPlacement.Placed(reachable.X * MmPerM, reachable.Y * MmPerM);

        // Without the neighbours: is there anything reachable at all, or is it the neighbours that
        // take the reachable space?
        if (NearestReachablePoint(_region, centre) is null)
            return new CoverPlacement.NoPositionNearThisBar();

        // This is reached only when the region on its own has a reachable point, so the
        // neighbours' keep-outs removed it.
        return new CoverPlacement.BlockedByANeighbour();
    }

    public bool IsReachable(double fromX_mm, double fromY_mm, double toX_mm, double toY_mm)
        => IsReachable(Point(fromX_mm, fromY_mm).Coordinate,
                       new Coordinate(toX_mm / MmPerM, toY_mm / MmPerM));

    /// <summary>
    /// Covers, not Contains, so a move that runs along or ends on the concrete boundary still
    /// counts as inside.
    /// </summary>
    private bool IsReachable(Coordinate from, Coordinate to)
    {
        // A zero-length move is tested as a point, since a line needs two distinct coordinates.
        if (from.Equals2D(to))
            return _preparedConcrete.Covers(_factory.CreatePoint(to));

        return _preparedConcrete.Covers(_factory.CreateLineString([from, to]));
    }

    /// <summary>
    /// The region minus a keep-out around every other bar, or null when nothing is left.
    /// </summary>
    private Geometry? Free(OccupancyDisk bar, IReadOnlyList<OccupancyDisk> obstacles,
        double strandSpacing_mm)
    {
        // This is not null, because the public caller returns before this point when the region is
        // null.
        Geometry free = _region!;

        foreach (OccupancyDisk obstacle in obstacles)
        {
            // The bar is skipped by Id so that it does not keep itself out of its own position.
            if (obstacle.Id == bar.Id)
                continue;

            // This is a centre distance: bars of 16 and 12 mm need 8 + 6 + 2 = 16 mm.
            double minimumGap_mm = obstacle.Diameter_mm / 2.0 + bar.Diameter_mm / 2.0 + 2.0;

            // The strand spacing is used only between two strands, and only where it is larger.
            if (obstacle.Kind == ElementKind.Strand && bar.Kind == ElementKind.Strand)
                minimumGap_mm = Math.Max(minimumGap_mm, strandSpacing_mm);

            // The buffer is a polygon; circumscribe it so its flat edges do not cut into the circle
            // it stands for.
            double keepOut_m = minimumGap_mm / MmPerM / Math.Cos(Math.PI / (4.0 * KeepOutSegmentsPerQuadrant));

            // The factor is 1 / cos(π/128) ≈ 1.0003, so a 16 mm gap is buffered to about 16.005
            // mm.
            free = free.Difference(Point(obstacle.X_mm, obstacle.Y_mm)
                .Buffer(keepOut_m, KeepOutSegmentsPerQuadrant));

            // Later differences can only remove area, so the loop stops as soon as nothing is
            // left.
            if (free.IsEmpty)
                return null;
        }

        return free;
    }

    /// <summary>
    /// Goes through the parts of the candidates from nearest to farthest and returns the nearest
    /// point of the first part that can be reached from the centre inside the concrete.
    /// </summary>
    private Coordinate? NearestReachablePoint(Geometry candidates, Point centre)
    {
        List<Geometry> members = [];
        for (int i = 0; i < candidates.NumGeometries; i++)
        {
            Geometry m = candidates.GetGeometryN(i);
            if (!m.IsEmpty)
                members.Add(m);
        }

        // Parts are sorted nearest first, so the first reachable one returned is the closest such
        // part.
        members.Sort((a, b) => a.Distance(centre).CompareTo(b.Distance(centre)));

        foreach (Geometry member in members)
        {
            // Only the nearest point of each part is tested for reachability; index 0 is that
            // point on the part.
            Coordinate nearest = DistanceOp.NearestPoints(member, centre)[0];

            if (IsReachable(centre.Coordinate, nearest))
                return nearest;
        }

        return null;
    }

    private Point Point(double x_mm, double y_mm)
        => _factory.CreatePoint(new Coordinate(x_mm / MmPerM, y_mm / MmPerM));
}
