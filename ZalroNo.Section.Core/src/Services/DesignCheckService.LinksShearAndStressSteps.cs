using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Section;
using ZalroNo.UI.Models;
using System.Collections.Generic;
using System.Collections.Immutable;
using UnitsNet;
using UnitsNet.Units;
using CalculationStep = ZalroNo.UI.Models.CalculationStep;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// ULS + SLS design-check evaluation against the current model: the provided link-cage
/// readings the shear and torsion checks take, and the calculation steps the side-panel
/// popups show.
/// </summary>
public partial class DesignCheckService : IDesignCheckService, IStrutAngleProposer
{
    /// <summary>Whether the SLS stress analysis of the load case found the concrete
    /// cracked; <c>null</c> when the case has no stress result.</summary>
    private static bool? StressBasisFor(DesignCheckBasis basis, Guid loadCaseId) =>
        SectionCheckEngine.SlsHistoryOf(basis.Engine).Stress.TryGetValue(loadCaseId, out var result)
            ? result.ConcreteStressField.IsCracked
            : null;

    /// <summary>
    /// The biaxial shear interaction over the ULS load cases, from each case's demands and
    /// its horizontal and vertical capacities.
    /// </summary>
    internal static BiaxialShearInteraction? FindBiaxialShearInteraction(
        IEnumerable<LoadCombinationState> ulsLoadCases,
        Func<LoadCombinationState, ShearDemands> demandsFor,
        Func<LoadCombinationState, (Force Horizontal, Force Vertical)> capacitiesForCase)
        => SectionCheckEngine.FindBiaxialShearInteraction(
            ulsLoadCases, demandsFor, capacitiesForCase);

    /// <summary>
    /// The shear check's cracked-or-uncracked regime over the load cases: the uncracked
    /// branch is taken on a single-span assumption where it is allowed and is switched off
    /// otherwise; no earlier crack is carried in.
    /// </summary>
    internal static CrackedUncrackedRegime DetermineShearRegime(
        ConcreteSection section,
        bool allowUncrackedShear,
        ImmutableList<LoadCombinationState> loadCases,
        ImmutableDictionary<Guid, StressAnalysisResult> stressCache,
        double gammaC) => SectionCheckEngine.DetermineShearRegime(
            section,
            allowUncrackedShear
                ? new UncrackedShear.SingleSpanAssumed()
                : new UncrackedShear.Off(),
            new EarlierCrack.None(),
            loadCases,
            stressCache,
            gammaC,
            null);

    /// <summary>
    /// The provided shear reinforcement for one axis: a closed link's vertical legs for the
    /// vertical axis and, for a link of at most two legs, its horizontal legs for the other
    /// axis; smeared slab links count for the vertical axis only. <c>null</c> where nothing
    /// is provided for the axis.
    /// </summary>
    internal static ProvidedShearReinforcement? BuildProvidedStirrupsForAxis(
        ApplicationState state,
        ShearAxis axis)
    {
        // A closed link gives its vertical legs for the vertical axis, and its horizontal legs for
        // the other axis only when it has two legs or fewer; a link with more legs gives null
        // there. Smeared slab links always give null for the horizontal axis.
        return state.Stirrups.Match<ProvidedShearReinforcement?>(
            link => axis == ShearAxis.Vy
                ? VerticalLegs(state, link)
                : link.LegCount <= 2 ? OuterLinkHorizontalLegs(state) : null,
            links => axis == ShearAxis.Vy ? SlabLinks(state, links) : null);
    }

    /// <summary>
    /// The vertical-axis provided shear steel of the slab's <see
    /// cref="StirrupState.SmearedLinks"/>: the stirrup area from the section width, the
    /// link diameter and the transverse spacing (<see cref="SmearedSlabLinks.Asw"/>);
    /// <c>null</c> when no cage is placed.
    /// </summary>
    private static ProvidedShearReinforcement? SlabLinks(
        ApplicationState state,
        StirrupState.SmearedLinks stirrups)
    {
        var cage = PlacedCage(state);
        if (cage is null) return null;
        // The slab's stirrup area is spread over the overall width at the transverse spacing. The
        // longitudinal spacing comes from the stirrup state, and the transverse spacing doubles as
        // the leg pitch.
        return new ProvidedShearReinforcement(
            Area.FromSquareMillimeters(
                SmearedSlabLinks.Asw(
                    state.Geometry.OverallWidth, cage.Diameter_mm, stirrups.TransverseSpacing
                ).Evaluate()),
            Length.FromMillimeters(stirrups.Spacing),
            LinkGradeFykOf(state),
            Length.FromMillimeters(stirrups.TransverseSpacing));
    }

    /// <summary>
    /// The horizontal legs of a closed link: two legs at the placed cage's horizontal leg
    /// pitch; <c>null</c> for smeared slab links or when no cage is placed.
    /// </summary>
    internal static ProvidedShearReinforcement? OuterLinkHorizontalLegs(ApplicationState state) =>
        state.Stirrups.Match<ProvidedShearReinforcement?>(
            link => LinkLegs(state, link, 2, cage => cage.HorizontalLegPitch_mm),
            _ => null);

    /// <summary>The vertical legs of the closed link, all of its legs, at the pitch they
    /// take across the transverse leg span (<see cref="ProvidedTransverseLegSpacingMm"/>).</summary>
    private static ProvidedShearReinforcement? VerticalLegs(
        ApplicationState state,
        StirrupState.ClosedLink link) =>
        LinkLegs(state, link, link.LegCount, cage => ProvidedTransverseLegSpacingMm(cage, link.LegCount));

    /// <summary>Torsion's outer link leg: one leg's bar area, the link spacing and the link
    /// grade's <c>f<sub>ywk</sub></c>. <c>null</c> when no cage is placed.</summary>
    internal static OuterLinkLeg? OuterLinkLegOf(ApplicationState state)
    {
        var cage = PlacedCage(state);
        if (cage is null) return null;
        // Torsion takes a single leg's area, not multiplied by the leg count, because the check
        // works with the outer leg alone. The spacing is the link spacing along the member.
        return new OuterLinkLeg(
            Area.FromSquareMillimeters(ReinforcementBarCatalog.BarAreaMm2(cage.Diameter_mm)),
            Length.FromMillimeters(state.Stirrups.Spacing),
            LinkGradeFykOf(state));
    }

    /// <summary>
    /// The provided shear reinforcement of one axis of the closed-link cage: the given number
    /// of legs of the placed bar, the link spacing and grade, and the transverse leg pitch
    /// from <paramref name="legPitch_mm"/> applied to the placed cage. <c>null</c> when no
    /// cage is placed.
    /// </summary>
    private static ProvidedShearReinforcement? LinkLegs(
        ApplicationState state,
        StirrupState.ClosedLink stirrups,
        int legs,
        Func<StirrupCage.Placed, double> legPitch_mm)
    {
        // Every axis reading depends on a placed cage. Without one, nothing is provided for either
        // axis.
        var cage = PlacedCage(state);
        if (cage is null) return null;
        // The provided area is the leg count times one bar's area. For example, four legs of a bar
        // whose catalogue area is 78.5 mm² give 314 mm². The leg pitch comes from the caller's
        // selector, so one method serves both axes.
        return new ProvidedShearReinforcement(
            Area.FromSquareMillimeters(legs * ReinforcementBarCatalog.BarAreaMm2(cage.Diameter_mm)),
            Length.FromMillimeters(stirrups.Spacing),
            LinkGradeFykOf(state),
            Length.FromMillimeters(legPitch_mm(cage)));
    }

    /// <summary>The ductility class of the closed link's steel grade.</summary>
    internal static DuctilityClass LinkDuctilityOf(ApplicationState state) => state.Stirrups.Grade.Ductility;

    /// <summary>The closed link's characteristic yield strength f<sub>yk</sub>, read from
    /// the link's own grade rather than the longitudinal steel's.</summary>
    internal static Pressure LinkGradeFykOf(ApplicationState state) =>
        Pressure.FromMegapascals(state.Stirrups.Grade.Fyk_MPa);

    /// <summary>The wall steel for torsion: the longitudinal steel's grade and the link's
    /// own grade.</summary>
    internal static TorsionWallSteel WallSteelOf(ApplicationState state) =>
        new TorsionWallSteel.Stated(WallSteelGradeOf(state.Steel.Grade),
            WallSteelGradeOf(state.Stirrups.Grade));

    /// <summary>A wall grade's characteristic yield strength f<sub>yk</sub> and its elastic
    /// modulus.</summary>
    private static WallSteelGrade WallSteelGradeOf(ReinforcementGrade grade) =>
        new(Pressure.FromMegapascals(grade.Fyk_MPa), Pressure.FromGigapascals(grade.Es_GPa!.Value));

    /// <summary>The placed cage's outer cover. <c>null</c> when no cage is placed.</summary>
    internal static Length? LinkCoverOf(ApplicationState state)
    {
        // This returns null when no cage is placed. The cover is read from the placed cage in
        // millimetres.
        var cage = PlacedCage(state);
        if (cage is null) return null;
        return Length.FromMillimeters(cage.OuterCover_mm);
    }

    /// <summary>The provided link cage torsion's geometry reading is built round: the
    /// link's centre line (<see cref="StirrupCage.Placed.Centerline"/>), its outer cover,
    /// the outer link leg and the leg diameter. <c>null</c> when no cage or leg is
    /// placed.</summary>
    internal static LinkCageReading? LinkCageOf(ApplicationState state)
    {
        var cage = PlacedCage(state);
        // A null is returned unless both a placed cage and an outer leg exist. The leg is read
        // through its own lookup, so it also turns null whenever no cage is placed.
        if (cage is null || OuterLinkLegOf(state) is not { } link) return null;
        return new LinkCageReading(
            cage.Centerline.Left,
            cage.Centerline.Bottom,
            cage.Centerline.Width,
            cage.Centerline.Height,
            Length.FromMillimeters(cage.OuterCover_mm),
            link,
            Length.FromMillimeters(cage.Diameter_mm));
    }

    /// <summary>The stirrup cage placed for the state, if any
    /// (<see cref="StirrupCage.For"/>).</summary>
    internal static StirrupCage.Placed? PlacedCage(ApplicationState state) =>
        StirrupCage.For(state).AsPlaced;

    /// <summary>
    /// The provided pitch of the transverse legs across the cage's transverse leg span —
    /// <see cref="StirrupLegLayout.LegPitchMm"/> over <paramref name="legCount"/> legs;
    /// 0 when the layout gives no pitch.
    /// </summary>
    private static double ProvidedTransverseLegSpacingMm(
        StirrupCage.Placed cage,
        int legCount) =>
        StirrupLegLayout.LegPitchMm(cage.TransverseLegSpan_mm, legCount).GetValueOrDefault();

    // The side-panel popup composition and its helpers.

    /// <summary>The calculation for an already-evaluated longitudinal-chord check.</summary>
    private static IEnumerable<CalculationStep> GetLongitudinalChordCalculationSteps(
        IPopupDesignResult chord) =>
        PopupBuilder.Build(chord, "Utilisation ratio", true);

    /// <summary>The calculation for the already-computed shear-strength check carried by <paramref name="shearResult"/>
    /// — its design-value derivation plus the utilisation ratio.
    /// <para>
    /// When <paramref name="isBiaxial"/> is set, a "Governing shear direction" line for
    /// <paramref name="governingAxis"/> is prepended.
    /// </para></summary>
    private static IEnumerable<CalculationStep> GetShearCalculationSteps(
        ShearDesignResult shearResult,
        ShearAxis governingAxis,
        bool isBiaxial,
        CoordinateConvention convention)
    {
        // The governing direction heading is emitted first and only for biaxial shear. Without the
        // biaxial flag the popup opens directly with the demand's inputs.
        if (isBiaxial)
            yield return new CalculationStep(
                "Governing shear direction",
                governingAxis == ShearAxis.Vy
                    ? AxisLatex.VerticalShear(convention)
                    : AxisLatex.HorizontalShear(convention));

        var demand = shearResult.V_Ed;
        // The demand's inputs are headed "Applied forces and moments" to match the stress popups'
        // action block.
        foreach (var step in PopupBuilder.InputSteps(demand.Expr, heading: "Applied forces and moments"))
            yield return step;

        // When the links carry the truss's governing demand branch, that branch's
        // V_Rd,c is shown and compared against as well.
        var comparedAgainst = shearResult.Capacity is ShearCapacityResult.Truss
            { DemandBranch: ShearBranch.LinksCarry { V_Rdc: var linkBranchForce } }
            ? [linkBranchForce.Expr]
            : Array.Empty<Expr>();
        // A capacity may report no resistance. Its input block is then left out, but the
        // utilisation steps below are still built.
        if (shearResult.Capacity.ReportedResistance is { } capacity)
            foreach (var step in PopupBuilder.InputSteps(
                         [.. comparedAgainst, capacity.Expr],
                         heading: "Inputs"))
                yield return step;

        // The same compared-against list is passed here so the ratio is shown against the link
        // branch as well where it applies.
        foreach (var step in PopupBuilder.Build(
                     shearResult,
                     leading: comparedAgainst))
            yield return step;
    }

    /// <summary>The qualifier a stress check's popup headline carries: <c>true</c> from a
    /// cracked analysis, <c>false</c> from an uncracked one, <c>null</c> no
    /// qualifier.</summary>
    private static string StressBasisQualifier(bool? fromCrackedAnalysis) =>
        fromCrackedAnalysis switch
        {
            true => " (cracked section, Stadium II)",
            false => " (uncracked section, Stadium I)",
            _ => string.Empty,
        };

    /// <summary>The section steps a stress reading opens with: a walked reading's section
    /// inputs under its own heading, nothing for a staged reading, and the single headed
    /// stress line for a stated reading.</summary>
    private static IEnumerable<CalculationStep> StressSteps(
        StressReading reading,
        Func<CalculationStep> statedStress) =>
        reading switch
        {
            StressReading.Walked walked => PopupBuilder.InputSteps(
                walked.SectionInputs,
                walked.SectionHeading),
            StressReading.Staged => [],
            StressReading.Stated => [statedStress()],
        };

    /// <summary>A walked reading's equilibrium lines; none for any other reading.</summary>
    private static IReadOnlyList<Expr> Equilibrium(StressReading reading) =>
        reading is StressReading.Walked walked ? walked.Equilibrium : Array.Empty<Expr>();

    /// <summary>The calculation for the concrete stress check — the utilisation's inputs,
    /// the characteristic combination's axial force and bending moment, the section's
    /// stress steps and the maximum concrete compressive stress, then the utilisation
    /// compared against the reading's equilibrium lines.
    /// <paramref name="fromCrackedAnalysis"/>: <c>true</c>
    /// -> "(cracked section, Stadium II)", <c>false</c> -> "(uncracked section,
    /// Stadium I)", <c>null</c> -> no qualifier.</summary>
    private static IEnumerable<CalculationStep> GetConcreteStressCalculationSteps(
        LoadCombinationState loadCase,
        SlsConcreteStressResult rich,
        bool? fromCrackedAnalysis,
        PerMetreUnits units)
    {
        // The load case stores kN and kNm. The force goes to the action steps in newtons, so an
        // N_kN of 250 is passed as 250 000 N. The moment stays in kNm.
        var N = Force.FromKilonewtons(loadCase.N_kN);
        var Mx = Torque.FromKilonewtonMeters(loadCase.Mx_kNm);

        // The utilisation denominator's inputs, the limit side of the ratio, come before the
        // actions.
        foreach (var step in PopupBuilder.InputSteps(rich.Utilization.Denominator))
            yield return step;

        var axial = StressActions.Characteristic.AxialForce(N.Kilonewtons, units.ForceLabel);
        var moment = StressActions.Characteristic.BendingMoment(Mx.KilonewtonMeters, units.Moment.Label);
        foreach (var step in BuildAppliedForcesAndMomentsSteps(axial, moment, N.Newtons, Mx.KilonewtonMeters))
            yield return step;

        // The stated-stress factory only runs for a stated reading. A walked reading shows its own
        // section inputs, and a staged reading adds nothing here.
        foreach (var step in StressSteps(
            rich.Reading,
            () =>
            {
                // The stated line carries the cracked or uncracked qualifier only when the stress
                // basis is known; a null basis adds no text.
                var stress = Expr.Var(@"\sigma_c", rich.MaxCompression.Megapascals, "MPa")
                    with { Label = "maximum concrete compressive stress" };
                return new CalculationStep(
                    $"Maximum concrete compressive stress{StressBasisQualifier(fromCrackedAnalysis)}",
                    $"{stress.ToSymbol()} = {stress.ToNumeric()}");
            }))
            yield return step;

        // The utilisation is compared against the walked reading's equilibrium lines. Any other
        // reading gives an empty list.
        foreach (var step in PopupBuilder.Build(
                     rich,
                     leading: Equilibrium(rich.Reading)))
            yield return step;
    }

    /// <summary>The quasi-permanent-load variant of
    /// <see cref="GetConcreteStressCalculationSteps"/>: the quasi-permanent actions, the
    /// same stress steps, and a non-linear creep factor, when given, entering the
    /// utilisation.</summary>
    private static IEnumerable<CalculationStep> GetConcreteStressQuasiPermanentCalculationSteps(
        LoadCombinationState loadCase,
        SlsConcreteStressResult rich,
        bool? fromCrackedAnalysis,
        PerMetreUnits units,
        StepExpr? nonLinearCreepFactor = null,
        StressReading.Walked? sectionAtLoading = null)
    {
        var N = Force.FromKilonewtons(loadCase.N_kN);
        var Mx = Torque.FromKilonewtonMeters(loadCase.Mx_kNm);

        // This follows the characteristic variant step for step, except that it uses the
        // quasi-permanent actions and heading.
        foreach (var step in PopupBuilder.InputSteps(rich.Utilization.Denominator))
            yield return step;

        var axial = StressActions.QuasiPermanent.AxialForce(N.Kilonewtons, units.ForceLabel);
        var moment = StressActions.QuasiPermanent.BendingMoment(Mx.KilonewtonMeters, units.Moment.Label);
        // The heading is overridden so the quasi-permanent actions are not mistaken for the
        // characteristic ones.
        foreach (var step in BuildAppliedForcesAndMomentsSteps(axial, moment, N.Newtons, Mx.KilonewtonMeters, "Applied forces and moments (quasi-permanent)"))
            yield return step;

        foreach (var step in StressSteps(
            rich.Reading,
            () =>
            {
                var stress = Expr.Var(@"\sigma_c", rich.MaxCompression.Megapascals, "MPa")
                    with { Label = "maximum concrete compressive stress" };
                return new CalculationStep(
                    $"Maximum concrete compressive stress{StressBasisQualifier(fromCrackedAnalysis)}",
                    $"{stress.ToSymbol()} = {stress.ToNumeric()}");
            }))
            yield return step;

        // The equilibrium lines are read once because every branch below uses them.
        var equilibrium = Equilibrium(rich.Reading);

        // A non-linear creep factor enters through the section-at-loading steps where
        // that section is given, else as a further input beside the equilibrium lines.
        IEnumerable<CalculationStep> steps;
        // Three shapes are possible. With no creep factor, the utilisation is compared against the
        // equilibrium lines only. With a factor but no section at loading, the factor is listed as
        // a further input. With both, the factor enters through the at-loading steps instead.
        if (nonLinearCreepFactor is null)
            steps = PopupBuilder.Build(rich, leading: equilibrium);
        else if (sectionAtLoading is null)
            steps = PopupBuilder.Build(rich, "Utilisation ratio", false, null, null, [nonLinearCreepFactor], equilibrium);
        else
            steps = PopupBuilder.Build(
                rich, "Utilisation ratio", false, null, null, null, equilibrium,
                AtLoadingSteps(rich, sectionAtLoading, nonLinearCreepFactor, [.. equilibrium, rich.UtilizationExpr]));

        foreach (var step in steps)
            yield return step;
    }

    /// <summary>The calculation for the steel stress check;
    /// <see cref="GetConcreteStressCalculationSteps"/>' shape on the reinforcement, or
    /// no steps for a state with no reinforcement. <paramref name="fromCrackedAnalysis"/> as
    /// <see cref="GetConcreteStressCalculationSteps"/>.</summary>
    private static IEnumerable<CalculationStep> GetSteelStressCalculationSteps(
        ApplicationState state,
        LoadCombinationState loadCase,
        SlsSteelStressResult rich,
        bool? fromCrackedAnalysis)
    {
        // With no reinforcement the sequence is empty, and nothing below is evaluated, because the
        // iterator stops before its first step.
        if (!state.HasReinforcement())
            yield break;

        var N = Force.FromKilonewtons(loadCase.N_kN);
        var Mx = Torque.FromKilonewtonMeters(loadCase.Mx_kNm);
        // The force and moment labels depend on whether the section is a slab. The concrete
        // variants take the units from their caller instead.
        var units = PerMetreUnits.For(state.IsSlab);

        // The steel check shares the concrete check's order: limit inputs, actions, section steps,
        // then the ratio.
        foreach (var step in PopupBuilder.InputSteps(rich.Utilization.Denominator))
            yield return step;

        var axial = StressActions.Characteristic.AxialForce(N.Kilonewtons, units.ForceLabel);
        var moment = StressActions.Characteristic.BendingMoment(Mx.KilonewtonMeters, units.Moment.Label);
        foreach (var step in BuildAppliedForcesAndMomentsSteps(axial, moment, N.Newtons, Mx.KilonewtonMeters))
            yield return step;

        foreach (var step in StressSteps(
            rich.Reading,
            () =>
            {
                // The steel stress is built from the tension value with its unit attached, whereas
                // the concrete line passes a bare megapascal number.
                var stress = Expr.Var(@"\sigma_s", rich.MaxTension, PressureUnit.Megapascal)
                    with { Label = "maximum steel tensile stress" };
                return new CalculationStep(
                    $"Maximum steel tensile stress{StressBasisQualifier(fromCrackedAnalysis)}",
                    $"{stress.ToSymbol()} = {stress.ToNumeric()}");
            }))
            yield return step;

        foreach (var step in PopupBuilder.Build(
                     rich,
                     leading: Equilibrium(rich.Reading)))
            yield return step;
    }
}
