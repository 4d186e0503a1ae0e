using System.Diagnostics;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Visualization;
using NetTopologySuite.Geometries;

namespace ZalroNo.Section.Core.Validation;

public static class ReinforcementOccupancy
{
    /// The placement verdict's reinforcement lens — the geometry the depth + clearance check judges against.
    public static IReadOnlyList<OccupancyDisk> FromState(ApplicationState state)
        => From(state.IsSlab, state.Reinforcement, state.Prestressing);

    /// A verdict environment's reinforcement lens: the member's bars (not for a slab) and its strands.
    public static IReadOnlyList<OccupancyDisk> From(bool isSlab, ReinforcementState reinforcement, PrestressingState prestressing)
    {
        var disks = new List<OccupancyDisk>();
        // A slab's bars are not taken from Bars; only a member's bars become disks here.
        if (!isSlab)
            disks.AddRange(BarDisks(reinforcement.Bars));
        disks.AddRange(PrestressDisks(prestressing));
        return disks;
    }

    /// Rebar as occupancy — one disk per bar.
    public static IEnumerable<OccupancyDisk> BarDisks(IEnumerable<ReinforcementBarState> bars)
        => bars.Select(b => new OccupancyDisk(b.Id, b.X, b.Y, b.Diameter, ElementKind.Rebar));

    /// An in-plane slab layer as occupancy — one disk per representative bar, in millimetres.
    public static IEnumerable<OccupancyDisk> SlabLayerDisks(SlabReinforcementState slab, double stripWidth_mm)
        => from layer in slab.Layers
           from bar in SlabReinforcementLayerProjection.RepresentativeBars(layer, stripWidth_mm)
           select new OccupancyDisk(layer.Id, bar.X_mm, bar.Y_mm, layer.Diameter_mm, ElementKind.Rebar);

    /// Strands as occupancy — one disk per strand, at the individual wire's diameter, or the duct's bore for a ducted member.
    public static IEnumerable<OccupancyDisk> PrestressDisks(PrestressingState prestress)
    {
        // A smeared layout has no individual strands to place. Any other new layout throws until
        // it gets an arm here.
        var discrete = prestress.Layout switch
        {
            DiscreteStrands d                      => d,
            SmearedSlabStrands                   => null,
            _                                    => throw new UnreachableException(prestress.Layout.GetType().Name + " is a prestress layout with no PrestressDisks arm."),
        };
        if (discrete is null || discrete.Strands.IsEmpty)
            return [];

        // The footprint is worked out once, because every strand of a discrete layout shares the
        // system and the wire diameter.
        var (footprint_mm, kind) = StrandFootprint(prestress.System, discrete.IndividualStrandDiameter_mm);
        return discrete.Strands.Select(s => new OccupancyDisk(s.Id, s.X, s.Y, footprint_mm, kind));
    }

    /// A slab prestressing group as occupancy — one disk per representative strand, in millimetres, at the individual strand's footprint, or the duct's bore for a ducted system.
    public static IEnumerable<OccupancyDisk> SlabPrestressLayerDisks(PrestressingState prestress, double stripWidth_mm)
    {
        var smeared = prestress.Layout switch
        {
            SmearedSlabStrands s  => s,
            DiscreteStrands       => null,
            _                    => throw new UnreachableException(prestress.Layout.GetType().Name + " is a prestress layout with no SlabPrestressLayerDisks arm."),
        };
        // A discrete layout gives no slab disks; SlabPrestressLayerDisks covers only smeared
        // groups.
        if (smeared is null)
            yield break;
        if (smeared.Layers.IsEmpty)
            yield break;

        foreach (var layer in smeared.Layers)
        {
            var (footprint_mm, kind) = StrandFootprint(prestress.System, layer.Diameter_mm);
            // Positions are centred across the strip, and every strand of a layer sits at the
            // layer's depth.
            foreach (var x_mm in SlabRepresentativeBars.CentredPositions(layer.Spacing_mm, stripWidth_mm))
                yield return new OccupancyDisk(layer.Id, x_mm, layer.Depth_Y_mm, footprint_mm, kind);
        }
    }

    /// The slab's free surface as an environment surface; null for a rectangular member.
    public static Geometry? SlabFreeSurfaceOutline(GeometryState geometry)
    {
        if (geometry is not SlabStripGeometryState slab) return null;
        // The outline is in metres, matching the link region; the state holds millimetres.
        double bandWidth_m = slab.OverallWidth / 1000d;
        double bandHeight_m = slab.OverallHeight / 1000d;
        // A zero or negative width or height gives no surface rather than a degenerate polygon.
        if (bandWidth_m <= 0 || bandHeight_m <= 0) return null;
        // The band reaches one full width past each side. For example, width 1200 mm and height
        // 200 mm give x from -1.2 to 2.4 m and y from 0 to 0.2 m.
        return GeometryFactory.Default.CreatePolygon(new[]
        {
            new Coordinate(-bandWidth_m, 0),
            new Coordinate(2 * bandWidth_m, 0),
            new Coordinate(2 * bandWidth_m, bandHeight_m),
            new Coordinate(-bandWidth_m, bandHeight_m),
            new Coordinate(-bandWidth_m, 0),
        });
    }

    public static PlacementEnvironment EnvironmentFor(ApplicationState state, double requiredClearance_mm = 0d, ReinforcementState? reinforcementOverride = null)
        => Environment(
            SectionGeometryBuilder.BuildRenderOutline(state)?.Polygon,
            state.Stirrups,
            state.Geometry,
            reinforcementOverride ?? state.Reinforcement,
            NominalCover_mm(state),
            requiredClearance_mm);

    public static double NominalCover_mm(ApplicationState state)
    {
        var exposureClassParameters = state.ExposureClassParameters;
        var nationalAnnex = state.DesignCode.CreateDesignCode().NationalAnnex;
        double? stirrupDiameter_mm = state.Stirrups.IsEnabled ? state.Stirrups.Diameter : null;

        return CoverAdequacyService.GetRequiredNominalCover_mm(
            exposureClassParameters,
            nationalAnnex,
            stirrupDiameter_mm);
    }

    /// The environment of a placed candidate. A slab has no link region; a rectangular member carries its placed cage's outline, judged only while the cage fits.
    public static PlacementEnvironment Environment(
        Geometry? grossOutline,
        StirrupState stirrups,
        GeometryState geometry,
        ReinforcementState reinforcement,
        double requiredLinkCover_mm,
        double requiredClearance_mm = 0d)
    {
        // A slab gets no link region, and its final flag is always true, the same as
        // EnvironmentWithoutCage.
        if (geometry is SlabStripGeometryState)
            return new PlacementEnvironment(grossOutline, requiredClearance_mm, null, 0d, SlabFreeSurfaceOutline(geometry), true);

        var cage = StirrupCage.For(stirrups, geometry, reinforcement, requiredLinkCover_mm);
        // The final flag is true exactly when LinkFit does not judge the cage.
        return new PlacementEnvironment(grossOutline, requiredClearance_mm, LinkRegion(cage), 0d, SlabFreeSurfaceOutline(geometry), !LinkFit.Judges(cage));
    }

    public static PlacementEnvironment EnvironmentWithoutCage(Geometry? grossOutline, GeometryState geometry)
        => new(grossOutline, 0d, null, 0d, SlabFreeSurfaceOutline(geometry), true);

    public static ObstacleRegion? LinkRegion(StirrupCage placedCage)
    {
        // Only a placed cage occupies space; any other cage state gives no link region.
        if (placedCage is not StirrupCage.Placed placed) return null;
        var c = placed.Centerline;
        double x0 = c.Left / 1000d, x1 = (c.Left + c.Width) / 1000d, y0 = c.Bottom / 1000d, y1 = (c.Bottom + c.Height) / 1000d;
        var rect = GeometryFactory.Default.CreateLinearRing(new[] { new Coordinate(x0, y0), new Coordinate(x1, y0), new Coordinate(x1, y1), new Coordinate(x0, y1), new Coordinate(x0, y0) });
        // Buffering the ring gives a band of the link's full diameter around its centreline. For
        // example, a 10 mm link spreads 0.005 m to each side.
        var disk = rect.Buffer(placed.Diameter_mm / 2d / 1000d);
        // An empty buffer, as with a zero diameter, gives no region.
        return disk.IsEmpty ? null : new ObstacleRegion(LinkPieceId, ElementKind.Link, disk);
    }

    /// <summary>
    /// A fixed id, so the link region has the same identity on every call.
    /// </summary>
    public static readonly Guid LinkPieceId = new("5719C0DE-0000-4000-8000-5D19207A9E00");

    /// A system's kind without its footprint.
    public static ElementKind StrandKind(TendonSystem system)
        => StrandFootprint(system, 0).kind;

    /// A strand's own placement inputs: the footprint a clearance check fails against, and the kind it is drawn as.
    public static (double footprint_mm, ElementKind kind) StrandFootprint(TendonSystem system, double strandDiameter_mm)
        => system switch
        {
            TendonSystem.PostTensionedBonded b   => (b.DuctDiameter_mm, ElementKind.Duct),
            TendonSystem.PostTensionedUnbonded u => (u.DuctDiameter_mm, ElementKind.Duct),
            TendonSystem.PreTensioned            => (strandDiameter_mm, ElementKind.Strand),
            _ => throw new ArgumentOutOfRangeException(nameof(system), system, "Unknown tendon system"),
        };
}

public readonly record struct ObstacleRegion(Guid Id, ElementKind Kind, Geometry Area);
