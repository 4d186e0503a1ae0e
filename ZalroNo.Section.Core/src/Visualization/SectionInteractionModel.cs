namespace ZalroNo.Section.Core.Visualization;

using ZalroNo.Section.Core.Validation;

/// <summary>
/// The state behind the selection-confirm menu that hangs off a highlighted bar. The
/// states are data, not flags, so the menu paints from one field instead of
/// cross-referencing four at render time.
/// </summary>
public abstract record InlineMenuState
{
    /// <summary>
    /// With the constructor private, the nested records are the only possible states.
    /// </summary>
    private InlineMenuState() { }

    /// <summary>Shows nothing.</summary>
    public sealed record Closed : InlineMenuState;

    /// <summary>
    /// Visible, and both buttons do nothing: none of the selected bars is present
    /// among the hit regions.
    /// </summary>
    public sealed record NoLiveMatch : InlineMenuState;

    /// <summary>
    /// Built from the selected bars that are still present. <paramref name="Y"/>
    /// and <paramref name="Z"/> are the anchor bar's own coordinates, and only a
    /// single selection carries them.
    /// </summary>
    public sealed record Open(
        bool IsSingleSelection,
        bool IsDiameterMixed,
        string RemoveLabel,
        double AnchorX,
        double AnchorY,
        double Diameter,
        double? Y,
        double? Z) : InlineMenuState;
}

/// <summary>
/// The pure mapping from bars, live selection and hover to drawable circles. Every
/// assertion in it is plain geometry.
/// </summary>
public static class SectionInteractionModel
{
    /// <summary>The nearest bar whose cross-section contains the point.</summary>
    public static Guid? HitTestBar(IReadOnlyList<BarHitRegion> hitRegions, double xMm, double yMm)
    {
        Guid? best = null;
        // Squared distances are compared throughout, so no square root is taken.
        var bestD2 = double.PositiveInfinity;
        foreach (var r in hitRegions)
        {
            var dx = xMm - r.X;
            var dy = yMm - r.Y;
            var d2 = dx * dx + dy * dy;
            var radius = r.Diameter / 2;
            // A point exactly on the rim counts as a hit, because only a strictly greater squared
            // distance is rejected. A 20 mm bar clicked 10 mm from its centre gives 100 against
            // 100 and hits. On equal distances the earlier region wins, since a tie is skipped.
            if (d2 > radius * radius || d2 >= bestD2) continue;
            bestD2 = d2;
            best = r.Id;
        }
        return best;
    }

    /// <summary>
    /// The ring behind every bar that is still present and still selected. A bar that has
    /// left the section produces nothing at all — <b>orphan elision, by
    /// construction</b> — so there is no sweep anywhere that has to remember to
    /// do it.
    /// </summary>
    public static IReadOnlyList<PositionedCircle> SelectionHighlights(
        IReadOnlyCollection<Guid> selectedIds,
        IReadOnlyList<BarHitRegion> hitRegions)
    {
        if (selectedIds.Count == 0 || hitRegions.Count == 0) return Array.Empty<PositionedCircle>();
        var rings = new List<PositionedCircle>();
        foreach (var r in hitRegions)
        {
            // Rings follow hit-region order, and a selected id with no region adds nothing.
            if (selectedIds.Contains(r.Id)) rings.Add(ToCircle(r));
        }
        return rings;
    }

    /// <summary>
    /// The ring behind the cursor's target, for as long as the pointer lingers on a
    /// bar.
    /// </summary>
    public static IReadOnlyList<PositionedCircle> HoverHighlight(
        Guid? hoveredId,
        IReadOnlyList<BarHitRegion> hitRegions)
    {
        if (hoveredId is not { } id || hitRegions.Count == 0) return Array.Empty<PositionedCircle>();
        foreach (var r in hitRegions)
        {
            // Only the first region carrying the hovered id is drawn.
            if (r.Id == id) return [ToCircle(r)];
        }
        return Array.Empty<PositionedCircle>();
    }

    /// <summary>
    /// One circle for each disk whose id lies outside the section, each id at most once.
    /// </summary>
    public static IReadOnlyList<PositionedCircle> OutOfBoundsPieces(
        IReadOnlyCollection<Guid> outsideIds,
        IReadOnlyList<OccupancyDisk> disks)
    {
        if (outsideIds.Count == 0) return Array.Empty<PositionedCircle>();
        var pieces = new List<PositionedCircle>();
        var seen = new HashSet<Guid>();
        foreach (var d in disks)
        {
            // A repeated disk id fails seen.Add, so only its first disk is drawn.
            if (!outsideIds.Contains(d.Id) || !seen.Add(d.Id)) continue;
            // Stores the top-left corner of the disk's bounding square. A centre at 50 with
            // diameter 16 gives 42, with width 16.
            pieces.Add(new PositionedCircle(d.Id, d.X_mm - d.Diameter_mm / 2, d.Y_mm - d.Diameter_mm / 2, d.Diameter_mm));
        }
        return pieces;
    }

    /// <summary>
    /// What the inline menu should be built from: the <b>selected bars</b> that are still
    /// present among the hit regions.
    /// </summary>
    public static InlineMenuState InlineMenu(
        IReadOnlyCollection<Guid> selectedIds,
        IReadOnlyList<BarHitRegion> hitRegions)
    {
        // Closed outright when either source carries nothing.
        if (selectedIds.Count == 0 || hitRegions.Count == 0)
            return new InlineMenuState.Closed();

        // Kept in hit-region order, so the first bar is the first one present, not the first one
        // selected.
        var matched = hitRegions.Where(r => selectedIds.Contains(r.Id)).ToList();
        // A selection that matches none of the present bars is the orphan frame: this is
        // a distinct state rather than a poisoned number, and the buttons it disables are
        // never the ones that would act on nothing.
        if (matched.Count == 0) return new InlineMenuState.NoLiveMatch();

        var first = matched[0];
        // This counts matched bars, not selected ids. Three selected ids with only one still
        // present give a single selection.
        var single = matched.Count == 1;
        return new InlineMenuState.Open(
            IsSingleSelection: single,
            // Bars whose diameters differ by more than a thousandth of a millimetre count as mixed.
            IsDiameterMixed: matched.Any(b => Math.Abs(b.Diameter - first.Diameter) > 0.001),
            RemoveLabel: single ? "Remove bar" : $"Remove {matched.Count} bars",
            // An unweighted average of the selected circles' centres, so the anchor
            // sits around the place the bars stand rather than at an edge.
            AnchorX: matched.Average(b => b.X),
            AnchorY: matched.Average(b => b.Y),
            // The first matched bar's diameter.
            Diameter: first.Diameter,
            // The anchor coordinates appear only ever for one bar standing alone — a
            // multi-selection carries none.
            Y: single ? first.X : null,
            Z: single ? first.Y : null);
    }

    /// <summary>
    /// The same top-left corner form as the out-of-bounds pieces.
    /// </summary>
    private static PositionedCircle ToCircle(BarHitRegion r)
        => new(r.Id, r.X - r.Diameter / 2, r.Y - r.Diameter / 2, r.Diameter);
}
