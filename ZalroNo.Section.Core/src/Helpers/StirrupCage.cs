using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.DomainObjects.Section;

namespace ZalroNo.Section.Core.Helpers;

/// <summary>
/// The resolved cage. A <see cref="Placed"/> cage carries the
/// core rectangle every consumer reads; the states that carry none carry none.
/// </summary>
public abstract record StirrupCage
{
    /// <summary>Metres to millimetres.</summary>
    private const double MmPerM = 1000.0;

    /// <summary>
    /// Only the nested records can derive from this private constructor, so the switch in Match
    /// covers every state there is.
    /// </summary>
    private StirrupCage() { }

    /// <summary>The placed cage, when there is one.</summary>
    public Placed? AsPlaced => this as Placed;

    /// <summary>
    /// Maps the cage to a result, one handler per state.
    /// </summary>
    public T Match<T>(
        Func<Placed, T> placed,
        Func<NotDetailed, T> notDetailed,
        Func<NoRegion, T> noRegion,
        Func<TooSmallForACage, T> tooSmallForACage,
        Func<AwaitingBars, T> awaitingBars,
        Func<CrossesTheOutline, T> crossesTheOutline) => this switch
        {
            Placed p               => placed(p),
            NotDetailed n          => notDetailed(n),
            NoRegion r             => noRegion(r),
            TooSmallForACage s     => tooSmallForACage(s),
            AwaitingBars a         => awaitingBars(a),
            CrossesTheOutline c    => crossesTheOutline(c)
        };

    /// <summary>Links are not detailed in this model.</summary>
    public sealed record NotDetailed : StirrupCage;

    /// <summary>A union, a U-profile or a slab has no stirrup region.</summary>
    public sealed record NoRegion : StirrupCage;

    /// <summary>The region is too small to frame a cage.</summary>
    public sealed record TooSmallForACage : StirrupCage;

    /// <summary>No bar lies in the region yet, so there is nothing to follow.</summary>
    public sealed record AwaitingBars : StirrupCage;

    /// <summary>
    /// The follow-bars cage straddles the concrete face outline.
    /// </summary>
    public sealed record CrossesTheOutline : StirrupCage;

    /// <summary>The cage is placed.</summary>
    public sealed record Placed(
        StirrupGeometry.CenterlineRect Centerline,
        StirrupRegion Region,
        double OuterCover_mm,
        double Diameter_mm,
        CagePlacement Placement,
        LinkCover? OuterCoverDerivation) : StirrupCage
    {
        /// <summary>
        /// The core span the transverse legs register. The bar circles
        /// centre <see cref="Diameter_mm"/> inside the configured clear region
        /// while a cage hugs the bars, one further diameter from the edge when
        /// it insets, and the placed rectangle sits half a diameter outside each
        /// bar circle in both cases.
        /// </summary>
        public double TransverseLegSpan_mm =>
            Placement is CagePlacement.WrapsTheRegion or CagePlacement.FollowsTheBars
                ? Centerline.Width
                : Region.Width - 2 * OuterCover_mm - Diameter_mm;

        /// <summary>
        /// The core height a cage's horizontal legs register.
        /// </summary>
        public double HorizontalLegPitch_mm => Centerline.Height;

        /// <summary>
        /// The intermediate-leg x-coordinates across <see cref="Centerline"/>'s
        /// width. See
        /// <see cref="ZalroNo.Section.DomainObjects.Section.StirrupLegLayout.IntermediateLegXsMm"/>.
        /// </summary>
        public IReadOnlyList<double> IntermediateLegXs_mm(int legCount) =>
            StirrupLegLayout.IntermediateLegXsMm(
                Centerline.Left, Centerline.Width, legCount);
    }

    private sealed record OutlineMemo(GeometryState Geometry, NetTopologySuite.Geometries.Geometry Outline);

    /// <summary>
    /// Holds only the most recent geometry and its outline, including a null outline. Any other
    /// geometry replaces it.
    /// </summary>
    private static OutlineMemo? _outlineMemo;

    /// <summary>The cage on <paramref name="state"/>.</summary>
    public static StirrupCage For(ApplicationState state) =>
        For(state.Stirrups, state.Geometry, state.Reinforcement,
            ReinforcementOccupancy.NominalCover_mm(state));

    /// <summary>
    /// The cage on <paramref name="stirrups"/> and <paramref name="geometry"/>,
    /// given the member's bars and required link cover.
    /// </summary>
    public static StirrupCage For(
        StirrupState stirrups,
        GeometryState geometry,
        ReinforcementState reinforcement,
        double requiredLinkCover_mm) =>
        For(stirrups.IsEnabled, stirrups.Diameter, stirrups.Cover, geometry,
            reinforcement.Bars.Select(b => (b.X, b.Y, b.Diameter)).ToList(),
            requiredLinkCover_mm);

    /// <summary>The cage about bars already measured.</summary>
    public static StirrupCage For(
        bool stirrupsEnabled,
        double stirrupDiameterMm,
        LinkCoverSetting cover,
        GeometryState geometry,
        IReadOnlyList<(double X, double Y, double Diameter)> bars,
        double requiredLinkCover_mm)
    {
        // Disabled links are reported before the diameter is looked at, so a disabled model never
        // reads as too small.
        if (!stirrupsEnabled)
            return new NotDetailed();
        // A zero or negative link diameter cannot frame a cage.
        if (stirrupDiameterMm <= 0)
            return new TooSmallForACage();

        var (region, placement) = StirrupGeometry.ResolveRegion(geometry);
        if (placement == CagePlacement.NotPlaceable || !region.IsValid)
            return new NoRegion();

        // An inset cage does not follow the bars, so it skips the bar check and takes its cover
        // from the configured link setting.
        if (placement == CagePlacement.InsetsTheRegion)
        {
            var link = cover.Resolve(requiredLinkCover_mm);
            var centerline = StirrupGeometry.ComputeCenterlineRect(
                bars, region, stirrupDiameterMm, link.Cover.Millimeters, placement);
            return centerline.IsValid
                ? new Placed(centerline, region, link.Cover.Millimeters,
                    stirrupDiameterMm, placement, link)
                : new TooSmallForACage();
        }

        // Only FollowsTheBars is tested against the outline. The other placements take their outer
        // cover from the region.
        bool hugs = placement == CagePlacement.FollowsTheBars;
        // A follow-bars cage with no bar in the region has nothing to wrap.
        if (hugs && !StirrupGeometry.HasBarsIn(bars, region))
            return new AwaitingBars();

        var placed = StirrupGeometry.ComputeCenterlineRect(
            bars, region, stirrupDiameterMm, requiredLinkCover_mm, placement);
        if (!placed.IsValid)
            return new TooSmallForACage();

        if (!hugs)
        {
            var (outerCover, link) = StirrupGeometry.RegionOuterCover(
                bars, region, stirrupDiameterMm, requiredLinkCover_mm);
            return new Placed(
                placed, region, outerCover, stirrupDiameterMm, placement, link);
        }

        var outline = OutlineOf(geometry);
        // With no outline to test against, the cage cannot be placed.
        if (outline is null)
            return new TooSmallForACage();

        var linkCentreline = LinkSweep(placed, stirrupDiameterMm);
        // An empty sweep means the rectangle degenerated.
        if (linkCentreline.IsEmpty)
            return new TooSmallForACage();

        // Covers demands the whole swept band lies inside the outline. The cover is the gap from
        // the band's edge to the face. For example, a 10 mm link whose centre line sits 45 mm
        // inside the face gives 40 mm. No LinkCover derivation is attached because this cover is
        // measured.
        return outline.Covers(linkCentreline)
            ? new Placed(placed, region,
                outline.Boundary.Distance(linkCentreline) * MmPerM,
                stirrupDiameterMm, placement, null)
            : new CrossesTheOutline();
    }

    /// <summary>
    /// The cage's centre line, in metres and CCW, swept by the link
    /// diameter: the band from which the outline gap is measured.
    /// </summary>
    private static NetTopologySuite.Geometries.Geometry LinkSweep(
        StirrupGeometry.CenterlineRect centerline, double diameterMm)
    {
        // The outline is measured in metres, so the millimetre rectangle is scaled first; a left
        // edge of 40 mm becomes 0.04 m.
        var (left, bottom) = (centerline.Left / MmPerM, centerline.Bottom / MmPerM);
        var (right, top) = ((centerline.Left + centerline.Width) / MmPerM,
                            (centerline.Bottom + centerline.Height) / MmPerM);
        // The ring repeats its first point to close, which a linear ring requires.
        var ring = NetTopologySuite.Geometries.GeometryFactory.Default.CreateLinearRing(
            [new(left, bottom), new(right, bottom), new(right, top), new(left, top),
             new(left, bottom)]);
        // The buffer spreads half the link diameter to each side of the centre line, so the band
        // is one diameter wide. A 10 mm link buffers 0.005 m.
        return ring.Buffer(diameterMm / 2.0 / MmPerM);
    }

    private static NetTopologySuite.Geometries.Geometry? OutlineOf(GeometryState geometry)
    {
        // A hit needs the stored geometry to compare equal to this one; otherwise the outline is
        // rebuilt.
        if (_outlineMemo is { } memo && memo.Geometry == geometry)
            return memo.Outline;

        var outline = SectionConcreteSurface.OutlineOf(geometry);
        _outlineMemo = new OutlineMemo(geometry, outline);
        return outline;
    }
}
