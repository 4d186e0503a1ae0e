using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.DomainObjects.Section;

namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// Turns a section and its rebar into a drawing.  Every question the drawing
/// could raise — is that part of the outline, which way round does the T sit,
/// which bars form the cage — is answered by the input, and the renderer only
/// puts the answers into a drawing model.
///
/// No screen, no window, no toolkit: given the same input it draws the same
/// picture wherever it runs, which is why it lives here rather than in the
/// applications that show it.
/// </summary>
public static class SectionRenderer
{
    /// <summary>
    /// How far a slab's per-metre cross-section's end lines go past the outline,
    /// as a fraction of the slab's depth, so the drawing grows and shrinks with
    /// the element.
    /// </summary>
    public const double SlabClipEdgeOverhangFraction = 0.18;

    /// <summary>
    /// Draws what decided how it must be drawn.  No decisions are made here:
    /// the outline's shape, which bars are a cage at all, whether a column has
    /// a cage, what a stirrup bends around — every one of those is answered
    /// before this is called, so the drawing is a function of its arguments
    /// and not of the document it came from.
    /// </summary>
    public static SectionRenderModel Build(SectionRenderInput input)
    {
        // Bounds come from the outline alone. The topping is stacked on their top edge, and the
        // model reports them as the drawing's extent.
        var bounds = ComputeContentBounds(input.Outline);

        SectionLayer outline;
        SectionLayer clipEdges;
        if (input.Outline is SectionOutlineInput.SlabStrip strip)
        {
            // Slabs are per metre: a slab's reinforcement repeats along it, so this is
            // the section at one metre of it, drawn with its own outline and the lines
            // that mark where the cut ends.
            outline = BuildSlabStripOutlineLayer(strip.Width, strip.Height);
            clipEdges = BuildSlabClipEdgesLayer(strip.Width, strip.Height);
        }
        else
        {
            outline = BuildOutlineLayer(input.Outline);
            clipEdges = SectionLayer.Empty;
        }
        var coverLines = BuildCoverLines(input.Outline, input.CoverDistance);

        // A slab's cage is given as layers (a band and a spacing), which are
        // expanded into representative bars across the section's width.
        var cageBars = input.SlabLayers.Count != 0
            ? ExpandSlabLayers(input.SlabLayers, bounds.Width)
            : input.Bars;
        var primaryBars = BuildBars(cageBars, input.ShowBarLabels);
        // Ghost and colliding bars are never labelled, whatever ShowBarLabels says.
        var ghostBars = BuildBars(input.GhostBars, withLabels: false);
        var collisionBars = BuildBars(input.CollidingBars, withLabels: false);

        // The stirrup is fitted to the same bars that are drawn. For a slab, those are the
        // expanded representative bars, not input.Bars.
        var stirrups = BuildStirrupLayer(input.Stirrup, cageBars);
        var strands = BuildStrandsLayer(input.Strands);
        var ducts = BuildDuctsLayer(input.Strands, input.DuctDiameter);

        var refusedBoundaries = BuildRefusedBoundaries(input.RefusedBoundaries);
        var toppingOutline = BuildToppingLayer(bounds, input.Topping);
        var toppingBars = BuildBars(ToppingMeshBars(bounds, input.Topping), input.ShowBarLabels);
        return new SectionRenderModel(outline, toppingOutline, toppingBars, clipEdges, coverLines, primaryBars, ghostBars,
            collisionBars, stirrups, strands, ducts, refusedBoundaries, bounds);
    }

    /// <summary>
    /// Each refused boundary as an unfilled path, keeping its gap and highlight.
    /// A boundary with fewer than two points draws nothing.
    /// </summary>
    private static IReadOnlyList<RefusedBoundaryVisual> BuildRefusedBoundaries(IReadOnlyList<RefusedBoundary> refusals)
    {
        if (refusals.Count == 0)
        {
            return [];
        }

        var visuals = new List<RefusedBoundaryVisual>(refusals.Count);
        foreach (var refusal in refusals)
        {
            // Fewer than two points cannot make a line, so the boundary is skipped. The remaining
            // boundaries keep their order.
            if (refusal.Points.Count < 2)
            {
                continue;
            }

            // The false marks the path as not hatched, so the boundary draws as an outline only.
            visuals.Add(new RefusedBoundaryVisual(
                new SectionFigure.Path(refusal.Points, refusal.IsClosed, false),
                refusal.Gap, refusal.IsHighlighted));
        }
        return visuals;
    }

    /// <summary>
    /// The bounds of the bars, strands and ducts drawn in a model — the pieces a
    /// print has to fit.
    /// </summary>
    public static Rect2D DrawnPiecesBounds(SectionRenderModel model)
    {
        // This stays Rect2D.Empty when the model has no primary bars, strands or ducts. Topping,
        // ghost and collision bars are deliberately not counted.
        var bounds = Rect2D.Empty;

        foreach (var bar in model.PrimaryBars)
        {
            bounds = bounds.Union(BoundsOf(bar.Circle));
        }

        // Only circles count. Any other figure in these layers is ignored.
        foreach (var circle in model.Strands.Figures.Concat(model.Ducts.Figures).OfType<SectionFigure.Circle>())
        {
            bounds = bounds.Union(BoundsOf(circle));
        }

        return bounds;
    }

    private static Rect2D BoundsOf(SectionFigure.Circle c) =>
        new(c.Center.X - (c.Diameter / 2.0), c.Center.Y - (c.Diameter / 2.0), c.Diameter, c.Diameter);

    /// <summary>
    /// The strip a topping occupies, above the section rather than in it (the
    /// topping is made after the precast slab).
    /// </summary>
    public static Rect2D ToppingBounds(Rect2D section, double thickness) =>
        new(section.X, section.Y + section.Height, section.Width, thickness);

    /// <summary>What the topping contributes to the outline: its rectangle.
    /// Nothing for an absent or zero-thick strip.</summary>
    private static SectionLayer BuildToppingLayer(Rect2D section, ToppingRenderInput? topping)
    {
        // The negated comparison also rejects a NaN thickness, which a plain <= 0 test would let
        // through.
        if (topping is null || !(topping.Thickness > 0) || section.IsEmpty)
        {
            return SectionLayer.Empty;
        }

        return new SectionLayer(
            [BuildRectFigure(ToppingBounds(section, topping.Thickness))],
            new SectionStroke(LineStyle: SectionLineStyle.Solid));
    }

    /// <summary>
    /// The topping's mesh, seated where it sits and expanded through the same
    /// arithmetic the section's own slab layers use, so no bar is drawn where
    /// that arithmetic reports none.
    /// </summary>
    private static IReadOnlyList<RenderBar> ToppingMeshBars(Rect2D section, ToppingRenderInput? topping)
    {
        // A spacing the expansion would reject yields no mesh bars at all rather than a thinned
        // set. A NaN thickness also fails the > 0 pattern.
        if (topping is not { Thickness: > 0, Mesh: { } mesh } || section.IsEmpty
            || SlabRepresentativeBars.ExceedsCeiling(mesh.Spacing, section.Width))
        {
            return [];
        }

        // The mesh is seated down from the topping's top face. With section Y 0, height 200,
        // topping 60 and CentreBelowTop 30, the bar centres sit at 230.
        var barCentreY = section.Y + section.Height + topping.Thickness - mesh.CentreBelowTop;
        var expanded = ExpandSlabLayers([new SlabRenderLayer(barCentreY, mesh.Diameter, mesh.Spacing)], section.Width);

        var positioned = new List<RenderBar>();
        // The expansion places bars from zero across the width, so each is shifted by the
        // section's left edge.
        positioned.AddRange(expanded.Select(bar => bar with { X = section.X + bar.X }));
        return positioned;
    }

    /// <summary>The bounds of what determines the drawing's scale.</summary>
    private static Rect2D ComputeContentBounds(SectionOutlineInput outline) => outline switch
    {
        null => Rect2D.Empty,
        SectionOutlineInput.Rect r => r.Bounds,
        SectionOutlineInput.Circle c => new Rect2D(c.Center.X - (c.Diameter / 2), c.Center.Y - (c.Diameter / 2), c.Diameter, c.Diameter),
        SectionOutlineInput.Tee t => new Rect2D(0, 0, t.FlangeWidth, t.FlangeThickness + t.WebDepth),
        SectionOutlineInput.SlabStrip s => new Rect2D(0, 0, s.Width, s.Height),
        // The drawing is scaled to these bounds, so they have to be the bounds
        // of every piece, not just a first one.
        SectionOutlineInput.Polygon p => BoundsOfPoints(p.Points),
        SectionOutlineInput.Pieces pieces => BoundsOfPoints(
            [.. pieces.Parts.SelectMany(part => part.Points)]),
    };

    private static Rect2D BoundsOfPoints(IReadOnlyList<Point2D> points)
    {
        // An empty list would otherwise leave the infinities in place and give an infinite
        // rectangle.
        if (points.Count == 0)
        {
            return Rect2D.Empty;
        }

        var minX = double.PositiveInfinity;
        var minY = double.PositiveInfinity;
        var maxX = double.NegativeInfinity;
        var maxY = double.NegativeInfinity;
        foreach (var p in points)
        {
            if (p.X < minX)
            {
                minX = p.X;
            }
            if (p.X > maxX)
            {
                maxX = p.X;
            }
            if (p.Y < minY)
            {
                minY = p.Y;
            }
            if (p.Y > maxY)
            {
                maxY = p.Y;
            }
        }

        return new Rect2D(minX, minY, maxX - minX, maxY - minY);
    }

    private static SectionLayer BuildOutlineLayer(SectionOutlineInput outline)
    {
        var stroke = new SectionStroke(LineStyle: SectionLineStyle.Solid);

        // Each piece is drawn as its own silhouette and its own voids, one closed
        // path per ring.
        if (outline is SectionOutlineInput.Pieces pieces)
        {
            // A part with no outer points is dropped together with its holes.
            var figures = pieces.Parts
                .Where(part => part.Points.Count > 0)
                .SelectMany(part => new[] { part.Points }.Concat(part.Holes))
                .Select(ring => new SectionFigure.Path(ring, IsClosed: true, IsFilled: true))
                .ToArray();

            return new SectionLayer(figures, stroke);
        }

        // A polygon with holes: the outer ring and each opening as its own closed path.
        if (outline is SectionOutlineInput.Polygon polygon && polygon.Points is { Count: > 0 } && polygon.Holes is { Count: > 0 } holes)
        {
            var figures = new List<SectionFigure> { new SectionFigure.Path(polygon.Points, IsClosed: true, IsFilled: true) };

            figures.AddRange(holes.Select(hole => new SectionFigure.Path(hole, IsClosed: true, IsFilled: true)));

            return new SectionLayer(figures.ToArray(), stroke);
        }

        SectionFigure? frame = outline switch
        {
            null => null,
            SectionOutlineInput.Polygon { Points.Count: 0 } => null,
            SectionOutlineInput.Polygon p => new SectionFigure.Path(p.Points, IsClosed: true, IsFilled: true),
            SectionOutlineInput.Rect r => BuildRectFigure(r.Bounds),
            SectionOutlineInput.Circle c => new SectionFigure.Circle(c.Center, c.Diameter),
            SectionOutlineInput.Tee t => BuildTeeFigure(t),

            SectionOutlineInput.SlabStrip =>
                // The slab is drawn on its own — see BuildSlabStripOutlineLayer.
                null,

            SectionOutlineInput.Pieces =>
                // Pieces are drawn above, one figure per ring; they never reach this switch.
                throw new InvalidOperationException("Pieces are drawn above, one figure per ring."),
        };

        return frame is null ? SectionLayer.Empty : new SectionLayer([frame], stroke);
    }

    private static SectionFigure.Path BuildRectFigure(Rect2D r) => new(
    [
        new Point2D(r.X, r.Y),
        new Point2D(r.X + r.Width, r.Y),
        new Point2D(r.X + r.Width, r.Y + r.Height),
        new Point2D(r.X, r.Y + r.Height)
    ], IsClosed: true, IsFilled: true);

    private static SectionFigure.Path BuildTeeFigure(SectionOutlineInput.Tee t)
    {
        var wl = t.WebLeft;
        // Upright, the web stands on y = 0 with the flange on top. Inverted, the flange lies on y
        // = 0. Either way the total height is FlangeThickness + WebDepth, matching
        // ComputeContentBounds. The web starts WebLeft in from the flange's left end.
        IReadOnlyList<Point2D> pts = !t.Inverted
            ? new[]
            {
                new Point2D(wl, 0d),
                new Point2D(wl + t.WebWidth, 0d),
                new Point2D(wl + t.WebWidth, t.WebDepth),
                new Point2D(t.FlangeWidth, t.WebDepth),
                new Point2D(t.FlangeWidth, t.WebDepth + t.FlangeThickness),
                new Point2D(0d, t.WebDepth + t.FlangeThickness),
                new Point2D(0d, t.WebDepth),
                new Point2D(wl, t.WebDepth)
            }
            : new[]
            {
                new Point2D(0d, 0d),
                new Point2D(t.FlangeWidth, 0d),
                new Point2D(t.FlangeWidth, t.FlangeThickness),
                new Point2D(wl + t.WebWidth, t.FlangeThickness),
                new Point2D(wl + t.WebWidth, t.FlangeThickness + t.WebDepth),
                new Point2D(wl, t.FlangeThickness + t.WebDepth),
                new Point2D(wl, t.FlangeThickness),
                new Point2D(0d, t.FlangeThickness)
            };
        return new SectionFigure.Path(pts, IsClosed: true, IsFilled: true);
    }

    /// <summary>A slab strip's own cross-section: its rectangle, with some of
    /// its edges dashed.</summary>
    private static SectionLayer BuildSlabStripOutlineLayer(double w, double h) => new(
    [
        new SectionFigure.Path(
            [new Point2D(0, 0), new Point2D(w, 0), new Point2D(w, h), new Point2D(0, h)],
            IsClosed: true, IsFilled: true,
            SegmentStroked: [true, false, true, false])
    ], new SectionStroke(LineStyle: SectionLineStyle.Solid));

    /// <summary>
    /// What the per-metre cut shows at each of its two ends: a line across the
    /// section, protruding past the outline by <see cref="SlabClipEdgeOverhangFraction"/>
    /// of the depth, and <i>dashed</i> — "cut, and continues".
    /// </summary>
    private static SectionLayer BuildSlabClipEdgesLayer(double w, double h)
    {
        // For a 200-deep slab the overhang is 36, so each end line runs from −36 to 236.
        var overhang = h * SlabClipEdgeOverhangFraction;

        return new SectionLayer(
        [
            new SectionFigure.Segment(new Point2D(0, -overhang), new Point2D(0, h + overhang)),
            new SectionFigure.Segment(new Point2D(w, -overhang), new Point2D(w, h + overhang)),
        ], new SectionStroke(LineStyle: SectionLineStyle.Dashed));
    }

    /// <summary>
    /// The cover line on each of the four faces of a rectangle or slab strip, at
    /// the cover distance.  Nothing for a section with no cover: any line drawn
    /// there would be made up.
    /// </summary>
    private static SectionLayer BuildCoverLines(SectionOutlineInput outline, double? coverDistance)
    {
        if (coverDistance is not { } cover)
        {
            return SectionLayer.Empty;
        }

        // Each line runs the full face, from the origin. A 300-wide section with cover 40 gets
        // vertical lines at 40 and 260. A cover of 0 puts the lines on the faces themselves.
        SectionLayer CoverLines(double width, double height) =>
            new(
            [
                new SectionFigure.Segment(new Point2D(cover, 0), new Point2D(cover, height)),
                new SectionFigure.Segment(new Point2D(width - cover, 0), new Point2D(width - cover, height)),
                new SectionFigure.Segment(new Point2D(0, cover), new Point2D(width, cover)),
                new SectionFigure.Segment(new Point2D(0, height - cover), new Point2D(width, height - cover))
            ], new SectionStroke(LineStyle: SectionLineStyle.Solid));

        // Every shape is listed, so only rectangles and slab strips ever get cover lines.
        return outline switch
        {
            SectionOutlineInput.Rect r => CoverLines(r.Bounds.Width, r.Bounds.Height),
            SectionOutlineInput.SlabStrip s => CoverLines(s.Width, s.Height),
            SectionOutlineInput.Polygon => SectionLayer.Empty,
            SectionOutlineInput.Pieces => SectionLayer.Empty,
            SectionOutlineInput.Circle => SectionLayer.Empty,
            SectionOutlineInput.Tee => SectionLayer.Empty,
            null => SectionLayer.Empty,
        };
    }

    /// <summary>
    /// Expands the model's layers into the cross-section's representative bars.
    /// The last bar of each layer carries the layer's label.
    /// </summary>
    private static IReadOnlyList<RenderBar> ExpandSlabLayers(IReadOnlyList<SlabRenderLayer> layers, double width)
    {
        // A zero or negative width expands to nothing rather than to a negative count of bars.
        if (width <= 0 || layers.Count == 0)
        {
            return [];
        }

        var bars = new List<RenderBar>();
        foreach (var layer in layers)
        {
            var expanded = SlabRepresentativeBars.ExpandLayer(layer, width);
            for (var i = 0; i < expanded.Count; i++)
            {
                var bar = expanded[i];
                // Only the last bar in a layer is labelled. A layer that expands to no bars adds
                // no label.
                var isLastInLayer = i == expanded.Count - 1;
                bars.Add(new RenderBar(
                    bar.X_mm,
                    bar.Y_mm,
                    bar.Diameter_mm,
                    isLastInLayer ? SlabLayerLabel.For(bar.LayerDiameter_mm, layer.Spacing) : null,
                    Labelled: isLastInLayer));
            }
        }

        return bars;
    }

    private static IReadOnlyList<BarVisual> BuildBars(IReadOnlyList<RenderBar> bars, bool withLabels)
    {
        if (bars.Count == 0)
        {
            return [];
        }

        var result = new List<BarVisual>(bars.Count);
        foreach (var bar in bars)
        {
            var figure = new SectionFigure.Circle(new Point2D(bar.X, bar.Y), bar.Diameter);

            string? label = null;
            if (withLabels && bar.Labelled)
            {
                // Prefer the bar's own label (layer bars); otherwise derive one
                // from the diameter alone — no spacing is claimed for a bar at an
                // arbitrary position.
                label = bar.Label ?? $"Ø{bar.Diameter:0}";
            }

            // The label is anchored 2 to the right of the circle, level with its top. A 16 bar at
            // (100, 50) puts it at (110, 58).
            var position = new Point2D(
                bar.X + (bar.Diameter / 2) + 2,
                bar.Y + (bar.Diameter / 2));
            result.Add(new BarVisual(figure, label, position, bar.Id));
        }

        return result;
    }

    private static SectionLayer BuildStirrupLayer(StirrupRenderInput? stirrup, IReadOnlyList<RenderBar> cageBars)
    {
        // A zero or negative link diameter means there is no stirrup to draw.
        if (stirrup is null || stirrup.Diameter <= 0)
        {
            return SectionLayer.Empty;
        }

        // With no cage bars an empty list is passed. If no valid centreline comes back, the
        // stirrup is not drawn at all; no partial link is produced.
        var centerline = StirrupGeometry.ComputeCenterlineRect(
            cageBars.Count == 0 ? [] : cageBars.Select(b => (b.X, b.Y, b.Diameter)).ToList(),
            stirrup.Region,
            stirrup.Diameter,
            stirrup.OuterCoverMm,
            stirrup.Placement);
        if (!centerline.IsValid)
        {
            return SectionLayer.Empty;
        }

        var left = centerline.Left;
        var bottom = centerline.Bottom;
        var width = centerline.Width;
        var height = centerline.Height;
        // Every intermediate leg is a vertical line across the link, one per
        // position, so they share a shape and are generated rather than
        // written down one by one.
        IReadOnlyList<SectionFigure> Legs() => stirrup.Legs switch
        {
            // A closed link: its rounded outline plus the intermediate legs placed
            // by StirrupLegLayout.
            StirrupLegs.Closed c =>
            [
                new SectionFigure.RoundedRect(new Rect2D(left, bottom, width, height), BendsAroundTheCornerBars(stirrup, centerline, cageBars)),
                .. StirrupLegLayout.IntermediateLegXsMm(left, width, c.Count)
                    .Select(x => (SectionFigure)new SectionFigure.Segment(new Point2D(x, bottom), new Point2D(x, bottom + height)))
            ],

            // Legs spread along the region at their transverse spacing, each a
            // single line across the section.
            StirrupLegs.Smeared sm =>
                SlabRepresentativeBars.CentredPositions(sm.TransverseSpacing, stirrup.Region.Width)
                    .Select(x => (SectionFigure)new SectionFigure.Segment(
                        new Point2D(stirrup.Region.Left + x, bottom), new Point2D(stirrup.Region.Left + x, bottom + height)))
                    .ToList(),
        };

        // The stroke is as wide as the stirrup bar and runs along its centreline, which is why the
        // geometry above is the centreline and not a face.
        return new SectionLayer(Legs(), new SectionStroke(stirrup.Diameter, SectionLineStyle.Solid));
    }

    /// <summary>
    /// Each corner's radius, pulled in around the bar it holds, so the link
    /// hugs its corner bar rather than leaving a gap or cutting through it.
    /// <para>
    /// Corner by corner: each corner takes the smallest half-diameter (capped at
    /// the mandrel's radius) of the bars in its quadrant that do not already sit
    /// in the bend; a corner with no such bar is bent to the mandrel alone.  No
    /// radius reaches past half the link's shorter side.
    /// </para>
    /// </summary>
    private static CornerRadii BendsAroundTheCornerBars(StirrupRenderInput stirrup, StirrupGeometry.CenterlineRect centerline,
        IReadOnlyList<RenderBar> cageBars)
    {
        var halfLink = stirrup.Diameter / 2;
        var mandrel = stirrup.BendDiameter / 2;
        // This is the link's inner face, the centreline shrunk by half a link on each side. A
        // 300-wide centreline with a 10 link gives 290, starting 5 further in.
        var inner = new StirrupRegion(
            centerline.Left + halfLink, centerline.Bottom + halfLink,
            centerline.Width - stirrup.Diameter, centerline.Height - stirrup.Diameter);
        var bend = new LinkBend(InnerFaceCover_mm: 0, BendDiameter_mm: stirrup.BendDiameter);

        // The comparisons are strict, so a bar exactly on a midline counts as left or bottom.
        var midX = inner.Left + (inner.Width / 2);
        var midY = inner.Bottom + (inner.Height / 2);

        // A fillet cannot reach past half a side.
        var reach = Math.Min(centerline.Width, centerline.Height) / 2;

        // The radius is measured to the link's centreline, so half the link is added to the bend's
        // inner radius. With a 10 link, a 40 mandrel and a 16 bar in the corner: 5 + min(20, 8) =
        // 13. With no qualifying bar: 5 + 20 = 25. With a 300 × 200 link the cap is 100.
        double R(bool right, bool top) => Math.Min(reach,
            halfLink + (cageBars
                .Where(b => (b.X > midX) == right && (b.Y > midY) == top)
                .Where(b => BarSeat.InTheBend(b.X, b.Y, b.Diameter, inner, bend) is var seat && seat != (b.X, b.Y))
                .Select(b => Math.Min(mandrel, b.Diameter / 2))
                .DefaultIfEmpty(mandrel).Min()));

        return new CornerRadii(BottomLeft: R(false, false), BottomRight: R(true, false),
            TopRight: R(true, true), TopLeft: R(false, true));
    }

    private static SectionLayer BuildStrandsLayer(IReadOnlyList<StrandPlacement> strands)
    {
        if (strands.Count == 0)
        {
            return SectionLayer.Empty;
        }

        var figures = new List<SectionFigure>(strands.Count);
        foreach (var strand in strands)
        {
            // One circle per strand, with the strand's own area.
            var diameter = 2 * Math.Sqrt(strand.Area / Math.PI);
            figures.Add(new SectionFigure.Circle(new Point2D(strand.X, strand.Y), diameter));
        }

        // Strands are drawn without an outline stroke, unlike ducts.
        return new SectionLayer(figures, SectionStroke.None);
    }

    /// <summary>
    /// Each strand's duct as a dashed circle of the duct diameter, centred on the
    /// strand.  Nothing when no duct diameter was given or there are no strands.
    /// </summary>
    private static SectionLayer BuildDuctsLayer(IReadOnlyList<StrandPlacement> strands, double ductDiameter)
    {
        // Without a positive duct diameter no duct is drawn. Strands are still drawn in their own
        // layer.
        if (ductDiameter <= 0 || strands.Count == 0)
        {
            return SectionLayer.Empty;
        }

        var figures = new List<SectionFigure>(strands.Count);
        foreach (var strand in strands)
        {
            figures.Add(new SectionFigure.Circle(new Point2D(strand.X, strand.Y), ductDiameter));
        }

        return new SectionLayer(figures, new SectionStroke(LineStyle: SectionLineStyle.Dashed));
    }
}
