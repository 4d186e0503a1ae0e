using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.State;
using NetTopologySuite.Geometries;
using ZalroNo.Section.Core.Validation;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// Static helpers that place bar centres in millimetres for each section shape. Every generator
/// appends to the list it is given, so bars from earlier rows stay in place.
/// </summary>
public static class ReinforcementLayoutGenerator
{
    /// <summary>
    /// A turn sharper than this at a vertex of a ring is taken as a corner of the outline rather
    /// than the chording of a curved run.
    /// </summary>
    private const double CornerTurn_rad = Math.PI / 180.0 * 15.0;

    /// <summary>Spacing and row positions are in millimetres on metre-based geometry.</summary>
    private const double MmPerM = 1000.0;

    /// <summary>
    /// The closest two bar centres may stand: one bar diameter plus a clear gap of the larger of
    /// a bar diameter and 20 mm.
    /// </summary>
    public static double MinCentreSpacing(double diameter) =>
        diameter + Math.Max(diameter, 20.0);

    /// <summary>
    /// The most bars that a run of this centre-to-centre length holds at the minimum centre
    /// spacing, never fewer than <paramref name="floor"/>.
    /// </summary>
    public static int MaxBarsOnRun(double centreSpan, double diameter, int floor) =>
        centreSpan <= 0 ? floor : Math.Max(floor, (int)(centreSpan / MinCentreSpacing(diameter)) + 1);

    /// <summary>
    /// The busiest a layout can be made on this section, for each of the counts a pattern can
    /// draw.
    /// </summary>
    public static BarCountLimits ComputeBarCountLimits(GeometryState geometry, double cover, double diameter)
    {
        // Hollow-core sections and custom outlines report zero for every count, because no
        // count-driven pattern is laid on them.
        return geometry.Match(
            rectangular: _ => BoxLimits(),
            circular: c =>
            {
                // The bars stand on a circle inset by cover and half a bar; its circumference is
                // the run they share.
                var ringRadius = c.Diameter / 2.0 - cover - diameter / 2.0;
                // A closed ring of N bars has N gaps, so there is no +1 as there is on a straight
                // run. For example, a 400 diameter with cover 40 and a 20 bar gives a ring radius
                // of 150. Its circumference of 942.5 divided by 40 gives 23 bars.
                var fits = ringRadius > 0 ? Math.Max(2, (int)(Math.PI * 2 * ringRadius / MinCentreSpacing(diameter))) : 2;
                // A circle has no sides, so SideBars is zero. A stack shares the same ring.
                return new BarCountLimits(fits, fits, fits, SideBars: 0, StackBars: fits);
            },
            tSection: t => Web(t.FlangeWidth, t.WebWidth, flangeOnTop: true),
            invertedT: i => Web(i.FlangeWidth, i.WebWidth, flangeOnTop: false),
            slabStrip: _ => BoxLimits(),
            iGirder: g =>
            {
                var cage = GirderCage(g, cover, diameter / 2.0);
                var bottomBars = Row(cover + diameter / 2.0);
                // The side column runs the full height, inset by cover at both ends and half a bar
                // at each end.
                var sideRun = MaxBarsOnRun(g.OverallHeight - 2.0 * cover - diameter, diameter, floor: 2);
                return new BarCountLimits(
                    TopBars: Row(g.OverallHeight - cover - diameter / 2.0),
                    BottomBars: bottomBars,
                    SlabBottomBars: bottomBars,
                    SideBars: Math.Max(0, sideRun - 2),
                    StackBars: sideRun);

                // The block is exactly the outline's width at its own row, where the narrow bottom flange
                // and the broad top one no longer are the same width.
                int Row(double y)
                {
                    // Where the cage has no run at a level, the limit falls back to two bars.
                    if (cage.RowAt(y) is not var (left, right))
                        return 2;
                    return MaxBarsOnRun(right - left, diameter, floor: 2);
                }
            },
            hollowCore: _ => new BarCountLimits(0, 0, 0, SideBars: 0, StackBars: 0),
            customOutline: _ => new BarCountLimits(0, 0, 0, SideBars: 0, StackBars: 0));

        // A rectangular cage: every row runs across the width, and the side columns up the height.
        BarCountLimits BoxLimits()
        {
            // The centre span between the two outer bars is the width less twice the cover and one
            // full bar. For example, 300 - 60 - 20 = 220, and 220 / 40 = 5.5, which gives 5 gaps
            // and 6 bars.
            var across = MaxBarsOnRun(geometry.OverallWidth - 2.0 * cover - diameter, diameter, floor: 2);
            var along = MaxBarsOnRun(geometry.OverallHeight - 2.0 * cover - diameter, diameter, floor: 2);

            // SideBars is the column less its two end bars, because the top and bottom rows
            // already hold those. It never goes below zero.
            return new BarCountLimits(across, across, across,
                SideBars: Math.Max(0, along - 2), StackBars: along);
        }

        // A T or inverted-T: the flange row across the whole width, and the web's row across the web.
        BarCountLimits Web(double flangeWidth, double webWidth, bool flangeOnTop)
        {
            var flange = MaxBarsOnRun(flangeWidth - 2.0 * cover - diameter, diameter, floor: 2);
            var web = MaxBarsOnRun(webWidth - 2.0 * cover - diameter, diameter, floor: 2);

            // T shapes report a fixed stack of two. Whichever face carries the flange gets the
            // flange's count.
            return flangeOnTop
                ? new BarCountLimits(flange, web, flange, SideBars: 0, StackBars: 2)
                : new BarCountLimits(web, flange, flange, SideBars: 0, StackBars: 2);
        }
    }

    /// <summary>
    /// Whether <paramref name="pattern"/> lays its top row at its own diameter, as opposed to the
    /// single bar diameter it ordinarily uses. Only the simple beam pattern does so, on rectangular
    /// sections, slab strips and girders; every other section lays all rows at the bar diameter.
    /// </summary>
    /// <param name="geometry">Section geometry the pattern will be drawn into.</param>
    /// <param name="pattern">Pattern identifier.</param>
    /// <returns>True when the pattern honours <see cref="ReinforcementLayoutRequest.TopDiameter"/>;
    /// otherwise false.</returns>
    public static bool LaysTheTopRowAtItsOwnDiameter(GeometryState geometry, string pattern) =>
        pattern == "SimpleBeam" && geometry.Match(
            rectangular: _ => true,
            circular: _ => false,
            tSection: _ => false,
            invertedT: _ => false,
            slabStrip: _ => true,
            iGirder: _ => true,
            hollowCore: _ => false,
            customOutline: _ => false);

    /// <summary>
    /// The diameter the top row of <paramref name="geometry"/> under <paramref name="request"/>
    /// is actually printed at: its own for the patterns that pair a bottom and a top row, and the
    /// bar's for the rest.
    /// </summary>
    /// <param name="geometry">Section geometry the pattern will be drawn into.</param>
    /// <param name="request">The patterning request, carrying both diameters.</param>
    /// <returns>The top row's diameter, in millimetres.</returns>
    public static double TopRowDiameter(GeometryState geometry, ReinforcementLayoutRequest request) =>
        LaysTheTopRowAtItsOwnDiameter(geometry, request.Pattern) ? request.TopDiameter : request.Diameter;

    /// <summary>
    /// Generate one bar-display entry per reinforcing bar for <paramref name="geometry"/> under
    /// <paramref name="request"/>. A hollow-core section gets no bars, and a custom outline gets
    /// bars only for the perimeter pattern.
    /// </summary>
    /// <param name="geometry">Section geometry the bars will be laid in.</param>
    /// <param name="request">Cover, bar diameter, pattern and per-pattern bar counts.</param>
    public static List<BarDisplayData> Generate(GeometryState geometry, ReinforcementLayoutRequest request)
    {
        var bars = new List<BarDisplayData>();
        var (cover, diameter) = (request.Cover, request.Diameter);

        geometry.Switch(
            rectangular: _ =>
                GenerateOnCage(bars, halfDia =>
                    BoxCage(geometry.OverallWidth, geometry.OverallHeight, cover, halfDia),
                    request),
            circular: c =>
                GenerateCircular(bars, c, cover, diameter, request.TopBars),
            tSection: t =>
                GenerateTSection(bars, t, cover, diameter, request.TopBars, request.BottomBars,
                        request.SlabBottomBars),
            invertedT: i =>
                GenerateInvertedT(bars, i, cover, diameter, request.TopBars, request.BottomBars,
                        request.SlabBottomBars),
            slabStrip: _ =>
                GenerateOnCage(bars, halfDia =>
                    BoxCage(geometry.OverallWidth, geometry.OverallHeight, cover, halfDia),
                    request),
            iGirder: g =>
                GenerateOnCage(bars, halfDia => GirderCage(g, cover, halfDia), request),
            hollowCore: _ => { },
            customOutline: c =>
            {
                // Only the perimeter ring is drawn along an outline.
                if (request.Pattern == "Perimeter")
                    GenerateAlongOutline(bars, c, cover, diameter, request.Spacing);
            });

        // With a link bend given, and a stirrup that insets the section's region, the bars are
        // seated into the stirrup's bends.
        if (request.Bend is null ||
            StirrupGeometry.ResolveRegion(geometry) is not (var region, CagePlacement.InsetsTheRegion))
            return bars;

        // The seated positions are read back by index, so each one is paired with the bar at the
        // same place in the list.
        var seated = BarSeat.InTheBends(
            [.. bars.Select(b => (b.X, b.Y, b.Diameter))],
            region, request.Bend);

        // Only the positions change; each bar keeps everything else it was laid with.
        return [.. bars.Select((b, i) => b with { X = seated[i].X, Y = seated[i].Y })];
    }

    /// <summary>A rectangular cage: every row runs the full width, inset by cover and half a bar.</summary>
    private static Cage BoxCage(double width, double height, double cover, double halfDia) =>
        new(width, height,
            RowAt: _ => (cover + halfDia, width - cover - halfDia),
            LeftX: cover + halfDia,
            RightX: width - cover - halfDia);

    /// <summary>
    /// The block inside an I-girder's outline inset by cover and half a bar, so that a row at the
    /// level of the web is offered only where the web is.
    /// </summary>
    private static Cage GirderCage(IGirderGeometryState g, double cover, double halfDia)
    {
        var (_, topW, botW, _, _, _, _, _) =
            IGirderGeometryState.GetDimensions(g.GirderType);

        // If no outline can be built, the region is null and RowAt offers no run at any level.
        var outline = SectionGeometryBuilder.BuildRenderOutline(g)?.Polygon;
        var region = outline is null ? null : ConcreteInset.Inward(outline, cover + halfDia);

        // The narrower width is centred on the wider one, so its left edge sits this far in.
        var throat = (topW - botW) / 2.0;

        // The side columns are the bottom width inset by cover and half a bar, shifted along by
        // the throat. Rows, by contrast, take their ends from the outline at their own level.
        return new Cage(g.OverallWidth, g.OverallHeight,
            RowAt: y =>
            {
                if (region is null)
                    return null;

                // The level is nudged a thousandth of a millimetre towards mid-depth, so a row that
                // lands exactly on the inset region's edge still cuts through it.
                var epsilon = (y < g.OverallHeight / 2.0 ? y + 0.001 : y - 0.001) / MmPerM;
                // The ray runs one metre past each side of the section, in the region's metre
                // coordinates, so it crosses the whole width.
                var ray = new LineString(
                [
                    new Coordinate(-1.0, epsilon),
                    new Coordinate(g.OverallWidth / MmPerM + 1.0, epsilon),
                ]);

                var cut = region.Intersection(ray);
                if (cut.IsEmpty)
                    return null;

                // Where the ray cuts the region in more than one piece, the envelope spans from
                // the leftmost piece to the rightmost. The values are then scaled back to
                // millimetres.
                var envelope = cut.EnvelopeInternal;
                return (envelope.MinX * MmPerM, envelope.MaxX * MmPerM);
            },
            LeftX: throat + cover + halfDia,
            RightX: throat + botW - cover - halfDia);
    }

    /// <summary>
    /// Lay the requested pattern on the cage that <paramref name="cageFor"/> builds for a given
    /// half bar diameter.
    /// </summary>
    private static void GenerateOnCage(
        List<BarDisplayData> bars, Func<double, Cage> cageFor, ReinforcementLayoutRequest r)
    {
        var (cover, d) = (r.Cover, r.Diameter);

        // The cage is inset by half the bar's diameter.
        var cage = cageFor(d / 2.0);

        // A pattern name not listed here adds no bars.
        switch (r.Pattern)
        {
            case "4Corner":
                Generate4Corner(bars, cage, cover, d);
                break;
            case "SimpleBeam":
            {
                // The top row gets its own cage, built at half the top diameter. A top bar of a
                // different size is then held in by its own half diameter.
                var topCage = cageFor(r.TopDiameter / 2.0);

                GenerateSimpleBeam(bars, cage, topCage, cover, d, r.TopDiameter, r.TopBars, r.BottomBars);
                break;
            }
            case "Perimeter":
                GeneratePerimeter(bars, cage, cover, d, r.TopBars, r.SideBars);
                break;
            case "MultiLayer":
                GenerateMultiLayer(bars, cage, cover, d, r.TopBars, r.BottomBars, r.TopLayers, r.BottomLayers);
                break;
            case "SlabStrip":
                GenerateSlabStrip(bars, cage, cover, d, r.Spacing);
                break;
            case "VerticalStack":
                GenerateVerticalStack(bars, cage, cover, d, r.StackBars, r.StackPosition);
                break;
        }
    }

    private static void GenerateCircular(
        List<BarDisplayData> bars,
        CircularGeometryState c,
        double cover,
        double diameter,
        int numBars)
    {
        var radius = c.Diameter / 2.0;
        var column = radius - cover - diameter / 2.0;

        // A count of zero or less lays nothing.
        if (numBars <= 0)
            return;

        // Angle=0 is the right edge; step 2pi/N, shifted -pi/2 so the first bar is at the bottom.
        for (var i = 0; i < numBars; i++)
        {
            // Four bars, for example, fall at -pi/2, 0, pi/2 and pi, which are the bottom, right,
            // top and left of the ring.
            var angle = 2 * Math.PI * i / numBars - Math.PI / 2;
            // The circle's centre is at (radius, radius), so coordinates start at the lower-left
            // corner of its bounding square.
            var x = radius + column * Math.Cos(angle);
            var y = radius + column * Math.Sin(angle);

            bars.Add(new BarDisplayData(x, y, diameter));
        }
    }

    /// <summary>
    /// Lay bar centres at least <paramref name="spacing"/> apart, and never closer than the minimum
    /// centre spacing, around each ring of the outline inset by cover and half a bar. An outline
    /// that cannot be built, or leaves nothing once inset, produces nothing.
    /// </summary>
    private static void GenerateAlongOutline(
        List<BarDisplayData> bars,
        CustomOutlineGeometryState geometry,
        double cover,
        double diameter,
        double spacing)
    {
        var outline = SectionGeometryBuilder.BuildRenderOutline(geometry)?.Polygon;
        if (outline is null)
            return;

        var region = ConcreteInset.Inward(outline, cover + diameter / 2.0);
        if (region is null)
            return;

        var minSpacing = MinCentreSpacing(diameter);
        // The pitch is never below the minimum centre spacing, whatever spacing is asked for.
        var pitch = Math.Max(spacing, minSpacing);

        // Only the exterior ring of each polygon piece is laid. Interior rings get no bars.
        for (var n = 0; n < region.NumGeometries; n++)
        {
            if (region.GetGeometryN(n) is not Polygon polygon)
                continue;

            // The ring's closing point repeats its first, so it is left off.
            var ring = polygon.ExteriorRing.Coordinates
                .Take(polygon.ExteriorRing.NumPoints - 1)
                .Select(c => (c.X * MmPerM, c.Y * MmPerM))
                .ToList();

            foreach (var (x, y) in AlongRing(ring, pitch))
            {
                // A bar where a neighbouring run already put one is skipped.
                if (bars.Any(b => Math.Sqrt((b.X - x) * (b.X - x) + (b.Y - y) * (b.Y - y)) < minSpacing - 0.1))
                    continue;

                bars.Add(new BarDisplayData(x, y, diameter));
            }
        }
    }

    /// <summary>
    /// Points along a closed <paramref name="ring"/> no more than <paramref name="pitch"/> apart.
    /// Each run between two corners of the ring starts with a point on its corner and is divided
    /// evenly by arc length.
    /// </summary>
    private static IEnumerable<(double X, double Y)> AlongRing(
        IReadOnlyList<(double X, double Y)> ring,
        double pitch)
    {
        var n = ring.Count;
        // A ring of fewer than three points yields nothing.
        if (n < 3)
            yield break;

        var corners = Enumerable.Range(0, n)
            .Where(i =>
            {
                var (px, py) = ring[(i + n - 1) % n];
                var (cx, cy) = ring[i];
                var (nx, ny) = ring[(i + 1) % n];
                var (ax, ay) = (cx - px, cy - py);
                var (bx, by) = (nx - cx, ny - cy);

                // atan2 of the cross and dot products is the signed turn in (-pi, pi]. Its
                // absolute value counts left and right turns alike against the 15 degree
                // threshold.
                var turn = Math.Atan2(ax * by - ay * bx, ax * bx + ay * by);

                return Math.Abs(turn) > CornerTurn_rad;
            })
            .ToList();

        // A ring with no sharp turn, such as a circle, gets vertex 0 as its only corner. Then to
        // equals from, steps becomes n, and the whole ring is laid as one run.
        if (corners.Count == 0)
            corners.Add(0);

        for (var c = 0; c < corners.Count; c++)
        {
            var from = corners[c];
            var to = corners[(c + 1) % corners.Count];

            // The run goes from this corner to the next, wrapping past the ring's start.
            var steps = to > from ? to - from : to - from + n;

            // Arc-length prefix sums along this stretch of the ring, so bars can be laid on by
            // actual distance rather than per-edge (which both clusters corners and widens spacing).
            var cumulative = new double[steps + 1];
            for (var s = 0; s < steps; s++)
            {
                var (ax, ay) = ring[(from + s) % n];
                var (bx, by) = ring[(from + s + 1) % n];
                cumulative[s + 1] = cumulative[s] + Math.Sqrt((bx - ax) * (bx - ax) + (by - ay) * (by - ay));
            }

            var length = cumulative[steps];
            // The 1e-9 stops an exact multiple from gaining an extra interval. A length of 300 at
            // pitch 100 gives 3 intervals, not 4. A length of 250 also gives 3, with points at 0,
            // 83.3 and 166.7.
            var intervals = Math.Max(1, (int)Math.Ceiling(length / pitch - 1e-9));

            for (var j = 0; j < intervals; j++)
            {
                // j stops one short of intervals, so the run's far corner is never yielded here.
                // That corner is the next run's first point, which keeps corners from being laid
                // twice.
                var target = length * j / intervals;

                var k = 0;
                // The scan finds the edge holding the target and stops at the run's last edge.
                while (k < steps - 1 && cumulative[k + 1] < target)
                    k++;

                var (ax, ay) = ring[(from + k) % n];
                var (bx, by) = ring[(from + k + 1) % n];
                var segmentLen = cumulative[k + 1] - cumulative[k];
                // On a zero-length edge the point is taken at the edge's start.
                var t = segmentLen > 0 ? (target - cumulative[k]) / segmentLen : 0.0;

                yield return (ax + t * (bx - ax), ay + t * (by - ay));
            }
        }
    }

    // The web stands centred under the flange: the bottom row runs across the web, and the
    // flange's bottom and top rows across the whole flange width.
    private static void GenerateTSection(
        List<BarDisplayData> bars,
        TSectionGeometryState t,
        double cover,
        double diameter,
        int topBars,
        int bottomBars,
        int slabBottomBars)
    {
        var r = diameter / 2.0;
        var offsetX = (t.FlangeWidth - t.WebWidth) / 2.0;

        // Row levels: the web's bottom, the flange's underside, and the flange's top, each held
        // in by cover and half a bar.
        var bottomY = cover + r;
        // For example, with WebDepth 400, FlangeThickness 150, cover 30 and a 20 bar, the rows
        // stand at 40, 440 and 510.
        var webEndY = t.WebDepth + cover + r;
        var slabBottomY = t.WebDepth + t.FlangeThickness - cover - r;

        // The web's row ends and the flange's row ends, each held in by cover and half a bar.
        var bottomX1 = offsetX + cover + r;
        var bottomX2 = offsetX + t.WebWidth - cover - r;
        var slabX1 = cover + r;
        var slabX2 = t.FlangeWidth - cover - r;

        // A single bar on the web row uses the flange's middle, which is also the web's middle
        // because the web is centred.
        DistributeBars(bars, bottomBars, bottomX1, bottomX2, bottomY, t.FlangeWidth / 2.0, diameter);
        DistributeBars(bars, slabBottomBars, slabX1, slabX2, webEndY, t.FlangeWidth / 2.0, diameter);
        DistributeBars(bars, topBars, slabX1, slabX2, slabBottomY, t.FlangeWidth / 2.0, diameter);
    }

    private static void GenerateInvertedT(
        List<BarDisplayData> bars,
        InvertedTGeometryState t,
        double cover,
        double diameter,
        int topBars,
        int bottomBars,
        int slabBottomBars)
    {
        var r = diameter / 2.0;
        // The web stands LeftLedge in from the flange's left edge, so it need not be centred.
        var leftLedge = t.LeftLedge;

        // Row levels: the flange's bottom and top, and the top of the web standing on it.
        var bottomY = cover + r;
        var slabBottomY = t.FlangeThickness - cover - r;
        var topY = t.FlangeThickness + t.WebDepth - cover - r;

        // The flange's row ends, and the web's row ends past the left ledge, each held in by cover
        // and half a bar.
        var bottomX1 = cover + r;
        var bottomX2 = t.FlangeWidth - cover - r;
        var topX1 = leftLedge + cover + r;
        var topX2 = leftLedge + t.WebWidth - cover - r;

        DistributeBars(bars, bottomBars, bottomX1, bottomX2, bottomY, t.FlangeWidth / 2.0, diameter);
        DistributeBars(bars, slabBottomBars, bottomX1, bottomX2, slabBottomY, t.FlangeWidth / 2.0, diameter);
        // A single top bar stands at the web's middle, which can differ from the flange's middle.
        DistributeBars(bars, topBars, topX1, topX2, topY, leftLedge + t.WebWidth / 2.0, diameter);
    }

    /// <summary>
    /// Lay <paramref name="count"/> bars evenly from <paramref name="x1"/> to <paramref name="x2"/>
    /// at height <paramref name="y"/>, or a single bar at <paramref name="centerX"/>.
    /// </summary>
    private static void DistributeBars(
        List<BarDisplayData> bars, int count, double x1, double x2, double y, double centerX, double diameter)
    {
        if (count <= 0) return;
        // For example, 4 bars from 40 to 260 are 73.33 apart.
        var spacing = count > 1 ? (x2 - x1) / (count - 1) : 0.0;
        for (var i = 0; i < count; i++)
        {
            // A lone bar goes to centerX, which is not necessarily the midpoint of x1 and x2.
            var x = count == 1 ? centerX : x1 + i * spacing;
            bars.Add(new BarDisplayData(x, y, diameter));
        }
    }

    /// <summary>
    /// Lay <paramref name="count"/> bars along <paramref name="y"/> between the corner bars,
    /// or over the centre when a single bar is asked for. Does nothing at a level the cage has no
    /// room to hold a bar at.
    /// </summary>
    private static void DistributeOnRow(
        List<BarDisplayData> bars, int count, Cage cage, double y, double diameter)
    {
        if (cage.RowAt(y) is not var (x1, x2))
            return;

        // A lone bar stands at the middle of the cage's overall width.
        DistributeBars(bars, count, x1, x2, y, cage.Width / 2.0, diameter);
    }

    private static void Generate4Corner(
        List<BarDisplayData> bars, Cage cage, double cover, double diameter)
    {
        var half = diameter / 2.0;

        // At most four bars are laid, and a level with no run is skipped.
        foreach (var y in new[] { cover + half, cage.Height - cover - half })
        {
            if (cage.RowAt(y) is not var (left, right))
                continue;

            bars.Add(new BarDisplayData(left, y, diameter));
            bars.Add(new BarDisplayData(right, y, diameter));
        }
    }

    private static void GenerateSimpleBeam(
        List<BarDisplayData> bars,
        Cage bottomCage,
        Cage topCage,
        double cover,
        double bottomDiameter,
        double topDiameter,
        int topBars,
        int bottomBars)
    {
        DistributeOnRow(bars, bottomBars, bottomCage, cover + bottomDiameter / 2.0, bottomDiameter);
        DistributeOnRow(
            bars, topBars, topCage, topCage.Height - cover - topDiameter / 2.0, topDiameter);
    }

    private static void GeneratePerimeter(
        List<BarDisplayData> bars,
        Cage cage,
        double cover,
        double diameter,
        int horizontalBars,
        int sideBars)
    {
        var half = diameter / 2.0;

        // The two horizontal rows, held in by cover and half a bar. A bar that runs alone keeps
        // the cage's middle.
        var topY = cover + half;
        // topY is the level nearer y = 0 and botY the level nearer the cage's height. Each level
        // uses its own run.
        var botY = cage.Height - cover - half;

        // Each row lays between its own ends, as the cage offers them at that level.
        var topRun = cage.RowAt(topY);
        var botRun = cage.RowAt(botY);

        // If the cage has no run at one level, only that row is skipped, and the other is still
        // laid.
        for (var i = 0; i < horizontalBars; i++)
        {
            if (topRun is var (topL, topR))
                bars.Add(new BarDisplayData(GetX(i, topL, topR), topY, diameter));

            if (botRun is var (botL, botR))
                bars.Add(new BarDisplayData(GetX(i, botL, botR), botY, diameter));
        }

        if (sideBars > 0)
        {
            // The side bars split the height between the two rows into equal gaps.
            var gap = (botY - topY) / (sideBars + 1);
            for (var i = 1; i <= sideBars; i++)
            {
                var y = topY + i * gap;
                // Side bars use the cage's fixed columns rather than the row ends at their own
                // level.
                bars.Add(new BarDisplayData(cage.LeftX, y, diameter));
                bars.Add(new BarDisplayData(cage.RightX, y, diameter));
            }
        }

        double GetX(int i, double left, double right) =>
            horizontalBars == 1 ? cage.Width / 2.0 : left + i * ((right - left) / (horizontalBars - 1));
    }

    private static void GenerateMultiLayer(
        List<BarDisplayData> bars,
        Cage cage,
        double cover,
        double diameter,
        int topBars,
        int bottomBars,
        int topLayers,
        int bottomLayers)
    {
        var half = diameter / 2.0;
        // This is the centre-to-centre step between layers: one bar plus a 10 mm clear gap. A 20
        // bar steps 30.
        var layerSpacing = diameter + 10; // 10 mm gap between layers

        // The first layer on each face stands on the cover by half a bar; each further layer
        // steps one layer spacing inward.
        if (bottomBars > 0)
            for (var layer = 0; layer < bottomLayers; layer++)
                DistributeOnRow(bars, bottomBars, cage, cover + half + layer * layerSpacing, diameter);

        // Top layers step down from the cage's height by the same spacing.
        for (var layer = 0; layer < topLayers; layer++)
            DistributeOnRow(
                bars, topBars, cage, cage.Height - cover - half - layer * layerSpacing, diameter);
    }

    private static void GenerateVerticalStack(
        List<BarDisplayData> bars,
        Cage cage,
        double cover,
        double diameter,
        int count,
        string position)
    {
        if (count <= 0)
            return;

        var half = diameter / 2.0;
        var ch = cage.Height;
        var leftX = cage.LeftX;
        var rightX = cage.RightX;
        var topY = cover + half;
        var botY = ch - cover - half;

        // Any position other than "Left" or "Right" lays both columns.
        var xs = position switch
        {
            "Left" => new[] { leftX },
            "Right" => new[] { rightX },
            _ => new[] { leftX, rightX },
        };

        foreach (var x in xs)
        {
            if (count == 1)
            {
                // A lone bar at ch / 2 is also midway between topY and botY.
                bars.Add(new BarDisplayData(x, ch / 2.0, diameter));
            }
            else
            {
                // For example, 5 bars between 40 and 560 stand 130 apart.
                var spacing = (botY - topY) / (count - 1);
                for (var i = 0; i < count; i++)
                {
                    var y = topY + i * spacing;
                    bars.Add(new BarDisplayData(x, y, diameter));
                }
            }
        }
    }

    private static void GenerateSlabStrip(
        List<BarDisplayData> bars,
        Cage cage,
        double cover,
        double diameter,
        double spacing)
    {
        var half = diameter / 2.0;
        var y = cover + half;
        // The strip has a single row at cover plus half a bar. It has no bars if the cage offers
        // no run at that level.
        if (cage.RowAt(y) is not var (topL, topR))
            return;

        var width = cage.Width;
        var span = topR - topL;

        // Whole bars, no further apart than the spacing, spread evenly over the run.
        var count = (int)Math.Ceiling(span / spacing - 1e-9) + 1;
        var step = count > 1 ? span / (count - 1) : 0.0;

        for (var i = 0; i < count; i++)
        {
            // A span of no length gives one bar, which is placed at the middle of the cage's
            // width.
            var x = count == 1 ? width / 2.0 : topL + i * step;
            bars.Add(new BarDisplayData(x, y, diameter));
        }
    }

    /// <summary>
    /// The most bars each of a pattern's counts can be set to on a section: the top, bottom and
    /// slab-bottom rows, the side bars between them, and a vertical stack.
    /// </summary>
    public readonly record struct BarCountLimits(
        int TopBars,
        int BottomBars,
        int SlabBottomBars,
        int SideBars,
        int StackBars);

    /// <summary>
    /// The region a pattern is laid in: its overall size, the run a row offers at a given level
    /// (none where the cage has no room), and the side columns' positions.
    /// </summary>
    private sealed record Cage(
        double Width,
        double Height,
        Func<double, (double, double)?> RowAt,
        double LeftX,
        double RightX);
}
