namespace ZalroNo.Section.Core.Services.CoverFix;

using System.Collections.Immutable;
using System.Diagnostics;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Core.ViewModels.Prestress;
using NetTopologySuite.Geometries;

/// <summary>
/// Brings a piece that lies completely outside the section INTO the section, to the shallowest
/// placement whose cover is adequate.
/// </summary>
/// <remarks>
/// Bars and discrete tendon units are moved by <see cref="CoverFixService.FixSinglePiece"/>. Slab
/// reinforcement layers and slab prestress layers move along their own depth axis
/// (<see cref="SlabLayerCover.MoveToCover"/>), bounded by the section's overall width and height and
/// its rendered outline, with every other layer as an obstacle.
/// </remarks>
public static class OutsidePieceCoverMove
{
    /// <summary>
    /// These are the three states a move can change. Geometry is never altered.
    /// </summary>
    public sealed record Moved(ReinforcementState Reinforcement, PrestressingState Prestressing, SlabReinforcementState SlabReinforcement);

    /// <summary>
    /// Moves every listed piece, one move per piece, in order. Null when the list is empty, the
    /// section has no cover-fix domain, or any listed piece cannot be moved — so a caller never
    /// changes a piece this service could not fix.
    /// </summary>
    public static Moved? TryAll(ApplicationState state, IReadOnlyCollection<Guid> ids, ICoverAdequacyService coverAdequacyService)
    {
        if (ids.Count == 0)
        {
            return null;
        }
        CoverFixDomain? domain = CoverFixDomain.Of(state.Geometry);
        if (domain is null)
        {
            return null;
        }
        // Built once per batch. Demands, domain and outline come from the original state and stay
        // fixed while pieces move. The outline may be null.
        Sweep sweep = new(state, coverAdequacyService, domain, SectionGeometryBuilder.BuildRenderOutline(state)?.Polygon);
        // Each move starts from the previous result, so later pieces meet earlier-moved pieces at
        // their new positions.
        Moved current = new(state.Reinforcement, state.Prestressing, state.SlabReinforcement);
        foreach (Guid id in ids)
        {
            Moved? moved = MoveOne(sweep, current, id);
            if (moved is null)
            {
                // One unmovable piece discards every move made so far, so the caller gets all
                // moves or none.
                return null;
            }
            current = moved;
        }
        return current;
    }

    private static Moved? MoveOne(Sweep sweep, Moved moved, Guid id)
    {
        // Bars and discrete tendon units are checked first, so such an id is never looked up among
        // slab layers.
        if (moved.Reinforcement.Bars.Any(b => b.Id == id) || IsDiscreteTendonUnit(moved.Prestressing, id))
        {
            return MovedDiscretePiece(sweep, moved, id);
        }

        int slabIndex = moved.SlabReinforcement.Layers.FindIndex(l => l.Id == id);
        if (slabIndex >= 0)
        {
            return MovedBarLayer(sweep, moved, slabIndex);
        }

        int layerIndex = SlabPrestressViewModel.LayersOf(moved.Prestressing).FindIndex(l => l.Id == id);
        if (layerIndex >= 0)
        {
            return MovedStrandLayer(sweep, moved, layerIndex);
        }

        // An id of none of the four kinds throws instead of returning null, because null would
        // read as an ordinary failed move.
        throw new UnreachableException($"Piece {id} is listed as outside the section but is neither a bar, a discrete tendon "
            + "unit, a slab reinforcement layer, nor a slab prestress layer. The page would offer a move it cannot perform.");
    }

    private static Moved? MovedDiscretePiece(Sweep sweep, Moved moved, Guid id)
    {
        CoverFixResult fix = CoverFixService.FixSinglePiece(
            new CoverFixPieces
            {
                Reinforcement = moved.Reinforcement,
                BarDemand = sweep.Cover.BarCoverDemand(sweep.State),
                Prestressing = moved.Prestressing,
                StrandDemand = sweep.Cover.StrandCoverDemand(sweep.State),
                StrandFaces = HollowCoreStrandCover.Of(sweep.State with { Prestressing = moved.Prestressing }),
                DemandOf = sweep.Cover.PieceCoverDemands(sweep.State),
            },
            id, sweep.Domain);
        // A fix that changes nothing counts as a failure, and that aborts the whole batch.
        return fix.AnyChanges ? moved with { Reinforcement = fix.NewReinforcement, Prestressing = fix.NewPrestressing } : null;
    }

    private static Moved? MovedBarLayer(Sweep sweep, Moved moved, int index)
    {
        SlabReinforcementLayer bar = moved.SlabReinforcement.Layers[index];
        SlabLayerPiece piece = SlabLayerCover.PieceOf(bar);
        // This is the placement cover for this layer's own diameter.
        double targetCover = sweep.Cover.BarCoverDemand(sweep.State, bar.Diameter_mm).PlacementMm;
        (bool reached, double? t) = DepthReached(sweep, piece, targetCover, SlabLayerCover.Obstacles(piece, SlabPrestressViewModel.LayersOf(moved.Prestressing), moved.SlabReinforcement.Layers, moved.Prestressing.System));
        if (!reached)
        {
            return null;
        }
        // A null depth means the bar's own translation is clear; the piece keeps its place rather
        // than being restated.
        return t is double depth ? moved with { SlabReinforcement = moved.SlabReinforcement with { Layers = moved.SlabReinforcement.Layers.SetItem(index, SlabLayerCover.AtMovedDepth(bar, depth)) } } : moved;
    }

    private static Moved? MovedStrandLayer(Sweep sweep, Moved moved, int index)
    {
        ImmutableList<SlabPrestressLayer> layers = SlabPrestressViewModel.LayersOf(moved.Prestressing);
        SlabPrestressLayer layer = layers[index];
        SlabLayerPiece piece = SlabLayerCover.PieceOf(layer, moved.Prestressing.System);
        double targetCover = sweep.Cover.StrandCoverDemand(sweep.State, layer.Diameter_mm).PlacementMm;
        // The obstacles come from the current layers, so layers moved earlier in the batch block
        // at their new depths.
        IReadOnlyList<OccupancyDisk> obstacles = SlabLayerCover.Obstacles(piece, layers, moved.SlabReinforcement.Layers, moved.Prestressing.System);
        (bool reached, double? t) = DepthReached(sweep, piece, targetCover, obstacles);
        if (!reached)
        {
            return null;
        }
        // A null depth = the layer's own translation is clear, as for bars.
        return t is double depth ? moved with { Prestressing = SlabPrestressViewModel.WithLayers(moved.Prestressing, current => current.SetItem(index, SlabLayerCover.AtMovedDepth(layer, depth))) } : moved;
    }

    private static bool IsDiscreteTendonUnit(PrestressingState prestressing, Guid id)
        => prestressing.Layout is DiscreteStrands discrete && discrete.Strands.Any(s => s.Id == id);

    /// <summary>
    /// Only the first two outcomes count as reached. The second gives no depth, so the piece stays
    /// where it is.
    /// </summary>
    private static (bool Reached, double? Z) DepthReached(Sweep sweep, SlabLayerPiece piece, double targetCover_mm, IReadOnlyList<OccupancyDisk> obstacles)
    {
        return SlabLayerCover.MoveToCover(piece, targetCover_mm, sweep.State.Geometry.OverallWidth, sweep.State.Geometry.OverallHeight, sweep.Outline, obstacles).Match<(bool, double?)>(
            depth => (true, depth),
            () => (true, default(double?)),
            () => (false, default(double?)),
            (_, _) => (false, default(double?)));
    }

    private sealed record Sweep(ApplicationState State, ICoverAdequacyService Cover, CoverFixDomain Domain, Geometry? Outline);
}
