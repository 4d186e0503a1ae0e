using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.DomainObjects.Geometry;

using System.Collections.Immutable;

namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// Converts state snapshot types into <see cref="SectionRenderInputs"/> pieces for rendering.
/// </summary>
public static class SectionRenderInputFactory
{
    /// <summary>
    /// Outline input for a geometry state. With <paramref name="unifyOutline"/>, slab strips become a strip
    /// and girder, hollow-core and custom shapes use <paramref name="renderOutline"/> when it is given.
    /// </summary>
    public static SectionOutlineInput? OutlineFromGeometryState
        (GeometryState? geometry,
         bool unifyOutline,
         CPGeom? renderOutline = null) =>
        geometry?.Match<SectionOutlineInput?>
            (r => new SectionOutlineInput.Rect(new Rect2D(0, 0, r.Width, r.Height)),
             c => new SectionOutlineInput.Circle(new Point2D(c.Diameter / 2, c.Diameter / 2), c.Diameter),
             t => new SectionOutlineInput.Tee
                 (t.FlangeWidth, t.FlangeThickness, t.WebWidth, t.WebDepth, false, (t.FlangeWidth - t.WebWidth) / 2),
             i => new SectionOutlineInput.Tee
                 (i.FlangeWidth, i.FlangeThickness, i.WebWidth, i.WebDepth, true, i.LeftLedge),
             s => unifyOutline
                 ? new SectionOutlineInput.SlabStrip(s.Width, s.Height)
                 : new SectionOutlineInput.Rect(new Rect2D(0, 0, geometry.OverallWidth, geometry.OverallHeight)),
             g => unifyOutline && renderOutline is not null
                 ? PolygonFromRenderOutline(renderOutline)
                 : new SectionOutlineInput.Rect(new Rect2D(0, 0, geometry.OverallWidth, geometry.OverallHeight)),
             h => unifyOutline && renderOutline is not null
                 ? PolygonFromRenderOutline(renderOutline)
                 : null,
             c => unifyOutline && renderOutline is not null
                 ? PolygonFromRenderOutline(renderOutline)
                 : null);

    /// <summary>
    /// Outline input from a render outline: a slab strip of its bounding size for slabs, otherwise its polygon.
    /// </summary>
    public static SectionOutlineInput? OutlineFromRenderOutline(CPGeom? geom, bool isSlab)
    {
        // With no outline there is nothing to draw, and callers get null rather than an empty
        // polygon.
        if (geom is null) return null;
        // A slab keeps only the bounding width and height, and the outline's shape and position
        // are dropped. Anything else keeps its full polygon with its holes.
        if (isSlab)
        {
            var bb = BoundsOf(geom);
            return new SectionOutlineInput.SlabStrip(bb.Width, bb.Height);
        }
        return PolygonFromRenderOutline(geom);
    }

    /// <summary>Axis-aligned bounds in world millimetres for a clipping polygon.</summary>
    public static Rect2D BoundsOfRenderOutline(CPGeom geom) => BoundsOf(geom);

    /// <summary>
    /// Reframes the pieces so the frame's top-left corner is the origin
    /// (matching how the view translates the figure).
    /// </summary>
    public static SectionOutlineInput.Pieces PiecesInFrameOf(IReadOnlyList<SectionOutlineInput.Polygon> pieces, CPGeom frame)
    {
        // All pieces are shifted by the frame's bounds rather than their own, so they keep their
        // positions relative to each other and to the frame.
        var bounds = BoundsOf(frame);

        List<SectionOutlineInput.Polygon> kept = [];
        kept.AddRange(
            from piece in pieces
            select Frame(piece, bounds));

        return new SectionOutlineInput.Pieces([.. kept]);
    }

    private static SectionOutlineInput.Polygon Frame(SectionOutlineInput.Polygon piece, Rect2D bounds)
    {
        // The exterior and the holes share one offset, so the holes do not drift relative to the
        // exterior.
        var exterior = ReframeRing(piece.Points, bounds);
        List<IReadOnlyList<Point2D>> holes = [];
        holes.AddRange(from hole in piece.Holes
                       select ReframeRing(hole, bounds));
        return new SectionOutlineInput.Polygon(exterior, [.. holes]);
    }

    private static SectionOutlineInput.Polygon PolygonFromRenderOutline(CPGeom geom)
    {
        // The exterior and every hole are shifted by the same offset, taken from all the outline's
        // points, so holes stay in place inside the exterior.
        var bounds = BoundsOf(geom);
        var exterior = ReframeRing(geom.ExteriorPoints, bounds);

        List<IReadOnlyList<Point2D>> holes = [];
        holes.AddRange(from hole in geom.Holes
                       select ReframeRing(hole, bounds));
        return new SectionOutlineInput.Polygon(exterior, [.. holes]);
    }

    private static Rect2D BoundsOf(CPGeom geom)
    {
        var points = geom.Points;
        // With no points the bounds are Rect2D.Empty, so any ring reframed against them is passed
        // through by that rectangle's origin.
        if (points.Count == 0) return Rect2D.Empty;

        // Four passes over the points keep this simple, and the empty check above matters because
        // Min and Max throw on an empty sequence. For points (100, 50) and (300, 250) the bounds
        // are x 100, y 50, width 200, height 200.
        var minX = points.Min(p => p.X.Millimeters);
        var maxX = points.Max(p => p.X.Millimeters);
        var minY = points.Min(p => p.Y.Millimeters);
        var maxY = points.Max(p => p.Y.Millimeters);
        return new Rect2D(minX, minY, maxX - minX, maxY - minY);
    }

    internal static IReadOnlyList<Point2D> ReframeRing(IReadOnlyList<Point2D> points, Rect2D bounds)
    {
        List<Point2D> ring = [];
        // Every point moves by the bounds' origin. With bounds at (100, 50), the point (300, 250)
        // becomes (200, 200), and the bounds' own top-left corner becomes (0, 0).
        ring.AddRange
            (from p in points
             select new Point2D
                 (p.X - bounds.X, p.Y - bounds.Y));
        return [.. ring];
    }

    internal static IReadOnlyList<Point2D> ReframeRing(IEnumerable<Point> points, Rect2D bounds)
    {
        List<Point2D> ring = [];
        // Same shift as the Point2D overload, but the coordinates are lengths and are read in
        // millimetres before subtracting, so the result is in millimetres.
        ring.AddRange
            (from p in points
             select new Point2D
                 (p.X.Millimeters - bounds.X,
                  p.Y.Millimeters - bounds.Y));
        return [.. ring];
    }

    /// <summary>
    /// Converts bar display data into a <see cref="RenderBar"/> without a domain id.
    /// </summary>
    public static RenderBar ToRenderBar(BarDisplayData bar) =>
        new(bar.X, bar.Y, bar.Diameter, bar.Label,
            Id: null, FillByDiameter: true);

    /// <summary>
    /// Mixed-diameter reinforcement bars as <see cref="RenderBar"/> (draw fill by
    /// <see cref="RenderBar.Diameter"/>).
    /// </summary>
    public static IReadOnlyList<RenderBar> ToRenderBars(IReadOnlyList<BarDisplayData> bars)
    {
        if (bars.Count == 0)
        {
            return [];
        }

        // Capacity is preset because the output has exactly one entry per input bar.
        List<RenderBar> list = new(bars.Count);
        foreach (BarDisplayData b in bars)
        {
            list.Add(ToRenderBar(b));
        }

        return list;
    }

    /// <summary>
    /// Reinforcement bar states as <see cref="RenderBar"/>, keeping each bar's id.
    /// </summary>
    public static IReadOnlyList<RenderBar> ToRenderBars(ImmutableList<ReinforcementBarState> bars)
    {
        if (bars.Count == 0)
        {
            return [];
        }

        List<RenderBar> list = new(bars.Count);
        foreach (var bar in bars)
        {
            // State bars carry no label, but they keep their id. Fill is chosen by diameter, as it
            // is for display data.
            list.Add(new RenderBar(bar.X, bar.Y, bar.Diameter, null, bar.Id, true));
        }

        return list;
    }

    /// <summary>Slab arrays (empty when <paramref name="layers"/> is empty).</summary>
    public static IReadOnlyList<SlabRenderLayer> ToSlabRenderLayers(IReadOnlyList<SlabReinforcementLayer> layers)
    {
        if (layers.Count == 0)
        {
            return [];
        }

        List<SlabRenderLayer> list = new(layers.Count);
        foreach (SlabReinforcementLayer layer in layers)
        {
            list.Add(ToSlabRenderLayer(layer));
        }

        return list;
    }

    /// <summary>Converts a slab reinforcement layer into a render layer record.</summary>
    /// <param name="layer">The slab reinforcement layer.</param>
    public static SlabRenderLayer ToSlabRenderLayer(SlabReinforcementLayer layer)
        => new(layer.Depth_Y_mm, layer.Diameter_mm, layer.Spacing_mm);

    /// <summary>
    /// Structural topping band spec from state, or <c>null</c> when the geometry has no structural topping.
    /// </summary>
    public static ToppingRenderInput? ToppingOf(GeometryState? geometry)
    {
        var s = StructuralToppingOf.Geometry(geometry);
        if (s is null)
        {
            return null;
        }

        // The mesh is optional. A topping without one still yields a band with its thickness and a
        // null mesh layer.
        ToppingMeshRenderLayer? m = s.Mesh is { } mesh
            ? new ToppingMeshRenderLayer(mesh.Diameter_mm, mesh.Spacing_mm, mesh.CentreBelowTop_mm)
            : null;
        return new ToppingRenderInput(s.Thickness_mm, m);
    }

    // Stirrup region

    /// <summary>Builds render input for a transverse link loop, or <c>null</c> when geometry does not allow one.</summary>
    public static StirrupRenderInput? ToStirrupRenderInput(StirrupDisplayData? stirrup, GeometryState? geometry, IReadOnlyList<BarDisplayData> bars)
    {
        if (stirrup is null || geometry is null)
        {
            return null;
        }

        // Only position and diameter are passed to the cage placement, so labels play no part in
        // where the loop goes.
        var bareBars = bars.Select(b => (b.X, b.Y, b.Diameter)).ToList();
        StirrupCage.Placed? placed = StirrupCage.For(stirrup.IsEnabled, stirrup.Diameter, stirrup.Cover, geometry, bareBars, stirrup.RequiredLinkCoverMm) as StirrupCage.Placed;
        // StirrupCage.For may return a result that is not a placed cage. Any such result means no
        // loop is drawn.
        if (placed is null)
        {
            return null;
        }

        return new StirrupRenderInput(stirrup.Diameter, stirrup.Legs, stirrup.BendDiameter, placed.Region, placed.OuterCover_mm, placed.Placement);
    }

    /// <summary>Builds render input from a stirrup state snapshot.</summary>
    public static StirrupRenderInput? ToStirrupRenderInput(StirrupState? stirrups, GeometryState? geometry, ReinforcementState? reinforcement, double requiredLinkCoverMm)
    {
        // The null-forgiving use of stirrups below relies on a Placed result from this call.
        StirrupCage.Placed? placed = StirrupCage.For(stirrups, geometry, reinforcement, requiredLinkCoverMm) as StirrupCage.Placed;
        if (placed is null)
        {
            return null;
        }

        return new StirrupRenderInput(stirrups!.Diameter, StirrupLegs.Of(stirrups), stirrups.BendDiameter, placed.Region, placed.OuterCover_mm, placed.Placement);
    }

    // Strand placements

    /// <summary>Converts strand display data into render placements.</summary>
    public static IReadOnlyList<StrandPlacement> ToStrandPlacements(IReadOnlyList<StrandDisplayData> strands)
    {
        if (strands.Count == 0)
        {
            return [];
        }

        List<StrandPlacement> list = new(strands.Count);
        foreach (StrandDisplayData s in strands)
        {
            // Strands carry their area rather than a diameter.
            list.Add(new StrandPlacement(s.X, s.Y, s.Area));
        }

        return list;
    }
}
