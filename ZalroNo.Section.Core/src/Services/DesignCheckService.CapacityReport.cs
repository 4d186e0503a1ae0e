using System.Collections.Concurrent;
using System.Collections.Immutable;
using ZalroNo.DesignCodes;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Checks.Profiling;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using static ZalroNo.Section.DesignCodes.Eurocode2.CrackedUncrackedRegime;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Anchorage;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DomainObjects.Axial;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Projections;
using ZalroNo.UI.Models;
using UnitsNet;
using UnitsNet.Units;
using CalculationStep = ZalroNo.UI.Models.CalculationStep;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// The design check service: the capacity report and the calculation steps of the popup sections.
/// </summary>
public partial class DesignCheckService : IDesignCheckService, IStrutAngleProposer {
    private readonly ISectionAnalysisService _sectionAnalysisService;
    private readonly ICoordinateConventionSource _conventionSource;
    private readonly IDesignCheckProfiler _profiler;
    private const int ClosedLinkHorizontalLegs = 2;
    private const int GridStepHundredths = 5;

    /// <summary>
    /// The bending ranking on the basis' interaction surface, with capped strands scanned on the
    /// surface the section's topping gives for them.
    /// </summary>
    internal BendingRanking BendingRankingOf(DesignCheckBasis basis) {
        var surface = basis.Surface;
        // Sections without prestress or without a topping fall back to the no-topping instance.
        var topping = basis.Prestress?.Topping ?? SectionTopping.None.Instance;
        // The first scan uses the basis' own surface; capped strands are rescanned on the surface
        // the topping gives over them.
        return new BendingRanking.OnSurface(
            ScanOn(surface),
            capped => ScanOn(topping.SurfaceOver(capped)!)!);
    }

    /// <summary>
    /// A null surface gives a null scan rather than a scan of nothing.
    /// </summary>
    private SurfaceScan? ScanOn(Interaction3DSurface? surface) => surface is null ? null
        : new SurfaceScan(_bendingCalculator, surface);

    /// <summary>
    /// The resistance steps of a bending design result: the axial resistance where the failure was
    /// reached by scaling N and M together, then the resistance of the result's regime.
    /// </summary>
    internal static IEnumerable<CalculationStep> BuildResistanceSteps(BendingDesignResult rich, SectionAxisLetters axes) {
        // Only outside the axial regime, and only when the utilisation reaches N_Rd. In the axial
        // regime the switch below already yields an "Axial resistance" step, so this guard keeps
        // it from appearing twice.
        if (rich.Regime != BendingRegime.AxialOnly && rich.UtilizationExpr.Reaches(rich.N_Rd.Expr))
            yield return new CalculationStep(
                "Axial resistance",
                LaTeX: rich.N_Rd.Expr.ToDerivation(),
                Explanation: "Reached with N and M scaled up together until the section fails. This failure state is shown on the Compression and Strain/Force tabs.",
                Annotation: ExplanationOf(rich.N_Rd.Expr));
        switch (rich.Regime) {
            case BendingRegime.AxialOnly:
                yield return new CalculationStep(
                    "Axial resistance",
                    LaTeX: rich.N_Rd.Expr.ToDerivation(),
                    Explanation: rich.NumericalCapacityReason,
                    Annotation: ExplanationOf(rich.N_Rd.Expr));
                break;
            case BendingRegime.Biaxial:
                yield return new CalculationStep(
                    BendingCheckCopy.MomentResistanceAbout(axes.Horizontal),
                    LaTeX: rich.Mx_Rd.Expr.ToDerivation(),
                    Explanation: rich.NumericalCapacityReason,
                    Annotation: ExplanationOf(rich.Mx_Rd.Expr));
                yield return new CalculationStep(
                    BendingCheckCopy.MomentResistanceAbout(axes.Vertical),
                    LaTeX: rich.My_Rd.Expr.ToDerivation(),
                    Annotation: ExplanationOf(rich.My_Rd.Expr));
                break;
            default: // M_Rd about the vertical axis when there is no moment about the horizontal one.
                // A moment about the horizontal axis below 1e-10 kNm counts as absent, so the step
                // shows M_Rd about the vertical axis. Any larger value, of either sign, selects
                // the horizontal resistance.
                var momentResistance = Math.Abs(rich.Mx_Ed.KilonewtonMeters) < 1e-10
                    ? rich.My_Rd
                    : rich.Mx_Rd;
                yield return new CalculationStep(
                    Description: "Moment resistance",
                    LaTeX: momentResistance.Expr.ToDerivation(),
                    Explanation: rich.NumericalCapacityReason,
                    Annotation: ExplanationOf(momentResistance.Expr));
                break;
        }
    }

    /// <summary>The explanation a <see cref="NamedExpr"/> carries; null for any other expression.</summary>
    private static string? ExplanationOf(Expr value) => value is NamedExpr named ? named.Explanation : null;

    /// <summary>
    /// Applied forces and moments as a step section, one step per entry whose magnitude exceeds
    /// <paramref name="zeroEpsilon"/>. The heading and the annotation go on the first step only.
    /// </summary>
    private static IEnumerable<CalculationStep> BuildAppliedForcesAndMomentsSteps(
        IEnumerable<(Var Symbol, double Magnitude)> entries,
        string heading = "Applied forces and moments",
        string? annotation = null,
        double zeroEpsilon = 1e-10) {
        // Entries at or below the epsilon are dropped before indexing. The heading and annotation
        // therefore land on the first acting entry, and when nothing acts the section yields no
        // steps at all.
        var acting = entries.Where(e => Math.Abs(e.Magnitude) > zeroEpsilon).ToList();
        for (var i = 0; i < acting.Count; ++i) {
            var entry = acting[i];
            yield return new CalculationStep(
                Description: i == 0 ? heading : "",
                LaTeX: $"{entry.Symbol.ToSymbol()} = {entry.Symbol.ToNumeric(true)}",
                Explanation: i == 0 ? annotation : null,
                Label: entry.Symbol.Label);
        }
    }

    /// <summary>
    /// N comes before M, so the axial force heads the section whenever it acts.
    /// </summary>
    private static IEnumerable<CalculationStep> BuildAppliedForcesAndMomentsSteps(
        Var nVar,
        Var mVar,
        double nMagnitude,
        double mMagnitude,
        string heading = "Applied forces and moments") =>
        BuildAppliedForcesAndMomentsSteps([(nVar, nMagnitude), (mVar, mMagnitude)], heading);

    internal CapacityReport ReportCapacity(DesignCheckBasis basis) {
        var n_Ed = Force.FromKilonewtons(basis.State.CapacityReadout.AxialForce_kN);
        var section = basis.Section;
        // Without a section every figure is null. Torsion still carries the code version's
        // clauses, so the report can name them.
        if (section is null) {
            return new CapacityReport {
                AxialForce = n_Ed,
                Shear = null,
                Torsion = new TorsionCapacityReport.NotEvaluated { Clauses = basis.DesignCode.Version.TorsionClauses },
                Mx_Rd = null,
                My_Rd = null,
                MxVerification = null,
                MyVerification = null,
                Compression = null,
                Tension = null,
                PublishedMoment = null
            };
        }
        var regime = RegimeWithNoLoadCase(section, basis.State.DesignCheckSettings.AllowUncrackedShear);
        // Per-metre units apply when the state is a slab.
        var units = PerMetreUnits.For(basis.State.IsSlab);

        // Theta 0° gives the moment about the horizontal axis; 90° gives the moment about the
        // vertical axis.
        var mx = SolveMoment(section, n_Ed, Angle.Zero);
        var my = SolveMoment(section, n_Ed, Angle.FromDegrees(90));

        // At N_Ed exactly 0, shear and torsion are reported even if both moment solves failed. At
        // any other axial force they need both solves, and torsion otherwise reads as not
        // evaluated.
        var momentsReportable = n_Ed.Kilonewtons == 0 || (mx is not null && my is not null);

        var horizontal = AxisLatex.HorizontalMRd(Convention);
        var vertical = AxisLatex.VerticalMRd(Convention);
        // Held in a local because PublishedMoment below also needs it and is only projected when
        // this readout exists.
        var mxRdCap = ReportMomentResistance(mx, horizontal, r => r.M_x, units);
        // Losses exist only for prestressed sections; the cross-checks receive null otherwise.
        var prestressLosses = basis.Prestress is not null ? FinalPrestressLosses.Of(basis.Prestress.TendonLosses) : null;
        var barsInTheLinksBend = BarSeat.RestingInTheBends(basis.State);

        return new CapacityReport {
            AxialForce = n_Ed,
            Shear = momentsReportable ? ReportShearResistance(basis, section, regime, n_Ed) : null,
            Torsion = momentsReportable
                ? ReportTorsionResistance(basis, section, regime, n_Ed)
                : new TorsionCapacityReport.NotEvaluated { Clauses = basis.DesignCode.Version.TorsionClauses },
            Mx_Rd = mxRdCap,
            My_Rd = ReportMomentResistance(my, vertical, r => r.M_y, units),
            // Cross-checks are only shown at N_Ed = 0; otherwise they are null.
            MxVerification = CrossCheck(section, mx, false, horizontal, n_Ed, units, prestressLosses, barsInTheLinksBend),
            MyVerification = CrossCheck(section, my, true, vertical, n_Ed, units, prestressLosses, barsInTheLinksBend),
            Compression = ReportAxialResistance(section, AxialSense.Compression, units),
            Tension = ReportAxialResistance(section, AxialSense.Tension, units),
            PublishedMoment = mxRdCap is { } m
                ? PublishedResistanceProjection.ForReportedMoment(basis.State, m, n_Ed)
                : null
        };
    }

    private static UltimateBendingResults? SolveMoment(ConcreteSection section, Force n_Ed, Angle theta) {
        // With no bonded reinforcement no solve is attempted. Analysis errors and
        // invalid-operation failures become null, so the report shows an absent resistance; any
        // other exception still propagates.
        if (!section.HasBondedReinforcement) return null;
        try { return section.UltimateBendingCapacity(n_Ed, theta, default); }
        catch (Exception ex) when (ex is AnalysisError or InvalidOperationException)
        { return null; }
    }

    /// <summary>Cross-check readout about the displayed moment's own axis. Only evaluated at n_Ed = 0 with a solve; null otherwise.</summary>
    private static PopupVerification? CrossCheck(
        ConcreteSection section,
        UltimateBendingResults? solve,
        bool weakAxis,
        SymbolDef momentSymbol,
        Force n_Ed,
        PerMetreUnits units,
        FinalPrestressLosses? losses,
        IReadOnlySet<Guid> barsInTheLinksBend) {
        // The test is an exact comparison with zero, so an axial force of 0.001 kN already
        // suppresses the cross-check.
        if (n_Ed.Kilonewtons != 0 || solve is null) return null;
        // The weak-axis flag picks both the 90° failure angle and the M_y component. Only the
        // magnitude is passed, so a hogging solve of -120 kNm reads 120 kNm.
        return MomentResistanceVerification.For(
            section, new MomentResistanceVerification.SolvedFailure(solve, weakAxis ? Angle.FromDegrees(90) : Angle.Zero),
            weakAxis, momentSymbol, Math.Abs((weakAxis ? solve.M_y : solve.M_x).KilonewtonMeters), units, losses, barsInTheLinksBend)!.Block;
    }

    /// <summary>The M_Rd-row readout for one axis of the combined report: magnitude only in kNm (absent when the solve fails), labelled by the given axis symbol.</summary>
    private static CalcValue<Torque>? ReportMomentResistance(
        UltimateBendingResults? solve,
        SymbolDef symbol,
        Func<UltimateBendingResults, Torque> component,
        PerMetreUnits units) {
        if (solve is null) return null;
        // The sign is dropped: a component of -85 kNm is reported as 85 kNm.
        var magnitude = Math.Abs(component(solve).KilonewtonMeters);
        return new CalcValue<Torque>(new NamedExpr(symbol, new Const(magnitude), units.MomentLabel), TorqueUnit.KilonewtonMeter);
    }

    private static PureAxialCapacityProjection? ReportAxialResistance(ConcreteSection section, AxialSense sense, PerMetreUnits units) {
        if (!section.HasBondedReinforcement) return null;
        try { return PureAxialCapacityProjection.For(section.GetPureAxialResistance(sense, default), units); }
        catch (Exception ex) when (ex is AnalysisError or InvalidOperationException)
        { return null; }
    }

    /// <summary>
    /// The shear calculation for the combined report over this section and regime, with the
    /// provided stirrups and the applied axial force.
    /// </summary>
    private static ShearCapacityResult ReportShearResistance(
        DesignCheckBasis basis,
        ConcreteSection section,
        Cracked regime,
        Force n_Ed) {
        // Starts from the engine's shear options for this regime, then overrides only the provided
        // stirrups, taken for the options' V_y axis, and the axial force.
        var options = SectionCheckEngine.ShearOptionsFor(basis.Engine, regime) with {
            ProvidedStirrups = BuildProvidedStirrupsForAxis(basis.State, ShearAxis.Vy),
            AppliedAxialForce = n_Ed
        };
        return basis.DesignCode.CalculateShearCapacity(section, options);
    }

    /// <summary>
    /// The regime the capacity report assumes without a load case: cracked, with the reason stated
    /// for prestressed sections.
    /// </summary>
    private static Cracked RegimeWithNoLoadCase(ConcreteSection section, bool allowUncrackedShear) {
        // Sections that are not prestressed get the cracked regime with no stated reason.
        if (section is not PrestressedSection)
            return new Cracked(null);
        // Even with the uncracked option on, a prestressed section is treated as cracked here.
        // Without a load case there is no M_Ed to put into Eq. 6.4.
        return new Cracked(
            allowUncrackedShear
                ? "Cracked shear: Eq. 6.4 depends on $M_{Ed}$, and no load case is stated."
                : "Cracked shear: uncracked option off.");
    }


    /// <summary>The section's torsion capacity under the code version's torsion clauses, at the settings' strut inclination and the applied axial force.</summary>
    private static TorsionCapacityReport ReportTorsionResistance(
        DesignCheckBasis basis,
        ConcreteSection section,
        Cracked regime,
        Force n_Ed) {
        var clauses = basis.DesignCode.Version.TorsionClauses;
        // The link cage may be absent, in which case the geometry is extracted from the link cover
        // alone with a null outline.
        var geometry = basis.DesignCode.ExtractTorsionGeometry(
            section,
            LinkCoverOf(basis.State),
            LinkCageOf(basis.State)?.Outline);
        // No torsion geometry could be extracted: the report says so rather than leaving torsion absent.
        if (geometry is null)
            return new TorsionCapacityReport.NotImplemented { Clauses = clauses };
        // Capacity is computed on the basis' ULS bonded section, while the geometry above comes
        // from the section passed in. f_ck is taken from the concrete grade in MPa.
        var outcome = basis.DesignCode.CalculateTorsionCapacityOutcome(
            basis.UlsBondedSection,
            geometry,
            TorsionLinkCage.DistributionFor(LinkCageOf(basis.State), geometry),
            new TorsionCalculationOptions(
                CharacteristicConcreteStrength: Pressure.FromMegapascals(basis.ConcreteGrade.Fck_MPa),
                Regime: regime,
                CotTheta: basis.State.DesignCheckSettings.CotTheta,
                OptimizeForMinimumReinforcement: true,
                AppliedAxialForce: n_Ed,
                AppliedShearForce: null) {
                LinkDuctility = LinkDuctilityOf(basis.State),
                WallSteel = WallSteelOf(basis.State)
            });
        // Axial stress at or above ``f_cd``: no torsion figures.
        return outcome switch {
            TorsionCapacityOutcome.Stated stated => new TorsionCapacityReport.Figures(stated.Capacity) { Clauses = clauses },
            TorsionCapacityOutcome.AxialStressNotBelowFcd => new TorsionCapacityReport.AxialStressNotBelowFcd { Clauses = clauses },
        };
    }

    /// <summary>
    /// The crack-width limit shown beside decompression for a bonded prestressed section under
    /// automatic exposure — one calculation step, or none when no limit with a premise applies.
    /// </summary>
    private static IEnumerable<CalculationStep> CrackWidthLimitBesideDecompression(DesignCheckBasis basis) {
        var code = basis.DesignCode.NationalAnnex;
        var exposure = basis.State.ExposureClassParameters;
        // Only automatic exposure is considered. A control of any other kind than a limit paired
        // with decompression also leaves no limit.
        var control = exposure.IsAutomatic
            ? BondedPrestressCrackControl.For(code, exposure.ExposureClass) as BondedPrestressCrackControl.CrackWidthLimitAndDecompression
            : null;
        var limit = control is null ? null : SectionCheckEngine.BondedTendonWMax(basis.Engine.Project, code, control.WMax);
        // A limit without a premise gives no step, the same as having no limit.
        if (limit?.Premise is not { } premise) return [];
        var wMax = limit.ToCalcValue();
        return new[] { new CalculationStep(
            CrackWidthCopy.MaximumAllowableCrackWidthBesideDecompressionHeader(exposure.ExposureClass),
            LaTeX: wMax.Symbol + " = " + wMax.Result,
            Explanation: premise) };
    }

    /// <summary>
    /// The governing crack case's name and tension face: the computed case of the governing load
    /// case, or the case without a limit whose result is the popup's; null when there is none.
    /// </summary>
    private static (string Name, CrackTensionFace Face)? FrontedCase(
        ZalroNo.Section.DesignCodes.Checks.DesignCheckResult result,
        IEnumerable<CrackWidthCaseOutcome> cases) =>
        cases.Select(c => c.Match<(string Name, CrackTensionFace Face)?>(
                computed => computed.LoadCaseId == result.GoverningLoadCaseId
                    ? (computed.LoadCaseName, computed.Face)
                    : null,
                sized => ReferenceEquals(sized.Result, result.Popup)
                    ? (sized.LoadCaseName, sized.Face)
                    : null,
                settledCase => null,
                unsizedCase => null))
            .FirstOrDefault(fronted => fronted.HasValue);

    /// <summary>The applied axial force and the moments about both axes, as popup input steps.</summary>
    internal static IEnumerable<CalculationStep> AppliedForcesSteps(DesignActions actions, SectionAxisLetters axes) =>
        PopupBuilder.InputSteps(
            [
                Expr.Var("N_Ed", actions.N, ForceUnit.Kilonewton) with { Label = "axial force at serviceability limit state" },
                Expr.Var(SymbolDef.Natural("M_Ed").WithSubscriptSuffix(axes.Horizontal), actions.Mx, TorqueUnit.KilonewtonMeter) with { Label = "design moment about the horizontal axis" },
                Expr.Var(SymbolDef.Natural("M_Ed").WithSubscriptSuffix(axes.Vertical), actions.My, TorqueUnit.KilonewtonMeter) with { Label = "design moment about the vertical axis" }
            ],
            "Applied forces and moments");

    /// <summary>The cracking check's steps: its derivation when the verdict is established, otherwise the reason it is not.</summary>
    internal static IEnumerable<CalculationStep> BuildCrackingCheckSteps(CrackingCheckResult check) =>
        check.Verdict switch {
            CrackingVerdict.NotEstablished notEstablished =>
                [new CalculationStep("Cracking check", "", CrackWidthCopy.CrackingNotEstablished(notEstablished))],
            CrackingVerdict.Cracked or CrackingVerdict.Uncracked => PopupBuilder.DerivationSteps(check.EtaCrackExpr),
        };
}
