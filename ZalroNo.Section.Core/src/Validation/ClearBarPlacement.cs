using ZalroNo.DesignCodes;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.CoverFix;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using NetTopologySuite.Geometries;

namespace ZalroNo.Section.Core.Validation;

/// <summary>
///     A legal place for a bar of a given diameter, near a preferred spot.
///     <para>
///         The one place that says where a new bar may go, so the tool that draws one at the
///         pointer and the one that only knows the bar's size cannot disagree. The kind of the
///         bars already in the section counts: against the kinds a spacing is drawn up for, the
///         bar keeps the EC2 8.2 clear spacing, against anything else a 2 mm floor.
///     </para>
/// </summary>
public static class ClearBarPlacement
{
    /// <summary>The step of the fine scan, in millimetres.</summary>
    private const double FinePitch_mm = 1;

    /// <summary>The common bar sizes, smallest first.</summary>
    public static readonly double[] CommonBarDiameters_mm = [8, 10, 12, 16, 20, 25, 32];

    /// <summary>
    ///     Whether a bar of this diameter may stand at (<paramref name="x" />, <paramref name="y" />):
    ///     clear of every bar already there by the spacing it owes, and accepted by the placement
    ///     validator with the links holding it off the bars.
    /// </summary>
    private static bool IsClear(ApplicationState state, IReadOnlyList<OccupancyDisk> obstacles, double x, double y,
        double diameter, double clearance, Spacing spacing)
    {
        if (!obstacles.All(other =>
            {
                // Centre distance less both radii is the clear gap between faces. Centres 30 mm
                // apart with diameters 16 and 12 leave 30 − 14 = 16 mm.
                var apart = Math.Sqrt(Math.Pow(other.X_mm - x, 2) + Math.Pow(other.Y_mm - y, 2))
                            - (other.Diameter_mm + diameter) / 2;

                return apart >= spacing(other, diameter);
            }))
        {
            return false;
        }

        var candidate = new OccupancyDisk(Guid.NewGuid(), x, y, diameter, ElementKind.Rebar);

        // The environment is built from reinforcement that already holds the candidate bar, so the
        // validator judges the section as it would stand after placement.
        var environment = ReinforcementOccupancy.EnvironmentFor(state, clearance,
            state.Reinforcement with
            {
                Bars = state.Reinforcement.Bars.Add(ReinforcementBarState.Create(x, y, diameter)),
            });

        environment = environment with { LinkHoldsOffBars = true };

        // The spot is legal only when the validator reports no problem at all.
        return ReinforcementPlacementValidator.ValidateCandidate(candidate, obstacles, environment).Count == 0;
    }

    /// <summary>The clear spacing a bar of this diameter owes another element.</summary>
    private delegate double Spacing(OccupancyDisk other, double diameter);

    /// <summary>
    ///     A legal place for a bar of this diameter: the pointer's spot when it can go there,
    ///     otherwise one that does.
    ///     <para>
    ///         Where the outline has holes, the placement cover is kept first, then the check
    ///         minimum, then less than that, a millimetre at a time; elsewhere the preferred spot
    ///         or the coarse grid is tried under each spacing. When nothing keeps the cover, the
    ///         bar goes where it can, under it.
    ///     </para>
    /// </summary>
    public static BarPlace? FindNear(ApplicationState state, double diameter, (double X, double Y) preferred,
        PlacementPhase aim, CoverDemand cover)
    {
        var obstacles = ReinforcementOccupancy.FromState(state);
        var placementCover = cover.PlacementMm;
        var spacings = SpacingsToTry(state);

        if (SectionGeometryBuilder.BuildRenderOutline(state)?.Polygon is { } outline)
        {
            var hole = Holes(outline);

            if (!hole.IsEmpty)
            {
                // Order matters. The cover is first kept under each spacing, strictest first. Only
                // then is it given up, and that step uses just the last, most lenient spacing. The
                // legal spot comes last.
                return KeepingTheCheckCover(state, obstacles, outline, hole, diameter, preferred, aim, cover,
                           spacings)
                       ?? UnderTheCheckCover(state, obstacles, outline, diameter, preferred, aim, cover,
                           spacings[^1])
                       ?? LegalSpot(state, obstacles, diameter, preferred, placementCover);
            }
        }

        // Without an outline or without holes, the placement cover serves both as the grid inset
        // and as the validator's clearance, and each spacing is tried in turn.
        foreach (var spacing in spacings)
        {
            if (PreferredOrCoarse(state, obstacles, diameter, preferred, placementCover, placementCover,
                    spacing) is { } spot)
            {
                return new BarPlace.WithItsCover(spot.X, spot.Y);
            }
        }

        return LegalSpot(state, obstacles, diameter, preferred, placementCover);
    }

    /// <summary>
    ///     The largest common bar size below <paramref name="diameter" /> that still gets a place
    ///     keeping the check cover, or <see langword="null" /> when the outline has no holes or
    ///     no size fits.
    ///     <para>
    ///         <paramref name="coverFor" /> is asked for each size rather than fixed: the cover
    ///         demand depends on the bar being placed.
    ///     </para>
    /// </summary>
    public static double? LargestThatGetsTheCover(
        ApplicationState state,
        double diameter,
        (double X, double Y) preferred,
        PlacementPhase aim,
        Func<double, CoverDemand> coverFor)
    {
        if (SectionGeometryBuilder.BuildRenderOutline(state)?.Polygon is not { } outline)
        {
            return null;
        }

        var hole = Holes(outline);

        if (hole.IsEmpty)
        {
            return null;
        }

        var obstacles = ReinforcementOccupancy.FromState(state);
        var spacings = SpacingsToTry(state);

        // Only sizes strictly below the given diameter are tried, largest first, and the first
        // that keeps the cover wins. A diameter of 20 tries 16, 12, 10, 8. A diameter of 8 or less
        // tries none and gives null.
        foreach (var larger in CommonBarDiameters_mm.Where(d => d < diameter).OrderByDescending(d => d))
        {
            if (KeepingTheCheckCover(state, obstacles, outline, hole, larger, preferred, aim,
                    coverFor(larger), spacings) is not null)
            {
                return larger;
            }
        }

        return null;
    }

    /// <summary>
    ///     The spacings a new bar is tried under, the strictest first: the 8.2 spacing against
    ///     rebar and strand, then against the default kind only.
    /// </summary>
    private static Spacing[] SpacingsToTry(ApplicationState state) =>
    [
        BarSpacingFrom(state, ElementKind.Rebar, ElementKind.Strand),

        BarSpacingFrom(state, ElementKind.Rebar),
    ];

    /// <summary>
    ///     The EC2 8.2 clear spacing against any element of one of these kinds, the 2 mm floor
    ///     against everything else. The national annex's k_1 is decided once, here.
    /// </summary>
    private static Spacing BarSpacingFrom(ApplicationState state, params ElementKind[] kinds)
    {
        // k_1 is read once here and captured by the returned spacing, not read again for each
        // obstacle.
        var k1 = state.DesignCode.CreateDesignCode().NationalAnnex.BarClearSpacingK1;

        // The spacing is worked from the larger of the two diameters. Elements of other kinds get
        // only the 2 mm floor.
        return (other, diameter) => kinds.Contains(other.Kind)
            ? EC2DetailingChecker.MinimumClearSpacing(Math.Max(other.Diameter_mm, diameter),
                state.Concrete.MaxAggregateSize_mm, k1, BarLayerRelation.Within)
            : 2;
    }

    /// <summary>Only the 2 mm floor, against every element.</summary>
    private static Spacing FloorOnly => (_, _) => 2;

    /// <summary>
    ///     The cover-keeping half of <see cref="FindNear" />: the first place found under any of
    ///     <paramref name="spacings" />, tried in order.
    /// </summary>
    private static BarPlace? KeepingTheCheckCover(
        ApplicationState state,
        IReadOnlyList<OccupancyDisk> obstacles,
        Geometry outline,
        Geometry holes,
        double diameter,
        (double X, double Y) preferred,
        PlacementPhase phase,
        CoverDemand cover,
        IEnumerable<Spacing> spacings) =>
        spacings
            .Select(spacing => KeepingTheCheckCover(
                state, obstacles, outline, holes, diameter, preferred, phase, cover, spacing))
            .FirstOrDefault(place => place is not null);

    private static BarPlace? KeepingTheCheckCover(
        ApplicationState state,
        IReadOnlyList<OccupancyDisk> obstacles,
        Geometry outline,
        Geometry holes,
        double diameter,
        (double X, double Y) preferred,
        PlacementPhase phase,
        CoverDemand cover,
        Spacing spacing)
    {
        var placementMm = cover.PlacementMm;
        var minimumMm = cover.MinimumMm;

        var side = HalfOf(outline, preferred, phase);

        // The pointer's own spot when it lies in the half and is clear.
        if (side.Region.Covers(outline.Factory.CreatePoint(
                new Coordinate(preferred.X / MmPerM, preferred.Y / MmPerM))) &&
            IsClear(state, obstacles, preferred.X, preferred.Y, diameter, placementMm, spacing))
        {
            return new BarPlace.WithItsCover(preferred.X, preferred.Y);
        }

        // The placement cover kept, with the core setback walked down from it to the check
        // minimum: a spot found under a smaller setback sits closer to a hole.
        foreach (var core in CoreClearanceSteps(placementMm, minimumMm))
        {
            if (FineScan(state, obstacles, outline, side, diameter, placementMm, core, spacing) is { } spot)
            {
                // A core setback under the placement cover means the bar may sit nearer a hole
                // than the cover, so the distance actually kept from the hole is recorded with the
                // place.
                return core < placementMm
                    ? new BarPlace.CloserToAHole(spot.X, spot.Y, ClearOf(outline, holes, spot, diameter))
                    : new BarPlace.WithItsCover(spot.X, spot.Y);
            }
        }

        // Only the check minimum, for both the cover and the core setback.
        if (FineScan(state, obstacles, outline, side, diameter, minimumMm, minimumMm, spacing) is { } minimumSpot)
        {
            return new BarPlace.AtTheCheckMinimum(minimumSpot.X, minimumSpot.Y);
        }

        return null;
    }

    /// <summary>
    ///     Where no spot in the half holds the check minimum, the bar goes under it, as close to it
    ///     as it can: the cover is given up a millimetre at a time, down to 2 mm, and the cover it
    ///     got is recorded with the place.
    /// </summary>
    private static BarPlace? UnderTheCheckCover(
        ApplicationState state,
        IReadOnlyList<OccupancyDisk> obstacles,
        Geometry outline,
        double diameter,
        (double X, double Y) preferred,
        PlacementPhase phase,
        CoverDemand cover,
        Spacing spacing)
    {
        var side = HalfOf(outline, preferred, phase);

        // Starts strictly below the check minimum and uses the same value for cover and core
        // setback. A minimum of 25 tries 24, 23 … 2, and 24.5 starts at 24. A minimum of 2 or less
        // tries nothing and gives null.
        for (var clear_mm = Math.Ceiling(cover.MinimumMm) - 1; clear_mm >= 2; clear_mm--)
        {
            if (FineScan(state, obstacles, outline, side, diameter, clear_mm, clear_mm, spacing) is { } spot)
            {
                return new BarPlace.UnderTheCheckMinimum(spot.X, spot.Y, clear_mm);
            }
        }

        return null;
    }

    /// <summary>
    ///     The last resort: the pointer's spot, else the nearest clear spot on the coarse grid,
    ///     with no clearance asked of the placement validator and only the 2 mm floor between bars.
    /// </summary>
    private static BarPlace.UnderTheCover? LegalSpot(
        ApplicationState state,
        IReadOnlyList<OccupancyDisk> obstacles,
        double diameter,
        (double X, double Y) preferred,
        double placementCover)
    {
        // The placement cover still insets the grid, but the validator is asked for no clearance.
        return PreferredOrCoarse(state, obstacles, diameter, preferred, placementCover, 0, FloorOnly) is
            { } spot
                ? new BarPlace.UnderTheCover(spot.X, spot.Y)
                : null;
    }

    /// <summary>The distance, in millimetres, from the bar's face at <paramref name="spot" /> to the nearest hole.</summary>
    private static double ClearOf(Geometry outline, Geometry holes, (double X, double Y) spot, double diameter) =>
        holes.Distance(outline.Factory.CreatePoint(new Coordinate(spot.X / MmPerM, spot.Y / MmPerM))) * MmPerM
        - (diameter / 2);

    /// <summary>The core setbacks tried between the placement cover and the owed one, in millimetres.</summary>
    private static readonly double[] CoreClearanceLadder_mm = [25, 20, 15, 10];

    /// <summary>
    ///     The core setbacks the placement walks through, richest to leanest:
    ///     starts at <paramref name="coverMm" />, takes each ladder size below it, ends at
    ///     <paramref name="owedMm" />, never going under <paramref name="owedMm" />.
    /// </summary>
    public static IEnumerable<double> CoreClearanceSteps(double coverMm, double owedMm)
    {
        // Example: cover 30, owed 15 gives 30, 25, 20, 15. Cover 22, owed 12 gives 22, 20, 15, 12,
        // with 10 dropped for being under the owed value. When owed exceeds the cover, as with
        // cover 20 and owed 25, only 25 is left.
        return
        [
            .. new[] { coverMm }
               .Concat(CoreClearanceLadder_mm.Where(step => step < coverMm))
               .Append(owedMm)
               .Where(step => step >= owedMm)
               .Distinct()
               .OrderByDescending(step => step),
        ];
    }

    /// <summary>The outline's holes, as one set of lines.</summary>
    private static Geometry Holes(Geometry outline) =>
        outline.Factory.CreateMultiLineString(
            Enumerable.Range(0, outline.NumGeometries)
                .Select(outline.GetGeometryN)
                .OfType<Polygon>()
                .SelectMany(polygon => polygon.Holes)
                .Select(hole => (LineString)hole.Copy())
                .ToArray());

    /// <summary>
    ///     Millimetres per metre: bar centres are stored in millimetres, the outline in metres.
    /// </summary>
    private const double MmPerM = 1000;

    /// <summary>
    /// The polygons are rebuilt from their shells alone, so the cover inset below is measured from
    /// the outer faces only, while the core inset is also measured from every hole.
    /// </summary>
    private static Geometry Shells(Geometry outline) =>
        outline.Factory.BuildGeometry(
            Enumerable.Range(0, outline.NumGeometries).Select(outline.GetGeometryN)
                      .OfType<Polygon>().Select(polygon => outline.Factory.CreatePolygon(polygon.Shell))
                      .ToArray());

    /// <summary>
    ///     The first clear spot in the half: the concrete set back from every face by the core
    ///     clearance and from the outer edge by the cover, less the room every bar already placed
    ///     keeps, swept line by line on the fine pitch from the half's outer edge inward.
    /// </summary>
    private static (double X, double Y)? FineScan(
        ApplicationState state,
        IReadOnlyList<OccupancyDisk> obstacles,
        Geometry outline,
        Half side,
        double diameter,
        double coverMm,
        double coreClearance,
        Spacing spacing)
    {
        var radius = diameter / 2;

        // The radius is added so both regions hold bar centres rather than bar faces. A null inset
        // means no room is left at this setback.
        var core = ConcreteInset.Inward(outline, coreClearance + radius);
        var edge = ConcreteInset.Inward(Shells(outline), coverMm + radius);

        if (core is null || edge is null)
        {
            return null;
        }

        var spot = core.Intersection(edge).Intersection(side.Region);

        foreach (var obstacle in obstacles)
        {
            // Each bar already there, grown by both radii and the spacing the two owe each other.
            var clearance = (obstacle.Diameter_mm / 2 + radius + spacing(obstacle, diameter)) / MmPerM;

            // Buffer distances are in metres, like the outline, hence the clearance divided by
            // MmPerM above.
            spot = spot.Difference(outline.Factory
                .CreatePoint(new Coordinate(obstacle.X_mm / MmPerM, obstacle.Y_mm / MmPerM))
                .Buffer(clearance));
        }

        if (spot.IsEmpty)
        {
            return null;
        }

        var level = spot.EnvelopeInternal;
        // The first line is snapped up to a whole pitch so every scan line sits on the millimetre
        // grid. A MinY of 0.0423 m starts at 43 mm.
        var lowest = Math.Ceiling(level.MinY * MmPerM / FinePitch_mm) * FinePitch_mm;
        // With MaxY at 0.0457 m this gives floor(2.7) + 1 = 3 lines: 43, 44 and 45 mm. A region
        // lying between two grid lines gives a count of 0 and no lines.
        var lines = Enumerable.Range(0, (int)Math.Floor((level.MaxY * MmPerM - lowest) / FinePitch_mm) + 1)
            .Select(i => lowest + (i * FinePitch_mm));

        // The upper half is swept from the top down, so in either half the scan starts at the
        // outer edge.
        foreach (var line in side.Upper ? lines.Reverse() : lines)
        {
            // The line runs a metre past the envelope on each side so it crosses the whole region.
            var crossing = outline.Factory.CreateLineString([
                new Coordinate(level.MinX - 1, line / MmPerM),
                new Coordinate(level.MaxX + 1, line / MmPerM),
            ]).Intersection(spot);

            // The free spans along this line, from the side the scan starts at.
            var held = Enumerable.Range(0, crossing.NumGeometries)
                .Select(crossing.GetGeometryN)
                .Where(span => !span.IsEmpty)
                .Select(span => (
                    Left: span.EnvelopeInternal.MinX * MmPerM,
                    Right: span.EnvelopeInternal.MaxX * MmPerM))
                .OrderBy(span => side.Right ? -span.Right : span.Left);

            foreach (var span in held)
            {
                // The span's end on the scan's side, snapped to the pitch; the span's middle when
                // the snapped end falls outside it.
                var spanEnd = side.Right
                    ? Math.Floor(span.Right / FinePitch_mm) * FinePitch_mm
                    : Math.Ceiling(span.Left / FinePitch_mm) * FinePitch_mm;
                var middle = (span.Left + span.Right) / 2;
                // A span shorter than the pitch can miss its snapped end. Span 42.2–42.8 snaps to
                // 43, outside it, so 42.5 is tried instead.
                var candidates = spanEnd >= span.Left && spanEnd <= span.Right
                    ? new[] { spanEnd }
                    : new[] { Math.Round(middle, 1), middle };

                foreach (var candidate in candidates)
                {
                    // The validator is given the core setback as its clearance, not the cover.
                    if (IsClear(state, obstacles, candidate, line, diameter, coreClearance, spacing))
                    {
                        return (candidate, line);
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    ///     The half of the outline's envelope a bar is looked for in, and the side its scan starts
    ///     from: fixed by the phase at the corners, read off the preferred spot while filling rows.
    /// </summary>
    private static Half HalfOf(Geometry outline, (double X, double Y) preferred, PlacementPhase phase)
    {
        var extremes = outline.EnvelopeInternal;
        var middle = (extremes.MinY + extremes.MaxY) / 2;

        // A phase not listed in this switch throws at run time.
        var upper = phase switch
        {
            PlacementPhase.Empty or PlacementPhase.BottomRight => false,
            PlacementPhase.TopLeft or PlacementPhase.TopRight => true,
            PlacementPhase.FillBottomRow or PlacementPhase.FillRow or PlacementPhase.NewRow
                => preferred.Y / MmPerM > middle,
        };
        var right = phase switch
        {
            PlacementPhase.Empty or PlacementPhase.TopLeft => false,
            PlacementPhase.BottomRight or PlacementPhase.TopRight => true,
            PlacementPhase.FillBottomRow or PlacementPhase.FillRow or PlacementPhase.NewRow
                => preferred.X / MmPerM > (extremes.MinX + extremes.MaxX) / 2,
        };
        // The half is taken from the envelope, not the outline. The middle line belongs to both
        // halves.
        var region = outline.Factory.ToGeometry(new Envelope(
            extremes.MinX, extremes.MaxX,
            upper ? middle : extremes.MinY,
            upper ? extremes.MaxY : middle));

        return new Half(region, upper, right);
    }

    /// <summary>
    ///     One half of the outline's envelope, and which side its scan starts from.
    /// </summary>
    private sealed record Half(Geometry Region, bool Upper, bool Right);

    /// <summary>
    ///     The preferred spot when it is clear, otherwise the nearest clear spot on the coarse grid.
    /// </summary>
    private static (double X, double Y)? PreferredOrCoarse(
        ApplicationState state,
        IReadOnlyList<OccupancyDisk> obstacles,
        double diameter,
        (double X, double Y) preferred,
        double coverMm,
        double clearance,
        Spacing spacing) =>
        IsClear(state, obstacles, preferred.X, preferred.Y, diameter, clearance, spacing)
            ? preferred
            : CoarseScan(state, obstacles, diameter, preferred, coverMm, clearance, spacing);

    /// <summary>
    ///     Sweeps the section inside the cover line on the coarse grid, returning the free spot nearest
    ///     <paramref name="preferred" />: the safety net when the finer search finds nothing.
    ///     Returns <see langword="null" /> when no such spot exists.
    /// </summary>
    private static (double X, double Y)? CoarseScan(
        ApplicationState state,
        IReadOnlyList<OccupancyDisk> obstacles,
        double diameter,
        (double X, double Y) preferred,
        double coverMm,
        double clearance,
        Spacing spacing)
    {
        var radius = diameter / 2;
        // The grid is bounded by the box from the origin to the overall width and height, inset by
        // cover and radius. Too small a box gives null.
        double minX = coverMm + radius, maxX = state.Geometry.OverallWidth - coverMm - radius;
        double minY = coverMm + radius, maxY = state.Geometry.OverallHeight - coverMm - radius;

        if (minX > maxX || minY > maxY)
        {
            return null;
        }

        // The step is at least 10 mm. A 16 mm bar, 300 mm wide with 30 mm cover, runs 38 to 262:
        // 224 / 16 = 14, so 15 columns.
        var step = Math.Max(diameter, 10);
        // The 1e-6 keeps the last grid point when the span is an exact multiple of the step but
        // rounds just short.
        var rows = (int)Math.Floor(((maxY - minY) + 1e-6) / step) + 1;
        var columns = (int)Math.Floor(((maxX - minX) + 1e-6) / step) + 1;

        return Enumerable.Range(0, rows)
            .SelectMany(row => Enumerable.Range(0, columns), (row, column) => (Row: row, Column: column))
            .Select(cell => (Cell: cell, X: minX + (cell.Column * step)))
            .Select(cell => (cell.Cell, cell.X, Y: minY + (cell.Cell.Row * step)))
            .OrderBy(cell => Math.Abs(cell.Y - preferred.Y))
            .ThenBy(cell => Math.Abs(cell.X - preferred.X))
            .ThenBy(cell => cell.Cell.Row)
            .ThenBy(cell => cell.Cell.Column)
            .Select(cell => (X: cell.X, Y: cell.Y))
            .Where(spot => IsClear(state, obstacles, spot.X, spot.Y, diameter, clearance, spacing))
            .Cast<(double X, double Y)?>()
            .FirstOrDefault();
    }
}
