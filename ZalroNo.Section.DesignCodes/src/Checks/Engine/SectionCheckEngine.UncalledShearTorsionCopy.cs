/*
 * Checks combined shear and torsion for every ultimate-limit-state load case of a concrete section
 * and returns the ranked result with the tally of cases that could not be evaluated. For each
 * case, the governing action arm is chosen by scoring every arm with ArmUtilization and is cached.
 * CaseUtilization, handed to the check context as its per-case measure, runs the torsion,
 * lever-arm and per-axis interaction gates. It then either withholds the case in the lever tally
 * or stores the stated axis results. GoverningRow reads those stored results back, so it depends
 * on CaseUtilization having already run for the case it is given.
 */
using System.Diagnostics;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;
using static ZalroNo.Section.DesignCodes.Checks.Copy.ShearCheckCopy;
using static ZalroNo.Section.DesignCodes.Checks.Copy.TorsionCheckCopy;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    public static (SectionCheckResult Result, LeverArmTally<SectionCheckInput, IDesignCase> Levers)
        ComputeWithLeverArmCopy(
            SectionCheckInput basis,
            int diameterSum,
            MemberType memberType,
            ConcreteSection section,
            LongitudinalSteel longitudinalSteel,
            Dictionary<TropicalProductName, decimal>? strutCoefficients,
            IReadOnlyList<string>? headerNotes,
            ShearLinkPreference linkPreference,
            MinimumEccentricityMode minimumEccentricityMode,
            CompressionResistanceOptions? compressionOptions,
            IReadOnlyDictionary<int?, ConcreteSection>? dangerDimensionSweep,
            IReadOnlyList<string>? dangerDimensionSweepNotes,
            CancellationToken ct)
    {
        var governingArms = new Dictionary<IDesignCase, UlsDesignActions>();
        // The gates get the gross area as width times height in square metres, for example 0.3 m ×
        // 0.5 m gives 0.15.
        var gates = new ShearTorsionGates(diameterSum, strutCoefficients, section.Width.Meters * section.Height.Meters);
        // Filled only by RecordInteraction, and only for cases that passed every withholding step,
        // keyed by case id and axis.
        var interactions = new Dictionary<(Guid, ShearAxis), CombinedShearTorsionResult>();
        var levers = new LeverArmTally<SectionCheckInput, IDesignCase>(basis, ConcreteCheckRegistry.ShearTorsion);

        DesignActions DesignActionsOf(IDesignCase lc)
            => DesignActions.For(lc.Forces, memberType);
        UlsDesignActions ActionsOf(IDesignCase lc)
                    => UlsDesignActions.For(lc, section, memberType, minimumEccentricityMode);

        // Memoises per case; the first call scores all arms of that case with ArmUtilization and
        // keeps the arm GoverningArm returns.
        UlsDesignActions GoverningArmOf(IDesignCase lc)
            => governingArms.TryGetValue(lc, out var arm)
                ? arm
                : governingArms[lc] = ActionsOf(lc).GoverningArm(ArmUtilization);

        // Copies the axis shear options and replaces only the tensile partition with the one the
        // gates derive for these actions and this axis.
        CombinedShearTorsionOutcome CombinedShearTorsion(UlsDesignActions actions, ShearAxis axis, CalcValue<Force> V_axis, Torque T_Ed)
            => gates.CombinedShearTorsion(V_axis, T_Ed, gates.ShearOptions(axis) with
            {
                TensilePartitionOverride = gates.ResistancePartition(actions, axis)
            }, actions);

        void RecordInteraction(IDesignCase lc, ShearAxis axis, CombinedShearTorsionOutcome? outcome)
        {
            // Refusals and other non-stated outcomes are not stored, so GoverningRow never sees
            // them.
            if (outcome is CombinedShearTorsionOutcome.Stated pass)
                interactions[(lc.Id, axis)] = pass.Result;
        }

        CombinedShearTorsionOutcome? GatedInteraction(UlsDesignActions actions, ShearAxis axis, CalcValue<Force> V_axis, Torque T_Ed)
        {
            // Returns null both when the gate yields no value and when that gate allows torsion to
            // be neglected on this axis.
            if (gates.AxisGate(
                actions, V_axis, T_Ed, gates.GateShearCaps(actions, axis)) is not { } g)
                return null;
            return gates.Neglects(g) ? null : CombinedShearTorsion(actions, axis, V_axis, T_Ed);
        }

        (CombinedShearTorsionOutcome? Vy, CombinedShearTorsionOutcome? Vx) AxisInteractions(UlsDesignActions actions)
        {
            // Torsion sign is dropped, so −12 kNm and 12 kNm are checked alike.
            var T_Ed = Torque.FromKilonewtonMeters(Math.Abs(actions.T.KilonewtonMeters));
            var demand = gates.Demands(actions);

            // Without shear, only the Vy axis is checked, using its demand, and Vx is always null.
            if (!actions.CarriesShear())
                return (gates.NeglectsTorsion(actions)
                    ? null
                    : CombinedShearTorsion(actions, ShearAxis.Vy, demand.For(ShearAxis.Vy), T_Ed), null);

            return (GatedInteraction(actions, ShearAxis.Vy, demand.For(ShearAxis.Vy), T_Ed),
                    GatedInteraction(actions, ShearAxis.Vx, demand.For(ShearAxis.Vx), T_Ed));
        }

        // Scores a candidate arm for choosing the governing one: 0 means no torsion demand, and
        // infinity makes an arm that cannot be evaluated outrank any finite utilization.
        double ArmUtilization(UlsDesignActions arm)
        {
            if (!arm.CarriesTorsion())
                return 0;

            if (gates.TorsionOutcome(arm) is TorsionCapacityOutcome.AxialStressNotBelowFcd)
                return double.PositiveInfinity;

            if (!arm.CarriesShear() && gates.NeglectsTorsion(arm))
                return 0;

            if (gates.LeverArm(arm, ct) is ShearLeverArm.NotConverged)
                return double.PositiveInfinity;

            // Missing axis results count as 0, so Vy 0.4 with no Vx scores 0.4.
            var (Vy, Vx) = AxisInteractions(arm);
            return Vy is CombinedShearTorsionOutcome.TorsionRefused || Vx is CombinedShearTorsionOutcome.TorsionRefused
                    ? double.PositiveInfinity
                    : Math.Max(UtilizationOf(Vy) ?? 0, UtilizationOf(Vx) ?? 0);
        }

        double? CaseUtilization(IDesignCase loadCase)
        {
            var actions = GoverningArmOf(loadCase);
            // A case without torsion yields null rather than 0, so the context gets no torsion
            // utilization for it.
            if (!actions.CarriesTorsion())
                return null;
            return gates.TorsionOutcome(actions).Match<double?>(
                    Stated,
                    Refused);

            double? Stated(TorsionCapacityOutcome.Stated _)
            {
                if (!actions.CarriesShear() && gates.NeglectsTorsion(actions))
                    return null;

                // The lever arm is asked of the tally first, which decides whether this case is
                // withheld on that ground.
                if (levers.Withholds(loadCase, gates.LeverArm(actions, ct)))
                    return null;

                var (Vy, Vx) = AxisInteractions(actions);

                // A refusal on either axis withholds the whole case; Vy is checked before Vx.
                var refusal = Vy as CombinedShearTorsionOutcome.TorsionRefused
                    ?? Vx as CombinedShearTorsionOutcome.TorsionRefused;
                if (refusal is not null)
                {
                    levers.Withhold(loadCase, AxialStressNotBelowFcd(refusal.Refusal));
                    return null;
                }

                // An interaction flagged on either axis withholds the case with advice to add
                // steel near the tension face.
                if (Interaction(Vy) || Interaction(Vx))
                {
                    levers.Withhold(
                        loadCase,
                        InteractionNoSteelOnTensionFace,
                        "Add longitudinal steel near the tension face.");
                    return null;
                }

                // Storing happens only here, after every withholding branch has returned, which
                // GoverningRow relies on.
                RecordInteraction(loadCase, ShearAxis.Vy, Vy);
                RecordInteraction(loadCase, ShearAxis.Vx, Vx);
                var vyRatio = UtilizationOf(Vy);
                var vxRatio = UtilizationOf(Vx);
                // Takes the larger ratio present: Vy 0.6 with Vx 0.8 gives 0.8, Vy 0.6 alone gives
                // 0.6, and null comes back only when neither axis has a ratio.
                if (vyRatio.HasValue)
                    return vxRatio.HasValue ? Math.Max(vyRatio.Value, vxRatio.Value) : vyRatio;
                return vxRatio;
            }

            double? Refused(TorsionCapacityOutcome.AxialStressNotBelowFcd refused)
            {
                levers.Withhold(loadCase, AxialStressNotBelowFcd(refused));
                return null;
            }
        }

        // Turns a withheld tally entry into a could-not-evaluate row carrying the case's name, id,
        // caveat and detail note.
        DesignCheckResult Unevaluated(LeverArmVerdict<IDesignCase>.Withheld withheld)
            => ctx.CouldNotEvaluate(
                withheld.Case.Name,
                withheld.Case.Id,
                withheld.Caveat,
                false,
                null,
                withheld.DetailNote);

        // Flattens the ranked ULS cases into one tuple per case, arm and Eq631 gate, keeping the
        // context's ranking order.
        List<(IDesignCase Case, UlsDesignActions Arm, Eq631Gate Gate)> RankedCaseGates()
            => ctx.RankedAmong(ulsLoadCases)
                .SelectMany(lc => ActionsOf(lc).Arms
                    .SelectMany(arm => gates.CaseGates(arm)
                        .Select(g => (lc, arm, g))))
                .ToList();

        (IDesignCase Case, UlsDesignActions Arm, Eq631Gate Gate)? GoverningGate()
        {
            var caseGates = RankedCaseGates();
            if (caseGates.Count == 0)
                return null;
            // The sort is stable, so among equal ratios the earliest ranked entry wins; an empty
            // list gives null instead.
            return caseGates.OrderByDescending(g => g.Gate.Ratio).First();
        }

        // Gives, for each case id, the largest gate ratio over all of that case's arms.
        IEnumerable<(Guid Id, double Ratio)> CaseGateMaxima()
            => RankedCaseGates()
                .GroupBy(g => g.Case.Id)
                .Select(g => (g.Key, g.Max(x => x.Gate.Ratio)));

        LeverRow GoverningRow(IDesignCase governingLoadCase)
        {
            var vy = interactions.GetValueOrDefault((governingLoadCase.Id, ShearAxis.Vy));
            var vx = interactions.GetValueOrDefault((governingLoadCase.Id, ShearAxis.Vx));
            // On equal utilizations the Vy result is chosen, because the comparison is >=.
            var rank = (vy, vx) switch
            {
                ({ } y, { } x) => y.UtilizationExpr.Evaluate() >= x.UtilizationExpr.Evaluate() ? y : x,
                ({ } y, null) => y,
                (null, { } x) => x,
                _ => throw new UnreachableException("The ranking picked a case with no candidate axis."),
            };
            // When the utilization is unbounded, the detail explains zero combined resistance for
            // the case; otherwise it holds a note only if the chosen result's neglect gate was
            // withheld.
            var utilization = RowUtilization.Of(rank.UtilizationExpr.Evaluate(), new UnboundedCause.InItsDeficitShape());
            var detail = utilization is not RowUtilization.Unbounded
                ? rank.NeglectGate is TorsionNeglectGateApplicability.Withheld gate
                    ? NeglectGateWithheld(gate)
                    : null
                : ZeroCombinedResistance(governingLoadCase.Name);

            // Adds the reversed-floor note, built from all of the case's actions and its governing
            // arm, ahead of any detail already chosen.
            detail = LeverCaveats.Join(ReversedFloorNote(basis, ActionsOf(governingLoadCase), GoverningArmOf(governingLoadCase)), detail);

            return new LeverRow(
                utilization,
                rank,
                detail);
        }

        // Keeps only ULS cases and builds the list once, since RankedCaseGates reads it every time
        // it is called.
        IReadOnlyList<IDesignCase> ulsLoadCases = basis.LoadCases
            .ToDesignCases<ULSCase>()
            .ToList();

        // The context uses CaseUtilization as its per-case measure, so ranking is what fills the
        // lever tally and the interaction map.
        var ctx = new CheckContext<SectionCheckInput, IDesignCase>(
            ConcreteCheckRegistry.ShearTorsion, basis, memberType,
            CaseUtilization,
            headerNotes,
            caseNoun: "Load case",
            caseName: lc => lc.Name,
            loadCases: basis.LoadCases,
            dangerDimensionSweep: dangerDimensionSweep,
            dangerDimensionSweepNotes: dangerDimensionSweepNotes);
        // Withheld cases become caveat rows wrapped in the minimum-eccentricity note, then
        // resolved with the section; GoverningRow builds the row for the governing case.
        var result = ctx.RankedCheck(
            levers.Resolve(MinimumEccentricityNote(ActionsOf,
                LeverCaveats.ForCases(
                    levers.Withheld.Select(Unevaluated))),
                basis,
                section,
                ct),
            GoverningRow);

        return (result, levers);
    }
}
