using System.Collections.Immutable;

using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2.Durability;

using UnitsNet;

namespace ZalroNo.Section.Core.Helpers;

/// <summary>
/// Pure geometry for the region a stirrup cage is placed in and for the centreline rectangle
/// of the stirrup itself. Bars are given by their centre position and diameter; a bar counts
/// only when its diameter is positive and its centre lies inside the region.
/// </summary>
public static class StirrupGeometry
{
    /// <summary>
    /// A stirrup's centreline rectangle: <see cref="Left"/>/<see cref="Bottom"/> is where its
    /// axis starts, <see cref="Width"/>/<see cref="Height"/> its axis extents. Valid when both
    /// extents are positive (<see cref="IsValid"/>).
    /// </summary>
    public readonly record struct CenterlineRect(
        double Left, double Bottom, double Width, double Height)
    {
        public bool IsValid => Width > 0 && Height > 0;
    }

    public static CenterlineRect ComputeCenterlineRect(
        ImmutableList<ReinforcementBarState> bars,
        StirrupRegion region,
        double stirrupDiameterMm,
        double linkCoverMm,
        CagePlacement placement)
        => ComputeCenterlineRect(
            bars.Select(b => (b.X, b.Y, b.Diameter)).ToList(),
            region, stirrupDiameterMm, linkCoverMm, placement);

    /// <summary>
    /// The stirrup's axis rectangle. With <see cref="CagePlacement.InsetsTheRegion"/>, or when no
    /// bar lies in the region, the region is inset by <paramref name="linkCoverMm"/> plus one
    /// stirrup radius; otherwise the stirrup's inner face wraps the surfaces of the bars in the
    /// region. Returns the default rectangle for a non-positive diameter or an invalid region.
    /// </summary>
    public static CenterlineRect ComputeCenterlineRect(
        IReadOnlyList<(double XWorld, double YWorld, double Diameter)> bars,
        StirrupRegion region,
        double stirrupDiameterMm,
        double linkCoverMm,
        CagePlacement placement)
    {
        // The default rectangle has zero extents, so IsValid is false; callers must test IsValid,
        // because there is no separate failure value.
        if (stirrupDiameterMm <= 0 || !region.IsValid)
            return default;

        double rStirrup = stirrupDiameterMm / 2.0;

        // Inset placement ignores the bars entirely, even when some lie inside the region.
        if (placement == CagePlacement.InsetsTheRegion)
            return InsetRegion(region, stirrupDiameterMm, linkCoverMm);

        // Every other placement wraps the bars, including FollowsTheBars. NotPlaceable never
        // reaches this point, because its region is the default, invalid one.
        if (TryGetBarSurfaceBounds(bars, region, out double minSurfX, out double minSurfY,
                out double maxSurfX, out double maxSurfY))
        {
            // The axis sits one stirrup radius outside the outermost bar surfaces, so the
            // stirrup's inner face touches them. Example: bars at x = 50 and 250 with diameter 20,
            // and a 10 mm stirrup, give surfaces 40..260, an axis 35..265 and a width of 230.
            double axLeft = minSurfX - rStirrup;
            double axBot  = minSurfY - rStirrup;
            double axRight = maxSurfX + rStirrup;
            double axTop   = maxSurfY + rStirrup;
            return new CenterlineRect(axLeft, axBot, axRight - axLeft, axTop - axBot);
        }

        // With no bar in the region, a wrapping stirrup falls back to the same inset as
        // InsetsTheRegion.
        return InsetRegion(region, stirrupDiameterMm, linkCoverMm);
    }

    /// <summary>
    /// Region inset by <paramref name="outerCoverMm"/> plus one stirrup radius on every side,
    /// so the whole stirrup lies inside the cover.
    /// </summary>
    private static CenterlineRect InsetRegion(StirrupRegion region,
        double stirrupDiameterMm, double outerCoverMm)
    {
        double rStirrup = stirrupDiameterMm / 2.0;
        // Example: a 300 x 500 region with a 25 mm cover and a 10 mm stirrup gives left 30 and
        // width 240. A cover too large for the region yields a non-positive extent, which IsValid
        // reports as invalid.
        return new CenterlineRect(
            Left:   region.Left   + outerCoverMm + rStirrup,
            Bottom: region.Bottom + outerCoverMm + rStirrup,
            Width:  region.Width  - 2 * outerCoverMm - stirrupDiameterMm,
            Height: region.Height - 2 * outerCoverMm - stirrupDiameterMm);
    }

    /// <summary>
    /// The cover left outside a stirrup that wraps the bars in the region: the smallest clear
    /// distance from a bar surface to a side of the region, less one stirrup diameter.
    /// Falls back to <paramref name="fallbackOuterCoverMm"/> when no bar lies in the region,
    /// and is zero when the stirrup does not fit between the bars and the region.
    /// </summary>
    internal static (double OuterCover, LinkCover Basis) RegionOuterCover(
        IReadOnlyList<(double XWorld, double YWorld, double Diameter)> bars,
        StirrupRegion region,
        double stirrupDiameterMm,
        double fallbackOuterCoverMm)
    {
        // The basis is null whenever no bar is in the region, and also when the cover is clamped
        // to zero.
        if (!TryGetBarSurfaceBounds(bars, region,
                out double minSurfX, out double minSurfY, out double maxSurfX, out double maxSurfY))
            return (fallbackOuterCoverMm, null);

        // A bar counts by its centre, so its surface can cross a side and make this distance
        // negative. The clamp below then returns zero.
        double left  = minSurfX - region.Left;
        double right = (region.Left + region.Width) - maxSurfX;
        double below = minSurfY - region.Bottom;
        double above = (region.Bottom + region.Height) - maxSurfY;
        // The smallest clear distance governs every side.
        double clear = Math.Min(Math.Min(left, right), Math.Min(below, above));

        // Example: a 45 mm clear distance and a 10 mm stirrup leave an outer cover of 35. The
        // basis records the clear distance and the diameter, not the result.
        double outer = clear - stirrupDiameterMm;
        if (outer < 0)
            return (0, null);   // no room for the stirrup outside the bars

        return (outer, new LinkCover.UnderTheBars(
            Length.FromMillimeters(clear), Length.FromMillimeters(stirrupDiameterMm)));
    }

    /// <summary>
    /// Axis span of a stirrup leg across a width: the width less two covers and one
    /// stirrup diameter.
    /// </summary>
    public static double UnplacedLegSpanMm(double width_mm, double stirrupCover_mm, double stirrupDiameter_mm)
        => width_mm - 2 * stirrupCover_mm - stirrupDiameter_mm;

    /// <summary>
    /// The region a section's stirrup cage is placed in.
    /// Convenience wrapper over <see cref="ResolveRegion"/> that drops the placement.
    /// </summary>
    public static StirrupRegion GetStirrupRegion(GeometryState geometry)
        => ResolveRegion(geometry).Region;

    /// <summary>
    /// Resolves the region a section's cage is placed in, and how it sits there, for every
    /// section shape. Rectangular, T and inverted-T sections inset their region; circular,
    /// slab-strip and I-girder sections wrap their bounding envelope; a custom outline follows
    /// its bars; a hollow core takes no cage.
    /// </summary>
    public static (StirrupRegion Region, CagePlacement Placement) ResolveRegion(GeometryState geometry)
    {
        // Regions start at the origin, so bar coordinates must be in the same frame as the section
        // dimensions.
        StirrupRegion Envelope() => new(0, 0, geometry.OverallWidth, geometry.OverallHeight);

        // A T-section web is clamped to the flange width. Example: a 600 mm flange with a 300 mm
        // web gives left 150 and width 300.
        return geometry.Match<(StirrupRegion Region, CagePlacement Placement)>(
            rectangular:     _ => Inset(Envelope()),
            circular:        _ => Wrap(Envelope()),
            tSection:        t => Inset(TSectionWebRegion(
                                    t.FlangeWidth, t.WebWidth, t.FlangeThickness, t.WebDepth)),
            invertedT:       i => Inset(new StirrupRegion(
                                    Left: i.LeftLedge, Bottom: 0,
                                    Width: i.WebWidth, Height: i.OverallHeight)),
            slabStrip:       _ => Wrap(Envelope()),
            iGirder:         _ => Wrap(Envelope()),
            hollowCore:      _ => (default(StirrupRegion), CagePlacement.NotPlaceable),
            customOutline:   _ => (Envelope(), CagePlacement.FollowsTheBars));
    }

    /// <summary>
    /// Whether any bar with a positive diameter has its centre inside the region.
    /// </summary>
    public static bool HasBarsIn(
        IReadOnlyList<(double XWorld, double YWorld, double Diameter)> bars,
        StirrupRegion region)
        => TryGetBarSurfaceBounds(bars, region, out _, out _, out _, out _);

    /// <summary>
    /// The bounds of the bar surfaces of every bar in the region; false when there is none.
    /// </summary>
    private static bool TryGetBarSurfaceBounds(
        IReadOnlyList<(double XWorld, double YWorld, double Diameter)> bars,
        StirrupRegion region,
        out double minSurfX, out double minSurfY, out double maxSurfX, out double maxSurfY)
    {
        // Infinite starting bounds let the first bar found set all four values.
        minSurfX = double.PositiveInfinity;
        minSurfY = double.PositiveInfinity;
        maxSurfX = double.NegativeInfinity;
        maxSurfY = double.NegativeInfinity;
        bool found = false;

        foreach (var bar in bars)
        {
            // The comparisons are inclusive, so a centre exactly on a side counts. A bar with a
            // zero or negative diameter is always skipped.
            if (bar.Diameter <= 0
                || bar.XWorld < region.Left || bar.XWorld > region.Left + region.Width
                || bar.YWorld < region.Bottom || bar.YWorld > region.Bottom + region.Height)
                continue;

            double rBar = bar.Diameter / 2.0;
            if (bar.XWorld - rBar < minSurfX) minSurfX = bar.XWorld - rBar;
            if (bar.YWorld - rBar < minSurfY) minSurfY = bar.YWorld - rBar;
            if (bar.XWorld + rBar > maxSurfX) maxSurfX = bar.XWorld + rBar;
            if (bar.YWorld + rBar > maxSurfY) maxSurfY = bar.YWorld + rBar;
            found = true;
        }

        return found;
    }

    /// <summary>
    /// The web of a T section, centred under the flange, over the full height.
    /// </summary>
    internal static StirrupRegion TSectionWebRegion(
        double flangeWidth, double webWidth, double flangeThickness, double webDepth)
        => new(
            Left: (flangeWidth - Math.Min(webWidth, flangeWidth)) / 2,
            Bottom: 0,
            Width: Math.Min(webWidth, flangeWidth),
            Height: flangeThickness + webDepth);

    /// <summary>
    /// Wrap and Inset only pair the region with its placement. The region is checked later, in
    /// ComputeCenterlineRect.
    /// </summary>
    internal static (StirrupRegion Region, CagePlacement Placement) Wrap(StirrupRegion region)
        => (region, CagePlacement.WrapsTheRegion);

    internal static (StirrupRegion Region, CagePlacement Placement) Inset(StirrupRegion region)
        => (region, CagePlacement.InsetsTheRegion);
}
