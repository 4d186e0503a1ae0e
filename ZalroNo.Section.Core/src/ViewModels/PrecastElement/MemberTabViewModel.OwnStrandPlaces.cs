/*
 * Judges whether a proposed own-strand layout keeps the member's concrete cover and tendon spacing
 * utilization within acceptable bounds, by profiling the member before and after the layout is
 * applied. It also proposes seats for new strands, either from the catalog strand ladder or from
 * the gaps left between voids and existing strands. Finally, it removes strands chosen in the
 * table and re-places the strands that remain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.PrefabCatalog;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

public sealed partial class MemberTabViewModel : PrecastTabViewModel, IDisposable, IStrandRowEdits, IStrandPatternHost, IBuildsAhead
{
    /// <summary>
    /// The new layout passes when its cover utilization is at most the larger of the current ratio
    /// and 1, plus 1e-9. For example, a current ratio of 1.2 accepts 1.15, and a current ratio of
    /// 0.8 still accepts 0.95.
    /// </summary>
    private bool CoverHolds(PrecastMember member, OwnStrandLayout layout)
    {
        CoverAdequacyResult before = CoverOf(member);
        CoverAdequacyResult after = CoverOf(member.WithOwnStrands(layout));
        // A layout whose cover cannot be verified is not rejected here.
        if (after.Verdict is CoverVerdict.NotVerified) return true;
        // An unverified current state counts as ratio 1, so the bound becomes 1.
        return after.UtilizationRatio <= Math.Max(before.Verdict is CoverVerdict.NotVerified ? 1d : before.UtilizationRatio, 1d) + 1e-9;
    }

    /// <summary>
    /// Works like the cover check, applied to the minimum tendon spacing ratio from SpacingOf.
    /// </summary>
    private bool SpacingHolds(PrecastMember member, OwnStrandLayout layout)
    {
        double? before = SpacingOf(member);
        double? after = SpacingOf(member.WithOwnStrands(layout));
        // No governing pair after the change passes, and no pair before counts as ratio 1.
        return after is not double ratio || ratio <= Math.Max(before ?? 1d, 1d) + 1e-9;
    }

    /// <summary>
    /// Returns null for members without prestressing or without a governing tendon pair; otherwise
    /// it returns the utilization of the minimum spacing check for that pair.
    /// </summary>
    private double? SpacingOf(PrecastMember member)
    {
        // Each check profiles the member against the store's current basis.
        ApplicationState state = member.Profile(_store.Current.Basis);
        if (!state.Prestressing.IsPrestressed) return null;
        TendonSpacingEvaluator.TendonSpacingRule rule = TendonSpacingProjection.Rule(state.Prestressing.System);
        double aggregate = state.Concrete.MaxAggregateSize_mm;
        TendonSpacingEvaluator.GoverningTendonPair? pair = TendonSpacingEvaluator.Evaluate(TendonSpacingProjection.Disks(state.Prestressing), rule, aggregate).GoverningPair;
        if (pair is not TendonSpacingEvaluator.GoverningTendonPair governing) return null;
        return EC2DetailingChecker.BuildMinimumTendonSpacing(rule, governing.Direction, governing.GoverningDiameter_mm, governing.ClearSpacing_mm, aggregate, governing).UtilizationRatio;
    }

    private CoverAdequacyResult CoverOf(PrecastMember member)
    {
        ApplicationState state = member.Profile(_store.Current.Basis);
        IEurocode2NationalAnnex annex = CoverAdequacyService.ResolveNationalAnnex(state);
        return CoverAdequacyService.Compute(state, annex);
    }

    /// <summary>The positions the catalog ladder names that nothing in the kept set already fields; the patterns that free the fewest positions come first.</summary>
    private static IEnumerable<(double X_mm, double Y_mm)> FreedProducerPositions(PrecastMember member, ImmutableArray<(double X_mm, double Y_mm)> existing, OwnStrandSizeOption size)
    {
        // Every step of the catalog lookup may yield null, which leads to an empty sequence.
        ImmutableArray<StrandAlternative>? alternatives = HollowCoreProfileCatalog.TryFind(GeometryOriginStandings.CitedProfileId(member.Section.Geometry))?.StrandLadder?.Alternatives;
        // Ladder diameters match within 0.05 mm. A pattern counts only if it contains every kept
        // position; its remaining positions are ordered by course (rounded to 0.1 mm), then by X.
        return (alternatives ?? ImmutableArray<StrandAlternative>.Empty)
            .Where(alternative => Math.Abs(alternative.Diameter_mm - size.Diameter_mm) < 0.05)
            .SelectMany(alternative => alternative.Patterns)
            .Select(pattern => pattern.Positions.Select(position => (position.X_mm, position.Y_mm)).ToImmutableArray())
            .Where(drawn => existing.All(taken => drawn.Any(position => WithoutProducerSpacing(position, taken))))
            .Select(drawn => drawn.Where(position => !existing.Any(taken => WithoutProducerSpacing(position, taken))).OrderBy(position => Math.Round(position.Y_mm, 1)).ThenBy(position => position.X_mm).ToImmutableArray())
            .Where(freed => !freed.IsEmpty)
            .OrderBy(freed => freed.Length)
            .SelectMany(freed => freed);
    }

    /// <summary>Whether a drawn position is the seat a kept strand already stands in.</summary>
    private static bool WithoutProducerSpacing((double X_mm, double Y_mm) position, (double X_mm, double Y_mm) taken) =>
        OwnStrandLayout.SamePosition(position.X_mm, position.Y_mm, taken.X_mm, taken.Y_mm);

    /// <summary>The spans the voids leave free across the width, from left to right.</summary>
    private static ImmutableArray<(double X_mm, double Y_mm)> WebsOf(VoidedOutlineGeometryState geometry, double left_mm, double right_mm)
    {
        // Void bounds sorted by their left edge are swept with a cursor; the returned tuples hold
        // left and right edges. For example, width 0–1200 with voids 100–300 and 250–500 gives
        // webs 0–100 and 500–1200.
        List<(double Left, double Right)> boxes = [.. geometry.Voids.Select(core => core.ResolveRing().Bounds).Select(core => (Left: core.MinX.Millimeters, Right: core.MaxX.Millimeters)).OrderBy(core => core.Left)];
        ImmutableArray<(double X_mm, double Y_mm)>.Builder webs = ImmutableArray.CreateBuilder<(double X_mm, double Y_mm)>();
        double cursor = left_mm;
        foreach ((double left, double right) in boxes)
        {
            if (left > cursor) webs.Add((cursor, left));
            // Math.Max keeps the cursor from moving back when one void lies inside an earlier one,
            // which merges overlapping voids.
            cursor = Math.Max(cursor, right);
        }
        if (right_mm > cursor) webs.Add((cursor, right_mm));
        return webs.ToImmutable();
    }

    /// <summary>The places to try in a course, widest gap first — each gap's centre first, then alternating either side by the step.</summary>
    private static IEnumerable<double> PlacesToTryAt(ImmutableArray<(double X_mm, double Y_mm)> existing, double height, ImmutableArray<(double X_mm, double Y_mm)> webs, double step_mm)
    {
        // Each gap yields max(1, floor(width / 2 / step)) rings of offsets. For example, a 100 mm
        // gap centred at 50 with a 20 mm step tries 50, then 70 and 30.
        return webs
            .SelectMany(web => GapsIn(existing, height, web.X_mm, web.Y_mm))
            .OrderByDescending(gap => gap.Width_mm)
            .SelectMany(gap => Enumerable.Range(0, Math.Max(1, (int)(gap.Width_mm / 2d / step_mm)))
                .SelectMany(index => index == 0 ? [gap.Centre_mm] : (IEnumerable<double>)[gap.Centre_mm + index * step_mm, gap.Centre_mm - index * step_mm]));
    }

    /// <summary>The free spans in a web at a course — from the web's edge to the nearest strand centre, then strand to strand, up to the other edge.</summary>
    private static IEnumerable<(double Width_mm, double Centre_mm)> GapsIn(ImmutableArray<(double X_mm, double Y_mm)> existing, double height, double left_mm, double right_mm)
    {
        // Only strands on this course (within 0.05 mm) and strictly inside the web split it. For
        // example, web 0–300 with strands at 100 and 200 gives three 100 mm gaps centred at 50,
        // 150 and 250.
        List<double> marks = [left_mm];
        marks.AddRange(existing.Where(position => Math.Abs(position.Y_mm - height) < 0.05 && position.X_mm > left_mm && position.X_mm < right_mm).Select(position => position.X_mm).Order());
        marks.Add(right_mm);
        return marks.Zip(marks.Skip(1), (left, right) => (Width_mm: right - left, Centre_mm: (left + right) / 2d));
    }

    [ReactiveCommand]
    private void RemoveOwnStrand(StrandRowViewModel strand)
    {
        // A null row is ignored.
        if (strand is not null) RemoveOwnStrands([strand.Id]);
    }

    [ReactiveCommand]
    private void RemoveSelectedOwnStrands(IList? selected)
    {
        // A null selection or non-row items remove nothing, and the early return below then
        // applies.
        RemoveOwnStrands([.. (selected ?? Array.Empty<object>()).OfType<StrandRowViewModel>().Select(row => row.Id)]);
    }

    private void RemoveOwnStrands(System.Collections.Immutable.ImmutableHashSet<Guid> ids)
    {
        ImmutableArray<OwnStrandEdit> kept = OwnStrandRows.Where(row => !ids.Contains(row.Id)).Select(PositionOf).ToImmutableArray();
        // If no id matched, nothing changes and no refusal is set.
        if (kept.Length == OwnStrandRows.Count) return;
        if (kept.IsEmpty)
        {
            OwnStrandsRefusal = "The strands were not removed: an own layout keeps at least one strand. Leave one in the table.";
            return;
        }
        // The remaining strands are re-placed through the shared placement path, with no refusal
        // message.
        PlaceOwnStrands(kept, refused: null);
    }
}
