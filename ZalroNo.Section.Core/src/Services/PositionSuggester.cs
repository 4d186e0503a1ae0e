using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using NetTopologySuite.Geometries;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// A candidate position for the next bar, with the build phase it belongs to and a human-readable
/// hint. A readonly struct rather than a class: a suggestion carries data and has no behaviour, so a
/// readonly struct gives value equality for free.
/// </summary>
public readonly record struct PositionSuggestion(double X, double Y, PlacementPhase Phase, string Hint);

/// <summary>
/// Suggests where to place the next bar in a section's reinforcement. It is stateless: each call
/// takes the current bars and geometry and returns a fresh suggestion, so nothing is cached between
/// bars.
/// </summary>
public static class SmartBarPositionSuggester
{
    /// <summary>
    /// Bars whose heights differ by up to this many millimetres share a row, and a row within it of
    /// the region top is left to the corner step.
    /// </summary>
    private const double RowTolerance = 5.0;
    /// <summary>
    /// A bar counts as standing at a point when both its coordinates lie within this plus half the
    /// new bar's diameter, e.g. 18 mm each way for a 16 mm bar.
    /// </summary>
    private const double CornerTolerance = 10.0;
    private const double MmPerM = 1000.0;
    /// <summary>
    /// Minimum spacing between bars in a row, as a multiple of diameter.
    /// </summary>
    private const double MinSpacingFactor = 1.5;

    /// <summary>
    /// Index-aligned with the order Corners() returns (bottom-left, bottom-right, top-left,
    /// top-right), so CornerPhases[i] and CornerHints[i] describe corners[i].
    /// </summary>
    private static readonly PlacementPhase[] CornerPhases =
    {
        PlacementPhase.Empty, PlacementPhase.BottomRight, PlacementPhase.TopLeft, PlacementPhase.TopRight,
    };

    private static readonly string[] CornerHints =
    {
        "Bottom-left corner", "Bottom-right corner", "Top-left corner", "Top-right corner",
    };

    /// <summary>
    /// Returns the next suggested placement: the mirror of an unpaired bar, then the next clear corner
    /// of the section, then the openings in each row building upward (right end first, then the widest
    /// gap), and finally a new row above. Once everything is placed, returns the section centre with a
    /// "Section full" hint.
    /// </summary>
    /// <param name="existingBars">The bars already in the section.</param>
    /// <param name="diameter">The diameter of the bar about to be placed, in mm.</param>
    /// <param name="geometry">The section geometry (used to fall back to the centre).</param>
    /// <param name="cover">The concrete cover, in mm.</param>
    public static PositionSuggestion SuggestNextPosition(
        IReadOnlyList<ReinforcementBarState> existingBars,
        double diameter,
        GeometryState geometry,
        double cover)
    {
        // Pairing runs first, so a lone bar is matched before another corner is opened.
        var mirror = MirrorOfAnUnpairedBar(existingBars, geometry, diameter, cover);
        if (mirror.HasValue)
            return mirror.Value;

        var region = BarCentreRegion.Of(geometry, diameter, cover);
        var corners = region?.Corners();
        if (region is null || corners is null)
            return Centre(geometry, PlacementPhase.Empty, "Center");

        // First empty corner wins, unless a bar already stands on its side of the section.
        var midHeight = (region.BottomY + region.TopY) / 2.0;
        for (var i = 0; i < corners.Count; i++)
        {
            if (HasBarNear(existingBars, corners[i].X, corners[i].Y, diameter))
                continue;
            // i ^ 1 pairs each corner with the other end of its edge: 0 with 1, 2 with 3. With
            // fewer than four bars, a corner is skipped while a bar already stands in its quarter.
            // From four bars on, any empty corner is taken.
            if (existingBars.Count >= corners.Count
                || !ABarStandsOnTheSideOf(existingBars, corners[i], corners[i ^ 1], midHeight))
                return new PositionSuggestion(corners[i].X, corners[i].Y, CornerPhases[i], CornerHints[i]);
        }

        // Keys are row heights in mm, sorted bottom-up. A row at the region top is dropped,
        // leaving its ends to the corner step.
        var rows = GroupBarsIntoRows(existingBars, RowTolerance)
            .Where(kv => Math.Abs(kv.Key - region.TopY) > RowTolerance)
            .OrderBy(kv => kv.Key)
            .ToList();

        // Build upward row by row: the right end first, then the widest gap, before starting a new row.
        for (var i = 0; i < rows.Count; i++)
        {
            var (rowY, rowBars) = rows[i];
            if (region.SpanAt(rowY) is not { } span)
                continue;
            // n is the 1-based row number shown in hints, and only the lowest row gets the NewRow
            // phase.
            var n = i + 1;
            var phase = n == 1 ? PlacementPhase.NewRow : PlacementPhase.FillRow;

            var onLeft  = rowBars.Any(b => Math.Abs(b.X - span.Left)  < CornerTolerance + diameter / 2);
            var onRight = rowBars.Any(b => Math.Abs(b.X - span.Right) < CornerTolerance + diameter / 2);

            // Only a filled left end sends the bar to the right end. With both ends or neither
            // filled, the widest gap decides.
            if (onLeft && !onRight)
                return new PositionSuggestion(span.Right, rowY, phase, BarPlacementHintCopy.RightEndOfRow(n));

            var gap = FindLargestGap(rowBars, span.Left, span.Right, diameter);
            if (gap.HasValue)
            {
                var (gs, ge) = gap.Value;
                return new PositionSuggestion((gs + ge) / 2.0, rowY, phase, BarPlacementHintCopy.GapInRow(n));
            }
        }

        // Every existing row is full — start a new row above.
        var topExisting = rows.Count > 0 ? rows[rows.Count - 1].Key : region.BottomY;
        // The new row sits two diameters above the highest kept row, e.g. 50 + 2 × 16 = 82 mm.
        // With no rows it counts up from the region bottom.
        var newRowY = topExisting + diameter * 2.0;
        // The row must stay a full diameter below the region top and have a clear span. It starts
        // at that span's left end.
        if (newRowY < region.TopY - diameter && region.SpanAt(newRowY) is { } newSpan)
            return new PositionSuggestion(newSpan.Left, newRowY, PlacementPhase.NewRow, BarPlacementHintCopy.NewRow(rows.Count + 1));

        return Centre(geometry, PlacementPhase.NewRow, "Section full");
    }

    /// <summary>
    /// The four corner bar-centres — bottom-left, bottom-right, top-left, top-right — each inset by the
    /// cover and half the bar diameter. Empty when the section has no room for a bar centre.
    /// </summary>
    public static IReadOnlyList<(double X, double Y)> Corners(GeometryState geometry, double diameter, double cover)
    {
        var region = BarCentreRegion.Of(geometry, diameter, cover);
        return region?.Corners() ?? Array.Empty<(double X, double Y)>();
    }

    private static PositionSuggestion Centre(GeometryState geometry, PlacementPhase phase, string hint) =>
        new(geometry.OverallWidth / 2, geometry.OverallHeight / 2, phase, hint);

    /// <summary>
    /// The mirror image of an existing bar about the centre of the outline's bounding box, where no bar
    /// stands there yet and a bar of this diameter may stand there. Null when no bar has a free mirror.
    /// </summary>
    /// <param name="cover">The configured rebar cover, in mm.</param>
    private static PositionSuggestion? MirrorOfAnUnpairedBar(
        IReadOnlyList<ReinforcementBarState> bars, GeometryState geometry, double diameter, double cover)
    {
        if (bars.Count == 0)
            return null;

        if (SectionConcreteSurface.OutlineOf(geometry) is not { } outline)
            return null;
        var surface = ConcreteSurface.Of(outline);
        // The envelope centre is in metres, hence the MmPerM scaling below.
        var centre = outline.EnvelopeInternal.Centre;
        // Built at most once, and only if some bar keeps the configured cover.
        var configuredRegion = new Lazy<BarCentreRegion?>(() => BarCentreRegion.Inside(outline, diameter, cover));

        foreach (var bar in bars)
        {
            // A bar placed closer to the face than the configured cover is mirrored at its own clearance.
            var clearance = surface.Clearance_mm(bar.X, bar.Y, bar.Diameter);
            // Going 0.001 mm under the bar's own clearance keeps the mirror of a bar set at
            // exactly that clearance inside the region despite rounding.
            var clearHere = clearance < cover
                ? BarCentreRegion.Inside(outline, diameter, clearance - BarCentreRegion.Slack_mm)
                : configuredRegion.Value;
            if (clearHere is null)
                continue;

            // Mirrored only about the vertical axis through the envelope centre. A centre at 0.15
            // m sends x = 50 mm to 250 mm.
            var mirroredX = 2.0 * centre.X * MmPerM - bar.X;  // mm
            var mirroredY = bar.Y;                            // mm
            // A bar already at the mirror means this one is paired.
            if (HasBarNear(bars, mirroredX, mirroredY, diameter))
                continue;
            // On an unsymmetrical outline the mirror can fall outside the region.
            if (!clearHere.Holds(mirroredX, mirroredY))
                continue;

            // A mirror lying exactly on a centre line counts as bottom or left.
            var onTop = mirroredY > centre.Y * MmPerM;
            var onRight = mirroredX > centre.X * MmPerM;
            var phase = onTop
                ? (onRight ? PlacementPhase.TopRight : PlacementPhase.TopLeft)
                : (onRight ? PlacementPhase.BottomRight : PlacementPhase.Empty);
            return new PositionSuggestion(
                X: mirroredX,
                Y: mirroredY,
                Phase: phase,
                Hint: "Opposite an unpaired bar");
        }

        return null;
    }

    /// <summary>
    /// Whether a bar already stands on the corner's side of the midline between the corner and the
    /// other end of its edge, in the same (bottom or top) half of the section.
    /// </summary>
    private static bool ABarStandsOnTheSideOf(
        IReadOnlyList<ReinforcementBarState> bars,
        (double X, double Y) corner,
        (double X, double Y) otherEnd,
        double midHeight)
    {
        // Which side the corner is offset to: -1 for a left corner, 1 for a right one, 0 on the midline.
        int side = Math.Sign(corner.X - (corner.X + otherEnd.X) / 2.0);
        // A side of 0 never blocks. A bar exactly at midHeight counts in the bottom half, and one
        // exactly on the edge midline is on neither side.
        return side != 0 && bars.Any(bar =>
            (bar.Y > midHeight) == (corner.Y > midHeight) &&
            Math.Sign(bar.X - (corner.X + otherEnd.X) / 2.0) == side);
    }

    /// <summary>True when an existing bar's centre sits within the corner tolerance of (x, y).</summary>
    private static bool HasBarNear(IReadOnlyList<ReinforcementBarState> bars, double x, double y, double diameter)
    {
        var tolerance = CornerTolerance + diameter / 2;
        return bars.Any(b => Math.Abs(b.X - x) < tolerance && Math.Abs(b.Y - y) < tolerance);
    }

    /// <summary>Groups bar centres into rows of (near-)equal height.</summary>
    private static Dictionary<double, List<ReinforcementBarState>> GroupBarsIntoRows(
        IReadOnlyList<ReinforcementBarState> bars, double tolerance)
    {
        var rows = new Dictionary<double, List<ReinforcementBarState>>();
        // Bars are visited by ascending height, so a row is keyed by the height of its first,
        // lowest bar. Later bars join it only within the tolerance of that key.
        foreach (var bar in bars.OrderBy(b => b.Y))
        {
            var key = rows.Keys.FirstOrDefault(y => Math.Abs(y - bar.Y) <= tolerance);
            if (rows.ContainsKey(key)) rows[key].Add(bar);
            else rows[bar.Y] = new List<ReinforcementBarState> { bar };
        }
        return rows;
    }

    /// <summary>
    /// The widest bar-centre span in a row left bare by its existing bars: the gaps between
    /// consecutive bars and the row's own ends, each at least the spacing needed between this diameter
    /// and the largest diameter already in the row. Null when no gap is wide enough.
    /// </summary>
    private static (double Start, double End)? FindLargestGap(IReadOnlyList<ReinforcementBarState> rowBars,
        double leftEdge, double rightEdge, double diameter)
    {
        // An empty row offers its whole span without the spacing check.
        if (rowBars.Count == 0) return (leftEdge, rightEdge);

        var ordered = rowBars.OrderBy(b => b.X).ToList();
        var spacing = diameter * MinSpacingFactor;
        var widest = ordered.Max(b => b.Diameter);
        // The spacing is the larger of 1.5 d and 1.5 times the mean of d and the widest bar. For d
        // 16 beside a 25 bar: max(24, 30.75) = 30.75 mm.
        var clearance = Math.Max(spacing, (diameter + widest) / 2.0 * MinSpacingFactor);

        var gaps = new List<(double Start, double End, double Width)>();
        void Consider(double from, double to)
        {
            if (to - from >= clearance)
                gaps.Add((from, to, to - from));
        }

        // From the edge to the first bar.
        var first = ordered[0];
        // Gap ends are centre positions: the neighbour's radius plus the new bar's radius is kept
        // clear.
        Consider(leftEdge, first.X - first.Diameter / 2 - diameter / 2);

        // Between consecutive bars.
        for (var i = 0; i < ordered.Count - 1; i++)
        {
            var lower = ordered[i];
            var upper = ordered[i + 1];
            Consider(lower.X + lower.Diameter / 2 + diameter / 2, upper.X - upper.Diameter / 2 - diameter / 2);
        }

        // From the last bar to the far edge.
        var last = ordered[ordered.Count - 1];
        Consider(last.X + last.Diameter / 2 + diameter / 2, rightEdge);

        if (gaps.Count == 0)
            return null;
        // On equal widths MaxBy keeps the first gap, which is the leftmost.
        var widestGap = gaps.MaxBy(g => g.Width);
        return (widestGap.Start, widestGap.End);
    }
}
