/*
 * Reads the cover of each prestressing strand in a hollow-core slab against the concrete faces
 * around it, and turns that reading into cover demands and per-strand judgements. Of builds an
 * instance only for a hollow-core slab with discrete strands whose outline and faces resolve. It
 * captures the faces, the first strand's diameter as footprint, the exposed-face demand, the
 * national-annex cover tolerance, any tested layout and the clear-spacing limit. Judge measures
 * each strand's nearest neighbour and derives the splitting demand from that distance, and
 * RowJudgements and JudgeAll run Judge over every strand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services.CoverFix;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.EN1168;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using NetTopologySuite.Geometries;
using UnitsNet;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// The per-strand cover reading of a hollow-core section — the arc-by-arc ring, local stand-off and short extent each
/// strand against its own cover, so the arcs along the internal voids are judged truthfully — and the spacing facet
/// that reading carries to any cover control given it.
/// </summary>
public sealed class HollowCoreStrandCover
{
    /// <summary>
    /// Cover tolerance added on top of the splitting cover in Demand.
    /// </summary>
    private readonly double _deltaCDev_mm;
    /// <summary>
    /// Clear spacing from the tendon-spacing rule, the larger of its horizontal and vertical
    /// limits.
    /// </summary>
    private readonly double _clearSpacing_mm;

    private HollowCoreStrandCover(HollowCoreFaces faces, double footprint_mm, CoverDemand exposed,
        double deltaCDev_mm, ProducersEvidence? testedLayout,
        IReadOnlyList<OccupancyDisk> strands, double clearSpacing_mm)
    {
        Faces = faces;
        Footprint_mm = footprint_mm;
        Exposed = exposed;
        _deltaCDev_mm = deltaCDev_mm;
        TestedLayout = testedLayout;
        Strands = strands;
        _clearSpacing_mm = clearSpacing_mm;
    }

    /// <summary>
    /// Example: a 12.5 mm footprint with 20 mm clear spacing gives max(37.5, 32.5) = 37.5 mm.
    /// </summary>
    public double FullSpacing_mm => System.Math.Max(3 * Footprint_mm, Footprint_mm + _clearSpacing_mm);

    /// <summary>
    /// Splitting demand computed with no neighbour spacing handed to the splitting rule.
    /// </summary>
    public CoverDemand SplittingAtFullSpacing => SplittingDemand(null);

    public static HollowCoreStrandCover? Of(ApplicationState state)
    {
        if (state.MemberType != MemberType.HollowCoreSlab
            || state.Prestressing.Layout is not DiscreteStrands { Strands: { IsEmpty: false } })
        {
            return null;
        }

        var outline = SectionConcreteSurface.OutlineOf(state.Geometry);
        if (outline is null)
        {
            return null;
        }

        var cut = state.Geometry.CitationOf()?.Cut?.Edge;
        var faces = HollowCoreFaces.Of(outline, cut);
        if (faces is null)
        {
            return null;
        }

        var strands = ReinforcementOccupancy.PrestressDisks(state.Prestressing).ToList();
        // Only the first disk's kind is checked, and its diameter then stands as the footprint for
        // every strand.
        if (strands[0].Kind != ElementKind.Strand)
        {
            return null;
        }

        return new HollowCoreStrandCover(faces, strands[0].Diameter_mm, CoverAdequacyService.StrandDemandOf(state),
            CoverAdequacyService.ResolveNationalAnnex(state).CoverTolerance.Millimeters,
            StrandPatternStandings.TestedLayout(state.Prestressing), strands,
            ClearSpacingEveryWay_mm(TendonSpacingProjection.Rule(state.Prestressing.System),
                strands[0].Diameter_mm, state.Concrete.MaxAggregateSize_mm));
    }

    /// <summary>The clear spacing a strand needs whichever way its neighbour lies: the larger of the
    /// horizontal and the vertical limit of the rule.</summary>
    private static double ClearSpacingEveryWay_mm(
        ZalroNo.Section.DesignCodes.Eurocode2.TendonSpacingEvaluator.TendonSpacingRule rule, double phi_mm, double aggregate_mm) =>
        Math.Max(
            ZalroNo.Section.DesignCodes.Eurocode2.TendonSpacingEvaluator.SpacingDirection.Horizontal.Limit_mm(rule, phi_mm, aggregate_mm),
            ZalroNo.Section.DesignCodes.Eurocode2.TendonSpacingEvaluator.SpacingDirection.Vertical.Limit_mm(rule, phi_mm, aggregate_mm));

    public HollowCoreFaces Faces { get; }
    public double Footprint_mm { get; }
    public CoverDemand Exposed { get; }

    public bool CarriesTestEvidence => TestedLayout is not null;

    public ProducersEvidence? TestedLayout { get; }
    public IReadOnlyList<OccupancyDisk> Strands { get; }

    public CoverPlacementRegion PlacementRegionIn(CoverPlacementRegions regions) =>
        regions.For(Faces, Exposed.PlacementMm, SplittingAtFullSpacing.PlacementMm, Footprint_mm);

    public IReadOnlyDictionary<Guid, StrandFaceJudgement> RowJudgements(CoverPlacementRegions regions)
    {
        var region = PlacementRegionIn(regions);
        // ToDictionary throws if two strands share an Id.
        return Strands.ToDictionary(
            s => s.Id,
            s =>
            {
                var cover = Judge(s, Strands);
                var (shortfall, requires) = cover.Governing(CarriesTestEvidence);
                // A strand that is short at the sawn face is marked as cast there; otherwise its
                // movability comes from the nearest position in the placement region, found with
                // no other strands as obstacles.
                return new StrandFaceJudgement(shortfall, requires,
                    cover.IsShortAtTheSawnFace
                        ? BarCoverMovability.CastAtSawnFace
                        : BarCoverMovability.From(region.NearestPositionFor(s, Array.Empty<OccupancyDisk>())),
                    CarriesTestEvidence, Exposed.PlacementMm, SplittingAtFullSpacing.PlacementMm);
            });
    }

    public IReadOnlyList<StrandFaceCover> JudgeAll() => [.. Strands.Select(s => Judge(s, Strands))];

    public StrandFaceCover Judge(OccupancyDisk strand, IReadOnlyList<OccupancyDisk> strands)
    {
        // Nearest centre-to-centre distance to any other strand: a strand at (0,0) with one
        // neighbour at (30,40) gets 50 mm; Min over no neighbours yields null for a lone strand.
        var spacing = strands
            .Where(o => o.Id != strand.Id)
            .Select(o => (double?)Math.Sqrt(Math.Pow(o.X_mm - strand.X_mm, 2) + Math.Pow(o.Y_mm - strand.Y_mm, 2)))
            .Min();

        var splitting = SplittingCover(spacing);
        return new StrandFaceCover(strand.Id, strand.X_mm, strand.Y_mm,
            Faces.Clearances(strand.X_mm, strand.Y_mm, Footprint_mm),
            Exposed, splitting, Demand(splitting));
    }

    /// <summary>
    /// Splitting is waived only with producer test evidence and when no judged strand falls short
    /// of the exposed minimum at its exposed-face clearance; an empty list passes.
    /// </summary>
    public bool SplittingWaivedForFix(IEnumerable<StrandFaceCover> judged) =>
        CarriesTestEvidence
        && judged.All(j => !j.Exposed.Minimum.IsShortAt(j.Clearances.Exposed_mm));

    private CalcValue<Length> SplittingCover(double? spacing_mm) =>
        En1168SplittingCover.For(
            Length.FromMillimeters(Footprint_mm),
            spacing_mm is { } s ? Length.FromMillimeters(s) : null);

    private CoverDemand SplittingDemand(double? spacing_mm) => Demand(SplittingCover(spacing_mm));

    private CoverDemand Demand(CalcValue<Length> splittingCover)
    {
        // Example: a 25 mm splitting cover with a 10 mm tolerance is owed 35 mm, and placement is
        // the larger of the specified cover for 35 mm and 35 mm itself.
        var splitting_mm = splittingCover.Value.Millimeters + _deltaCDev_mm;
        return new CoverDemand(new CoverMinimum.Owed(splitting_mm),
            Math.Max(CoverAdequacyService.ToSpecifiedCover_mm(splitting_mm), splitting_mm));
    }
}
