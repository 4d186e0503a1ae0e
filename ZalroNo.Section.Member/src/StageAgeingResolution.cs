/*
 * Resolves each stage's creep coefficient and shrinkage strain for a member into a resolved,
 * refused or rule-breaking result. Of picks the slab path from the kind of input. FromInputs first
 * checks humidity and cement class, then runs the stepped EC2 expressions over an ageing history
 * and calibrates computed creep to any typed values. TypedEveryStage takes the entered numbers as
 * they are. The slab result then passes through InTransport, and a topping series is attached per
 * stage only when the slab has resolved and the member has a topping. Positions come from IndexOf,
 * which maps a branch stage onto the stage it ages as, so per-stage arrays and symbol subscripts
 * share that index.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.Member;


// A member's creep and shrinkage per stage, from its inputs or its typed values, with its topping's beside the slab's when it has one.
internal static class StageAgeingResolution
{
    public static AgeingResolution Of(MemberDefinition definition, SectionFacts facts)
    {
        var slab = definition.CreepShrinkage switch
        {
            CreepShrinkageInput.FromInputs inputs => FromInputs(definition.StageChain, inputs, facts),
            CreepShrinkageInput.TypedEveryStage typedEveryStage => TypedEveryStage(definition.StageChain, typedEveryStage),
            _ => throw new SwitchExpressionException(definition.CreepShrinkage),
        };

        // Branch stages are mapped here, before the topping step, so every outcome returned below
        // already has them mapped.
        slab = InTransport(slab);
        // A refused or rule-breaking slab result comes back unchanged even when the member has a
        // topping; topping ageing is worked out only for a resolved slab.
        if (slab is not AgeingResolution.Resolved resolved || definition.Topping is MemberTopping.None)
            return slab;

        // A member with a topping must come with facts for it; their absence throws rather than
        // producing a refusal.
        var topping = facts.Topping ?? throw new InvalidOperationException("The section step needs ageing facts for the member's topping.");
        // Computed slab ageing gets computed topping ageing, and typed slab ageing gets typed
        // topping ageing. Typed input without topping values is refused with a message naming the
        // two stages it needs.
        return definition.CreepShrinkage switch
        {
            CreepShrinkageInput.FromInputs inputs when inputs.CementClass is { } cement =>
                WithTopping(resolved, ComputedTopping(definition.StageChain, inputs, cement, topping)),

            CreepShrinkageInput.FromInputs =>
                throw new InvalidOperationException("Computed topping ageing needs the cement class."),

            CreepShrinkageInput.TypedEveryStage { Topping: { } typed } =>
                TypedTopping(definition.StageChain, resolved, typed),

            CreepShrinkageInput.TypedEveryStage =>
                new AgeingResolution.Refused(["Enter the topping's creep and shrinkage for final short and final long."]),

            var other => throw new SwitchExpressionException(other),
        };
    }


    // A branch stage takes, in transport, the ageing of the stage it ages as.
    private static AgeingResolution InTransport(AgeingResolution resolved) => resolved switch
    {
        AgeingResolution.Resolved slab => new AgeingResolution.Resolved(PerStage.Of(stage => Stages.IsABranch(stage)
            ? StageAgeing.InTransport(slab.Stages[Stages.AgesAs(stage)])
            : slab.Stages[stage])),
        AgeingResolution.Refused or AgeingResolution.BreaksRule => resolved,
        _ => throw new SwitchExpressionException(resolved),
    };


    // Each stage's slab ageing with the topping's beside it.
    private static AgeingResolution WithTopping(AgeingResolution.Resolved slab, PerStage<ToppingStageAgeing> topping) =>
        new AgeingResolution.Resolved(PerStage.Of(stage => slab.Stages[stage] with { Topping = topping[stage] }));


    // The topping's ageing computed from its own concrete, its ages counted from its casting at erection; it acts with the slab from final short on.
    private static PerStage<ToppingStageAgeing> ComputedTopping(StageChain chain, CreepShrinkageInput.FromInputs inputs,
        CementClass cement, ToppingFacts facts)
    {
        // The topping's history has its own day zero at the start of erection, and every topping
        // interval is measured from that age.
        var castingAge_days = chain[Stage.Erection].StartAge_days;
        // Only stages from erection on enter this history, so index 0 of every topping array is
        // erection and FromErection turns a stage into that index. Loading age runs on the clock.
        var history = new AgeingHistory(0.0,
            Stages.OnTheChain.Where(stage => stage >= Stage.Erection)
                .Select(stage => Interval(chain, inputs, stage, origin_days: castingAge_days, h0_m: facts.NotionalSize_m)).ToImmutableArray(),
            new LoadingAge.Clock());
        var pour = Pressure.FromMegapascals(facts.Concrete.Fck_MPa);
        var mean = Pressure.FromMegapascals(facts.Concrete.Fcm_MPa!.Value);

        // Stages before erection get an empty row, because the topping history has no interval
        // before erection.
        var phiAfter = PerStage.Of(applied => applied < Stage.Erection ? ImmutableArray<CalcExpr>.Empty : SteppedCreepShrinkageExprs.CreepCoefficientsAfter(FromErection(applied), mean, cement, history));
        var epsCs = SteppedCreepShrinkageExprs.ShrinkageStrainsDryingFromTransfer_permille(pour, mean, cement, history);

        // Stages before final short get null. Shrinkage since acting with the slab subtracts the
        // strain at the stage before final short, e.g. 0.32 ‰ at final long minus 0.10 ‰ gives
        // 0.22 ‰. Creep for an action applied at or after erection is read from that action's own
        // row.
        return PerStage.Of(stage => stage >= Stage.FinalShort
            ? new ToppingStageAgeing(
                phiAfter[Stage.Erection][FromErection(stage)],
                epsCs[FromErection(stage)],
                phiAfter[Stage.FinalShort][FromErection(stage) - FromErection(Stage.FinalShort)],
                new CalcExpr(Expr.Step((SymbolDef)$"\\varepsilon_{{\\mathrm{{cs}}}}(t_{{{IndexOf(stage) + 1}}},t_{{{IndexOf(Stage.FinalShort)}}})",
                    epsCs[FromErection(stage)].Expr - epsCs[FromErection(Before(Stage.FinalShort))].Expr,
                    "Topping shrinkage since it acts with the slab", UnitConversion.PermilleIdentity), 1.0),
                EpsCsValue(stage, s => epsCs[FromErection(s)], AgeingOrigin.Computed).Increment,
                AgeingOrigin.Computed,
                PerStage.Of<CalcExpr?>(applied => applied >= Stage.Erection && applied <= stage
                    ? phiAfter[applied][FromErection(stage) - FromErection(applied)]
                    : null))
            : null);
    }


    // The topping's typed values for final short and final long, checked like the slab's; a refusal names the topping.
    private static AgeingResolution TypedTopping(StageChain chain, AgeingResolution.Resolved slab, TypedToppingAgeing typed)
    {
        // Stages before erection pass null to the shared check, erection is pinned to zero, and
        // only the two final stages carry typed topping numbers.
        var refusals = AgeingRefusals.Of(chain,
            stage => stage switch
            {
                Stage.Transfer or Stage.Storage or Stage.Transport => null,
                Stage.Erection => 0.0,
                Stage.FinalShort => typed.FinalShort.Phi,
                Stage.FinalLong => typed.FinalLong.Phi,
                _ => throw new SwitchExpressionException(stage),
            }, stage => stage switch
            {
                Stage.Transfer or Stage.Storage or Stage.Transport => null,
                Stage.Erection => 0.0,
                Stage.FinalShort => typed.FinalShort.EpsCs_permille,
                Stage.FinalLong => typed.FinalLong.EpsCs_permille,
                _ => throw new SwitchExpressionException(stage),
            });
        // Each reason gets a "Topping: " prefix so it reads apart from the slab's refusals.
        if (!refusals.IsEmpty)
            return new AgeingResolution.Refused([.. refusals.Select(refusal => "Topping: " + refusal.Reason)]);

        var shortPhi = TypedPhi(Stage.FinalShort, typed.FinalShort.Phi);
        var longPhi = TypedPhi(Stage.FinalLong, typed.FinalLong.Phi);
        var shortEpsCs = TypedEpsCs(Stage.FinalShort, typed.FinalShort.EpsCs_permille);
        var longEpsCs = TypedEpsCs(Stage.FinalLong, typed.FinalLong.EpsCs_permille);
        // Creep of an action applied in final long is the growth from final short to final long,
        // e.g. 2.0 − 1.2 = 0.8.
        var laterCreep = new CalcExpr(Expr.Step((SymbolDef)"\\varphi(t_{5},t_{4})", longPhi.Expr - shortPhi.Expr,
            "Typed topping creep since the action was applied", UnitConversion.Dimensionless, 2), 1.0);
        // Supplying final short's strain as the stage before makes the increment long minus short,
        // e.g. 0.30 − 0.12 = 0.18 ‰.
        var laterShrinkage = EpsCsValue(Stage.FinalLong, stage => stage == Stage.FinalLong ? longEpsCs : shortEpsCs, AgeingOrigin.Typed).Increment;

        // With the topping at zero at erection, its final short totals also serve as its values
        // since acting with the slab. At final long, an action from final short sees the whole
        // long coefficient, and one from final long sees only laterCreep.
        return WithTopping(slab, PerStage.Of(stage => stage switch
        {
            Stage.Transfer or Stage.Storage or Stage.Transport or Stage.Erection => null,
            Stage.FinalShort => new ToppingStageAgeing(shortPhi, shortEpsCs, shortPhi, shortEpsCs, shortEpsCs,
                AgeingOrigin.Typed, PerStage.Of<CalcExpr?>(at => at is >= Stage.FinalShort and <= Stage.FinalShort ? shortPhi : null)),
            Stage.FinalLong => new ToppingStageAgeing(longPhi, longEpsCs, longPhi, longEpsCs, laterShrinkage,
                AgeingOrigin.Typed, PerStage.Of<CalcExpr?>(at => at switch
                {
                    Stage.Transfer or Stage.Storage or Stage.Transport or Stage.Erection => null,
                    Stage.FinalShort => longPhi,
                    Stage.FinalLong => laterCreep,
                    _ => throw new SwitchExpressionException(at),
                })),
            _ => throw new SwitchExpressionException(stage),
        }));
    }


    /// <summary>
    /// Every missing input is gathered at once: humidity for each stage that lacks it, and the
    /// cement class. One refusal then lists them all, and the computation runs only when nothing is
    /// missing.
    /// </summary>
    private static AgeingResolution FromInputs(StageChain chain, CreepShrinkageInput.FromInputs inputs, SectionFacts facts)
    {
        var withoutHumidity = Stages.OnTheChain.Where(stage => inputs.RelativeHumidityFraction[stage] is null).ToImmutableArray();
        var reasons = ImmutableArray.CreateBuilder<string>();
        if (!withoutHumidity.IsEmpty)
            reasons.Add("Creep and shrinkage need the relative humidity in " + NameList(withoutHumidity) + ".");
        if (inputs.CementClass is null)
            reasons.Add("Creep and shrinkage need the cement class.");

        return inputs.CementClass is { } cementClass && reasons.Count == 0
            ? Computed(chain, inputs, cementClass, facts)
            : new AgeingResolution.Refused(reasons.ToImmutable());
    }


    // The slab's ageing computed per stage from transfer; a typed value calibrates the computed curve, and each later action's creep scales by the stage's typed-to-computed ratio.
    private static AgeingResolution Computed(StageChain chain, CreepShrinkageInput.FromInputs inputs, CementClass cementClass, SectionFacts facts)
    {
        // Slab intervals run from day zero. From erection on, when the member has a topping, the
        // slab dries through the covered notional size instead of its bare one.
        var intervals = Stages.OnTheChain.Select(stage => Interval(chain, inputs, stage, origin_days: 0.0,
            h0_m: stage >= Stage.Erection && facts.Topping is { } topping ? topping.SlabNotionalSizeCovered_m : facts.NotionalSize_m)).ToImmutableArray();
        // The loading age at transfer is either the clock age or a matured age. The matured age is
        // built from the transfer basis, the concrete and the cement's s coefficient.
        LoadingAge loadingAge = chain.CreepCountedFrom switch
        {
            CreepFromTransferAge.ClockAge => new LoadingAge.Clock(),
            CreepFromTransferAge.MaturedAge => LoadingAge.Of(chain.TransferBasis, facts.Concrete,
                ZalroNo.Section.DesignCodes.Eurocode2.EC2Formulas.s_time_development(cementClass)),
            var other => throw new SwitchExpressionException(other),
        };
        var history = new AgeingHistory(chain[Stage.Transfer].StartAge_days, intervals, loadingAge);
        var pour = Pressure.FromMegapascals(facts.Concrete.Fck_MPa);
        var mean = Pressure.FromMegapascals(facts.Concrete.Fcm_MPa!.Value);

        // phiAfter[applied][k] is the creep of an action applied in that stage, read k stages
        // later. The transfer row is also the total curve from transfer.
        var phiAfter = PerStage.Of(applied => SteppedCreepShrinkageExprs.CreepCoefficientsAfter(IndexOf(applied), mean, cementClass, history));
        var phiStartingFromTransfer = phiAfter.Transfer;
        // This is a second transfer curve on the clock age, identical to the first when loading
        // age is already the clock. It is the denominator for a typed stage's ratio and the value
        // kept as PhiAtTheClockAge.
        var addedPhiStartingFromTransfer = history.LoadingAge is LoadingAge.Clock ? phiStartingFromTransfer : SteppedCreepShrinkageExprs.CreepCoefficientsAfter(0,
            mean, cementClass, new AgeingHistory(chain[Stage.Transfer].StartAge_days, intervals, new LoadingAge.Clock()));
        var computedEpsCs = SteppedCreepShrinkageExprs.ShrinkageStrainsDryingFromTransfer_permille(pour, mean, cementClass, history);

        var phi = ShownPhi(chain, inputs, phiStartingFromTransfer);
        var epsCs = ShownValues(chain, stage => inputs.Typed[stage].EpsCs_permille is { } value ? TypedEpsCs(stage, value) : null,
            stage => computedEpsCs[IndexOf(stage)], CarriedEpsCs);
        // A computed creep lying between two falling typed anchors is kept out of the rule check
        // by passing null. Shrinkage is always checked.
        var refusals = Refusals(chain, stage => phi[stage].BetweenFallingTyped ? null : phi[stage].Total.Value, stage => epsCs[stage].Total.Value);
        // Any broken rule stops here, and the result returns the shown totals and calibrations
        // alongside the refusals.
        if (!refusals.IsEmpty)
            return new AgeingResolution.BreaksRule(new RefusedAgeing(PerStage.Of(stage => new ShownAgeing(phi[stage].Total.Value, epsCs[stage].Total.Value, phi[stage].Calibration)),
                refusals));

        // The list is filled in chain order because each stage reads the previous stage's entry
        // through resolved[stageIndex - 1].
        var resolved = new List<StageAgeing>(Stages.OnTheChain.Length);
        foreach (var stage in Stages.OnTheChain)
        {
            var stageIndex = IndexOf(stage);
            var computed = phi[stage].Origin == AgeingOrigin.Typed ? addedPhiStartingFromTransfer[stageIndex] : phiStartingFromTransfer[stageIndex];
            // The ratio scales the creep of later actions. A typed stage divides by the clock-age
            // curve and a calibrated one by the curve it was calibrated on, e.g. shown 2.0 over
            // computed 1.6 gives 1.25. An uncalibrated stage, or a computed value not above zero,
            // gets 1.
            var ratio = (phi[stage].Origin == AgeingOrigin.Typed || phi[stage].Calibration is not null) && computed.Value > 0.0
                ? new CalcExpr(Expr.Step(SymbolDef.Natural("r_φ").Indexed(stageIndex + 1), phi[stage].Total.Expr / computed.Expr,
                        "Typed-to-computed creep ratio", UnitConversion.Dimensionless, 2), 1.0)
                : new CalcExpr(Expr.Named(SymbolDef.Natural("r_φ").Indexed(stageIndex + 1), new Const(1.0), 2, 0), 1.0);
            resolved.Add(new StageAgeing(stage,
                PhiValue(stage, s => phi[s].Total, phi[stage].Origin),
                EpsCsValue(stage, s => epsCs[s].Total, epsCs[stage].Origin),
                ratio,
                PerStage.Of<CalcExpr?>(applied =>
                {
                    // There is no creep for an action not yet applied, nor for one applied in a
                    // branch stage.
                    if (applied > stage || Stages.IsABranch(applied))
                        return null;
                    // An action from transfer takes the stage's shown total directly, unscaled.
                    if (applied == Stage.Transfer)
                        return phi[stage].Total;

                    var appliedIndex = IndexOf(applied);
                    // This is the computed creep of the action, offset by the stages since it was
                    // applied, times this stage's ratio.
                    var scaled = phiAfter[applied][stageIndex - appliedIndex].Expr * ratio.Expr;
                    // If the scaled value falls below what the same action had at the previous
                    // stage, the larger is kept, so the action's creep does not drop from stage to
                    // stage, e.g. 1.10 earlier against 1.05 scaled stays 1.10.
                    CalcExpr? before = stage > applied ? resolved[stageIndex - 1].PhiForActionAppliedIn(applied) : null;
                    return new CalcExpr(Expr.Step(
                            (SymbolDef)$"\\varphi(t_{{{stageIndex + 1}}},t_{{{appliedIndex}}})",
                            before is { } earlier && scaled.Evaluate() < earlier.Value ? Expr.Max(earlier.Expr, scaled) : scaled,
                            "Creep coefficient scaled by the stage's typed-to-computed ratio", UnitConversion.Dimensionless, 2) with { EurocodeRef = "EC2 Eq. B.1" }, 1.0);
                })) { Calibration = phi[stage].Calibration, MaturedAgeAtTransfer = (history.LoadingAge as LoadingAge.Matured)?.AgeAtTransfer, PhiAtTheClockAge = addedPhiStartingFromTransfer[stageIndex].Value });
        }

        // Lookups go through IndexOf, so a branch stage first receives the entry of the stage it
        // ages as; InTransport then replaces it.
        return new AgeingResolution.Resolved(PerStage.Of(stage => resolved[IndexOf(stage)]));
    }


    private static ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage.AgeingInterval Interval(StageChain chain, CreepShrinkageInput.FromInputs inputs,
        Stage stage, double origin_days, double h0_m)
    {
        // The interval's age is the stage's end age less the origin, e.g. a stage ending at 28
        // days with the origin at 20 gives 8.
        var age_days = chain.EndOf(stage).Age_days - origin_days;
        // Notional size is passed in millimetres, so 0.15 m becomes 150.
        var h0_mm = h0_m * 1000;
        // Both callers run only after FromInputs found a humidity for every stage on the chain.
        return new ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage.AgeingInterval(age_days,
            inputs.RelativeHumidityFraction[stage] ?? throw new InvalidOperationException(Stages.Name(stage) + " has no relative humidity."), h0_mm);
    }


    /// <summary>
    /// Typed values are used for every stage, with no computation and no ratio. Creep of a later
    /// action is the growth of the typed total since the stage before the action's, e.g. 1.5 − 0.8
    /// = 0.7.
    /// </summary>
    private static AgeingResolution TypedEveryStage(StageChain chain, CreepShrinkageInput.TypedEveryStage typed)
    {
        var phi = PerStage.Of(stage => TypedPhi(stage, typed.Values[stage].Phi));
        var epsCs = PerStage.Of(stage => TypedEpsCs(stage, typed.Values[stage].EpsCs_permille));
        // A broken rule here returns the typed numbers with no calibration.
        var refusals = Refusals(chain, stage => phi[stage].Value, stage => epsCs[stage].Value);
        if (!refusals.IsEmpty)
            return new AgeingResolution.BreaksRule(new RefusedAgeing(PerStage.Of(stage => new ShownAgeing(phi[stage].Value, epsCs[stage].Value, null)), refusals));

        return new AgeingResolution.Resolved(PerStage.Of(stage => new StageAgeing(stage,
            PhiValue(stage, s => phi[s], AgeingOrigin.Typed), EpsCsValue(stage, s => epsCs[s], AgeingOrigin.Typed), null,
            PerStage.Of<CalcExpr?>(applied => applied > stage || Stages.IsABranch(applied) ? null
                : applied == Stage.Transfer ? phi[stage]
                : new CalcExpr(Expr.Step((SymbolDef)$"\\varphi(t_{{{IndexOf(stage) + 1}}},t_{{{IndexOf(applied)}}})",
                            phi[stage].Expr - phi[Before(applied)].Expr,
                            "Typed creep since the action was applied", UnitConversion.Dimensionless, 2), 1.0)))));
    }


    /// <summary>
    /// Adapts a plain shrinkage getter to the shared check, which takes nullable values for both.
    /// </summary>
    private static ImmutableArray<AgeingRefusal> Refusals(StageChain chain, Func<Stage, double?> phi, Func<Stage, double> epsCs_permille) =>
        AgeingRefusals.Of(chain, stage => phi(stage), stage => epsCs_permille(stage));


    // A computed creep coefficient is calibrated to the typed values around it: taken over where it meets one, interpolated between a rising pair, or scaled by the nearest one.
    private static PerStage<ShownPhiValue> ShownPhi(StageChain chain, CreepShrinkageInput.FromInputs inputs, ImmutableArray<CalcExpr> computedPhi)
    {
        // Anchors are typed stages whose computed creep is above zero, so no calibration below
        // divides by zero.
        var anchors = Stages.OnTheChain.Where(stage => inputs.Typed[stage].Phi is not null && computedPhi[IndexOf(stage)].Value > 0.0)
                .Select(stage => new Anchor(stage, TypedPhi(stage, inputs.Typed[stage].Phi!.Value), computedPhi[IndexOf(stage)])).ToImmutableArray();
        var shown = new List<ShownPhiValue>(Stages.OnTheChain.Length);
        foreach (var stage in Stages.OnTheChain)
        {
            // A typed stage shows its own value and is not calibrated.
            if (inputs.Typed[stage].Phi is { } entered)
            {
                shown.Add(new ShownPhiValue(TypedPhi(stage, entered), AgeingOrigin.Typed, null, BetweenFallingTyped: false));
                continue;
            }

            var computed = computedPhi[IndexOf(stage)];
            // These are the nearest anchors on either side. The cases below are tried in order: a
            // computed value equal to an anchor's takes its typed value. Between two anchors whose
            // computed values rise, the value is interpolated, e.g. anchors 1.0/0.8 and 2.0/1.6
            // with computed 1.2 give 1.5. Otherwise the earlier anchor scales it, then the later,
            // e.g. 1.2 × 1.0 / 0.8 = 1.5.
            var earlier = anchors.LastOrDefault(anchor => anchor.Stage < stage);
            var later = anchors.FirstOrDefault(anchor => anchor.Stage > stage);
            // A typed value that falls from the earlier anchor to the later one sets the flag that
            // keeps this stage out of the rule check.
            var betweenFallingTyped = earlier is not null && later is not null && later.Typed.Value < earlier.Typed.Value;
            (CalcExpr Total, PhiCalibration? Calibration) calibrated = computed.Value <= 0.0 ? (computed, null) : earlier switch
            {
                not null when computed.Value == earlier.Computed.Value => (OnAnchor(stage, earlier), new PhiCalibration.By(earlier.Stage, computed.Value)),
                _ when later is not null && computed.Value == later.Computed.Value => (OnAnchor(stage, later), new PhiCalibration.By(later.Stage, computed.Value)),
                _ when earlier is not null && later is not null && later.Computed.Value > earlier.Computed.Value => (BetweenPhi(stage, computed, earlier, later),
                    new PhiCalibration.Between(earlier.Stage, later.Stage, computed.Value)),
                _ when earlier is not null => (ScaledPhi(stage, computed, earlier), new PhiCalibration.By(earlier.Stage, computed.Value)),
                _ when later is not null => (ScaledPhi(stage, computed, later), new PhiCalibration.By(later.Stage, computed.Value)),
                _ => (computed, null),
            };
            // A zero-duration stage other than transfer shows the previous stage's total, yet
            // keeps the calibration worked out for it.
            shown.Add(new ShownPhiValue(IsZeroDuration(chain, stage) && stage != Stage.Transfer ? CarriedPhi(stage, shown[^1].Total) : calibrated.Total,
                AgeingOrigin.Computed, calibrated.Calibration, betweenFallingTyped));
        }

        return PerStage.Of(stage => shown[IndexOf(stage)]);
    }


    // A computed value equal to an anchor's takes that anchor's typed value.
    private static CalcExpr OnAnchor(Stage stage, Anchor anchor) => new(Expr.Step((SymbolDef)$"\\varphi(t_{{{IndexOf(stage) + 1}}},t_{{0}})", anchor.Typed.Expr,
        "Creep coefficient at the age of " + Stages.Name(anchor.Stage) + ", whose typed value it takes", UnitConversion.Dimensionless, 2), 1.0);


    // The computed curve scaled by one anchor's typed-to-computed ratio.
    private static CalcExpr ScaledPhi(Stage stage, CalcExpr computed, Anchor anchor) => new(Expr.Step((SymbolDef)$"\\varphi(t_{{{IndexOf(stage) + 1}}},t_{{0}})",
        computed.Expr * anchor.Typed.Expr / anchor.Computed.Expr,
        "Creep coefficient on EC2's curve calibrated to " + Stages.Name(anchor.Stage) + "'s typed value", UnitConversion.Dimensionless, 2), 1.0);


    // Between two typed bounds the coefficient turns on their values instead of EC2's curve's own.
    private static CalcExpr BetweenPhi(Stage stage, CalcExpr computed, Anchor earlier, Anchor later) => new(Expr.Step((SymbolDef)$"\\varphi(t_{{{IndexOf(stage) + 1}}},t_{{0}})",
        earlier.Typed.Expr + (later.Typed.Expr - earlier.Typed.Expr) * (computed.Expr - earlier.Computed.Expr) / (later.Computed.Expr - earlier.Computed.Expr),
        $"Creep coefficient on EC2's curve calibrated between {Stages.Name(earlier.Stage)}'s and {Stages.Name(later.Stage)}'s typed values", UnitConversion.Dimensionless, 2), 1.0);


    /// <summary>
    /// This makes the same typed, computed or carried choice as for creep, but without calibration;
    /// here it is used for shrinkage. Transfer is never carried, so it never reads a previous
    /// entry.
    /// </summary>
    private static PerStage<Shown> ShownValues(StageChain chain, Func<Stage, CalcExpr?> typed, Func<Stage, CalcExpr> computed, Func<Stage, CalcExpr, CalcExpr> carried)
    {
        var shown = new List<Shown>(Stages.OnTheChain.Length);
        foreach (var stage in Stages.OnTheChain)
            shown.Add(typed(stage) is { } entered
                ? new Shown(entered, AgeingOrigin.Typed)
                : new Shown(IsZeroDuration(chain, stage) && stage != Stage.Transfer ? carried(stage, shown[^1].Total) : computed(stage), AgeingOrigin.Computed));
        return PerStage.Of(stage => shown[IndexOf(stage)]);
    }


    private static CalcExpr CarriedPhi(Stage stage, CalcExpr before) => new(Expr.Step((SymbolDef)$"\\varphi(t_{{{IndexOf(stage) + 1}}},t_{{0}})", before.Expr,
        "Creep coefficient of a zero-duration stage: the stage before's", UnitConversion.Dimensionless, 2), 1.0);


    private static CalcExpr CarriedEpsCs(Stage stage, CalcExpr before) => new(Expr.Step((SymbolDef)$"\\varepsilon_{{\\mathrm{{cs}}}}(t_{{{IndexOf(stage) + 1}}})", before.Expr,
        "Shrinkage strain of a zero-duration stage: the stage before's", UnitConversion.PermilleIdentity, 1, 3), 1.0);


    private static bool IsZeroDuration(StageChain chain, Stage stage) => chain.EndOf(stage).Age_days == chain[stage].StartAge_days;


    private static AgeingValue PhiValue(Stage stage, Func<Stage, CalcExpr> total, AgeingOrigin origin) =>
        Value(stage, total, origin, (SymbolDef)"\\Delta\\varphi", "Creep coefficient over the stage", UnitConversion.Dimensionless);


    private static AgeingValue EpsCsValue(Stage stage, Func<Stage, CalcExpr> total, AgeingOrigin origin) =>
        Value(stage, total, origin, new SymbolDef("\\Delta\\varepsilon", "cs", true), "Shrinkage strain over the stage", UnitConversion.PermilleIdentity);


    /// <summary>
    /// Returns the total and the stage's increment. Transfer's increment is its total; any later
    /// stage's increment is its total less the previous stage's, e.g. 1.1 − 0.6 = 0.5.
    /// </summary>
    private static AgeingValue Value(Stage stage, Func<Stage, CalcExpr> total, AgeingOrigin origin, SymbolDef increment, string description,
        UnitConversion conversion) =>
        new(total(stage), stage == Stage.Transfer ? total(stage) : new CalcExpr(Expr.Step(increment.Indexed(IndexOf(stage)),
                total(stage).Expr - total(Before(stage)).Expr, description, conversion), 1.0), origin);


    private static CalcExpr TypedPhi(Stage stage, double phi) =>
        ZalroNo.Section.DesignCodes.Eurocode2.Materials.MaterialExprs.Given((SymbolDef)$"\\varphi(t_{{{IndexOf(stage) + 1}}},t_{{0}})", phi, null, 2);


    private static CalcExpr TypedEpsCs(Stage stage, double epsCs_permille) =>
        ZalroNo.Section.DesignCodes.Eurocode2.Materials.MaterialExprs.Given((SymbolDef)$"\\varepsilon_{{\\mathrm{{cs}}}}(t_{{{IndexOf(stage) + 1}}})", epsCs_permille, "‰");


    /// <summary>
    /// Every caller keeps transfer out, so there is always a stage before.
    /// </summary>
    private static Stage Before(Stage stage) => Stages.OnTheChain[IndexOf(stage) - 1];


    /// <summary>
    /// A branch stage takes the position of the stage it ages as, so array lookups and symbol
    /// subscripts agree for it.
    /// </summary>
    private static int IndexOf(Stage stage) => Stages.OnTheChain.IndexOf(Stages.AgesAs(stage));


    /// <summary>
    /// Returns lower-cased names joined in prose, e.g. three stages give "a, b and c".
    /// </summary>
    private static string NameList(ImmutableArray<Stage> stages) => stages.Length == 1
        ? Stages.Name(stages[0]).ToLowerInvariant()
        : string.Join(", ", stages.Take(stages.Length - 1).Select(stage => Stages.Name(stage).ToLowerInvariant())) + " and " + Stages.Name(stages[^1]).ToLowerInvariant();


    // A stage's place on the chain counted from erection.
    internal static int FromErection(Stage stage) => IndexOf(stage) - IndexOf(Stage.Erection);


    /// <summary>
    /// Holds one stage's shown total and whether it was typed or computed.
    /// </summary>
    private sealed record Shown(CalcExpr Total, AgeingOrigin Origin);

    /// <summary>
    /// BetweenFallingTyped marks a computed stage lying between a higher earlier and a lower later
    /// typed value; the rule check skips its creep.
    /// </summary>
    private sealed record ShownPhiValue(CalcExpr Total, AgeingOrigin Origin, PhiCalibration? Calibration, bool BetweenFallingTyped);

    /// <summary>
    /// Pairs a typed stage's value with the computed value at the same stage; every calibration
    /// works from this pair.
    /// </summary>
    private sealed record Anchor(Stage Stage, CalcExpr Typed, CalcExpr Computed);
}
