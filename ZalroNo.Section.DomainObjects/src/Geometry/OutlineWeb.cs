using NetTopologySuite.Geometries;

namespace ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// The web a voided outline leaves standing: a minimum width and where across it
/// the web is, in the same units the rest of the outline is in.
/// </summary>
/// <remarks>
/// <see cref="CentreX"/> is the midpoint between one void's right-hand edge and
/// the next one's left-hand edge, or between a void and an end of the outline.
/// </remarks>
public sealed record OutlineWeb(UnitsNet.Length Width, UnitsNet.Length CentreX);

/// <summary>
/// A voided outline's webs: <see cref="Of(VoidedOutline)"/> where the voids pierce
/// one solid, <see cref="Of(IReadOnlyList{VoidedOutline})"/> for pieces side by side,
/// and <see cref="ClosedCellsWidth"/> for the width the webs and voids span together.
/// </summary>
public static class OutlineWebs
{
    /// <param name="outline"/>
    /// <returns>
    /// The solid's webs in increasing <see cref="OutlineWeb.CentreX"/> -- one more
    /// than it has voids. Null where two voids touch or overlap, or a void reaches
    /// an end of the outline.
    /// </returns>
    public static IReadOnlyList<OutlineWeb>? Of(VoidedOutline outline)
    {
        ArgumentNullException.ThrowIfNull(outline);

        var polygon = outline.Polygon;
        // Envelopes stand in for the outline and its voids, so a void's edges are its extreme x
        // values whatever its shape.
        var extent = polygon.EnvelopeInternal;

        // The webs run from the left edge through each void in turn to the right
        // edge, the voids taken in order of their left-hand edges.
        var voids = polygon.Holes
            .Select(h => h.EnvelopeInternal)
            .OrderBy(e => e.MinX)
            .ToArray();

        var webs = new List<OutlineWeb>(voids.Length + 1);
        for (var i = 0; i <= voids.Length; i++)
        {
            // Web i lies between the right edge of void i - 1 (or the outline's left end) and the
            // left edge of void i (or the right end).
            var left = i == 0 ? extent.MinX : voids[i - 1].MaxX;
            var right = i == voids.Length ? extent.MaxX : voids[i].MinX;

            if (right <= left)
                // Touching or overlapping voids leave no web to measure.
                return null;

            // The strip runs from void centre to void centre, so it holds only web i and the half
            // voids on either side of it.
            var from = i == 0 ? extent.MinX : voids[i - 1].Centre.X;
            var to = i == voids.Length ? extent.MaxX : voids[i].Centre.X;
            var cells = polygon.Intersection(
                polygon.Factory.ToGeometry(new Envelope(from, to, extent.MinY, extent.MaxY)));
            var chords = Enumerable.Range(0, cells.NumGeometries).Select(cells.GetGeometryN)
                .OfType<Polygon>()
                .SelectMany(p => p.InteriorRings.Prepend(p.ExteriorRing))
                .Select(r => r.Coordinates);

            // The narrowest horizontal slice across the strip is the web width, and coordinates
            // are read as metres here and below.
            var gapWidth = WebWidthScan.Narrowest<HorizontalSlices>(chords, extent.MinY, extent.MaxY).Item1;
            webs.Add(new OutlineWeb(UnitsNet.Length.FromMeters(gapWidth), UnitsNet.Length.FromMeters((left + right) / 2)));
        }

        return webs;
    }

    /// <summary>
    /// The width from the outer edge of the first web to the outer edge of the
    /// last: the extent of the voids plus the widths of the first and last webs.
    /// </summary>
    /// <returns>
    /// Null where <see cref="Of(VoidedOutline)"/> is, or where it gives fewer
    /// than two webs.
    /// </returns>
    public static UnitsNet.Length? ClosedCellsWidth(VoidedOutline outline)
    {
        ArgumentNullException.ThrowIfNull(outline);

        var webs = Of(outline);
        // At least two webs means at least one void, which Min and Max below need.
        if (webs is not { Count: >= 2 })
            return null;

        var holes = outline.Polygon.Holes.Select(h => h.EnvelopeInternal).ToArray();

        // Example: voids spanning 0.1 m to 0.5 m with end webs of 0.02 m and 0.03 m give 0.45 m.
        var leftFace = holes.Min(v => v.MinX) - webs[0].Width.Meters;
        var rightFace = holes.Max(v => v.MaxX);

        return UnitsNet.Length.FromMeters(
            rightFace + webs[^1].Width.Meters - leftFace);
    }

    /// <summary>
    /// The webs of pieces standing side by side: each piece's own, the pieces
    /// taken from left to right, a piece's webs in increasing <c>CentreX</c>
    /// before the next one's begin.
    /// </summary>
    /// <returns>
    /// Null if any piece's own webs are.
    /// </returns>
    public static IReadOnlyList<OutlineWeb>? Of(IReadOnlyList<VoidedOutline> sideBySide)
    {
        var all = new List<OutlineWeb>();
        // Pieces are ordered by left edge, and one failing piece makes the whole result null
        // rather than partial.
        foreach (var piece in sideBySide.OrderBy(piece => piece.Polygon.EnvelopeInternal.MinX))
        {
            var one = Of(piece);
            if (one == null)
                return null;
            all.AddRange(one);
        }
        return all;
    }
}
