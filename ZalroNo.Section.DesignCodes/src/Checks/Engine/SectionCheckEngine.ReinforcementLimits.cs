using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Insights;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using System.Collections.Immutable;
using ZalroNo.DesignCodes;
using ZalroNo.DesignCodes.Eurocode2;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;
using NetTopologySuite.Geometries;
using Serilog;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// Computes the DesignCheckResult instances for a single input snapshot.
/// </summary>
public static partial class SectionCheckEngine
{
    /// <summary>
    /// Appends the § 13(7) reinforcement limits row to both the rich results panel and the design
    /// check rows. Reports <paramref name="noOrdinarySteel"/> when there is no ordinary
    /// reinforcement to read a percentage of and the member is not prestressed; a
    /// compression-dominated member is handed over to the compression member row.
    /// </summary>
    private static void AppendReinforcementLimitsRow(
        List<DesignCheckResult> results,
        SectionCheckInput basis,
        RichResultsBuilder rich,
        double btFallback_mm,
        double cover_mm,
        double stirrupDiameter,
        MissingInputReason noOrdinarySteel)
    {
        ProjectFacts project = basis.Project;
        MemberType memberType = project.MemberType;
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.DetailingReinforcement);

        // A missing-ordinary-steel reason ends the check only for a non-prestressed member; a
        // prestressed member goes on so that its limits are still resolved.
        if (noOrdinarySteel is not null && !project.IsPrestressed)
        {
            results.Add(ctx.MissingInput(noOrdinarySteel));
            return;
        }

        var section = basis.Section;
        // Only ULS load cases reach the limit resolution.
        var designCases = basis.LoadCases.Where(lc => lc.LimitState == LimitState.ULS).ToList();
        double h = project.SectionHeight_mm;
        double Ac = project.GrossArea_mm2;
        double fyk = project.ReinforcementFyk.Megapascals;
        double fctm = EC2Formulas.fctm(basis.ConcreteGrade.Fck_MPa);
        double fctm_MPa = basis.ConcreteGrade.Fctm_MPa!.Value;

        // No section recovered at all: § 13(7)'s tension area and effective area are read off
        // that section, so neither exists - a missing input, not a "no ordinary tensile
        // reinforcement" one. Only where placement itself refused reports this: otherwise
        // the limit row stays and does its own ordinariness checking.
        if (section is null && project.Detailing.Value.PlacementRefusesTheSection.Value)
        {
            results.Add(ctx.MissingInput(SectionUnavailableReasonFor(basis)));
            return;
        }

        var resolved = ResolveReinforcementLimit(
            section, designCases, Eurocode2.EC2Formulas.fctm(basis.ConcreteGrade.Fck_MPa), basis.ConcreteGrade.Fctm_MPa!.Value, project.ReinforcementFyk.Megapascals,
            Ac, h, memberType, project.MinimumEccentricity, ctx);

        var status = resolved.Status;
        var flexural = resolved.PerCase;
        var withheld = resolved.Grout;

        // Compression dominance is decided after the limits are resolved but before any of them is
        // used, so a compression-dominated member always leaves through the compression row and
        // none of the flexural rows below is added.
        IDesignCase? compressed = CompressionMemberCombination(ctx);

        if (compressed is not null)
        {
            AppendCompressionMemberRow(results, compressed, status, flexural, withheld, Ac, basis, rich, ctx);
            return;
        }

        // a compression-dominated member with no full-partition section left to evaluate:
        // the limit row stays; the proper reason is the missing data the checks name
        if (status == ReinforcementLimitStatus.NetCompression)
            status = ReinforcementLimitStatus.NoCaseData;

        Eurocode2.Detailing.ReinforcementLimitsResult result;
        StepExpr chartedArea;
        string gradedResultLabel;
        Guid gradedResultId;

        // Only a graded status takes the result, charted area and case from the resolved governing
        // case. Every other status rebuilds the limits from the directly placed tension steel and
        // names no case.
        if (status == ReinforcementLimitStatus.PerCase)
        {
            result = flexural.Result;
            chartedArea = flexural.MaxSteel;
            gradedResultLabel = flexural.Case.Name;
            gradedResultId = flexural.Case.Id;
        }
        else
        {
            // per metre of the member
            var units = PerMetreUnits.For(memberType == MemberType.Slab);

            FlexuralSteel? flexuralSteel = DetailingTensileReinforcement(
                section, project, basis.Prestress?.Tendons, h, cover_mm, stirrupDiameter);
            StepExpr bareFace = ProvidedSteel.TensionPartition.OfBars([], units);

            MinReinforcementArm minArm;
            StepExpr directArea;
            if (flexuralSteel is { } steel)
            {
                minArm = EC2DetailingChecker.BuildUniaxialMinReinforcement(
                    btFallback_mm, steel.D_mm, fctm, fyk, steel.Provided, units);
                directArea = steel.Bars;
            }
            else
            {
                minArm = EC2DetailingChecker.BuildBareTensionFaceMinReinforcement(bareFace);
                directArea = bareFace;
            }

            result = EC2DetailingChecker.BuildReinforcementLimits(
                minArm,
                directArea,
                Ac,
                units,
                basis.DesignCode.NationalAnnex.BeamMaximumReinforcement);

            chartedArea = directArea;
            gradedResultLabel = "-";
            gradedResultId = Guid.Empty;
        }

        // a load combination left outside the partition is the honest referral
        // when the limit section was consulted - say that, with the case in hand
        if (withheld is not null && status != ReinforcementLimitStatus.PerCase)
        {
            // The withheld referral replaces the limit row entirely, and no rich
            // minimum-reinforcement result is set on this path.
            results.Add(ctx.CouldNotEvaluate(gradedResultLabel, gradedResultId, withheld.Caveat) with
            {
                Withheld = withheld,
            });

            return;
        }

        string govReferral = SlabReferral(result.MinArm.Clause, memberType);
        rich.MinReinforcement = new MinReinforcementCheckResult(
            result.MinArm.Minimum,
            result.MinArm.As_provided,
            result.MinArm.ReadsTotal,
            result.As_max,
            ReferenceEquals(result.MinArm.As_provided.Expr, chartedArea) ? null : chartedArea.AsCalcValue<Area>(),
            result.MinArm.IsPassing,
            govReferral,
            ReinforcementRatioBasis.TensionBars,
            EC2InsightGenerator.GrossConcreteArea(Ac, PerMetreUnits.For(memberType == MemberType.Slab)),
            null);
        // Re-clausing is applied twice: to the minimum arm's clause for the rich result, and here
        // to the governing clause for the row. The two can differ when the maximum governs.
        ctx.WithClause(SlabReferral(result.GoverningClause, memberType));
        results.Add(BesideTheGrout(
            ctx,
            ctx.Row(result.UtilizationRatio, gradedResultLabel, gradedResultId, result),
            withheld));
    }

    /// <summary>
    /// Appends the reinforcement limits row of a compression-dominated member, graded against
    /// § 9.5.3's column minimum or, when the project's wall data arrived, § 9.6.2's wall minimum,
    /// together with the matching bar-selection rules.
    /// </summary>
    private static void AppendCompressionMemberRow(
        List<DesignCheckResult> results,
        IDesignCase compressed,
        ReinforcementLimitStatus limitStatus,
        ReinforcementLimitGoverning flexural,
        WithheldCases? grout,
        double Ac_mm2,
        SectionCheckInput basis,
        RichResultsBuilder rich,
        CheckContext<SectionCheckInput, IDesignCase> ctx)
    {
        ProjectFacts project = basis.Project;
        IEurocode2NationalAnnex na = basis.DesignCode.NationalAnnex;

        // per metre of the member: both minimums below read it
        var units = PerMetreUnits.For(project.IsSlab);

        // A compression member's provided steel sums every bar in the member's extent, tension
        // face and compression face alike.
        StepExpr providedSteel = basis.Section is { } providedSection
            ? ProvidedSteelOf(ProvidedSteel.Total, providedSection, providedSection.LumpedReinforcementGeometries.Select(bar => bar.Geom), project)
            : ProvidedSteelOf(ProvidedSteel.Total, project);

        // § 9.6.2's wall minimum arm replaces § 9.5.3's column arm where the substance is a
        // wall (§ 9.6.3's horizontal mesh is not checked) - the maximum moves to the
        // Wall-keyed family with it
        WallReading? wall = project.Detailing.Value.Wall.Value;
        bool isWall = wall is not null;
        // The wall arm reads only the gross area and the provided steel. The column arm also reads
        // the compression case's axial force and fyd, built from fyk and the code's steel safety
        // factor.
        var asmin = isWall
            ? EC2DetailingChecker.BuildWallMinReinforcement(na.WallMinimumVerticalReinforcement, Ac_mm2, providedSteel, units)
            : EC2DetailingChecker.BuildCompressionMemberMinReinforcement(
                na.ColumnMinimumReinforcement,
                compressed.Forces.N_kN * NibStrip_mm,
                MaterialExprs.Fyd(project.ReinforcementFyk, basis.DesignCode.GetSteelSafetyFactor()).Expr,
                Ac_mm2,
                providedSteel,
                units);
        var maxArm = isWall ? MaximumReinforcementLimit.Wall(na.WallMaximumVerticalReinforcement) : MaximumReinforcementLimit.CompressionMember(na.ColumnMaximumReinforcement);
        var affixedCopy = isWall
            ? DetailingCopy.TreatedAsWall(compressed.Name, compressed.Forces.N_kN, units.ForceLabel)
            : DetailingCopy.TreatedAsCompressionMember(compressed.Name, compressed.Forces.N_kN, units.ForceLabel);
        MinReinforcementArm minReinforcementArm = asmin;

        IDesignCase? caseForResult = compressed;
        // Graded flexural limits are combined with the compression minimum, and the larger of the
        // two governs. Where the flexural arm governs, the row's case switches to the flexural
        // case; the copy names the flexural case whichever arm governs.
        if (limitStatus == ReinforcementLimitStatus.PerCase)
        {
            var combined = new LargerOfTwoMinReinforcement(asmin, flexural.Result.MinArm);
            minReinforcementArm = combined;
            // the row carries only one case reference; the rich results keep
            // both arms' clauses for the contributor-trail display
            if (combined.Governing is not CompressionMemberMinReinforcement)
                caseForResult = flexural.Case;
            affixedCopy = DetailingCopy.AlsoFlexural(affixedCopy, flexural.Case.Name);
        }

        var minArm = minReinforcementArm;
        StepExpr chartedArea = providedSteel;
        LongitudinalBarRule[] barRules = wall is not null
            ? WallBarRules(wall, asmin.AsMinStep, units)
            : CompressionMemberBarRules(project, na, rich.FireColumnBarAxisDistance_mm);
        var result = EC2DetailingChecker.BuildReinforcementLimits(
            minArm,
            chartedArea,
            Ac_mm2,
            units,
            maxArm,
            barRules);

        string casename;
        Guid guid;
        // When a limit surface governs, the row names no case: "-" and an empty id, even though a
        // compression case was found.
        if (result.GoverningLimit != LongitudinalReinforcementLimit.MinimumArea)
        {
            guid = Guid.Empty;
            casename = "-";
        }
        else
        {
            casename = caseForResult.Name;
            guid = caseForResult.Id;
        }
        string govReferral = SlabReferral(minArm.Clause, project.MemberType);
        // For a combined arm, the ratio basis and the ratio area follow the arm that governed, not
        // the combined wrapper, so a governing flexural arm reports tension bars.
        var governingMin = minArm is LargerOfTwoMinReinforcement combo ? combo.Governing : minArm;
        rich.MinReinforcement = new MinReinforcementCheckResult(
            minArm.Minimum,
            minArm.As_provided,
            minArm.ReadsTotal,
            result.As_max,
            chartedArea.AsCalcValue<Area>(),
            minArm.IsPassing,
            govReferral,
            // what the governing arm actually read - never a hard-coded member name: this
            // member holds both a column or wall arm and possibly a flexural one, and the
            // reinforcement-ratio result's basis must follow whichever one governed
            !governingMin.ReadsTotal ? ReinforcementRatioBasis.TensionBars
                : isWall ? ReinforcementRatioBasis.Wall : ReinforcementRatioBasis.CompressionMember,
            governingMin is DirectMinReinforcement direct
                ? direct.ClauseRatioArea
                : EC2InsightGenerator.GrossConcreteArea(Ac_mm2, units),
            asmin);
        ctx.WithClause(SlabReferral(result.GoverningClause, project.MemberType));
        results.Add(BesideTheGrout(
            ctx,
            ctx.Row(
                result.UtilizationRatio,
                casename,
                guid,
                result,
                isWall ? affixedCopy + " EC2 9.6.3 horizontal reinforcement is not checked." : affixedCopy),
            grout));
    }

    /// <summary>
    /// The bar-selection rules a compression member's provided steel is graded against,
    /// built from the project's own reinforcement layout measurements: § 8.2(1)'s
    /// minimum diameter off the thinnest bar actually placed, the link diameter off the
    /// project's links or, without them, off the thickest bar; and § 9.5.2(4)'s corner-bar
    /// provision off the per-corner count along the outline's own corner ordering.
    /// </summary>
    private static LongitudinalBarRule[] CompressionMemberBarRules(ProjectFacts project, IEurocode2NationalAnnex na, double? fireAxisDistance_mm)
    {
        var reading = project.Detailing.Value;
        var bars = reading.Bars;

        // no placed bar measurement to grade against a selected-bar rule
        if (bars.Count == 0) return [];

        var minimumDiameter = EC2DetailingChecker.BuildMinimumBarDiameter(na.ColumnMinimumBarDiameter, bars.Min(b => b.Diameter_mm));
        // The links' own diameter is used only when links are enabled; otherwise the column
        // minimum link diameter is derived from the thickest placed bar.
        double link = reading.Links.IsEnabled ? reading.Links.Diameter_mm : EC2DetailingChecker.ColumnMinimumLinkDiameter(bars.Max(b => b.Diameter_mm)).Evaluate();

        // the graded axis distance for the fire checks, already resolved upstream
        // by the rich-results builder
        double cover = reading.NominalCover.Required_mm(link) + link;
        var (totalPerCorner, fireOnlyPerCorner) = ColumnCornerBars.Count(
            (Polygon)reading.GrossOutline.Value!, bars, cover, fireAxisDistance_mm);

        if (totalPerCorner == 0)
        {
            // No corner bar counted: a two- or three-bar column is graded on its bar
            // count; a layout of four or more bars keeps only the minimum diameter.
            if (bars.Count < 4) return [minimumDiameter, EC2DetailingChecker.BuildCircularBarCount(bars.Count)];
            return [minimumDiameter];
        }

        // When every corner bar counted is a fire-only bar, the corner rule is dropped and only
        // the minimum diameter remains.
        return totalPerCorner == fireOnlyPerCorner
            ? [minimumDiameter]
            : [minimumDiameter, EC2DetailingChecker.BuildPolygonalCornerBars(totalPerCorner, fireOnlyPerCorner)];
    }

    /// <summary>
    /// The bar-selection rules a wall's provided steel is graded against, built from
    /// the project's own wall-face measurements: the vertical bar spacing off the widest gap
    /// measured on any face, when one was measured, and, where the smallest face carries less
    /// than half of the wall's steel, that face's area against the vertical minimum.
    /// </summary>
    private static LongitudinalBarRule[] WallBarRules(WallReading wall, StepExpr asVmin, PerMetreUnits units)
    {
        var (thickness_mm, faces) = wall;
        // Max over nullable values skips nulls and yields null when no face measured a gap, and in
        // that case the spacing rule is omitted.
        LongitudinalBarRule[] rules = faces.Max(f => f.WidestGap_mm) is double widestFace
            ? [EC2DetailingChecker.BuildWallVerticalBarSpacing(thickness_mm, widestFace)]
            : [];

        // Faces must not be empty, because Min over non-nullable doubles throws
        // InvalidOperationException on an empty sequence.
        double minimumFace = faces.Min(f => f.Area_mm2);
        // Example: faces of 400 and 600 mm² total 1000 mm², half of which is 500 mm². 400 falls
        // below that less the tolerance, so the face-area rule is added.
        if (minimumFace >= faces.Sum(f => f.Area_mm2) / 2 - PureTensionMomentToleranceKNm)
            return rules; // balanced - the minimum face is half the wall, the plain formula

        var lopsided = EC2DetailingChecker.BuildWallFaceArea(asVmin, minimumFace, units);
        // The face-area rule is placed ahead of the spacing rule.
        return [lopsided, .. rules];
    }

    /// <summary>
    /// Picks the compression-dominated member case among the ULS design cases, or
    /// null when the member is not compression-dominated (the flexural § 13(7) limits
    /// come back). The whole-member nuance: the largest compression anywhere in
    /// the set decides the membership.
    /// </summary>
    private static IDesignCase? CompressionMemberCombination(CheckContext<SectionCheckInput, IDesignCase> ctx)
        => CompressionMemberCombination(RegimeBasis(ctx.Basis), ctx.ResistanceCases());

    /// <summary>
    /// The whole-member compression nuance: the largest compression
    /// anywhere in the exercised ULS cases decides the membership, whatever the
    /// case that carries it.
    /// </summary>
    private static TCase? CompressionMemberCombination<TCase>(ForceRegimeBasis regime, IEnumerable<TCase> ulsCases) where TCase : class, IDesignCase
    {
        var compressed = LargestUlsCompression(regime, ulsCases);
        // The largest ULS compression may still not be a net compression, so only a case whose
        // regime is Compression is returned.
        return compressed is not null && regime.Of(compressed) is ForceRegime.Compression ? compressed : null;
    }

    /// <summary>
    /// The compression member case: none for a wall, otherwise the largest ULS compression
    /// when it is a net compression.
    /// </summary>
    internal static TCase? CompressionMemberCase<TCase>(ForceRegimeBasis regime, bool isWall, IEnumerable<TCase> ulsCases) where TCase : class, IDesignCase
        => isWall ? null : CompressionMemberCombination(regime, ulsCases);

    private static IDesignCase? CompressionMemberCase(CheckContext<SectionCheckInput, IDesignCase> ctx)
        => CompressionMemberCase(RegimeBasis(ctx.Basis), ctx.Basis.Project.Detailing.Value.Wall.Value is not null, ctx.ResistanceCases());

    /// <summary>
    /// The affixed copy naming the given case as the compression member's governing case.
    /// </summary>
    private static string ColumnRegime(IDesignCase column, ProjectFacts project)
        => DetailingCopy.TreatedAsCompressionMember(column.Name, column.Forces.N_kN, PerMetreUnits.For(project.IsSlab).ForceLabel);

    /// <summary>
    /// Re-clauses the beam minimum-reinforcement clauses § 9.2.1.1(1) and (3) as a slab's
    /// § 9.3.1.1(1); any other clause, and any clause of another member type, is kept.
    /// </summary>
    private static string SlabReferral(string clause, MemberType memberType)
        => memberType == MemberType.Slab && (clause == "9.2.1.1(1)" || clause == "9.2.1.1(3)") ? "9.3.1.1(1)" : clause;

    /// <summary>
    /// Slab member detailing checks: § 13(7) minimum and maximum reinforcement,
    /// § 8.2(2) bar spacing, tendon spacing, § 9.3.1.1 maximum spacing and cover.
    /// </summary>
    private static List<DesignCheckResult> CalculateSlabDetailingChecks(SectionCheckInput basis, RichResultsBuilder rich)
    {
        List<DesignCheckResult> results = [];
        DetailingReading reading = basis.Project.Detailing.Value;
        ProjectFacts project = basis.Project;
        var slabLayers = project.SlabLayers;
        IEurocode2NationalAnnex na = basis.DesignCode.NationalAnnex;

        // § 13(7) applies to a slab exactly as to a beam. Projected
        // unconditionally for a slab basis, before the layer checks' early return.
        CheckContext<SectionCheckInput, IDesignCase> CtxFor(DesignCheckType type) =>
            CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, type);

        double slabCover_mm = reading.NominalCover.Required_mm(null);
        // The limits row runs before the layer guard below, so it is added even without layers. It
        // uses the section width as the fallback width and a zero stirrup diameter, and receives
        // the no-layers reason only when there are no layers.
        AppendReinforcementLimitsRow(results, basis, rich, reading.SectionWidth_mm, slabCover_mm, 0, slabLayers.Count == 0 ? NoSlabLayersReason : null);

        // No measured layers: every
        // slab row placeholders with MissingInput rather than disappearing.
        if (slabLayers.Count == 0)
        {
            // Placeholder rows keep the bar spacing and maximum spacing checks visible when there
            // are no layers.
            results.Add(CtxFor(DesignCheckType.DetailingBarSpacing).WithClause("8.2(2)").MissingInput(NoSlabLayersReason));
            results.Add(CtxFor(DesignCheckType.DetailingSlabMaxSpacing).MissingInput(NoSlabLayersReason));
            // Tendon spacing is added at the same position in both branches, so the row order is
            // the same with or without layers.
            TendonSpacingRow.AddTo(results, basis, rich);
            // Cover has a row to hold either way: project cover is a value with a source trail,
            // not a measurement - §§ 4.4.1.2(3)/(6) grade it against exposure and fire, and
            // presentation places the class on screen regardless of whether any bar is drawn.
            results.Add(reading.HasMeasurableCoverElement
                ? CoverRow(basis, rich)
                : CtxFor(DesignCheckType.DetailingCover).MissingInput(NoSlabLayersReason));
            return results;
        }

        var barSpacing = CtxFor(DesignCheckType.DetailingBarSpacing).WithClause("8.2(2)");
        // A missing clear-spacing reading is reported as nothing to check, not as a missing input.
        if (reading.SlabMinClearSpacing.Value is var (bs_c, h_f, dg_c, phi_mp_c, relation))
        {
            var sl = EC2DetailingChecker.BuildMinimumBarSpacing(phi_mp_c, bs_c, project.MaxAggregateSize_mm, na.BarClearSpacingK1, relation);
            results.Add(barSpacing.GeometryRow(sl.UtilizationRatio, sl));
        }
        else results.Add(barSpacing.NothingToCheck("No bar pair to evaluate"));

        TendonSpacingRow.AddTo(results, basis, rich);

        var maxSp = CtxFor(DesignCheckType.DetailingSlabMaxSpacing);
        // Only the widest layer spacing is graded, so one row covers every layer.
        double highest = slabLayers.Max(l => l.Spacing_mm);
        var maxSpacing = na.SlabMaxSpacing;
        bool peakFlexural = reading.MaxMomentOrConcentratedLoadRegion;
        // A maximum-moment or concentrated-load region takes both the peak depth factor and the
        // peak cap; elsewhere both normal values apply.
        double factor = peakFlexural ? maxSpacing.PeakDepthFactor : maxSpacing.NormalDepthFactor;
        double cap = (peakFlexural ? maxSpacing.PeakCap : maxSpacing.NormalCap).Millimeters;
        var msp = EC2DetailingChecker.BuildSlabMaxBarSpacing(highest, project.SectionHeight_mm, factor, cap);
        results.Add(maxSp.GeometryRow(msp.UtilizationRatio, msp));

        // Cover has a row to hold either way: project cover is a value with a source trail,
        // not a measurement - §§ 4.4.1.2(3)/(6) grade it against exposure and fire, and
        // presentation places the class on screen regardless of whether any bar is drawn.
        results.Add(CoverRow(basis, rich));

        return results;
    }    
}
