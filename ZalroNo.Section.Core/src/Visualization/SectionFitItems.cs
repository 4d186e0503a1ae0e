using ZalroNo.Section.Core.Models;

namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// View-agnostic accumulator of fit-to-content items for one section viewport.
/// It gathers ONLY lightweight footprints (world rects, <see
/// cref="FitItem"/>s, <see cref="DimensionFootprint"/>s, force-arrow figures);
/// NO formatting, NO layout — every number comes from a caller-supplied model.
/// Gates are the callers' predicates, evaluated before the add.
/// </summary>
public sealed class SectionFitItems
{
    private readonly List<GatedFitItem> _items = [];

    /// <summary>Gathered items, insertion-ordered.</summary>
    public IReadOnlyList<GatedFitItem> Items => _items;

    /// <summary>Add a world rect's four corners (no-op when empty).</summary>
    public void AddWorldRect(Rect2D rect)
    {
        // An empty rect adds no corners, so it cannot pull the fitted bounds toward its position.
        if (rect.IsEmpty)
        {
            return;
        }
        // The four corners cover the rect whatever the sign of its width or height.
        _items.Add(GatedFitItem.Always(FitItem.Point(rect.X, rect.Y)));
        _items.Add(GatedFitItem.Always(FitItem.Point(rect.X + rect.Width, rect.Y)));
        _items.Add(GatedFitItem.Always(FitItem.Point(rect.X, rect.Y + rect.Height)));
        _items.Add(GatedFitItem.Always(FitItem.Point(rect.X + rect.Width, rect.Y + rect.Height)));
    }

    /// <summary>Add a dimension's footprint — both anchors plus the label box.
    /// <paramref name="labelWidthPx"/> / <paramref name="labelHeightPx"/> are the
    /// label's measured size. Falls back to anchors-only when no footprint
    /// is computable; a null dimension adds nothing.</summary>
    public void AddDimension(DimensionLineData dim, double labelWidthPx, double labelHeightPx)
    {
        if (dim is null)
        {
            return;
        }
        // Without a footprint the label's extent is unknown, so only the two anchors are counted.
        if (DimensionFootprint.Of(dim, labelWidthPx, labelHeightPx) is not { } fp)
        {
            _items.Add(GatedFitItem.Always(FitItem.Point(dim.AnchorA)));
            _items.Add(GatedFitItem.Always(FitItem.Point(dim.AnchorB)));
            return;
        }
        _items.Add(GatedFitItem.Always(fp.AnchorA));
        _items.Add(GatedFitItem.Always(fp.AnchorB));
        // AlwaysShowLabel → the label always counts; otherwise it is gated on
        // the footprint's length.
        _items.Add(dim.AlwaysShowLabel
            ? GatedFitItem.Always(fp.Label)
            : new GatedFitItem(fp.Label, fp.Length));
    }

    /// <summary>
    /// Add every visible arrow's figure points plus, where its label is visible,
    /// a chip footprint centred on its <c>LabelPosition</c>.
    /// </summary>
    public void AddForceArrows(ForceArrowsRenderModel? arrows, bool show)
    {
        if (!show || arrows is null)
        {
            return;
        }
        foreach (ArrowVisual v in arrows.AllArrows)
        {
            // An invisible arrow adds neither points nor label, so the fit follows only what is
            // drawn.
            if (!v.IsVisible)
            {
                continue;
            }
            foreach (ArrowFigure fig in v.Figures)
            {
                foreach (Point2D q in fig.Points)
                {
                    _items.Add(GatedFitItem.Always(FitItem.Point(q)));
                }
            }
            if (v.IsLabelVisible)
            {
                // Chip extents come from the arrows renderer's own formula.
                var (right, left, bottom, top) = ForceArrowsRenderer.ChipFitExtents(v);
                _items.Add(GatedFitItem.Always(
                    new FitItem(v.LabelPosition.X, v.LabelPosition.Y, right, left, bottom, top)));
            }
        }
    }

    /// <summary>
    /// Add a glyph chip around an already-placed world anchor, using the
    /// halo's margins beyond its centre.
    /// </summary>
    public void AddGlyph(Point2D anchor, GlyphHalo halo) =>
        _items.Add(GatedFitItem.Always(new FitItem(
            anchor.X, anchor.Y, halo.Left, halo.Right, halo.Top, halo.Bottom)));

    /// <summary>
    /// Add a dimension whose extent is a fixed offset from its edge anchor along
    /// the direction (<paramref name="offsetDirX"/>, <paramref name="offsetDirY"/>):
    /// the label box reaches <paramref name="alongHaloPx"/> along that direction
    /// and <paramref name="lateralHaloPx"/> to either side of it.
    /// </summary>
    public void AddFixedOffsetDimension(
        Point2D edgeAnchor,
        double offsetDirX,
        double offsetDirY,
        double alongHaloPx,
        double lateralHaloPx)
    {
        // Lateral is the direction turned 90° counterclockwise, and the extents scale with the
        // direction's length, so a unit vector keeps the halos in pixels.
        var along = (offsetDirX, offsetDirY);
        var lateral = (-offsetDirY, offsetDirX);
        // Starting every bound at zero keeps the anchor itself inside the box.
        double minAlong = 0;
        double maxAlong = 0;
        double minPerp = 0;
        double maxPerp = 0;
        // Span the box corners at the anchor and at the far end, on both sides.
        foreach (double ca in new[] { 0.0, alongHaloPx })
        {
            foreach (double cp in new[] { -lateralHaloPx, lateralHaloPx })
            {
                // These are world x and y offsets, so the min/max pairs hold x and y extents. For
                // example, direction (0,1), along 20 and lateral 5 give x from -5 to 5 and y from
                // 0 to 20.
                double dx = (ca * along.Item1) + (cp * lateral.Item1);
                double dy = (ca * along.Item2) + (cp * lateral.Item2);
                minAlong = Math.Min(minAlong, dx);
                maxAlong = Math.Max(maxAlong, dx);
                minPerp = Math.Min(minPerp, dy);
                maxPerp = Math.Max(maxPerp, dy);
            }
        }
        // The mins are never above zero, so each bound is passed as a non-negative reach from the
        // anchor.
        _items.Add(GatedFitItem.Always(
            new FitItem(edgeAnchor.X, edgeAnchor.Y, -minAlong, maxAlong, maxPerp, -minPerp)));
    }
}
