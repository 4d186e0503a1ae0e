using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Union;

namespace ZalroNo.Section.Core.Services.CoverFix;

/// <summary>
/// The domain one section's geometry puts the auto-layout fix on, per that
/// geometry's shape class — a roster, not a branch over shapes. A
/// <see cref="RectangularSpan"/> is the governed rectangular envelope walk;
/// a <see cref="ConcreteOutline"/> is the section's own concrete wherever it
/// bends — a girder's web above its bottom flange, a hollow core section's
/// deck columns, anything else that is not a straight rectangular section.
/// New shape classes extend this set and the fix follows.
/// </summary>
public abstract record CoverFixDomain
{
    private CoverFixDomain()
    {
    }

    public sealed record RectangularSpan(double Width_mm, double Height_mm) : CoverFixDomain;

    public sealed record ConcreteOutline(CoverPlacementRegions Regions) : CoverFixDomain;

    public T Match<T>(
        Func<RectangularSpan, T> rectangularSpan,
        Func<ConcreteOutline, T> concreteOutline) => this switch
        {
            RectangularSpan rectangular => rectangularSpan(rectangular),
            ConcreteOutline outline => concreteOutline(outline),
            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(this),
        };

    /// <summary>
    /// The one domain <paramref name="geometry"/> puts the fix on. The
    /// concrete surface is derived here; <see cref="CoverPlacementRegions"/>
    /// is built over it and cached, so repeated calls during one
    /// optimisation do not rebuild the same boundaries. Thread static, since
    /// the run executes on the thread doing the work; a geometry that yields
    /// no concrete surface is no domain at all, memoised alike, and the memo
    /// is keyed by value, so the next call under an unchanged state is free.
    /// </summary>
    public static CoverFixDomain? Of(GeometryState geometry)
    {
        var memo = _memo;
        // The memo holds one entry per thread, so the last geometry seen wins. A null domain is
        // stored too, so a geometry with no concrete surface is not rebuilt either.
        if (memo is not null && memo.Geometry == geometry)
            return memo.Domain;

        var domain = Build(geometry);
        _memo = new Memo(geometry, domain);
        return domain;
    }

    [ThreadStatic] private static Memo? _memo;

    private sealed record Memo(GeometryState Geometry, CoverFixDomain? Domain);

    /// <summary>
    /// The lambdas follow GeometryState.Match's parameter order. Rectangular and strip sections
    /// take the width-height span, and every other shape takes its concrete outline.
    /// </summary>
    private static CoverFixDomain? Build(GeometryState geometry) =>
        geometry.Match<CoverFixDomain?>(
            rectangular => new RectangularSpan(rectangular.OverallWidth, rectangular.OverallHeight),
            _ => RegionOver(geometry), // Circular
            _ => RegionOver(geometry), // TSection
            _ => RegionOver(geometry), // InvertedT
            strip => new RectangularSpan(strip.OverallWidth, strip.OverallHeight),
            _ => RegionOver(geometry), // IGirder — web off the bottom flange
            _ => RegionOver(geometry), // HollowCore — deck columns
            _ => RegionOver(geometry));  // Custom — the authored outline

    /// <summary>
    /// The domain over one section's concrete outline, with its placement
    /// regions built over it. A section on no concrete surface has no domain
    /// at all, null.
    /// </summary>
    private static CoverFixDomain? RegionOver(GeometryState geometry)
    {
        var outline = SectionConcreteSurface.OutlineOf(geometry);
        return outline == null
            ? null
            : new ConcreteOutline(new CoverPlacementRegions(outline));
    }
}

/// <summary>
/// One concrete outline's <see cref="CoverPlacementRegion"/>s, one per bar
/// demand, built at most once each: building the region rebuilds its offset
/// boundaries and its place walk, and the fix asks about thousands of
/// locations per domain set. Thread safe; the fix consults it from parallel
/// drafts.
/// </summary>
public sealed class CoverPlacementRegions
{
    public CoverPlacementRegions(Geometry concrete)
    {
        Concrete = concrete;
        Surface = ConcreteSurface.Of(concrete);
        _boundary = new Lazy<Geometry>(() => concrete.Boundary);
    }

    public Geometry Concrete { get; }

    /// <summary>
    /// The concrete as <see cref="ConcreteSurface"/> sees it, converted once
    /// when the regions are built.
    /// </summary>
    public ConcreteSurface Surface { get; }

    private readonly Lazy<Geometry> _boundary;
    private readonly System.Collections.Concurrent.ConcurrentDictionary<(double Cover_mm, double BarDiameter_mm), CoverPlacementRegion>
        _byDemand = new();

    private readonly System.Collections.Concurrent.ConcurrentDictionary<(double ExposedCover_mm, double Cover_mm,
            double BarDiameter_mm), CoverPlacementRegion>
        _byFaceDemand = new();

    /// <summary>
    /// The region this outline puts the bars of one demand on, the same
    /// region whenever the demand repeats.
    /// </summary>
    public CoverPlacementRegion For(double cover_mm, double barDiameter_mm) =>
        _byDemand.GetOrAdd((cover_mm, barDiameter_mm),
            key => CoverPlacementRegion.Of(Concrete, key.Cover_mm, key.BarDiameter_mm));

    /// <summary>
    /// The region <paramref name="faces"/> puts one face's bars on, on its
    /// exposure's cover and bar, the same region whenever the demand
    /// repeats.
    /// </summary>
    public CoverPlacementRegion For(HollowCoreFaces faces, double exposedCover_mm,
        double cover_mm, double barDiameter_mm) =>
        _byFaceDemand.GetOrAdd((exposedCover_mm, cover_mm, barDiameter_mm),
            key => CoverPlacementRegion.Of(Concrete, faces.Exposed,
                key.ExposedCover_mm, key.Cover_mm, key.BarDiameter_mm));

    /// <summary>
    /// The point <paramref name="distance_mm"/> from (
    /// <paramref name="x_mm"/>, <paramref name="y_mm"/>) (section
    /// coordinates, mm) along the direction towards its nearest point of the
    /// outline; null when the outline has no boundary or the point lies
    /// exactly on it, where there is no direction to take.
    /// </summary>
    public (double X_mm, double Y_mm)? Outward(double x_mm, double y_mm,
        double distance_mm)
    {
        // The boundary is only computed on the first call here, so regions that are never asked to
        // push a point never build it.
        var boundary = _boundary.Value;
        if (boundary.IsEmpty)
            return null;

        var factory = Concrete.Factory;
        // The geometry is in metres while callers work in millimetres, so the point is scaled down
        // going in and the nearest point is scaled back up.
        var location = factory.CreatePoint(new Coordinate(x_mm / MmPerM, y_mm / MmPerM));
        // Index 0 is the point on the boundary, because the boundary is the first argument.
        var nearest = NetTopologySuite.Operation.Distance.DistanceOp
            .NearestPoints(boundary, location)[0];
        var dx = nearest.X * MmPerM - x_mm;
        var dy = nearest.Y * MmPerM - y_mm;
        // For example, (100, 50) mm with its nearest boundary point at (0.1, 0.0) m gives dx 0, dy
        // -50 and length 50. A distance of 20 then returns (100, 30), and a distance above 50
        // lands past that edge.
        var length = Math.Sqrt(dx * dx + dy * dy);
        // A zero length means the point lies on the boundary. Dividing by it would give NaN, so
        // there is no direction to return.
        if (length <= 0)
            return null;

        return (x_mm + dx / length * distance_mm, y_mm + dy / length * distance_mm);
    }

    private const double MmPerM = 1000.0;
}
