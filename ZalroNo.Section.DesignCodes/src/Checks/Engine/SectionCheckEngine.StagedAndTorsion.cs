using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Analysis;
using MathNet.Numerics.LinearAlgebra;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    /// <summary>
    /// Resolves how the section is staged for the given cases: monolithic without a topping,
    /// waiting when a case's loading condition or the topping shrinkage cannot be settled,
    /// otherwise composite.
    /// </summary>
    internal static SectionStaging StagingOf(SectionCheckInput basis,
        IEnumerable<IDesignCase> cases)
    {
        // The case splits are classified first — every row resolves a split for the same cast,
        // so a row with a split staged and one unstaged cannot share one staging.
        if (basis.Prestress?.Topping is not { } topping) {
            return new SectionStaging.Monolithic();
        }

        var slab = topping.On(basis.Prestress.FinalSection);
        var splits = basis.LoadingSplits.Value;
        // Every case's split is looked up by its id, so each case passed in must have an entry in
        // the basis's loading splits.
        var stated = LoadingConditionSplits.Of(cases.Select(lc => KeyValuePair.Create(lc.Id, splits[lc.Id])));

        return stated switch
        {
            LoadingConditionSplits.Unstated unstated =>
                // The open choice: every case carries the condition caveat, so no row places a cast.
                new SectionStaging.Waiting.OnLoadingConditions(MissingInputReason.LoadingCondition(unstated.Conditions.Caveat)),
            // The carried stress is the differential shrinkage being superposed; without one, the
            // topping's own shrinkage is released or the staging waits on it.
            LoadingConditionSplits.Stated s => basis.CarriedCompositeStress is { } carried
                ? new SectionStaging.Composite(slab, topping, s, carried)
                : topping.Shrinkage switch
                {
                    ToppingShrinkage.Released r => new SectionStaging.Composite(slab, topping, s, r.Release),
                    ToppingShrinkage.NotComputable c => new SectionStaging.Waiting.OnShrinkage(slab, topping, s, c.Reason),
                },
        };
    }

    /// <summary>The uncracked staged reading of one case's split, with the differential shrinkage
    /// superposed when given; null when a fibre of the slab or of the topping is in tension beyond its
    /// concrete's mean tensile strength.</summary>
    public static StagedStresses? UncrackedStagedReading(
        ToppedSection topped,
        IToppedSlab topping,
        ConcreteGrade slabGrade,
        LoadingConditionSplit.Stated split,
        IDifferentialShrinkageStress? shrinkage)
    {
        // The slab-alone and composite elastic parts of the split are superposed in one uncracked
        // reading, with the shrinkage stress added when one is given.
        var s = topped.UncrackedUnder(split.SlabAloneElastic, split.CompositeElastic, shrinkage: shrinkage);
        var slabTension = Pressure.FromMegapascals(slabGrade.Fctm_MPa.Value);
        var toppingTension = Pressure.FromMegapascals(topping.Grade.Fctm_MPa.Value);
        // Tension is positive here and the test is strict, so a fibre exactly at f_ctm still
        // holds. With f_ctm at 2.9 MPa, a fibre at 3.0 MPa returns null.
        return s.Slab.Any(f => f.Stress.Total > slabTension)
            || s.Topping.Any(f => f.Stress.Total > toppingTension)
            ? null // tension beyond the mean tensile strength: the uncracked staged reading does not hold
            : s;
    }

    /// <summary>A staged stress row: each case's uncracked staged reading evaluated and ranked, the
    /// governing case's verdict reported.</summary>
    private static DesignCheckResult StagedRow(
        CheckContext<SectionCheckInput, IDesignCase> ctx, SectionCheckInput basis, SectionStaging.Composite composite,
        IReadOnlyList<IDesignCase> cases, Func<StagedStresses, StagedVerdict> evaluate, string unresolvedCaveat,
        CancellationToken ct)
    {
        // Each case's reading is computed once, so the ranking and the reported verdict read the
        // same stresses.
        var readings = cases.ToDictionary(lc => lc.Id, lc => UncrackedStagedReading(
            composite.Topped, composite.Cast, basis.ConcreteGrade, composite.Splits[lc.Id], basis.CarriedCompositeStress));
        var unheld = cases.Where(lc => readings[lc.Id] is null).ToList();
        // The reading failing to hold withholds the row.
        if (unheld.Count == cases.Count)
            return ctx.CouldNotEvaluateGeometryRow(
                "The staged stresses exceed the tensile strength of a concrete, so the uncracked reading does not hold.",
                false, null, null, null, null);
        // A single failing case withholds the whole row under that case's name, even when other
        // cases hold.
        if (unheld.Count > 0) return ctx.CouldNotEvaluate(unheld[0].Name, unheld[0].Id,
            "The staged stresses exceed the tensile strength of a concrete, so the uncracked reading does not hold.",
            false, null, null, null, null);

        // The null-forgiving reads hold because every reading is non-null once no case is unheld.
        var scored = CheckRunner<SectionCheckInput, IDesignCase>.Rank(ctx, cases, lc => evaluate(readings[lc.Id]!).Result.UtilizationRatio, GoverningPick.FirstEvaluated, ct);
        if (scored == null) return ctx.NothingToCheck(unresolvedCaveat, null, null, null, default);
        var (lc, u) = scored.Value;
        // The governing case is evaluated again for its result and note. This relies on evaluate
        // giving the same utilization it gave when ranking.
        var best = evaluate(readings[lc.Id]!);
        return ctx.Row(u, lc.Name, lc.Id, best.Result, best.DetailNote, null, null, false, null, null);
    }

    /// <summary>The compression-governing material's concrete stress verdict and the note that says which
    /// material it governed: the slab against its strength, the topping against the carried strength when
    /// the basis states one; the verdict with the greater utilization returned, so the reported value and
    /// the ranking agree.</summary>
    private static StagedVerdict StagedConcreteStress(SectionCheckInput basis, IToppedSlab topping, Expr slabStrength,
        StagedStresses stresses, bool quasiPermanent, string? noCompressionNote)
    {
        var choice = new WebStraight
        {
            quasiPermanent = quasiPermanent,
            limits = StressLimitCoefficients.For(basis.DesignCode.NationalAnnex),
        };
        // One choice is passed by ref to both readings, so the slab and the topping share the same
        // quasi-permanent setting and limit coefficients.
        var slab = WorstDuctStress(stresses.Slab, slabStrength, "Peak compressive stress in the slab", ref choice);
        // A carried topping strength, when stated, takes the place of the topping's 28-day
        // strength.
        var tope = WorstDuctStress(stresses.Topping, basis.CarriedToppingStrength ?? TwentyEightDayStrength(topping.Grade), "Peak compressive stress in the topping", ref choice);

        // With no compression in either material, a zero stress against the slab strength still
        // yields a verdict. The topping governs only when its utilization is strictly greater, so
        // a tie goes to the slab.
        return (slab, topping: tope) switch
        {
            (null, null) => new StagedVerdict(WorstStressResult(new StressReading.Stated(Pressure.Zero), slabStrength, ref choice)!, noCompressionNote),
            (null, { } t) => new StagedVerdict(t, "The peak compression is in the topping."),
            ({ } s, null) => new StagedVerdict(s, null),
            (var s, { } t) when t!.UtilizationRatio > s!.UtilizationRatio => new StagedVerdict(t, "The peak compression is in the topping."),
            ({ } s, _) => new StagedVerdict(s!, null),
        };
    }

    /// <summary>The reinforcement stress off the staged bars: the governing bar in tension.</summary>
    private static StagedVerdict? StagedBarStress(SectionCheckInput basis, StagedStresses stresses)
    {
        // Only bars in tension are considered. With none, there is no reinforcement verdict.
        var bar = stresses.Bars.Where(b => b.Stress.Total.Megapascals > 0)
            .MaxBy(b => b.Stress.Total.Megapascals);
        return bar == null
            ? null
            : new StagedVerdict(EC2StressLimitCalculator.CheckSteelStress(
                new StressReading.Staged(StagedStressExpr.Sum("σ_s", bar.Stress, 1, "Peak reinforcement stress")),
                basis.Project.ReinforcementFyk, StressLimitCoefficients.For(basis.DesignCode.NationalAnnex)), null);
    }

    /// <summary>The prestressing steel stress off the staged strands: the governing strand, its grade
    /// governing the limit.</summary>
    private static StagedVerdict? StagedTendonStress(SectionCheckInput basis, StagedStresses stresses)
    {
        // The strand is picked by magnitude, so compression can govern. With strands at −50 and
        // +30 MPa, the −50 MPa strand governs and is measured as 50 MPa.
        var strand = stresses.Strands.MaxBy(s => Math.Abs(s.Stress.Total.Megapascals));
        if (strand == null) return null;
        // A compressive strand is measured with its sign reversed.
        var sign = strand.Stress.Total.Megapascals < 0 ? -1 : 1;
        var result = EC2StressLimitCalculator.CheckPrestressingStress(
            new StressReading.Staged(StagedStressExpr.Sum("σ_p", strand.Stress, sign, "Peak strand stress")),
            GradeFpk(basis.Prestress), StressLimitCoefficients.For(basis.DesignCode.NationalAnnex));
        // The governing tendon is named when the strand lies on a named tendon.
        var tendon = TendonNameAt(basis.Prestress, strand.Stress.Location);
        return new StagedVerdict(result, tendon is null ? null : PrestressCopy.GoverningTendon(tendon));
    }

    // ---------------------------------------------------------------------
    // Layer 2 — Check dispatch
    // ---------------------------------------------------------------------

    /// <summary>
    /// EC2 §6.3 torsion check.
    /// </summary>
    internal static DesignCheckResult CalculateTorsionCheck(SectionCheckInput basis, RichResultsBuilder rich, CancellationToken ct)
        => AtUpperBound(basis, EvaluateTorsionCheck(basis, rich, ct), true);

    /// <summary>
    /// EC2 §6.3.2 / Eq. 6.29 + 6.31 shear-torsion interaction check. For each ULS load case, performs the
    /// shear-torsion interaction per Eq. 6.29.
    /// </summary>
    internal static DesignCheckResult CalculateShearTorsionInteractionCheck(SectionCheckInput basis, RichResultsBuilder rich, CancellationToken ct)
        => AtUpperBound(basis, EvaluateShearTorsionInteractionCheck(basis, rich, ct), true);

    /// <summary>
    /// The torsion check proper: each ULS load case's torsion result is ranked, a case outside the
    /// section's torsion applicability being withheld, and the governing T_Ed ÷ T_Rd reported.
    /// </summary>
    private static DesignCheckResult EvaluateTorsionCheck(SectionCheckInput basis, RichResultsBuilder rich, CancellationToken ct)
    {
        ProjectFacts project = basis.Project;
        var designCode = basis.DesignCode;
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.UlsTorsion)
            .WithClause(designCode.Version.TorsionClauses.CheckRow);
        var ulsLoadCases = ctx.ResistanceCases();
        // Missing ULS cases are reported before a missing section, and both before the
        // zero-torsion outcome.
        if (ulsLoadCases.Count == 0)
            // No ULS loads → not meaningful.
            return ctx.MissingInput(NoUlsCombinationReason);

        // A member without a section to reduce to goes as MissingInput.
        var memberType = project.MemberType;
        var section = basis.Section;
        if (section is null)
            return ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis));

        var minimumEccentricityMode = project.MinimumEccentricity;
        UlsDesignActions ActionsOf(IDesignCase lc) => UlsDesignActions.For(lc, section, memberType, minimumEccentricityMode);

        // Zero torsion everywhere is NothingToCheck.
        if (!ulsLoadCases.Any(lc => ActionsOf(lc).T.NewtonMeters != 0))
        {
            // The test is exact, so any non-zero torque in any case goes on to the check.
            return ctx.NothingToCheck("Torsion is zero in every ULS combination.");
        }

        // The torsion geometry, the cage's distribution over it and the options are the gates'.
        var gates = GatesFor(basis);
        // Geometry that cannot be reduced for torsion is reported as not implemented, not as
        // missing input.
        if (gates.TorsionGeometry is null)
            return ctx.NotImplemented(TorsionCheckCopy.NoSubSectionDecomposition(designCode.Version.TorsionClauses));

        var withheld = new LeverArmTally<SectionCheckInput, IDesignCase>();
        var scored = CheckRunner<SectionCheckInput, IDesignCase>.Rank(ctx, ulsLoadCases, lc =>
        {
            var forces = ActionsOf(lc);
            if (!forces.CarriesTorsion())
                return null;
            // A load case whose axial stress the torsion capacity refuses is withheld from the
            // ranking, its caveat kept by the tally.
            switch (gates.TorsionOutcome(forces))
            {
                case TorsionCapacityOutcome.Stated stated:
                    return TorsionDesignResult.For(Torque.FromKilonewtonMeters(Math.Abs(forces.T.KilonewtonMeters)), stated.Capacity);
                case TorsionCapacityOutcome.AxialStressNotBelowFcd refused:
                    withheld.Withhold(lc, TorsionCheckCopy.AxialStressNotBelowFcd(refused));
                    return null;
                default:
                    throw new InvalidOperationException();
            }
        }, GoverningPick.FirstEvaluated, ct);
        var governingPick = scored is { } pick ? (pick.Item1, pick.Item2) : ((IDesignCase, double)?)null;
        // The tally weighs the withheld cases against the ranked pick. When it withholds, the row
        // carries that case's name and caveat, not a utilization.
        if (withheld.Decide(governingPick) is LeverArmVerdict<IDesignCase>.Withheld withheldCase)
            return ctx.CouldNotEvaluate(withheldCase.Case.Name, withheldCase.Case.Id, withheldCase.Caveat, false, null, withheldCase.DetailNote);
        var (governingLc, governingRatioRaw, governing) = scored.Value;

        // An unbounded ratio, as from a zero torsion resistance, is reported with the
        // zero-resistance note rather than a measured value.
        var row = RowUtilization.Of(governingRatioRaw, new UnboundedCause.InItsDeficitShape());
        var zeroFloorNote = row switch
        {
            RowUtilization.Unbounded => TorsionCheckCopy.ZeroTorsionResistance(governingLc.Name),
            RowUtilization.Measured => null,
        };
        return ctx.Row(row, governingLc.Name, governingLc.Id, governing, zeroFloorNote);
    }

    /// <summary>
    /// The combined shear–torsion interaction (Eq. 6.29) ranked across the ULS set; when no case ranks,
    /// the torsion neglect gate (Eq. 6.31) decides the row.
    /// </summary>
    private static DesignCheckResult EvaluateShearTorsionInteractionCheck(SectionCheckInput basis, RichResultsBuilder rich, CancellationToken ct)
    {
        ProjectFacts project = basis.Project;
        var designCode = basis.DesignCode;
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.UlsShearTorsionInteraction)
            .WithClause(designCode.Version.TorsionClauses.InteractionRow);
        var ulsLoadCases = ctx.ResistanceCases();
        if (ulsLoadCases.Count == 0)
            return ctx.MissingInput(NoUlsCombinationReason);

        // Missing-input blockers first.
        var memberType = project.MemberType;
        var section = basis.Section;
        if (section is null)
            return ctx.MissingInput(SectionUnavailableReasonFor(ctx.Basis));

        var minimumEccentricityMode = project.MinimumEccentricity;
        UlsDesignActions ActionsOf(IDesignCase lc) => UlsDesignActions.For(lc, section, memberType, minimumEccentricityMode);
        // The no-load branches read the load cases alone.
        var ulsDesignActions = ulsLoadCases.Select(ActionsOf).ToList();
        // Zero torsion is reported before zero shear. When both occur, the torsion message wins.
        bool hasShear = ulsDesignActions.Any(a => a.CarriesShear());
        if (!ulsDesignActions.Any(a => a.CarriesTorsion()))
            return ctx.NothingToCheck("Torsion is zero in every ULS combination.");

        if (!hasShear)
            return ctx.NothingToCheck("Shear is zero in every ULS combination.");
        // Shear and torsion present only in separate cases leave nothing to interact. For example,
        // one case with V only and another with T only gives missing input.
        if (!ulsDesignActions.Any(a => a.CarriesShear() && a.CarriesTorsion()))
            return ctx.MissingInput(NoCombinedShearTorsionReason);

        // The note for a row the neglect gate decides: T_Ed against T_Rd,c, with the shear term when
        // the gate carries one.
        string TorsionNeglectedNote(ShearTorsionNeglectGateResult gate, double gateSum)
        {
            var sh = gate.Shear;
            return TorsionCheckCopy.TorsionMayBeNeglectedWithSum(
                gate.T_Ed.KilonewtonMeters, ((Torque)gate.T_Rdc).KilonewtonMeters,
                sh is null ? null : (sh.V_Ed.Expr.ToSymbol(), sh.V_Ed.Value.Kilonewtons, ((Force)sh.V_Rdc).Kilonewtons),
                gateSum);
        }

        // Each ranked case's design actions and per-axis interactions are kept for the row.
        var governingArms = new Dictionary<IDesignCase, UlsDesignActions>(ReferenceEqualityComparer.Instance);
        var gates = GatesFor(basis);
        // The gates are checked for geometry before any case is ranked, so the neglect branch
        // below always has geometry to work from.
        if (gates.TorsionGeometry is null)
            return ctx.NotImplemented(TorsionCheckCopy.NoSubSectionDecomposition(designCode.Version.TorsionClauses));
        var neglectGate = gates.NeglectGate;
        var interactions = new Dictionary<(Guid CaseId, ShearAxis Axis), CombinedShearTorsionResult>();
        var levers = new LeverArmTally<SectionCheckInput, IDesignCase>();
        CombinedShearTorsionOutcome? AxisInteraction(UlsDesignActions actions, ShearAxis axis, CalcValue<Force> V_axis, Torque T_Ed)
        {
            // A null gate or a neglecting gate leaves the axis unevaluated (null), not zero.
            if (gates.AxisGate(actions, V_axis, T_Ed, gates.GateShearCaps(actions, axis)) is not { } g || gates.Neglects(g))
                return null;
            return gates.CombinedShearTorsion(V_axis, T_Ed, gates.ShearOptions(axis) with
            {
                TensilePartitionOverride = gates.ResistancePartition(actions, axis)
            }, actions);
        }

        var screen = CheckRunner<SectionCheckInput, IDesignCase>.Rank(ctx, ulsLoadCases, lc =>
        {
            var forces = ActionsOf(lc);
            if (!forces.CarriesTorsion() || !forces.CarriesShear())
                return null;
            // A case the torsion capacity refuses, or whose lever arm does not converge, is
            // withheld from the ranking.
            if (gates.TorsionOutcome(forces) is TorsionCapacityOutcome.AxialStressNotBelowFcd refused)
            {
                levers.Withhold(lc, TorsionCheckCopy.AxialStressNotBelowFcd(refused));
                return null;
            }
            if (levers.Withholds(lc, gates.LeverArm(forces, ct)))
                return null;
            // The case's design actions are kept before the interactions, for the reversed-floor
            // note of whichever case governs.
            governingArms[lc] = forces;
            // Only the magnitude of torque enters the interaction.
            var T_Ed = Torque.FromKilonewtonMeters(Math.Abs(forces.T.KilonewtonMeters));
            var demand = gates.Demands(forces);
            var xInter = AxisInteraction(forces, ShearAxis.Vx, demand.For(ShearAxis.Vx), T_Ed);
            var yInter = AxisInteraction(forces, ShearAxis.Vy, demand.For(ShearAxis.Vy), T_Ed);
            if ((yInter as CombinedShearTorsionOutcome.TorsionRefused ?? xInter as CombinedShearTorsionOutcome.TorsionRefused) is { } axisRefused)
            {
                levers.Withhold(lc, TorsionCheckCopy.AxialStressNotBelowFcd(axisRefused.Refusal));
                return null;
            }
            double? ratio = null;
            foreach (var (axis, outcome) in new[] { (ShearAxis.Vx, xInter), (ShearAxis.Vy, yInter) })
                if (outcome is CombinedShearTorsionOutcome.Stated stated)
                {
                    interactions[(lc.Id, axis)] = stated.Result;
                    // A case ranks by its worse axis. With x at 0.6 and y at 0.8, the case scores
                    // 0.8.
                    ratio = Math.Max(ratio ?? double.NegativeInfinity, stated.Result.InteractionRatio);
                }
            return ratio;
        }, GoverningPick.FirstEvaluated, ct);

        if (screen is null)
        {
            // Nothing ranked. A withheld case withholds the row with its own caveat; otherwise the
            // neglect gate decides the row.
            if (levers.HasWithheld && levers.Decide(null) is LeverArmVerdict<IDesignCase>.Withheld leverWithheld)
                return ctx.CouldNotEvaluate(leverWithheld.Case.Name, leverWithheld.Case.Id, leverWithheld.Caveat, false, null, leverWithheld.DetailNote);
            switch (neglectGate)
            {
                case TorsionNeglectGateApplicability.Withheld gateWithheld:
                    return ctx.NothingToCheck(TorsionCheckCopy.NeglectGateWithheld(gateWithheld));
                case TorsionNeglectGateApplicability.NotStated:
                    throw new System.Diagnostics.UnreachableException(
                        "With no neglect gate every torque case is ranked or withheld, so the row has a pick or a withheld case.");
            }

            // The neglect gate's ranking values are written per case before the row, so the rich
            // results carry the whole set and not only the governing case.
            if (NeglectGoverningCase(basis, ulsLoadCases, gates, ct) is { } neglect)
            {
                foreach (var (caseId, yd) in NeglectRankings(basis, ulsLoadCases, gates, ct))
                    rich.SetRankingUtilization(DesignCheckType.UlsShearTorsionInteraction, caseId, yd);
                var neglectResult = ShearTorsionNeglectGateResult.For(neglect.Item3.T_Ed, neglect.Item3.T_Rdc, neglect.Item3.Shear, neglect.Item3.Regime);
                // The evaluated gate expression is both the row's utilization and the sum quoted
                // in its note.
                var gateSum = neglectResult.GateExpr.Evaluate();
                return ctx.Row(gateSum, neglect.Item1.Name, neglect.Item1.Id, neglectResult,
                    LeverCaveats.Join(ReversedFloorNote(basis, ArmsOf(basis, governingArms, neglect.Item1), neglect.Item2),
                        TorsionNeglectedNote(neglectResult, gateSum)));
            }
            // When no case governs the neglect gate, the row closes without a ratio.
            return ctx.NothingToCheck("Torsion may be neglected (EC2 6.3.2(5), Eq. 6.31).");
        }

        // The axis with the higher interaction ratio governs the row; a tie goes to Vy.
        return levers.Row(ctx, screen, lc =>
        {
            var vy = interactions.GetValueOrDefault((lc.Id, ShearAxis.Vy));
            var vx = interactions.GetValueOrDefault((lc.Id, ShearAxis.Vx));
            var rank = vy is not null && (vx is null || vy.InteractionRatio >= vx.InteractionRatio) ? vy : vx!;
            var utilization = RowUtilization.Of(rank.InteractionRatio, new UnboundedCause.InItsDeficitShape());
            var detail = utilization is RowUtilization.Unbounded
                ? TorsionCheckCopy.ZeroCombinedResistance(lc.Name)
                : rank.NeglectGate is TorsionNeglectGateApplicability.Withheld gate ? TorsionCheckCopy.NeglectGateWithheld(gate) : null;
            return new LeverRow(utilization, rank, LeverCaveats.Join(ReversedFloorNote(basis, ArmsOf(basis, governingArms, lc), governingArms[lc]), detail));
        }, null);
    }
}
