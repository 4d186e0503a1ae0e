using System.Collections.Immutable;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.DesignCodes.Eurocode2.Durability;

namespace ZalroNo.Section.Core.Services.CoverFix;

/// <summary>
/// Brings the section's pieces to their cover. Each piece's cover is judged against
/// <em>its own kind's</em> minimum: a strand of a judged strand face by that face's
/// governing figure, any other piece by its own demand.
///
/// Every cover is <em>measured</em> as the clearance to the concrete surface, not read
/// off a coordinate.
///
/// A piece the fix cannot place is named as a refusal and reported as its own kind.
/// </summary>
internal static class RegionCoverFix
{
    /// <summary>
    /// Positions and covers closer than this count as equal. It is used for moved-or-not tests and
    /// for at-this-cover tests.
    /// </summary>
    private const double Tolerance = 0.1;

    /// <summary>
    /// Bring the section's inadequately covered pieces into section. When
    /// <paramref name="onlyPieceId"/> is given, only that piece may move; every other
    /// piece stays where it is and counts as an obstacle.
    /// </summary>
    internal static CoverFixResult Sweep(CoverFixPieces pieces, CoverFixDomain.ConcreteOutline domain, Guid? onlyPieceId)
    {
        var surface = domain.Regions.Surface;
        var strandFaces = pieces.StrandFaces;
        // The judging can fail (no surface profile) before it can be asked the
        // question, and an empty judgment leaves §8.10.2.3 short a strand — waiving
        // it on that count would mean having judged nothing, which is not having
        // passed. A section with no strands never waives it.
        var judged = strandFaces?.JudgeAll().ToDictionary(j => j.Id) ?? new Dictionary<Guid, StrandFaceCover>();
        // This is only true when the section has strand faces and they grant the waiver. Without
        // strand faces every strand is judged by its own demand.
        var splittingWaived = strandFaces?.SplittingWaivedForFix(judged.Values) == true;

        // A piece whose cover is already adequate keeps the place it has — but it is
        // not OUT of the sweep: its disk stays an obstacle for the pieces that move.
        var movable = new List<(CoverFixPiece Piece, double StepMm)>();
        var fixedDisks = new List<OccupancyDisk>();
        foreach (var piece in pieces.All())
        {
            var (value, minimum) = CoverOf(piece, judged, splittingWaived, surface);
            var inadequate = CoverAdequacyCalculator.Judge(value, minimum) is CoverVerdict.Inadequate;
            // With onlyPieceId set, other inadequate pieces are not moved. Their disks join the
            // obstacles as they stand.
            if (inadequate && (!onlyPieceId.HasValue || onlyPieceId.Value == piece.Id))
                movable.Add((piece, minimum - value));
            else
                fixedDisks.Add(piece.Disk);
        }

        if (movable.Count == 0)
            return CoverFixResult.NoChange(pieces);

        // The deficiency is handled in a fixed order: the most cover-deficient piece is
        // walked first, ties broken by a stable geometric key, so the same geometry
        // always resolves to the same bar moves.
        movable.Sort((a, b) =>
        {
            // b is compared to a so the sort runs descending: the largest shortfall is walked
            // first.
            var byShortfall = b.StepMm.CompareTo(a.StepMm);
            return byShortfall != 0 ? byShortfall
                : a.Piece.Y_mm.CompareTo(b.Piece.Y_mm) is var byDepth && byDepth != 0 ? byDepth
                : a.Piece.X_mm.CompareTo(b.Piece.X_mm) is var byX && byX != 0 ? byX
                : a.Piece.Id.CompareTo(b.Piece.Id);
        });

        var moved = new Dictionary<Guid, (double X, double Y)>();
        var changes = ImmutableArray.CreateBuilder<BarMove>();
        var refusals = ImmutableArray.CreateBuilder<BarCoverRefusal>();

        // Order matters. Each walked piece adds its disk to the obstacles, so later pieces must
        // avoid every earlier result.
        foreach (var (piece, _) in movable)
        {
            var placement = PlacementFor(piece, strandFaces, judged, domain, fixedDisks);
            // A placement within tolerance of the current spot is no move. It records no BarMove,
            // but the disk still blocks later pieces.
            if (placement is CoverPlacement.Placed placed
                && Math.Abs(placed.X_mm - piece.X_mm) < Tolerance && Math.Abs(placed.Y_mm - piece.Y_mm) < Tolerance)
            {
                fixedDisks.Add(piece.Disk);
                continue; // already where placement would put it
            }

            if (placement is CoverPlacement.Placed moveTo)
            {
                moved[piece.Id] = (moveTo.X_mm, moveTo.Y_mm);
                changes.Add(new BarMove(
                    piece.Id, piece.X_mm, piece.Y_mm, moveTo.X_mm, moveTo.Y_mm, piece.Diameter_mm, piece.Kind));
                // The disk at the new position becomes the obstacle, not the old one.
                fixedDisks.Add(piece.At(moveTo.X_mm, moveTo.Y_mm).Disk);
            }
            else
            {
                // Named, not swallowed, and — main bar or not — reported as its own kind.
                refusals.Add(new BarCoverRefusal(piece.Id, piece.Kind, placement));
                // A refused piece stays where it is, so its current disk keeps blocking the rest.
                fixedDisks.Add(piece.Disk);
            }
        }

        // Refusals are still returned when nothing moved.
        if (changes.Count == 0)
            return CoverFixResult.NoChange(pieces) with { Refusals = refusals.ToImmutable() };

        var (bars, strands) = pieces.With(moved);
        return new CoverFixResult(bars, strands, changes.ToImmutable(), refusals.ToImmutable(), AnyChanges: true);
    }

    /// <summary>
    /// A piece's measured cover and the minimum it is judged against: a judged strand's
    /// from its face's governing figure, any other piece's from its clearance to the
    /// surface and its own demand.
    /// </summary>
    private static (double Cover, double Minimum) CoverOf(CoverFixPiece piece, IReadOnlyDictionary<Guid, StrandFaceCover> judged,
        bool splittingWaived, ConcreteSurface surface)
    {
        // Unjudged pieces, including strands left out of the judgment, are measured by clearance
        // against their own demand.
        if (!judged.TryGetValue(piece.Id, out var face))
            return (surface.Clearance_mm(piece.X_mm, piece.Y_mm, piece.Diameter_mm), piece.Demand.MinimumMm);
        return face.Governing(splittingWaived);
    }

    private static CoverPlacement PlacementFor(CoverFixPiece piece, HollowCoreStrandCover? strandFaces,
        IReadOnlyDictionary<Guid, StrandFaceCover> judged, CoverFixDomain.ConcreteOutline domain,
        IReadOnlyList<OccupancyDisk> obstacles)
    {
        // When strandFaces is null, judged is empty, so every piece takes the general path.
        if (strandFaces is not null && judged.TryGetValue(piece.Id, out var face))
        {
            // A strand short at the sawn face is cast there, not moved; any other judged
            // strand keeps the strand spacing on the strand faces' placement region.
            if (face.IsShortAtTheSawnFace)
                return new CoverPlacement.CastAtSawnFace();
            // Judged strands are placed keeping the strand faces' full spacing from the obstacles.
            return strandFaces.PlacementRegionIn(domain.Regions)
                .NearestPositionFor(piece.Disk, obstacles, strandFaces.FullSpacing_mm);
        }

        return domain.Regions.For(piece.Demand.PlacementMm, piece.Diameter_mm).NearestPositionFor(piece.Disk, obstacles);
    }

    /// <summary>
    /// Re-project a piece's geometry so that its cover honours the NEW code minimum,
    /// given the PREVIOUS minimum it was seated at.
    ///
    /// For a piece whose cover was within tolerance of the previous minimum the
    /// faithful translation of one minimum into another is moving it by the change
    /// in the minimum (previous - new), not by the previous minimum itself.
    ///
    /// A piece not seated at the previous minimum — a designed larger cover — stays
    /// where it is.
    /// </summary>
    internal static (double X, double Y) ResolveRelaxedPosition(
        ReinforcementBarState bar,
        double previousCMin,
        double newCMin,
        CoverFixDomain.ConcreteOutline domain)
    {
        // For example, a previous minimum of 45 and a new one of 35 give a step of 10. A bar
        // measured at 45 moves 10 toward the surface and ends at 35.
        var cMinStep = previousCMin - newCMin;

        // No reduction in the code minimum: nothing to relax, position stays valid.
        if (cMinStep <= Tolerance)
            return (bar.X, bar.Y);

        var coverFloor = domain.Regions.Surface.Clearance_mm(bar.X, bar.Y, bar.Diameter);
        var atPreviousMinimum = Math.Abs(coverFloor - previousCMin) < Tolerance;

        if (!atPreviousMinimum)
            return (bar.X, bar.Y);

        // If no outward position exists, the bar stays put rather than failing.
        return domain.Regions.Outward(bar.X, bar.Y, cMinStep) is (var x, var y)
            ? (x, y)
            : (bar.X, bar.Y);
    }

    /// <summary>
    /// Where a piece sits at the target cover: toward the surface at exactly that cover,
    /// unless a neighbour is in the way; away from it, at the nearest free position the
    /// target cover's region offers.
    /// </summary>
    internal static CoverPlacement ResolveForTargetCover(OccupancyDisk piece, double targetCoverMm,
        CoverFixDomain.ConcreteOutline domain, IReadOnlyList<OccupancyDisk> otherPieces)
    {
        // A piece with no positive diameter is not moved; it is reported as already at this cover.
        if (piece.Diameter_mm <= 0)
            return new CoverPlacement.AlreadyAtThisCover();

        var surface = domain.Regions.Surface;
        var currentCover = surface.Clearance_mm(piece.X_mm, piece.Y_mm, piece.Diameter_mm);
        if (Math.Abs(currentCover - targetCoverMm) < Tolerance)
            return new CoverPlacement.AlreadyAtThisCover();

        // The piece itself is dropped from the obstacles, so it cannot block its own move.
        var others = otherPieces.Where(o => o.Id != piece.Id).ToList();

        if (currentCover > targetCoverMm)
        {
            // Toward the surface, so a placement that exists at all sits at exactly the
            // target cover — "at that minimum" is the whole request. A neighbour overlapping
            // it is a refusal, not a nudge past it: a position other than the one asked for
            // would satisfy no part of the request.
            var inward = domain.Regions.Outward(piece.X_mm, piece.Y_mm, currentCover - targetCoverMm);
            // No position toward the surface is reported as no change, not as a refusal.
            if (inward is not (var inwardX, var inwardY))
                return new CoverPlacement.AlreadyAtThisCover();
            var inwardDisk = piece with { X_mm = inwardX, Y_mm = inwardY };
            // Every other piece is checked against the disk at the new spot.
            return others.Any(o => ReinforcementPlacementValidator.IsBelowClearance(inwardDisk, o, PlacementEnvironment.MinimumClearance_mm))
                ? new CoverPlacement.BlockedByANeighbour()
                : new CoverPlacement.Placed(inwardX, inwardY);
        }

        // Away from the surface: the nearest free position on the target cover's region.
        return domain.Regions.For(targetCoverMm, piece.Diameter_mm).NearestPositionFor(piece, others).Match<CoverPlacement>(
            (x, y) => Math.Abs(x - piece.X_mm) < Tolerance && Math.Abs(y - piece.Y_mm) < Tolerance
                ? new CoverPlacement.AlreadyAtThisCover()
                : new CoverPlacement.Placed(x, y),
            () => new CoverPlacement.AlreadyAtThisCover(),
            () => new CoverPlacement.NoPositionInSection(),
            () => new CoverPlacement.NoPositionNearThisBar(),
            () => new CoverPlacement.BlockedByANeighbour(),
            () => new CoverPlacement.CastAtSawnFace());
    }
}
