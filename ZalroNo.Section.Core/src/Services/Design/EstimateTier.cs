using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.State;
using UnitsNet;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// Fast analytic estimate of a candidate's design check utilizations: the surface-free checks
/// are run as they are, and bending, torsion, serviceability and shear are scored from
/// closed-form estimators instead of the full analysis.
/// </summary>
/// <remarks>
/// Estimated resistances are inflated by a margin, so an estimate never guarantees
/// feasibility on its own.
/// </remarks>
public static class EstimateTier
{
    // Inflation applied to estimated resistances so that estimator error does not reject
    // designs that are feasible.
    private const double TorsionMargin = 0.12;

    public static EstimateOutcome Evaluate(
        DesignCheckService checks,
        ApplicationState candidate,
        ConcreteSection section,
        DesignContext context)
    {
        // The snapshot carries no stress analysis results, so only the surface-free checks can be
        // computed from it; the remaining checks are scored from estimators below.
        var snapshot = new DesignCheckSnapshot(candidate, section, null, ImmutableDictionary<Guid, StressAnalysisResult>.Empty, null, null) { StrandDetailing = new StrandDetailing.Checked() };
        var rows = checks.CalculateSurfaceFreeChecks(snapshot);
        var violation = ConstraintViolation.FromRows(rows);
        // Starts with the checks the surface-free rows measured; Score adds each check an
        // estimator manages to value.
        var scored = ConstraintViolation.Measured(rows).Select(r => r.CheckType).ToHashSet();

        void Score(DesignCheckType check, double? utilization)
        {
            // A null estimate leaves the check unscored and the violation unchanged.
            if (utilization is not { } u) return;
            violation = violation.WithUtilization(check, u);
            scored.Add(check);
        }

        // Without axial compression the reinforcement-only pruner estimate is used; otherwise
        // bending is estimated at each case's own axial load.
        Score(DesignCheckType.UlsBending, context.NoAxialCompression
            ? CandidatePruner.EstimatedBendingUtilization(candidate.Reinforcement, context.PruneContext)
            : EstimatedCompressedBendingUtilization(section, context));

        // Geometry is extracted only when some case carries positive torsion; a null geometry
        // makes every torsion-dependent term below null.
        var torsion = context.MaxT_Ed_kNm > 0
            ? context.DesignCode.ExtractTorsionGeometry(section, DesignCheckService.LinkCoverOf(candidate), DesignCheckService.LinkCageOf(candidate)?.Outline)
            : null;
        var tOnly = EstimateTorsionCapacity(torsion, candidate, section, context);
        Score(DesignCheckType.UlsTorsion, EstimatedTorsionUtilization(tOnly, context));

        foreach (var (check, util) in SlsEstimate.Utilizations(candidate, section, context))
            Score(check, util);

        var faces = new ShearFaces(candidate, section, context);
        var lever = new[]
        {
            (DesignCheckType.UlsShear, EstimatedShearUtilization(faces, candidate, context)),
            (DesignCheckType.UlsShearTorsionInteraction, EstimatedInteractionUtilization(tOnly, faces, context)),
            (DesignCheckType.UlsTorsionLinks, EstimatedLinksUtilization(tOnly, torsion, faces, candidate, context)),
        };
        // Lever terms are dropped when the other checks all pass, one of these terms exceeds one,
        // and the check service withholds a lever case for this snapshot; otherwise all three are
        // scored.
        if (!LeverTermsMayRejectAnOfferedDesign(checks, snapshot, violation, lever))
            foreach (var (check, util) in lever) Score(check, util);

        // Checks missing from the scored set received no utilization from the surface-free rows or
        // the estimators.
        return new EstimateOutcome(violation, scored.ToImmutableHashSet());
    }

    // The shear and torsion terms are left unscored when every other check passes, some term
    // exceeds one and the check service withholds a lever case for the snapshot.
    private static bool LeverTermsMayRejectAnOfferedDesign(
        DesignCheckService checks, DesignCheckSnapshot snapshot, ConstraintViolation others,
        (DesignCheckType Check, double? Utilization)[] lever)
        => others.IsFeasible
           && lever.Any(l => l.Utilization is > 1.0)
           && checks.WithholdsALeverCase(snapshot);

    /// <summary>
    /// Bending utilization estimated at each case's own axial load, worst case taken.
    /// <c>null</c> where there are no bending actions or no estimator for the section.
    /// </summary>
    private static double? EstimatedCompressedBendingUtilization(ConcreteSection section, DesignContext ctx)
    {
        if (ctx.BendingActions.IsEmpty) return null;
        // Converts MPa to Pa; for example, 20 MPa becomes 2e7 Pa.
        var estimator = EC2AxialBendingEstimator.For(section, ctx.F_cd_MPa * 1e6);
        if (estimator is null) return null;
        return ctx.BendingActions
            .Select(actions => UlsDesignActions.For(actions, section, ctx.MemberType, ctx.MinimumEccentricity))
            .Max(actions => estimator.EstimateUtilization(actions, ctx.UlsLoadPath)) / 1.05;
    }

    private static double? EstimatedShearUtilization(ShearFaces faces, ApplicationState candidate, DesignContext ctx)
    {
        if (ctx.MostTensileN_Ed_kN > 0) return null;  // no estimate under axial tension

        // Links are resolved once per axis, outside the per-case loop.
        var linksY = ProvidedLinks(candidate, ShearAxis.Vy);
        var linksX = ProvidedLinks(candidate, ShearAxis.Vx);
        // Max over nullable values ignores nulls and returns null when no case yields an estimate.
        return ctx.UlsActions.Max(actions => WorseAxis(actions, (axis, v_Ed_kN) =>
        {
            var assigned = faces.Of(actions, axis) with { Links = axis == ShearAxis.Vy ? linksY : linksX };
            // For example, a 100 kN capacity is inflated to 112 kN, so 120 kN of shear scores
            // about 1.07.
            return EC2ShearEstimator.EstimateShearCapacity(assigned) is { } r
                ? Ratio(v_Ed_kN, Inflated(r.Kilonewtons, TorsionMargin))
                : null;
        }));
    }

    private static double? EstimatedTorsionUtilization(TorsionEstimate? torsion, DesignContext ctx)
    {
        if (torsion is null || ctx.MaxT_Ed_kNm <= 0 || ctx.MostTensileN_Ed_kN > 0) return null;
        // For example, T_Ed 30 kNm against a T_Rdmax of 25 kNm, inflated to 28 kNm, scores about
        // 1.07.
        return Ratio(ctx.MaxT_Ed_kNm, Inflated(torsion.T_Rdmax.KilonewtonMeters, TorsionMargin));
    }

    /// <summary>
    /// Shear–torsion interaction per case with torsion, on the worse axis: the torsion gate term
    /// plus the shear ratio against the concrete shear capacity where that sum stays within one,
    /// otherwise the code's interaction of the torsion and shear strut terms. The worst case
    /// governs.
    /// </summary>
    private static double? EstimatedInteractionUtilization(TorsionEstimate? torsion, ShearFaces faces, DesignContext ctx)
    {
        if (torsion is null || ctx.MostTensileN_Ed_kN > 0) return null;

        double? governing = null;
        foreach (var actions in ctx.UlsActions)
        {
            // Cases without positive torsion are skipped; if none has torsion the result stays
            // null.
            if (actions.T_kNm <= 0) continue;
            var gateTerm = Ratio(actions.T_kNm, Inflated(torsion.T_Rdc.KilonewtonMeters, TorsionMargin));
            var strutTerm = Ratio(actions.T_kNm, Inflated(torsion.T_Rdmax.KilonewtonMeters, TorsionMargin));
            var caseTerm = WorseAxis(actions, (axis, v_Ed_kN) =>
            {
                var inputs = faces.Of(actions, axis);
                if (EC2ShearEstimator.EstimateShearCapacity(inputs) is not { } v_Rd_s) return null;
                if (EC2ShearEstimator.EstimateStrutCapacity(inputs) is not { } v_Rd_max) return null;
                // The gate sum pairs T_Rdc with the shear capacity, while the code interaction
                // pairs T_Rdmax with the strut capacity.
                var weight = gateTerm + Ratio(v_Ed_kN, Inflated(v_Rd_s.Kilonewtons, TorsionMargin));
                if (weight <= 1.0) return weight;
                return ctx.DesignCode.Version.ShearTorsionInteraction(
                    new DomainObjects.Expressions.Const(strutTerm),
                    new DomainObjects.Expressions.Const(Ratio(v_Ed_kN, Inflated(v_Rd_max.Kilonewtons, TorsionMargin)))).Value;
            });
            // Keeps the worst case; cases where neither axis yields an estimate are ignored.
            if (caseTerm is { } t && (governing is not { } g || t > g)) governing = t;
        }
        return governing;
    }

    /// <summary>
    /// Combined link utilization per case with torsion: the links' shear share plus the torsion
    /// against the link resistance <c>T_Rds</c>, worst case taken. <c>null</c> where torsion
    /// cannot be estimated, under axial tension, or where the link resistance is unknown.
    /// </summary>
    private static double? EstimatedLinksUtilization(
        TorsionEstimate? torsion, SectionTorsionGeometry? geometry,
        ShearFaces faces, ApplicationState candidate, DesignContext ctx)
    {
        if (torsion is null || geometry is null || ctx.MostTensileN_Ed_kN > 0) return null;

        // A cage with no closed link gives 0, so Ratio yields infinity and condemns every torsion
        // case.
        if (LinkResistance_kNm(candidate, geometry, ctx) is not { } T_Rds_kNm) return null;
        // Cases returning null, such as those without torsion or where torsion may be neglected,
        // are ignored by Max.
        return ctx.UlsActions.Max(actions => CaseLinksUtilization(actions, torsion, T_Rds_kNm, faces, candidate));
    }

    /// <summary>
    /// Torsion resistance of the closed link. A cage without a closed link gives <c>0</c>, so the
    /// case is condemned; cages the estimator cannot resolve give <c>null</c>.
    /// </summary>
    private static double? LinkResistance_kNm(ApplicationState candidate, SectionTorsionGeometry geometry, DesignContext ctx)
        => TorsionLinkCage.For(DesignCheckService.LinkCageOf(candidate), geometry) switch
        {
            TorsionLinkCage.Closes { Link: var link } => EC2TorsionEstimator.LinkResistance(ctx.DesignCode.Version.TorsionReinforcement,
                geometry.SubSections[link.SubSectionIndex], candidate.DesignCheckSettings.CotTheta, link.Leg, ctx.GammaSteel).KilonewtonMeters,
            TorsionLinkCage.NoClosedLink => 0,
            TorsionLinkCage.WiderThanEveryRectangleItCrosses => null,
            TorsionLinkCage.EnclosesSeveralRectanglesEqually => null,
        };

    private static double? CaseLinksUtilization(UlsCaseActions actions, TorsionEstimate torsion, double T_Rds_kNm, ShearFaces faces, ApplicationState candidate)
    {
        if (actions.T_kNm <= 0) return null;
        var gateTerm = Ratio(actions.T_kNm, Inflated(torsion.T_Rdc.KilonewtonMeters, TorsionMargin));

        var axes = AxisLinksShares(actions, faces, candidate, gateTerm);
        if (axes is null) return null;
        // Where torsion may be neglected, the case contributes no combined link utilization.
        if (MayNeglectTorsion(axes, gateTerm)) return null;

        // With no loaded axis only the torsion term against T_Rds remains.
        return axes.Select(a => a.Utilization).DefaultIfEmpty(0).Max()
             + Ratio(actions.T_kNm, Inflated(T_Rds_kNm, TorsionMargin));
    }

    /// <summary>
    /// Torsion may be neglected when every loaded axis has a face whose gate term plus shear
    /// ratio stays within one, or, with no loaded axis, when the gate term alone does.
    /// </summary>
    private static bool MayNeglectTorsion(List<(bool FloorSpeaks, double Utilization)> axes, double gateTerm)
        => axes.Count > 0 ? axes.All(a => a.FloorSpeaks) : gateTerm <= 1.0;

    private static List<(bool FloorSpeaks, double Utilization)>? AxisLinksShares(
        UlsCaseActions actions, ShearFaces faces, ApplicationState candidate, double gateTerm)
    {
        // Only axes with positive shear demand are assessed.
        var axes = new[] { (ShearAxis.Vy, actions.Vy_kN), (ShearAxis.Vx, actions.Vx_kN) }
            .Where(a => a.Item2 > 0)
            .Select(a => AxisLinksShare(faces, candidate, gateTerm, a.Item1, a.Item2))
            .ToList();
        // A single axis that cannot be estimated voids the whole case.
        return axes.Any(a => a is null) ? null : axes.Select(a => a!.Value).ToList();
    }

    /// <summary>
    /// One axis's share over the distinct faces of the cases: whether any face's gate term plus
    /// shear ratio stays within one, and the least shear utilization with the provided links
    /// (<c>0</c> without links). <c>null</c> where a face's shear capacity cannot be estimated.
    /// </summary>
    private static (bool FloorSpeaks, double Utilization)? AxisLinksShare(
        ShearFaces faces, ApplicationState candidate, double gateTerm, ShearAxis axis, double V_Ed_kN)
    {
        var links = ProvidedLinks(candidate, axis);
        var floorSpeaks = false;
        // Called only per case of UlsActions, so at least one face is visited and the infinity is
        // always replaced.
        var utilization = double.PositiveInfinity;
        foreach (var inputs in faces.OfEveryCase(axis))
        {
            if (EC2ShearEstimator.EstimateShearCapacity(inputs) is not { } v_Rd_s) return null;
            // Uses the cached inputs, which carry no links, so this tests the concrete shear
            // capacity alone.
            floorSpeaks |= gateTerm + Ratio(V_Ed_kN, Inflated(v_Rd_s.Kilonewtons, TorsionMargin)) <= 1.0;
            // Without links, or where the capacity with links cannot be estimated, the share is 0;
            // the least share across faces is kept.
            var u = links is null ? 0 : EC2ShearEstimator.EstimateShearCapacity(inputs with { Links = links }) is { } v_With
                ? Ratio(V_Ed_kN, Inflated(v_With.Kilonewtons, TorsionMargin))
                : 0;
            utilization = Math.Min(utilization, u);
        }
        return (floorSpeaks, utilization);
    }

    /// <summary>
    /// EC2 torsion capacity estimate from the section's torsion geometry; <c>null</c> without
    /// a geometry.
    /// </summary>
    private static TorsionEstimate? EstimateTorsionCapacity(
        SectionTorsionGeometry? geometry, ApplicationState candidate, ConcreteSection section, DesignContext ctx)
    {
        if (geometry is null) return null;

        // Design tensile strength from the characteristic value, the concrete partial factor and
        // the annex's alpha_ct.
        var fctd = ((Pressure)MaterialExprs.Fctd(section.ConcreteCharacteristicTensileStrength, ctx.GammaConcrete, ctx.DesignCode.NationalAnnex.AlphaCT)).Megapascals;
        return EC2TorsionEstimator.EstimateTorsionCapacity(new TorsionEstimateInputs
        {
            CrushingAkTef_mm3 = geometry.CrushingWallProduct_mm3(TorsionLinkCage.DistributionFor(DesignCheckService.LinkCageOf(candidate), geometry)),
            CrackingAkTef_mm3 = geometry.CrackingWallProduct_mm3,
            Fck_MPa = ctx.F_ck_MPa,
            Fcd_MPa = ctx.F_cd_MPa,
            Fctd_MPa = fctd,
            Ac_mm2 = SectionAxialStress.GrossConcreteArea(section).SquareMillimeters,
            N_Ed_N = ctx.MostCompressiveN_Ed_kN * 1000,
            CotTheta = candidate.DesignCheckSettings.CotTheta,
            CarriesPrestress = section is PrestressedSection,
            Crushing = ctx.DesignCode.Version.TorsionCrushing,
            WallSteel = DesignCheckService.WallSteelOf(candidate),
            GammaS = ctx.GammaSteel,
        });
    }

    /// <summary>
    /// Shear estimator inputs for one axis and tension partition; links are left out here and
    /// supplied where they are used.
    /// </summary>
    private static ShearEstimateInputs ShearInputs(
        ApplicationState candidate, ConcreteSection section, DesignContext ctx, ShearAxis axis, ShearTensilePartition partition)
        => new()
        {
            Bw_mm = axis == ShearAxis.Vy ? ctx.Width_mm : ctx.Height_mm,
            D_mm = partition.D.Millimeters,
            TensionSets = EffectiveDepthCalculator.NeutralAxisTensionSets(section, partition, axis),
            Ac_mm2 = SectionAxialStress.GrossConcreteArea(section).SquareMillimeters,
            N_Ed_N = ctx.MostCompressiveN_Ed_kN * 1000,
            Fck_MPa = ctx.F_ck_MPa,
            Fcd_MPa = ctx.F_cd_MPa,
            CotTheta = candidate.DesignCheckSettings.CotTheta,
            CotThetaMax = AnnexStrutAngle.Flattest(ctx.DesignCode.NationalAnnex, section is PrestressedSection),
            Links = null,
            GammaC = ctx.GammaConcrete,
            GammaS = ctx.GammaSteel,
            CRdc = ctx.ShearCRdc,
            CvMin = ctx.ShearCvMin,
            ShearConcreteStrengthLimit = ctx.DesignCode.NationalAnnex.ShearConcreteStrengthLimit,
            CarriesPrestress = section is PrestressedSection,
        };

    private static EstimatedLinks? ProvidedLinks(ApplicationState candidate, ShearAxis axis)
        => DesignCheckService.BuildProvidedStirrupsForAxis(candidate, axis) is { } provided
            ? new EstimatedLinks(provided.A_sw.SquareMillimeters, provided.Spacing.Millimeters, provided.F_ywk.Megapascals)
            : null;

    /// <summary>
    /// The worse of the two axes' values; an axis without shear demand contributes nothing.
    /// </summary>
    private static double? WorseAxis(UlsCaseActions actions, Func<ShearAxis, double, double?> forAxis)
        => new[]
        {
            actions.Vy_kN > 0 ? forAxis(ShearAxis.Vy, actions.Vy_kN) : null,
            actions.Vx_kN > 0 ? forAxis(ShearAxis.Vx, actions.Vx_kN) : null,
        }.Max();

    /// <summary>
    /// With the 0.12 margin, a resistance of 50 becomes 56.
    /// </summary>
    private static double Inflated(double resistance, double margin) => resistance * (1 + margin);

    /// <summary>
    /// A zero or negative resistance gives infinity, so the check fails instead of dividing by
    /// zero.
    /// </summary>
    private static double Ratio(double demand, double resistance)
        => resistance > 0 ? demand / resistance : double.PositiveInfinity;

    /// <summary>
    /// Shear estimator inputs per axis and compressed face, memoized.
    /// </summary>
    private sealed class ShearFaces
    {
        /// <summary>
        /// Keyed by axis and compressed face, so it holds at most four entries.
        /// </summary>
        private readonly Dictionary<(ShearAxis, bool), ShearEstimateInputs> _inputs = new();

        public ShearFaces(ApplicationState candidate, ConcreteSection section, DesignContext ctx)
        {
            _candidate = candidate; _section = section; _ctx = ctx;
        }

        private readonly ApplicationState _candidate;
        private readonly ConcreteSection _section;
        private readonly DesignContext _ctx;

        public ShearEstimateInputs Of(UlsCaseActions actions, ShearAxis axis) => On(axis, CompressesMaxFibre(actions, axis));

        public IEnumerable<ShearEstimateInputs> OfEveryCase(ShearAxis axis)
            => _ctx.UlsActions.Select(a => CompressesMaxFibre(a, axis)).Distinct().Select(face => On(axis, face));

        private static bool CompressesMaxFibre(UlsCaseActions actions, ShearAxis axis)
            => EffectiveDepthCalculator.CompressesMaxFibre(axis, Torque.FromKilonewtonMeters(actions.Mx_kNm), Torque.FromKilonewtonMeters(actions.My_kNm));

        private ShearEstimateInputs On(ShearAxis axis, bool compressionAtMaxFibre)
        {
            // Each shear tensile partition is computed at most once per candidate evaluation.
            if (!_inputs.TryGetValue((axis, compressionAtMaxFibre), out var inputs))
                _inputs[(axis, compressionAtMaxFibre)] = inputs = ShearInputs(_candidate, _section, _ctx, axis,
                    EffectiveDepthCalculator.CalculateShearTensilePartition(_section, axis, compressionAtMaxFibre));
            return inputs;
        }
    }
}
