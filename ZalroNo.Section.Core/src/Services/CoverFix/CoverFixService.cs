using System.Collections.Immutable;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.DesignCodes.Eurocode2.Durability;

namespace ZalroNo.Section.Core.Services.CoverFix;

/// <summary>
/// The dispatcher. It decides nothing itself: it asks the
/// <see cref="CoverFixDomain"/> which arm applies and calls the matching fix. A
/// rectangular span is resolved here; a concrete outline is handed to
/// <see cref="RegionCoverFix"/>.
/// </summary>
public static class CoverFixService
{
    /// <summary>
    /// Bars within this many millimetres are deemed to already sit at the target
    /// cover.
    /// </summary>
    private const double Tolerance = 0.1;

    /// <summary>
    /// Snaps every bar onto the cover the domain stocks — to whichever fix is
    /// wired to this section.
    /// </summary>
    /// <param name="pieces">The transverse pieces on the canvas, enforcing pieces first.</param>
    /// <param name="domain">The section's confinement.</param>
    /// <returns>
    /// The bars moved onto the target, the ones that could not be, and whether
    /// anything changed.
    /// </returns>
    /// <remarks>
    /// A bar that still sits at the target afterwards appears in neither list.
    /// </remarks>
    public static CoverFixResult FixViolations(CoverFixPieces pieces, CoverFixDomain domain) =>
        domain.Match(
            span => FixInSpan(pieces, span, onlyPieceId: null),
            outline => RegionCoverFix.Sweep(pieces, outline, onlyPieceId: null));

    /// <summary>
    /// Snaps the one bar <paramref name="pieceId"/> onto the cover the domain
    /// stocks.
    /// </summary>
    /// <param name="pieces">The transverse pieces on the canvas.</param>
    /// <param name="pieceId">The bar to move.</param>
    /// <param name="domain">The section's confinement.</param>
    /// <returns>
    /// Whether the bar moved, and where it landed. When it could not move, that
    /// bar is the only thing refused; when it was already on the cover, nothing
    /// moved and nothing was refused.
    /// </returns>
    public static CoverFixResult FixSinglePiece(CoverFixPieces pieces, Guid pieceId, CoverFixDomain domain) =>
        domain.Match(
            span => FixInSpan(pieces, span, pieceId),
            outline => RegionCoverFix.Sweep(pieces, outline, pieceId));

    /// <summary>
    /// Snaps every rebar piece onto the placement cover its demand records.
    /// </summary>
    /// <param name="pieces">The transverse pieces on the canvas, enforcing pieces first.</param>
    /// <param name="domain">The confinement <see cref="ResolveForTargetCover"/> resolves against.</param>
    /// <returns>The bars that moved, the ones that were refused, and <see cref="CoverFixResult.Changed"/>.</returns>
    /// <remarks>
    /// Pieces of any other kind are skipped, never moved and never refused. Each
    /// move is taken into the occupancy before the next bar is resolved.
    /// </remarks>
    public static CoverFixResult AlignBarsToPlacementCover(CoverFixPieces pieces, CoverFixDomain domain)
    {
        ImmutableArray<CoverFixPiece> all = pieces.All();
        if (all.IsEmpty)
        {
            return CoverFixResult.NoChange(pieces);
        }

        Dictionary<Guid, (double x, double y)> movements = [];
        ImmutableArray<BarMove>.Builder moves = ImmutableArray.CreateBuilder<BarMove>();
        ImmutableArray<BarCoverRefusal>.Builder unmoved = ImmutableArray.CreateBuilder<BarCoverRefusal>();
        // Every piece, rebar or not, goes into the occupancy, so bars are kept clear of pieces
        // this method never moves. Entries share their index with all, which lets an accepted move
        // overwrite its own entry.
        List<OccupancyDisk> occupancy = all.Select(p => p.Disk).ToList();

        // Pieces are resolved in the given order. An earlier bar takes a contested spot, and the
        // later one is the one refused.
        for (int index = 0; index < all.Length; index++)
        {
            CoverFixPiece piece = all[index];
            if (piece.Kind != ElementKind.Rebar)
            {
                continue;
            }

            // Each bar is resolved against its own placement cover. Neighbours are judged against
            // the current occupancy, which still holds this bar's old disk; Blocked skips that
            // disk by id.
            CoverPlacement placement = ResolveForTargetCover(piece.Disk, piece.Demand.PlacementMm, domain, occupancy);
            switch (placement)
            {
                case CoverPlacement.Placed moved:
                    movements[piece.Id] = (moved.X_mm, moved.Y_mm);
                    moves.Add(new BarMove(piece.Id, piece.X_mm, piece.Y_mm, moved.X_mm, moved.Y_mm, piece.Diameter_mm, piece.Kind));
                    // Later bars are checked against where this one landed, not the spot it left.
                    occupancy[index] = piece.At(moved.X_mm, moved.Y_mm).Disk;
                    break;
                // A bar already on its cover is neither moved nor refused.
                case CoverPlacement.AlreadyAtThisCover:
                    break;
                case CoverPlacement.NoPositionInSection:
                case CoverPlacement.NoPositionNearThisBar:
                case CoverPlacement.BlockedByANeighbour:
                case CoverPlacement.CastAtSawnFace:
                    unmoved.Add(new BarCoverRefusal(piece.Id, piece.Kind, placement));
                    break;
            }
        }

        if (moves.Count == 0)
        {
            // Refusals are still reported when no bar moved, while both states are returned as
            // given.
            return CoverFixResult.NoChange(pieces) with { Refusals = unmoved.ToImmutable() };
        }

        (ReinforcementState reinforcement, PrestressingState prestressing) = pieces.With(movements);
        return new CoverFixResult(reinforcement, prestressing, moves.ToImmutable(), unmoved.ToImmutable(), true);
    }

    /// <summary>
    /// Places one bar against the cover the placement was resolved to —
    /// whichever confinement is wired.
    /// </summary>
    /// <param name="piece">The bar to move.</param>
    /// <param name="targetCoverMm">The cover the bar is to be placed at.</param>
    /// <param name="domain">The section's confinement.</param>
    /// <param name="otherPieces">Every other piece the move must not overlap.</param>
    /// <returns>The placement, or why there is none.</returns>
    public static CoverPlacement ResolveForTargetCover(OccupancyDisk piece, double targetCoverMm, CoverFixDomain domain, IReadOnlyList<OccupancyDisk> otherPieces) =>
        domain.Match(
            span => ResolveForTargetCoverRect(piece, targetCoverMm, span, otherPieces),
            outline => RegionCoverFix.ResolveForTargetCover(piece, targetCoverMm, outline, otherPieces));

    /// <summary>
    /// Whether one cage bar can still take its cover from the concrete.
    /// </summary>
    /// <param name="diameterMm">The bar's diameter.</param>
    /// <param name="xMm">The bar's horizontal centre.</param>
    /// <param name="yMm">The bar's vertical centre.</param>
    /// <param name="targetCoverMm">The target cover.</param>
    /// <param name="domain">The section's confinement.</param>
    /// <returns>
    /// <see cref="BarCoverMovability.AlreadyOnTheCover"/> when the bar sits on the
    /// target, or no fix will move it, or <see cref="BarCoverMovability.CanMove"/>
    /// when stock still has room for it.
    /// </returns>
    public static BarCoverMovability MovabilityOf(double diameterMm, double xMm, double yMm, double targetCoverMm, CoverFixDomain domain) =>
        BarCoverMovability.From(domain.Match(
            span => ResolveForTargetCoverRect(new OccupancyDisk(Guid.Empty, xMm, yMm, diameterMm, ElementKind.Rebar), targetCoverMm, span, []),
            outline => outline.Regions.For(targetCoverMm, diameterMm)
                .NearestPositionFor(new OccupancyDisk(Guid.Empty, xMm, yMm, diameterMm, ElementKind.Rebar), [])));

    /// <summary>
    /// Lets every bar out to a smaller minimum cover, when the one demanding it
    /// clears.
    /// </summary>
    /// <param name="pieces">The transverse pieces on the canvas.</param>
    /// <param name="previousCMinMm">The cover the steel was cut to meet.</param>
    /// <param name="newCMinMm">The cover it is cut to meet now.</param>
    /// <param name="domain">The section's confinement.</param>
    /// <returns>The bars that moved outward; nothing else.</returns>
    /// <remarks>
    /// <para>
    /// A bar is relaxed only if it is resting on the previous cover — its clear distance to a
    /// face lies within <see cref="Tolerance"/> of <paramref name="previousCMinMm"/>. Every
    /// other bar keeps its authored position.
    /// </para>
    /// <para>
    /// Only a <em>decrease</em> of the cover moves anything; otherwise nothing changes.
    /// </para>
    /// </remarks>
    public static CoverFixResult RelaxToCMin(CoverFixPieces pieces, double previousCMinMm, double newCMinMm, CoverFixDomain domain)
    {
        // A drop no larger than Tolerance counts as no drop: 30 to 29.95 moves nothing, while 30
        // to 29.8 does. Only reinforcement bars are looked at, so prestressing is never relaxed.
        if (pieces.Reinforcement.Bars.Count == 0 || newCMinMm >= previousCMinMm - Tolerance)
        {
            return CoverFixResult.NoChange(pieces);
        }

        return domain.Match(
            span => Relax(pieces, bar => ResolveRelaxedPosition(bar, previousCMinMm, newCMinMm, span)),
            outline => Relax(pieces, bar => RegionCoverFix.ResolveRelaxedPosition(bar, previousCMinMm, newCMinMm, outline)));
    }

    private static CoverFixResult Relax(
        CoverFixPieces pieces,
        Func<ReinforcementBarState, (double x, double y)> resolve)
    {
        ReinforcementState reinforcement = pieces.Reinforcement;

        ImmutableList<ReinforcementBarState>.Builder bars = ImmutableList.CreateBuilder<ReinforcementBarState>();
        ImmutableArray<BarMove>.Builder moves = ImmutableArray.CreateBuilder<BarMove>();

        foreach (ReinforcementBarState bar in reinforcement.Bars)
        {
            (double relaxedX, double relaxedY) = resolve(bar);

            // Exact comparison is enough here, because a resolver that leaves a bar in place
            // returns its coordinates untouched.
            if (relaxedX != bar.X || relaxedY != bar.Y)
            {
                moves.Add(new BarMove(bar.Id, bar.X, bar.Y, relaxedX, relaxedY, bar.Diameter, ElementKind.Rebar));
                bars.Add(bar with { X = relaxedX, Y = relaxedY });
            }
            else
            {
                bars.Add(bar);
            }
        }

        if (moves.Count == 0)
        {
            return CoverFixResult.NoChange(pieces);
        }

        // Relaxing checks no neighbours, so it never refuses a bar. Prestressing is passed through
        // as given.
        return new CoverFixResult(
            reinforcement with { Bars = bars.ToImmutable() },
            pieces.Prestressing,
            moves.ToImmutable(),
            ImmutableArray<BarCoverRefusal>.Empty,
            true);
    }

    private static CoverFixResult FixInSpan(CoverFixPieces pieces, CoverFixDomain.RectangularSpan span, Guid? onlyPieceId)
    {
        ImmutableArray<CoverFixPiece> all = pieces.All();
        if (all.IsEmpty)
        {
            return CoverFixResult.NoChange(pieces);
        }

        Dictionary<Guid, (double x, double y)> movements = [];
        ImmutableArray<BarMove>.Builder moves = ImmutableArray.CreateBuilder<BarMove>();
        ImmutableArray<BarCoverRefusal>.Builder unmoved = ImmutableArray.CreateBuilder<BarCoverRefusal>();

        // Occupancy from the start — every piece on the canvas at its current position.
        // Each accepted move replaces the piece's own entry, so later bars are checked
        // against where it landed.
        List<OccupancyDisk> occupancy = all.Select(p => p.Disk).ToList();

        for (int index = 0; index < all.Length; index++)
        {
            CoverFixPiece piece = all[index];

            // With a single target, the other pieces are skipped but stay in the occupancy, so the
            // target is still checked against them.
            if (onlyPieceId is { } target && piece.Id != target)
            {
                continue;
            }

            // The position comes from the piece's own demand before any neighbour is considered. A
            // refusal here carries the resolver's own reason.
            CoverPlacement resolution = ResolvePiecePosition(piece, span);

            if (resolution is not CoverPlacement.Placed placed)
            {
                unmoved.Add(new BarCoverRefusal(piece.Id, piece.Kind, resolution));
                continue;
            }

            double x = placed.X_mm;
            double y = placed.Y_mm;

            // An unchanged position means neither axis was short of the minimum. Such a piece is
            // neither moved nor refused.
            if (x == piece.X_mm && y == piece.Y_mm)
            {
                continue;
            }

            CoverFixPiece moved = piece.At(x, y);

            // The occupancy still holds this piece's old disk, and Blocked skips it by id.
            if (Blocked(moved.Disk, occupancy))
            {
                unmoved.Add(new BarCoverRefusal(piece.Id, piece.Kind, new CoverPlacement.BlockedByANeighbour()));
                continue;
            }

            movements[piece.Id] = (x, y);
            moves.Add(new BarMove(piece.Id, piece.X_mm, piece.Y_mm, x, y, piece.Diameter_mm, piece.Kind));
            occupancy[index] = moved.Disk;
        }

        if (moves.Count == 0)
        {
            return CoverFixResult.NoChange(pieces) with { Refusals = unmoved.ToImmutable() };
        }

        (ReinforcementState reinforcement, PrestressingState prestressing) = pieces.With(movements);

        return new CoverFixResult(reinforcement, prestressing, moves.ToImmutable(), unmoved.ToImmutable(), true);
    }

    /// <summary>
    /// Whether moving a piece onto the target would land it on a neighbour.
    /// </summary>
    /// <param name="moved">The piece in its proposed position.</param>
    /// <param name="occupancy">Every other piece on the canvas, at its current position.</param>
    /// <returns>
    /// <see langword="true"/> when the move would close the 2&#160;mm clear distance
    /// to that neighbour.
    /// </returns>
    /// <remarks>
    /// The ids are matched. <paramref name="moved"/> may already have replaced its own
    /// entry in the caller's occupancy list, and comparing geometry rather than ids
    /// would pit that new place against its old self.
    /// </remarks>
    private static bool Blocked(OccupancyDisk moved, IReadOnlyList<OccupancyDisk> occupancy)
    {
        foreach (OccupancyDisk other in occupancy)
        {
            if (other.Id == moved.Id)
            {
                continue;
            }

            // Neighbours must keep at least 2 mm clear between their surfaces.
            if (ReinforcementPlacementValidator.IsBelowClearance(moved, other, PlacementEnvironment.MinimumClearance_mm))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Whether, at <paramref name="cMinMm"/>, a bar <paramref name="diameterMm"/> wide
    /// fits in <paramref name="span"/>: the span must hold an envelope of
    /// <c>diameter + 2 * cMinMm</c> on both axes.
    /// </summary>
    /// <remarks>
    /// Equality counts as fitting; the <see cref="Tolerance"/> slack only absorbs
    /// floating point at the boundary.
    /// </remarks>
    internal static bool CanFitInSpan(double diameterMm, double cMinMm, CoverFixDomain.RectangularSpan span)
    {
        // A span with no width or height fits nothing, not even a zero-width bar at zero cover.
        if (span.Width_mm <= 0.0 || span.Height_mm <= 0.0)
        {
            return false;
        }

        // A 16 mm bar at 30 mm cover needs 76 mm. A 75.95 mm span passes the check, and 75.85 mm
        // does not.
        var envelope = diameterMm + 2.0 * cMinMm;
        return span.Width_mm >= envelope - Tolerance && span.Height_mm >= envelope - Tolerance;
    }

    /// <summary>
    /// Re-places a bar whose own cover is short, taking the placement cover its
    /// demand records as far as the span allows.
    /// </summary>
    /// <param name="piece">The bar, at its current position.</param>
    /// <param name="span">The bounding rectangle — the confining region.</param>
    /// <returns>The position, or why there is none.</returns>
    /// <remarks>
    /// Each axis is resolved by itself. An axis on which neither face is short of the
    /// minimum cover keeps its position; an axis too narrow to hold the bar at the
    /// placement cover on both sides is centred; otherwise the bar is snapped to the
    /// placement cover off the nearer face.
    /// </remarks>
    internal static CoverPlacement ResolvePiecePosition(CoverFixPiece piece, CoverFixDomain.RectangularSpan span)
    {
        double diameter = piece.Diameter_mm;
        double radius = diameter / 2.0;
        CoverDemand demand = piece.Demand;

        double ResolvePosition(double position, double extent)
        {
            double gapLow = position - radius;
            double gapHigh = extent - position - radius;

            // Only the minimum decides whether an axis is touched; the placement cover decides
            // where the bar goes.
            if (!demand.Minimum.IsShortAt(gapLow) && !demand.Minimum.IsShortAt(gapHigh))
            {
                return position;
            }

            // A 100 mm axis with 35 mm placement cover and a 40 mm bar would need 110 mm, so the
            // bar is centred at 50.
            if (extent < 2.0 * demand.PlacementMm + diameter)
            {
                return extent / 2.0;
            }

            // On a tie, the low face wins.
            return gapLow <= gapHigh
                ? radius + demand.PlacementMm
                : extent - radius - demand.PlacementMm;
        }

        // The fit test uses the minimum cover. A span can therefore admit the bar yet be too
        // narrow for the placement cover, in which case that axis is centred.
        if (!CanFitInSpan(diameter, demand.MinimumMm, span))
        {
            return new CoverPlacement.NoPositionInSection();
        }

        return new CoverPlacement.Placed(ResolvePosition(piece.X_mm, span.Width_mm), ResolvePosition(piece.Y_mm, span.Height_mm));
    }

    /// <summary>
    /// Carries a bar out from its old cover to its new one, when the old one was where it
    /// was resting and the new one is smaller.
    /// </summary>
    /// <remarks>
    /// On each axis, a bar whose clear distance to a face lies within <see cref="Tolerance"/>
    /// of the old cover is moved toward that face by the difference of the two covers. The
    /// low face is checked first; the high face only when the low one does not match.
    /// </remarks>
    internal static (double x, double y) ResolveRelaxedPosition(
        ReinforcementBarState bar,
        double previousCMin,
        double newCMin,
        CoverFixDomain.RectangularSpan span)
    {
        double radius = bar.Diameter / 2.0;
        // With covers of 35 and 25, a 20 mm bar at x = 45 has 35 clear on the left. It moves by 10
        // to x = 35, leaving 25 clear.
        double shift = previousCMin - newCMin;

        // This mirrors the guard in RelaxToCMin for callers that come here directly.
        if (shift <= Tolerance)
        {
            return (bar.X, bar.Y);
        }

        double x = bar.X;
        double gapLeft = bar.X - radius;
        double gapRight = span.Width_mm - bar.X - radius;

        // A bar resting on both faces of an axis is carried toward the low face only.
        if (Math.Abs(gapLeft - previousCMin) < Tolerance)
        {
            x -= shift;
        }
        else if (Math.Abs(gapRight - previousCMin) < Tolerance)
        {
            x += shift;
        }

        double y = bar.Y;
        double gapBottom = bar.Y - radius;
        double gapTop = span.Height_mm - bar.Y - radius;

        if (Math.Abs(gapBottom - previousCMin) < Tolerance)
        {
            y -= shift;
        }
        else if (Math.Abs(gapTop - previousCMin) < Tolerance)
        {
            y += shift;
        }

        return (x, y);
    }

    public static CoverPlacement ResolveForTargetCoverRect(OccupancyDisk piece, double targetCoverMm, CoverFixDomain.RectangularSpan span, IReadOnlyList<OccupancyDisk> otherPieces)
    {
        double width = span.Width_mm;
        double height = span.Height_mm;
        double diameter = piece.Diameter_mm;
        double radius = diameter / 2.0;

        // A zero or negative diameter is reported as already placed.
        if (diameter <= 0)
        {
            // A point — never anything to place against a line. Already there by construction.
            return new CoverPlacement.AlreadyAtThisCover();
        }

        // Unlike ResolvePiecePosition, the fit is tested against the target cover itself.
        if (!CanFitInSpan(diameter, targetCoverMm, span))
        {
            // The envelope the target cover asks for does not fit the rectangle, and no
            // move of this bar can change that.
            return new CoverPlacement.NoPositionInSection();
        }

        double gapLeft = piece.X_mm - radius;
        double gapRight = width - piece.X_mm - radius;
        double gapBottom = piece.Y_mm - radius;
        double gapTop = height - piece.Y_mm - radius;

        // Only the faces at the tightest clear distance are moved onto the target cover.
        double tightestGap = Math.Min(Math.Min(gapLeft, gapRight), Math.Min(gapBottom, gapTop));
        // Every face within Tolerance of the tightest gap is moved, so a corner bar shifts on both
        // axes, while a bar tight to one side only keeps its other coordinate. When both faces of
        // an axis qualify, left beats right and bottom beats top.
        bool left = Math.Abs(gapLeft - tightestGap) < Tolerance;
        bool right = !left && Math.Abs(gapRight - tightestGap) < Tolerance;
        bool bottom = Math.Abs(gapBottom - tightestGap) < Tolerance;
        bool top = !bottom && Math.Abs(gapTop - tightestGap) < Tolerance;

        double nextX = piece.X_mm;
        // The chosen face is set to exactly the target. A bar farther from it than the target is
        // pulled in, just as a bar too close is pushed out.
        if (left)
        {
            nextX = radius + targetCoverMm;
        }
        else if (right)
        {
            nextX = width - radius - targetCoverMm;
        }

        double nextY = piece.Y_mm;
        if (bottom)
        {
            nextY = radius + targetCoverMm;
        }
        else if (top)
        {
            nextY = height - radius - targetCoverMm;
        }

        // Shifts below Tolerance on both axes count as already there, so floating-point noise
        // never produces a move.
        if (Math.Abs(nextX - piece.X_mm) < Tolerance && Math.Abs(nextY - piece.Y_mm) < Tolerance)
        {
            return new CoverPlacement.AlreadyAtThisCover();
        }

        // The caller's list may hold this piece's own disk, and Blocked skips it by id.
        OccupancyDisk moved = piece with { X_mm = nextX, Y_mm = nextY };

        if (Blocked(moved, otherPieces))
        {
            // The walls allow the spot, but it closes the clear distance to a neighbour.
            return new CoverPlacement.BlockedByANeighbour();
        }

        return new CoverPlacement.Placed(nextX, nextY);
    }
}
