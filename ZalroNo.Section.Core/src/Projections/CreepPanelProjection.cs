using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;
using static ZalroNo.Section.DesignCodes.Eurocode2.Materials.MaterialExprs;
using static ZalroNo.Section.Core.Services.Popups.CreepShrinkageCopy;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
///     Builds the creep and shrinkage panel: the indices, the effective moduli, and the symbolic
///     expression that displays each one against its clause. Auto and manual resolve to the same
///     kind of result, so nothing downstream of this knows which it came from.
/// </summary>
public static class CreepPanelProjection
{
    /// <summary>
    ///     The creep coefficient Eq. (3.3), evaluated by the code version from its arguments.
    /// </summary>
    public static CreepPanelResult<CalcExpr> CreepCoefficient(CreepShrinkageReportInputs i) =>
        From(i.Version.CreepCoefficientExpr(
                 new CreepCoefficientInputs(i.H0Mm, i.Fcm, i.RH, i.TDays, i.T0Days, i.CementClass, i.TOrigin.Note)),
             i.Version.CreepPanelClauses.CreepCoefficient);

    /// <summary>
    ///     The total shrinkage Eq. (3.9), evaluated by the code version from its arguments.
    /// </summary>
    public static CreepPanelResult<CalcExpr> ShrinkageStrain(CreepShrinkageReportInputs i) =>
        From(i.Version.ShrinkageStrainExpr(
                 new ShrinkageStrainInputs(i.H0Mm, i.Fck, i.Fcm, i.RH, i.TDays, i.TsDays, i.CementClass, i.TOrigin.Note)),
             i.Version.CreepPanelClauses.ShrinkageStrain);

    /// <summary>The drying part alone.</summary>
    public static CreepPanelResult<CalcExpr> DryingShrinkage(CreepShrinkageReportInputs i) =>
        From(i.Version.DryingShrinkageExpr(
                 new DryingShrinkageInputs(i.H0Mm, i.Fcm, i.RH, i.TDays, i.TsDays, i.CementClass, i.TOrigin.Note)),
             i.Version.CreepPanelClauses.ShrinkageStrain);

    /// <summary>The autogenous part alone.</summary>
    public static CreepPanelResult<CalcExpr> AutogenousShrinkage(CreepShrinkageReportInputs i) =>
        From(i.Version.AutogenousShrinkageExpr(
                 new AutogenousShrinkageInputs(i.Fck, i.Fcm, i.CementClass, i.TDays, i.TOrigin.Note)),
             i.Version.CreepPanelClauses.ShrinkageStrain);

    /// <summary>
    ///     The creep coefficient of the whole application state: automatic under its resolved
    ///     exposure and age, or the value the designer typed. This is what the state says, where
    ///     <see cref="CreepCoefficient" /> is what one set of inputs says.
    /// </summary>
    public static CreepPanelResult<CalcExpr> CreepCoefficientOf(ApplicationState state, IEurocode2Version version)
    {
        CreepShrinkageState c = state.CreepShrinkage;
        // Manual mode returns before anything geometric is resolved, so a typed coefficient needs
        // no notional size, exposure or age to be reported.
        if (!c.IsCreepAutoCalculation)
        {
            return ManualCreepCoefficient(c.ManualCreepCoefficient);
        }

        // The evaluation age comes from the exposure class and design code rather than straight
        // from the stored t. Its origin note travels into the expression with it.
        CreepEvaluationAgeResolution age = CreepEvaluationAgeProjection.Resolve(
            c, state.ExposureClassParameters, state.DesignCode);
        ConcreteGrade grade = state.Concrete.Grade;
        // The notional size h0 goes in as millimetres, and fck and fcm as pressures built from the
        // grade's MPa figures. t0 and ts are passed on as stored.
        return CreepCoefficient(new CreepShrinkageReportInputs(
            H0CalculationReport.Compute(state.Geometry, c.DryingExposure,
                    version.CreepPanelClauses.NotionalSize).Value
                .Millimeters,
            Pressure.FromMegapascals(grade.Fck_MPa),
            Pressure.FromMegapascals(grade.Fcm_MPa.Value),
            c.RH, age.Days, c.t0_days, c.ts_days, c.CementClass,
            state.Geometry, c.DryingExposure, age.Origin, version));
    }

    /// <summary>
    ///     The creep coefficient the designer typed. Blank is not zero: an unanswered value stops
    ///     here as not computable.
    /// </summary>
    public static CreepPanelResult<CalcExpr> ManualCreepCoefficient(double? phi) =>
        phi is { } value
            ? Typed(value, () => Given(@"\varphi(t,t_0)", value, mandatoryDecimals: 2))
            : new CreepPanelResult<CalcExpr>.NotComputable(
                "No creep coefficient entered. Enter one, or set creep to Auto.");

    /// <summary>The shrinkage strain the designer typed, in ‰.</summary>
    public static CreepPanelResult<CalcExpr> ManualShrinkageStrain(double? permille) =>
        permille is { } value
            ? Typed(value, () => Given(@"\varepsilon_{\mathrm{cs}}", value, unit: "‰"))
            : new CreepPanelResult<CalcExpr>.NotComputable(
                "No shrinkage strain entered. Enter one, or set shrinkage to Auto.");

    /// <summary>The effective modulus and effective modular ratio of Section 7.4.2.</summary>
    public static CreepPanelResult<EffectiveModuli> EffectiveModuli(
        IEurocode2Version version, CalcValue<Pressure> ecm, ReinforcementGrade steel,
        CreepPanelResult<CalcExpr> phi) =>
        phi.Match<CreepPanelResult<EffectiveModuli>>(
            value =>
            {
                // Only a computed coefficient reaches this point; a NotComputable phi passes its
                // own reason through unchanged below. A negative one stops here and never reaches
                // the version's modulus.
                if (value.Value < 0)
                {
                    return new CreepPanelResult<EffectiveModuli>.NotComputable(
                        "The creep coefficient is negative.");
                }

                // The formula for Ec,eff belongs to the code version; this method only guards its
                // input.
                CalcValue<Pressure> ecEff = version.EffectiveModulus(ecm, value);
                // The modular ratio is taken against the effective modulus, not Ecm, so both
                // results rest on the same creep coefficient.
                return new CreepPanelResult<EffectiveModuli>.Computed(new EffectiveModuli(
                    ecEff, EffectiveModularRatio(steel, ecEff)));
            },
            reason => new CreepPanelResult<EffectiveModuli>.NotComputable(reason));

    /// <summary>
    /// Every automatic value funnels through here. An input outside the version's domain becomes a
    /// reason that names the clause passed in. The drying and autogenous parts pass the total
    /// shrinkage clause.
    /// </summary>
    private static CreepPanelResult<CalcExpr> From(CreepShrinkageOutcome outcome, string clause) =>
        outcome.Match<CreepPanelResult<CalcExpr>>(
            value => new CreepPanelResult<CalcExpr>.Computed(value),
            breach => new CreepPanelResult<CalcExpr>.NotComputable(OutsideDomain(breach, clause)));

    /// <summary>
    ///     Carries the number the row will report. The expression is built lazily, and only for a
    ///     finite value; NaN and infinity are not computable.
    /// </summary>
    private static CreepPanelResult<CalcExpr> Typed(double value, Func<CalcExpr> given) =>
        double.IsFinite(value)
            ? new CreepPanelResult<CalcExpr>.Computed(given())
            : new CreepPanelResult<CalcExpr>.NotComputable("The entered value is not a number.");
}

/// <summary>The creep panel's answer, never an exception about what the designer typed.</summary>
public abstract record CreepPanelResult<T>
{
    /// <summary>
    /// Private, so only the two nested records can derive. Match therefore covers every case, and
    /// callers need no default branch.
    /// </summary>
    private CreepPanelResult()
    {
    }

    public abstract TOut Match<TOut>(Func<T, TOut> computed, Func<string, TOut> notComputable);

    public sealed record Computed(T Value) : CreepPanelResult<T>
    {
        public override TOut Match<TOut>(Func<T, TOut> computed, Func<string, TOut> notComputable) =>
            computed(Value);
    }

    public sealed record NotComputable(string Reason) : CreepPanelResult<T>
    {
        public override TOut Match<TOut>(Func<T, TOut> computed, Func<string, TOut> notComputable) =>
            notComputable(Reason);
    }
}

/// <summary>
///     E<sub><i>c,eff</i></sub> and α<sub><i>eff</i></sub>, each carried as its expression.
/// </summary>
public sealed record EffectiveModuli(CalcValue<Pressure> EcEff, CalcExpr AlphaEff);
