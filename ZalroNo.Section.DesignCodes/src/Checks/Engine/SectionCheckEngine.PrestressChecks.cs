using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DesignCodes.PrestressLossCalculators;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using UnitsNet;
using UnitsNet.Units;
using static ZalroNo.Section.DesignCodes.Eurocode2.EC2Formulas;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// The check engine — turns the model and the design actions into design check results.
/// </summary>
public static partial class SectionCheckEngine
{
    /// <summary>The tendon band of the tensile zone at cracking, for the minimum-reinforcement check —
    /// <see langword="null"/> when the band has no area.</summary>
    private static SlsMinReinforcementCrackControlCalculator.TendonsAtCracking? TendonsAtCracking(PrestressedSection section,
                                                              IReadOnlyList<StrandStress> band,
                                                              Func<StrandGeometry, Pressure> stressInTheCrackOf,
                                                              IReadOnlyList<CPGeom> tensileZone,
                                                              double xi,
                                                              bool preTensioned,
                                                              bool readInTheStagedState,
                                                              double rInf,
                                                              Pressure proofStress)
    {
        double apEff_mm2 = band.Sum(t => t.Strand.Area.SquareMillimeters);
        // A band with no area contributes nothing. This return must come before the staged reading
        // below, because that reading divides by apEff_mm2.
        if (apEff_mm2 <= 0) return null;
        double proof_MPa = proofStress.Megapascals;

        TendonStressAtZeroConcreteStrain MeasuredWhen()
        {
            if (!readInTheStagedState)
                return TendonStressAtZeroConcreteStrain.AreaWeighted(section, [.. band.Select(t => t.Strand)]);

            // The staged reading uses each strand's recorded stress and its change from zero
            // concrete strain. The other reading is built from the strands alone.
            return InTheUncrackedStagedState(section, band, apEff_mm2);
        }

        // The stress in the crack is area-weighted over the band; the stress held at the proof
        // stress reads only the bonded strands and is null when none is bonded.
        return new SlsMinReinforcementCrackControlCalculator.TendonsAtCracking(
            ApEff_mm2: apEff_mm2,
            Xi: xi,
            PreTensioned: preTensioned,
            SigmaPCracking_MPa: band.Sum(t => stressInTheCrackOf(t.Strand).Megapascals * t.Strand.Area.SquareMillimeters) / apEff_mm2,
            AtZeroConcreteStrain: MeasuredWhen(),
            ActWithinReach_mm2: TensileZoneGeometry.WithinTendonReach(tensileZone, band.Select(t => t.Strand.Geom)).SquareMillimeters,
            ProofStress_MPa: proof_MPa,
            HeldAtProofStress_MPa: band.Any(t => section.BondedStrandGeometries.Contains(t.Strand)) ? band.Where(t => section.BondedStrandGeometries.Contains(t.Strand)).Sum(t => Math.Min(stressInTheCrackOf(t.Strand).Megapascals, proof_MPa) * t.Strand.Area.SquareMillimeters) / band.Where(t => section.BondedStrandGeometries.Contains(t.Strand)).Sum(t => t.Strand.Area.SquareMillimeters) : null,
            PhiP: band.Select(t => EffectiveTensionDepthRule.TendonDiameterStep(t.Strand)).MaxBy(phi => phi.Evaluate()))
        {
            // StrandCount counts bonded and unbonded strands alike. The per-strand area is taken
            // from the first strand, and only when all strands are bonded.
            StrandCount = band.Count,
            AreaPerStrand_mm2 = band.All(t => section.BondedStrandGeometries.Contains(t.Strand)) ? band[0].Strand.Area.SquareMillimeters : null
        };
    }

    /// <summary>Whether a marginal increase of the combination's bending moments lowers the peak uncracked
    /// concrete stress — that is, whether the moment relieves the tensioned face.</summary>
    /// <remarks>
    /// The moments are raised by 0.1% with the axial force held; a combination without moment never qualifies.
    /// </remarks>
    private static bool TheMomentRelievesTheTensionedFace(PrestressedSection section, DesignActions actions, double rInf) =>
        (actions.Mx.NewtonMeters != 0 || actions.My.NewtonMeters != 0)
        && section.PeakUncrackedConcreteStress(actions.N, actions.Mx * 1.001, actions.My * 1.001, rInf)
        < section.PeakUncrackedConcreteStress(actions.N, actions.Mx, actions.My, rInf);

    /// <summary>
    /// The bars of the tensile zone the minimum reinforcement is checked with — their total area A<sub>s</sub>,
    /// their largest diameter and their sizes. <see langword="null"/> when there are no bars.
    /// </summary>
    private static SlsMinReinforcementCrackControlCalculator.BarsInTheZone? BarsInTheZone(IEnumerable<Area> barAreas)
    {
        // The list is materialised so that Count, Sum, Max and the size grouping all read the same
        // bars. Max would throw on no bars, hence the null.
        var bars = barAreas.ToList();
        return bars.Count == 0 ? null
            : new SlsMinReinforcementCrackControlCalculator.BarsInTheZone(
                As_mm2: bars.Sum(area => area.SquareMillimeters),
                PhiS_mm: bars.Max(area => RebarGeometry.DiameterOf(area).Millimeters)) { Sizes = BarSizes(bars) };
    }

    /// <summary>The lumped reinforcement whose centroid lies within the height spanned by the tensile zone's
    /// corners but that the frame's partition does not count among its bars.</summary>
    private static IEnumerable<CPGeom> BarsAtTheZonesLevelOutsideIt(PrestressedSection section, TensileZoneFrame frame)
    {
        // Only the vertical extent of the zone matters here. An empty zone returns no bars, since
        // Min and Max throw on an empty list.
        var corners = frame.TensileZone().SelectMany(piece => piece.Points).Select(corner => corner.Y).ToList();
        if (corners.Count == 0) return [];
        var low = corners.Min();
        var high = corners.Max();
        // The bounds are inclusive. Bars already in the frame's partition are excluded, so they
        // are not counted twice.
        return section.LumpedReinforcementGeometries.Select(bar => bar.Geom).Where(bar =>
            !frame.Partition.Bars.Contains(bar) && bar.Centroid.Y >= low && bar.Centroid.Y <= high);
    }

    /// <summary>The bar diameters, rounded to 0.1 mm, and the number of each, by descending diameter.</summary>
    private static ImmutableArray<SlsMinReinforcementCrackControlCalculator.BarSize> BarSizes(IEnumerable<Area> barAreas) =>
        [.. barAreas.GroupBy(area => Math.Round(RebarGeometry.DiameterOf(area).Millimeters, 1))
                    .OrderByDescending(size => size.Key)
                    .Select(size => new SlsMinReinforcementCrackControlCalculator.BarSize(Count: size.Count(), Phi_mm: size.Key))];

    /// <summary>The band's zero-concrete-strain state read in the uncracked staged state: its area-weighted
    /// stress, its stiffness per unit area, and the stiffness-weighted offset of its change from zero
    /// concrete strain.</summary>
    private static TendonStressAtZeroConcreteStrain InTheUncrackedStagedState(PrestressedSection section, IReadOnlyList<StrandStress> band, double apEff_mm2)
    {
        // The sum is Σ E·A in MPa·mm². For two strands with E = 195000 MPa and A = 150 mm², it is
        // 58.5e6, and the band stiffness per unit area is 58.5e6 / 300 = 195000 MPa. The offset
        // divides Σ stress·area by this sum, so it comes out as a strain. A change of −100 MPa on
        // both strands gives 100·300 / 58.5e6 ≈ 0.000513.
        double nOfAp = band.Sum(t => t.Strand.Material.ElasticModulus.Megapascals * t.Strand.Area.SquareMillimeters);
        return new TendonStressAtZeroConcreteStrain(
            SigmaPm: Pressure.FromMegapascals(band.Sum(t => t.Stress.Megapascals * t.Strand.Area.SquareMillimeters) / apEff_mm2),
            Ep: Pressure.FromMegapascals(nOfAp / apEff_mm2),
            CompressiveConcreteStrain: band.Sum(t => -t.ChangeFromZeroConcreteStrain.Megapascals * t.Strand.Area.SquareMillimeters) / nOfAp,
            StatedUnder: TendonStressAtZeroConcreteStrain.StatedUnderOf(section),
            AppliedTo: TendonStressAtZeroConcreteStrain.AppliedToOf(section))
        {
            // This marks the reading as the staged one, as opposed to the area-weighted reading
            // built from the strands alone.
            ReadInTheUncrackedStagedState = true
        };
    }

    internal static DesignCheckResult CalculatePrestressJackingCheck(SectionCheckInput basis, RichResultsBuilder rich, SectionPrestress prestress)
    {
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.ForGeometryRow(basis, rich, DesignCheckType.PrestressJacking);
        // Any tensioning value not listed here throws from the switch expression.
        return prestress.Tendons.Tensioning switch
        {
            // Pre-tension: each tendon's jacking stress is checked against its limit; the governing tendon reports.
            TendonTensioning.PreTensioned =>
                GoverningTendonRow(ctx, rich, prestress,
                    chain => EC2TendonStressLimitCalculator.CheckJackingStress(
                        chain.InitialStress!.Value, GradeFpk(prestress), GradeFp01k(prestress), PrestressStressLimitFactors.Recommended,
                        prestress.Tendons.InitialStressSource)),

            // Post-tension: the jacking stress at the anchorage is not verified at section level.
            TendonTensioning.PostTensionedBonded or TendonTensioning.PostTensionedUnbonded =>
                ctx.NothingToCheck("Jacking stress at the anchorage is not verified at section level."),
        };
    }

    /// <summary>The initial prestress σ<sub>pm0</sub> of each tendon, checked against its EC2 5.10.3 limit.</summary>
    internal static DesignCheckResult CalculatePrestressInitialForceCheck(SectionCheckInput basis, RichResultsBuilder rich, SectionPrestress prestress) =>
        GoverningTendonRow(CheckContext<SectionCheckInput, IDesignCase>.ForGeometryRow(basis, rich, DesignCheckType.PrestressInitialForce), rich, prestress,
            chain => EC2TendonStressLimitCalculator.CheckInitialPrestress(
                chain.SigmaPm0!.Value, GradeFpk(prestress), GradeFp01k(prestress), PrestressStressLimitFactors.Recommended));

    /// <summary>
    /// Runs a tendon-stress limit over every reported tendon chain — one pseudo-case each — and returns the
    /// governing (highest utilisation) one as the check's row, so the section-wide outcome matches the most
    /// loaded tendon, with every row published in the results table.
    /// </summary>
    private static DesignCheckResult GoverningTendonRow(CheckContext<SectionCheckInput, IDesignCase> ctx, RichResultsBuilder rich,
        SectionPrestress prestress, Func<PrestressLossReport, TendonStressLimitResult> check)
    {
        // The list is materialised so each check runs once per tendon, and the published rows and
        // the governing row share the same results.
        var tendons = prestress.TendonLosses.Select(tendon => (tendon, result: check(tendon.Losses))).ToList();
        foreach (var (tendon, result) in tendons)
            rich.AddPseudoCase(ctx.Type, tendon.TendonId, tendon.TendonName, result);

        // On equal utilisation, MaxBy keeps the first tendon in report order.
        var governing = tendons.MaxBy(tendon => tendon.result.UtilizationRatio);
        return ctx.Row(governing.result.UtilizationRatio,
            governingLoadCaseName: governing.tendon.TendonName, governingLoadCaseId: governing.tendon.TendonId,
            popup: governing.result, detailNote: governing.result.CalculationNotes);
    }

    private static DesignCheckResult EvaluatePrestressTransferConcreteCheck(SectionCheckInput basis, RichResultsBuilder rich, SectionPrestress prestress, StageContext.Transfer stage)
    {
        // EC2 5.10.2.2: the concrete compressive stress under the prestress and the loading acting at transfer.
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.ForGeometryRow(basis, rich, DesignCheckType.PrestressTransferConcrete);
        // The loading at transfer, then the stresses it causes.
        var (n, mx, my) = prestress.ResolvedTransferLoading switch
        {
            TransferLoadingBasis.FromCombination from => (from.Actions.N, from.Actions.Mx, from.Actions.My),
            TransferLoadingBasis.PrestressAlone or TransferLoadingBasis.DesignatedCombinationMissing
                => (N: UnitsNet.Force.Zero, Mx: Torque.Zero, My: Torque.Zero),
            var other => throw new InvalidOperationException("Unhandled transfer loading basis '" + other.GetType().Name + "'."),
        };
        StressAnalysisResult stress;
        // A failed stress analysis becomes a could-not-evaluate row instead of ending the whole
        // check run.
        try { stress = prestress.TransferSection.CalculateStresses(n, mx, my); }
        catch (AnalysisError) { return ctx.CouldNotEvaluateGeometryRow("The concrete stresses at transfer could not be resolved."); }

        // The strength-development factor at transfer depends on the cement class.
        var ageFactor = s_time_development(basis.Project.CementClass);
        var result = EC2TransferConcreteStressCalculator.CheckTransferCompression(
            TransferStressWalk.ConcreteCompression(stress, prestress.TransferSection, n, mx, my, prestress.ResolvedTransferLoading, basis.AxisLetters, PerMetreUnits.For(basis.Project.IsSlab)),
            stress.IsCracked, basis.ConcreteGrade, stage.Basis, ageFactor, PrestressStressLimitFactors.Recommended, stage.K6, prestress.Tendons.StrengthAtTransferSource);
        // A missing designated combination is checked as zero loading. The appended disclosure is
        // what tells the user which transfer loading was used.
        var notes = result.CalculationNotes + " " + prestress.ResolvedTransferLoading.Disclosure;
        return ctx.GeometryRow(result.UtilizationRatio, result, notes);
    }

    /// <summary>
    /// The tendon stress under every SLS characteristic combination: the check passes only when it passes
    /// under the governing one.
    /// </summary>
    private static DesignCheckResult EvaluateSlsPrestressTendonStressCheck(SectionCheckInput basis, RichResultsBuilder rich, SectionPrestress prestress, CancellationToken ct)
    {
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.SlsPrestressTendonStress);
        var slsLoadCases = ctx.EvaluatedCases(LimitState.SLS_Characteristic);
        // With no service combination, nothing can govern, so the check reports missing input
        // before the staging is resolved.
        if (slsLoadCases.Count == 0)
            return ctx.MissingInput(NoSlsCharacteristicCombinationReason);

        // Composite staging is evaluated stage by stage, and a staging still waiting on input
        // reports why. Every other staging uses the single-section evaluation below.
        return StagingOf(basis, slsLoadCases) switch
        {
            SectionStaging.Composite composite =>
                StagedRow(ctx, basis, composite, slsLoadCases,
                    stresses => StagedTendonStress(basis, stresses)!,
                    unresolvedCaveat: "Tendon stress could not be evaluated for any SLS case.", ct),
            // The staging cannot be resolved yet — report the missing input.
            SectionStaging.Waiting waiting => ctx.MissingInput(waiting.Reason),
            _ => Evaluate(),
        };

        DesignCheckResult Evaluate()
        {
            var f_pk = GradeFpk(prestress);
            var history = SlsHistoryOf(basis, ct);
            // The cache is taken out once, so the deferred evaluation reads the same stresses the
            // withheld-case outcomes came from.
            var stressCache = history.Stress;
            // Stress alone: a withheld combination can still pass or fail the check where its tendon stresses
            // are on record.
            return BesideWithheldCases(ctx, history.CaseOutcomes, slsLoadCases, () => EvaluateSlsTendonStress(ctx, prestress, basis, slsLoadCases, stressCache, f_pk));
        }
    }

    /// <summary>The name of the tendon placed at the location (within 0.05 mm), or <c>null</c> when none is.</summary>
    private static string TendonNameAt(SectionPrestress prestress, Point location)
    {
        var x = location.X.Millimeters;
        var y = location.Y.Millimeters;
        // The tolerance is applied to each axis separately, a 0.1 mm square around the location.
        // The first matching placement in list order decides.
        foreach (var placement in prestress.Tendons.Placements)
            if (Math.Abs(placement.X_mm - x) <= 0.05 && Math.Abs(placement.Y_mm - y) <= 0.05)
                return prestress.Tendons.Levels.Where(level => level.Id == placement.TendonId).Select(level => level.Name).FirstOrDefault();
        return null;
    }

    /// <summary>The tendon grade's characteristic tensile strength f<sub>pk</sub>.</summary>
    private static Pressure GradeFpk(SectionPrestress prestress) => prestress.Tendons.Fpk;

    /// <summary>The grade's characteristic 0.1%-proof stress.</summary>
    private static Pressure GradeFp01k(SectionPrestress prestress) => prestress.Tendons.Fp01k;

    /// <summary>The primary note, the situation's disclosure appended.</summary>
    internal static string CombineNotes(string primary, string disclosure) => (primary, disclosure) switch
    {
        (null, null) => null,
        (null, _) => disclosure,
        (_, null) => primary,
        _ => (primary.EndsWith('.') ? primary : primary + ".") + " " + disclosure,
    };
}
