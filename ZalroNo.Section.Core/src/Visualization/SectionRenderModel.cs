/*
 * Groups everything one section drawing needs into a single immutable record: the layered outline
 * and reinforcement geometry, separate bar lists for primary, ghost and colliding bars, refused
 * boundary edges, and the bounds of the drawn content.
 */
namespace ZalroNo.Section.Core.Visualization;
public sealed record SectionRenderModel(SectionLayer Outline, SectionLayer Topping, IReadOnlyList<BarVisual> ToppingMesh, SectionLayer SlabClipEdges, SectionLayer CoverLines, IReadOnlyList<BarVisual> PrimaryBars, IReadOnlyList<BarVisual> GhostBars, IReadOnlyList<BarVisual> CollidingBars, SectionLayer Stirrup, SectionLayer Strands, SectionLayer Ducts, IReadOnlyList<RefusedBoundaryVisual> RefusedBoundaries, Rect2D ContentBounds)
{
    /// <summary>
    /// Shared blank model with every layer empty, every list zero-length and empty bounds, for when
    /// there is nothing to draw.
    /// </summary>
    public static SectionRenderModel Empty { get; } = new(SectionLayer.Empty, SectionLayer.Empty, Array.Empty<BarVisual>(),
        SectionLayer.Empty, SectionLayer.Empty, Array.Empty<BarVisual>(), Array.Empty<BarVisual>(), Array.Empty<BarVisual>(),
        SectionLayer.Empty, SectionLayer.Empty, SectionLayer.Empty, Array.Empty<RefusedBoundaryVisual>(), Rect2D.Empty);
}
