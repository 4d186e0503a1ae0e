using ZalroNo.DesignCodes.Eurocode2;
using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Projections;
using UnitsNet;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// <b>The concrete at the age of the action.</b> The transfer concrete is aged to the age it is
/// read at, and the creep and shrinkage legs of the time-dependent prestress losses are read at the
/// evaluation age.
/// <para>
/// Over a structural topping, each concrete has its own creep and shrinkage: the slab is read from
/// the topping's casting age <c>t_c</c>, the topping over <c>t - t_c</c>; their age-adjusted moduli
/// and the free strain difference give the differential shrinkage the bond carries.
/// </para>
/// <para>
/// Every reason creep or shrinkage could not be computed for these inputs is a
/// <see cref="MissingInputReason"/>, so the losses, the strains and the differential shrinkage share
/// one refusal type.
/// </para>
/// </summary>
internal static class PrestressConcreteAgeing
{
    /// <summary>The slab concrete at its transfer age.</summary>
    internal static (Material Material, Pressure FctmAtTransfer) TransferConcrete(
        SectionBuildInputs inputs, Material finalConcrete, Eurocode2DesignCode designCode) =>
        MaterialAtAge(inputs, finalConcrete, designCode,
            inputs.Prestressing.TransferBasis.AgeAtTransfer_days);

    /// <summary>The concrete at an age --- the same mix at <c>t</c>, developed from the slab's own
    /// <see cref="PrestressingStrategy.TransferBasis"/>.</summary>
    internal static (Material Material, Pressure FctmAtTransfer) MaterialAtAge(
        SectionBuildInputs inputs, Material finalConcrete, Eurocode2DesignCode designCode, double t)
    {
        var grade = inputs.ConcreteGrade;
        var age = ConcreteAtAge.After(inputs.Prestressing.TransferBasis, grade,
            EC2Formulas.s_time_development(inputs.CreepShrinkage.CementClass), t, statedSource: null);

        var ecm = age.Ecm(finalConcrete.ElasticModulus.Megapascals).Value;
        // The grade must state Fctm. A null value throws InvalidOperationException here.
        var fctm = age.Fctm(grade.Fctm_MPa!.Value).Value;
        var fck = Pressure.FromMegapascals(age.Fck(grade).Value);
        // The second item is the tensile strength at t, even when t is not the transfer age.
        return (MaterialOfTheAge(inputs, designCode, fck, fctm, ecm), fctm);
    }

    /// <summary>One concrete's material at an age: the grade it stands at, with its ULS
    /// quantities read at that age.</summary>
    internal static Concrete MaterialOfTheAge(SectionBuildInputs inputs, Eurocode2DesignCode designCode,
                                              Pressure f_ck_t, Pressure fctm_t, Pressure ecm_t)
    {
        var na = designCode.NationalAnnex;
        // The grade is picked from the aged strengths and modulus, so an early age can stand at a
        // lower grade than the mix.
        var grade = StandardMaterials.Concrete.GradeFor(f_ck_t, fctm_t, ecm_t);
        return StandardMaterials.Concrete.Create(
            grade,
            MaterialExprs.FcdAtAge(designCode.Version, f_ck_t, na, na.GammaConcrete),
            StressBlockFactorProjection.UlsBlockFor(grade, designCode, inputs.UseParabolicRectangular),
            ecm_t);
    }

    /// <summary>The creep coefficient at <c>t</c>; a leg that cannot be computed throws with its
    /// refusal.</summary>
    internal static double CreepCoefficient(
        SectionBuildInputs inputs, IEurocode2Version version, Pressure fcm,
        double t_days)
    {
        // A refused leg surfaces as a SectionConstructionException carrying the refusal's caveat.
        return OrThrow(CreepLeg(inputs, version, fcm, t_days));
    }

    /// <summary>
    /// The creep coefficient read <b>at t</b> --- worded by its own leg. A manual coefficient is taken
    /// as declared; an automatic one needs the drying notional size, and an age before transfer is
    /// refused in this leg's own words.
    /// </summary>
    private static Leg CreepLeg(
        SectionBuildInputs inputs, IEurocode2Version version, Pressure fcm,
        double t_days)
    {
        var creep = inputs.CreepShrinkage;

        double drying;
        if (creep.IsCreepAutoCalculation)
        {
            // An automatic coefficient cannot be read without a drying perimeter. The refusal
            // names which of creep and shrinkage are automatic.
            if (DryingNotionalSize(inputs) is not { } d)
                return SealedRefusal(creep);
            drying = d;
        }
        else
        {
            // A manual coefficient needs no drying notional size and is not checked against the
            // transfer age.
            if (creep.ManualCreepCoefficient is not { } ψ0)
                return new Leg.NotComputable(MissingInputReason.PrestressLosses(
                    PrestressCopy.LossesWaitOnTheManualCreepCoefficient));
            return new Leg.Computed(ψ0);
        }

        var ageT = inputs.Prestressing.TransferBasis.AgeAtTransfer_days;
        // The loading age follows the slab's transfer basis and the strength development of its
        // cement.
        var age = LossLoadingAge(inputs);

        // Both the read age and the loading age pass through the loss loading age, with the
        // transfer age as the loading reference.
        return Leg.Of(
            version.CreepCoefficientExpr(new(drying, fcm, creep.RH,
                age.AgeAt(t_days, ageT), age.AgeAt(ageT, ageT), creep.CementClass, ExprNote.None)),
            version.CreepPanelClauses.CreepCoefficient,
            value => value,
            breach => breach is CreepShrinkageDomainBreach.AgeBeforeLoading
                ? new Leg.NotComputable(MissingInputReason.PrestressAgeAtTransfer(
                    PrestressCopy.LossesNotComputableBeforeTransfer(t_days, ageT)))
                : null);
    }

    /// <summary>The loading age of the losses: the slab's transfer basis, grade and the strength
    /// development of its cement.</summary>
    internal static LoadingAge LossLoadingAge(SectionBuildInputs inputs) =>
        LoadingAge.Of(inputs.Prestressing.TransferBasis, inputs.ConcreteGrade,
            EC2Formulas.s_time_development(inputs.CreepShrinkage.CementClass));

    /// <summary>The shrinkage strain at <c>t</c>; a leg that cannot be computed throws with its
    /// refusal. A manual shrinkage strain is handed back as a positive magnitude, whatever its sign.</summary>
    internal static double ShrinkageStrain(
        SectionBuildInputs inputs, IEurocode2Version version,
        Pressure fck, Pressure fcm, double t_days)
    {
        return OrThrow(ShrinkageLeg(inputs, version, fck, fcm, t_days));
    }

    /// <summary>The shrinkage strain read <b>at t</b>: a declared strain is handed back positive,
    /// an automatic one needs the drying notional size and is converted from per mille.</summary>
    private static Leg ShrinkageLeg(
        SectionBuildInputs inputs, IEurocode2Version version,
        Pressure fck, Pressure fcm, double t_days)
    {
        var creep = inputs.CreepShrinkage;

        if (!creep.IsShrinkageAutoCalculation)
        {
            if (creep.ManualShrinkageStrain is not { } εcs)
                return new Leg.NotComputable(MissingInputReason.PrestressLosses(
                    PrestressCopy.LossesWaitOnTheManualShrinkageStrain));
            // A declared strain is handed back as a positive magnitude whatever sign it was entered
            // with: 0.0003 and -0.0003 both become 0.0003, the same sign as the automatic path
            // below.
            return new Leg.Computed(Math.Abs(εcs));
        }

        if (DryingNotionalSize(inputs) is not { } drying)
            return SealedRefusal(creep);

        return Leg.Of(
            version.ShrinkageStrainExpr(new(drying, fck, fcm, creep.RH, t_days,
                creep.ts_days, creep.CementClass, ExprNote.None)),
            version.CreepPanelClauses.ShrinkageStrain,
            perMille => Ratio.FromPartsPerThousand(perMille).DecimalFractions,
            breach => null);
    }

    /// <summary>
    /// The differential shrinkage of a structural topping over the slab. The slab's creep is read
    /// from the topping's casting age <c>t_c</c>, the topping's over <c>t - t_c</c>; the slab's
    /// shrinkage at <c>t</c> is referred to its shrinkage at <c>t_c</c>. The age-adjusted moduli of
    /// both concretes and the free strain difference are released through the topped section, and
    /// every intermediate is an <see cref="Expr"/> node.
    /// </summary>
    internal static ToppingShrinkage ToppingShrinkageOf(
        SectionBuildInputs inputs, IEurocode2Version version,
        Analysis.ToppedSection topped, Core.State.StructuralToppingState topping,
        double t_days)
    {
        Pressure Fck(ConcreteGrade grade) => Pressure.FromMegapascals(grade.Fck_MPa);
        // The grade must state Fcm. A null value throws InvalidOperationException.
        Pressure Fcm(ConcreteGrade grade) => Pressure.FromMegapascals(grade.Fcm_MPa!.Value);

        var creep = inputs.CreepShrinkage;

        if (topping.CastingAge_days is not { } tc)
            return new ToppingShrinkage.NotComputable(MissingInputReason.ToppingCastingAge(
                "The slab age at which the topping is cast is not stated, so its differential "
                + "shrinkage is not computed. State it on the Geometry page."));
        // The topping must be cast before the read age, so that the topping stage t - t_c is
        // positive.
        if (tc >= t_days)
            return new ToppingShrinkage.NotComputable(MissingInputReason.ToppingCastingAge(
                ToppingCopy.CastAfterTheReadAge(tc, t_days)));
        // Casting before drying starts is refused. Both the topping reads and the slab read at t_c
        // take t_s as the start of drying.
        if (tc < creep.ts_days)
            return new ToppingShrinkage.NotComputable(MissingInputReason.ToppingCastingAge(
                ToppingCopy.CastBeforeDrying(tc, creep.ts_days)));

        // The slab's own drying exposure
        if (DryingNotionalSize(inputs) is not { } drying)
            return new ToppingShrinkage.NotComputable(MissingInputReason.DryingExposure(
                "The slab has no drying perimeter, so its shrinkage under the topping is not computed. "
                + "State its drying exposure on the Creep & Shrinkage page."));

        // Notional size of the topping alone, drying from its top face: h0 = 2·h
        var toppingDrying = 2 * topping.Thickness_mm;

        // Age of the topping at the read age. For example, t = 365 and t_c = 60 give 305 days.
        var stage = t_days - tc;
        var toppingGrade = topping.Grade;
        var clauses = version.CreepPanelClauses;

        // The order of this array is the index order read below: 0 slab creep, 1 topping creep, 2
        // topping shrinkage, 3 slab shrinkage at t, 4 slab shrinkage at t_c. Reordering it
        // silently swaps the Expr nodes. The first outcome outside its domain, in this order, is
        // the one reported.
        var outcomes = new (CreepShrinkageOutcome Outcome, string Clause)[]
        {
            (version.CreepCoefficientExpr(new(drying, Fcm(inputs.ConcreteGrade), creep.RH, t_days, tc,
                creep.CementClass, ExprNote.None)), clauses.CreepCoefficient),
            (version.CreepCoefficientExpr(new(toppingDrying, Fcm(toppingGrade), creep.RH, stage,
                creep.ts_days, creep.CementClass, ExprNote.None)), clauses.CreepCoefficient),
            (version.ShrinkageStrainExpr(new(toppingDrying, Fck(toppingGrade), Fcm(toppingGrade),
                creep.RH, stage, creep.ts_days, creep.CementClass, ExprNote.None)), clauses.ShrinkageStrain),
            (version.ShrinkageStrainExpr(new(drying, Fck(inputs.ConcreteGrade), Fcm(inputs.ConcreteGrade),
                creep.RH, t_days, creep.ts_days, creep.CementClass, ExprNote.None)), clauses.ShrinkageStrain),
            (version.ShrinkageStrainExpr(new(drying, Fck(inputs.ConcreteGrade), Fcm(inputs.ConcreteGrade),
                creep.RH, tc, creep.ts_days, creep.CementClass, ExprNote.None)), clauses.ShrinkageStrain),
        };

        var values = new double[outcomes.Length];
        for (var i = 0; i < outcomes.Length; i++)
        {
            var (outcome, clause) = outcomes[i];
            switch (outcome)
            {
                case CreepShrinkageOutcome.OutsideDomain breach:
                    // Every domain breach of the five reads is worded as a casting-age refusal,
                    // naming the clause of the read that failed.
                    return new ToppingShrinkage.NotComputable(MissingInputReason.ToppingCastingAge(
                        ToppingCopy.DifferentialShrinkageOutsideDomain(
                            CreepShrinkageDomainCopy.OutsideDomain(breach.Breach, clause))));
                case CreepShrinkageOutcome.Computed computed:
                    values[i] = computed.Value.Value;
                    break;
            }
        }

        var φs = Expr.Var("\\varphi_{\\mathrm{s}}(t,t_{\\mathrm{c}})", values[0])
            with { Label = "slab creep coefficient", Explanation = ToppingCopy.SlabCreep(tc, t_days, clauses.CreepCoefficient) };
        var φt = Expr.Var("\\varphi_{\\mathrm{t}}(t-t_{\\mathrm{c}},t_{\\mathrm{s}})", values[1])
            with { Label = "topping creep coefficient", Explanation = ToppingCopy.ToppingCreep(creep.ts_days, stage, clauses.CreepCoefficient) };
        // Shrinkage outcomes are in per mille, so they are divided by 1000 before becoming
        // strains. For example, 0.40 becomes 0.0004.
        var εt = Expr.Strain("\\varepsilon_{\\mathrm{cs,t}}(t-t_{\\mathrm{c}})", values[2] / 1000d)
            with { Label = "topping shrinkage strain", Explanation = ToppingCopy.ToppingShrinkage(stage, toppingDrying, clauses.ShrinkageStrain) };
        var εs = Expr.Strain("\\varepsilon_{\\mathrm{cs,s}}(t)", values[3] / 1000d)
            with { Label = "slab shrinkage strain", Explanation = ToppingCopy.SlabShrinkage(t_days, clauses.ShrinkageStrain) };
        var εs_tc = Expr.Strain("\\varepsilon_{\\mathrm{cs,s}}(t_{\\mathrm{c}})", values[4] / 1000d)
            with { Label = "slab shrinkage at topping casting", Explanation = ToppingCopy.SlabShrinkageAtCasting(tc, clauses.ShrinkageStrain) };

        // Both moduli come from the grades as given, not aged to t_c or t.
        var εloaded = MaterialExprs.EcmLeaf(version.SecantModulus(inputs.ConcreteGrade).Value.Megapascals,
                new OwningConcrete.Slab())
            with { Explanation = ToppingCopy.SlabMeanModulus(inputs.ConcreteGrade.Name) };
        var μs = MaterialExprs.EcmLeaf(version.SecantModulus(toppingGrade).Value.Megapascals,
                new OwningConcrete.Topping())
            with { Explanation = ToppingCopy.ToppingMeanModulus(toppingGrade.Name) };

        // Each concrete's mean modulus is reduced by its own creep coefficient over its own loaded
        // period.
        var Ec_s = DifferentialShrinkage.AgeAdjustedModulus("E_{\\mathrm{c,eff,s}}", εloaded, φs, "Age-adjusted modulus of the slab concrete");
        var Ec_t = DifferentialShrinkage.AgeAdjustedModulus("E_{\\mathrm{c,eff,t}}", μs, φt, "Age-adjusted modulus of the topping concrete");
        // The slab's shrinkage before casting, εs_tc, happened before the bond, so it is taken
        // from the slab's shrinkage at t.
        var free = DifferentialShrinkage.FreeStrainDifference(εt, εs, εs_tc);

        return new ToppingShrinkage.Released(DifferentialShrinkage.Release(topped,
            new AgeAdjustedConcrete.Bonded(Ec_s), new AgeAdjustedConcrete.Shrinking(Ec_t, free)));
    }

    /// <summary>Why the time-dependent losses cannot be computed for these inputs, or null when they
    /// can or are not asked for: an unstated quasi-permanent loading over a topping, then the creep
    /// leg's refusal, then the shrinkage leg's.</summary>
    internal static MissingInputReason? TimeDependentLossRefusal(SectionBuildInputs inputs)
    {
        // No refusal when the losses are not computed or no tendon level lies within the overall
        // width.
        if (inputs.Prestressing.Losses is not LossDetermination.Computed
            || inputs.Prestressing.Layout.TendonLevels(inputs.Geometry.OverallWidth).Count == 0)
            return null;

        // Over a topping, an unstated quasi-permanent loading refuses before either leg is read.
        if (StructuralToppingOf.Geometry(inputs.Geometry) is not null
            && PrestressedSectionAssembler.QuasiPermanentSplits(inputs) is LoadingConditionSplits.Unstated unstated)
            return MissingInputReason.LoadingCondition(unstated.Conditions.Caveat);

        var designCode = inputs.DesignCode.CreateDesignCode().Version;
        var fck = Pressure.FromMegapascals(inputs.ConcreteGrade.Fck_MPa);
        var fcm = Pressure.FromMegapascals(inputs.ConcreteGrade.Fcm_MPa!.Value);

        // Both legs are read at the evaluation age, not at 28 days.
        var t_days = EvaluationAgeDays(inputs);
        // Both legs are read at the evaluation age, so a refusal here matches what ShrinkageStrain
        // and CreepCoefficient would throw for the same inputs.
        var εcsᵤ = ShrinkageLeg(inputs, designCode, fck, fcm, t_days);
        var φᵤ = CreepLeg(inputs, designCode, fcm, t_days);
        // The creep leg's refusal wins over the shrinkage leg's, whichever is evaluated first.
        // Both legs are always evaluated, so null means neither refused.
        return (φᵤ as Leg.NotComputable)?.Refusal ?? (εcsᵤ as Leg.NotComputable)?.Refusal;
    }

    /// <summary>The age every creep and shrinkage read of these inputs sits at.</summary>
    internal static double EvaluationAgeDays(SectionBuildInputs inputs) =>
        CreepEvaluationAgeProjection.Resolve(inputs.CreepShrinkage, inputs.ExposureClassParameters,
            inputs.DesignCode).Days;

    /// <summary>The number a computed leg carries; a refused leg throws with its caveat.</summary>
    private static double OrThrow(Leg leg) => leg switch
    {
        Leg.Computed { Value: var value } => value,
        Leg.NotComputable n => throw new SectionConstructionException(n.Refusal.Caveat),
        _ => throw new ArgumentOutOfRangeException(nameof(leg), leg, null),
    };

    /// <summary>The refusal a leg gives when it needs the drying notional size and the section has
    /// none, naming which of creep and shrinkage are automatic.</summary>
    private static Leg SealedRefusal(CreepShrinkageState cs) => new Leg.NotComputable(
        MissingInputReason.PrestressLosses(PrestressCopy.LossesNotComputableWithoutDrying(
            cs.IsCreepAutoCalculation, cs.IsShrinkageAutoCalculation)));

    /// <summary>
    /// The notional size <c>h0 = 2Ac/u</c> of the section over the perimeter its drying exposure
    /// selects; null when no side dries.
    /// </summary>
    internal static double? DryingNotionalSize(SectionBuildInputs inputs)
    {
        var perimeter = DryingExposureCalculator.EffectiveExposedPerimeter_mm(
            inputs.CreepShrinkage.DryingExposure, inputs.Geometry);
        var h0 = DryingExposureCalculator.NotionalSize_mm(inputs.Geometry.Area_mm2, perimeter);
        // A zero or negative notional size, such as one with no drying side, becomes null, and
        // callers then refuse. For example, Ac = 120000 mm² over u = 800 mm gives h0 = 300 mm.
        return h0 > 0 ? h0 : null;
    }

    /// <summary>A grade's 28-day strengths.</summary>
    internal static Pressure FckOf(ConcreteGrade g) => Pressure.FromMegapascals(g.Fck_MPa);
    internal static Pressure FcmOf(ConcreteGrade g) => Pressure.FromMegapascals(g.Fcm_MPa!.Value);

    #region Legs

    /// <summary>
    /// One time-dependent leg: a computed number, or the one reason there is none.
    /// </summary>
    private abstract record Leg
    {
        /// <summary>Worded by the leg that computed it, so it cannot say another leg's word.</summary>
        public static Leg Of(
            CreepShrinkageOutcome outcome, string clause,
            Func<double, double> value, Func<CreepShrinkageDomainBreach, Leg?> refusalWordedByThisLeg) =>
            outcome.Match<Leg>(
                expr => new Computed(value(expr.Value)),
                breach => refusalWordedByThisLeg(breach)
                       ?? new NotComputable(MissingInputReason.PrestressLosses(
                              PrestressCopy.LossesNotComputable(
                                  CreepShrinkageDomainCopy.OutsideDomain(breach, clause)))));

        public sealed record Computed(double Value) : Leg;
        public sealed record NotComputable(MissingInputReason Refusal) : Leg;
    }
    #endregion
}
