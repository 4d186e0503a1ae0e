using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using NetTopologySuite.Geometries;

namespace ZalroNo.Section.Core.Services.CoverFix;

/// <summary>
/// One slab layer seen as an occupancy disk: its identity, its depth (the explicit value on
/// <see cref="SlabPrestressLayer"/> / <see cref="SlabReinforcementLayer"/>), and the diameter
/// it occupies. For a prestress layer that diameter is the strand footprint; for
/// reinforcement it is the bar.
/// </summary>
public readonly record struct SlabLayerPiece(Guid Id, double Depth_Y_mm, double Footprint_mm);

/// <summary>
/// The slab's layers and the cover fix. A layer holds a depth, never a cover;
/// so cover is <i>projected</i> through <see cref="SlabReinforcementLayerProjection"/>.
/// </summary>
public static class SlabLayerCover
{
    /// <summary>A layer's extent across the slab and what made it.</summary>
    public static (double Footprint_mm, ElementKind Kind) Footprint(
        TendonSystem system, SlabPrestressLayer layer)
        => ReinforcementOccupancy.StrandFootprint(system, layer.Diameter_mm);

    /// <summary>
    /// A prestress layer as a cover-term piece: its identity, its depth, and the strand
    /// footprint — not the bare strand.
    /// </summary>
    public static SlabLayerPiece PieceOf(SlabPrestressLayer layer, TendonSystem system)
        => new(layer.Id, layer.Depth_Y_mm, Footprint(system, layer).Footprint_mm);

    /// <summary>A reinforcement layer as a cover-term piece.</summary>
    public static SlabLayerPiece PieceOf(SlabReinforcementLayer layer)
        => new(layer.Id, layer.Depth_Y_mm, layer.Diameter_mm);

    /// <summary>
    /// The cover a layer's depth provides, for its kind's footprint (EN 1992-1-1 §8.2).
    /// </summary>
    public static double ProvidedCover_mm(SlabLayerPiece piece, double sectionHeight_mm)
        => SlabReinforcementLayerProjection.CoverFromDepth(piece.Depth_Y_mm, piece.Footprint_mm, sectionHeight_mm);

    /// <summary>Choose a layer's cover: its depth follows (EN 1992-1-1 §8.2).</summary>
    public static SlabPrestressLayer WithCover(
        this SlabPrestressLayer layer, double cover_mm, double footprint_mm, double sectionHeight_mm)
        => layer with
        {
            Depth_Y_mm = SlabReinforcementLayerProjection.DepthFromCover(
                cover_mm, footprint_mm, sectionHeight_mm, layer.Depth_Y_mm),
            Anchor = SlabLayerAnchor.Cover
        };

    /// <summary>Choose a layer's <b>depth</b> — nothing is projected.</summary>
    public static SlabPrestressLayer WithDepth(this SlabPrestressLayer layer, double depthY_mm)
        => layer with { Depth_Y_mm = depthY_mm, Anchor = SlabLayerAnchor.Depth };

    /// <summary>The anchor a sweep move leaves the layer behind.</summary>
    public static SlabPrestressLayer AtMovedDepth(this SlabPrestressLayer layer, double depthY_mm)
        => layer with { Depth_Y_mm = depthY_mm, Anchor = SlabLayerAnchor.Cover };

    /// <inheritdoc cref="AtMovedDepth(SlabPrestressLayer, double)"/>
    public static SlabReinforcementLayer AtMovedDepth(this SlabReinforcementLayer layer, double depthY_mm)
        => layer with { Depth_Y_mm = depthY_mm, Anchor = SlabLayerAnchor.Cover };

    /// <summary>A layer's depth once it takes another diameter. A depth-anchored layer keeps its
    /// depth, so its cover may follow; a cover-anchored one keeps its cover, so its depth must.</summary>
    public static SlabPrestressLayer WithDiameter(
        this SlabPrestressLayer layer, double diameter_mm, TendonSystem system, double sectionHeight_mm)
    {
        // Every anchor other than Cover keeps its depth unchanged.
        if (layer.Anchor != SlabLayerAnchor.Cover)
            return layer with { Diameter_mm = diameter_mm };

        // The cover must be read with the old diameter's footprint, before resizing. Reading it
        // after would project the new footprint and lose the cover being kept.
        var coverMm = ProvidedCover_mm(PieceOf(layer, system), sectionHeight_mm);
        var resized = layer with { Diameter_mm = diameter_mm };
        // The new depth is projected with the resized layer's footprint, so the cover stays what
        // it was.
        var footprint = Footprint(system, resized).Footprint_mm;
        return resized with
        {
            Depth_Y_mm = SlabReinforcementLayerProjection.DepthFromCover(
                coverMm, footprint, sectionHeight_mm, layer.Depth_Y_mm)
        };
    }

    /// <summary>The other layers' footprints as occupancy disks.</summary>
    public static IReadOnlyList<OccupancyDisk> Obstacles(
        SlabLayerPiece mover,
        IReadOnlyList<SlabPrestressLayer> prestressLayers,
        IReadOnlyList<SlabReinforcementLayer> reinforcementLayers,
        TendonSystem system)
    {
        // The mover is skipped by Id in both lists. This lets one routine serve a prestress or a
        // reinforcement mover.
        var obstacles = new List<OccupancyDisk>();
        foreach (var prestress in prestressLayers)
        {
            if (prestress.Id == mover.Id)
                continue;
            // Prestress obstacles occupy their strand footprint, not the bare strand diameter.
            obstacles.Add(SlabLayerPlacement.DiskAt(
                prestress.Id, prestress.Depth_Y_mm, Footprint(system, prestress).Footprint_mm));
        }

        foreach (var reinforcement in reinforcementLayers)
        {
            if (reinforcement.Id == mover.Id)
                continue;
            obstacles.Add(SlabLayerPlacement.DiskAt(
                reinforcement.Id, reinforcement.Depth_Y_mm, reinforcement.Diameter_mm));
        }

        return obstacles;
    }

    /// <summary>
    /// Move a layer to the cover that is <i>chosen</i>, refusing cut concrete and
    /// clear-spacing conflicts. The new depth is projected from the
    /// chosen cover with the layer's current depth passed along (EN 1992-1-1 §8.2).
    /// </summary>
    public static SlabLayerCoverMove MoveToCover(
        SlabLayerPiece piece,
        double targetCover_mm,
        double sectionWidth_mm,
        double sectionHeight_mm,
        Geometry grossOutline,
        IReadOnlyList<OccupancyDisk> obstacles)
    {
        // The current depth is passed along to the projection with the chosen cover.
        var newDepth = SlabReinforcementLayerProjection.DepthFromCover(
            targetCover_mm, piece.Footprint_mm, sectionHeight_mm, piece.Depth_Y_mm);
        // Here only a near-exact depth match counts as already at cover, unlike the 0.1 tolerance
        // in the region fix.
        if (Math.Abs(newDepth - piece.Depth_Y_mm) < 1e-9)
            return new SlabLayerCoverMove.AlreadyAtCover();

        // Cut concrete is checked before spacing. A layer that both leaves the concrete and hits a
        // neighbour reports NoRoomInSection.
        if (SlabLayerPlacement.ConcreteProblem(
                newDepth, piece.Footprint_mm, sectionWidth_mm, grossOutline) is not null)
            return new SlabLayerCoverMove.NoRoomInSection();

        // The clearance test uses the layer's disk at its new depth, not its current one.
        var moved = SlabLayerPlacement.DiskAt(piece.Id, newDepth, piece.Footprint_mm);
        // The conflicting layer's Id and depth are reported so the blocker can be named.
        return SlabLayerPlacement.ClearanceConflict(moved, obstacles)
            is { Id: var blockerId, Y_mm: var blockerDepth }
            ? new SlabLayerCoverMove.BlockedByLayer(blockerId, blockerDepth)
            : new SlabLayerCoverMove.Moved(newDepth);
    }
}
