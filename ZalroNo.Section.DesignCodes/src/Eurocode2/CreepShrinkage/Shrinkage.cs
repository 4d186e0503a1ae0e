/*
 * Defines the inputs for EC2 drying and autogenous shrinkage, a result type and the conversion of
 * a life class into a design age in days. The result type holds either a computed CalcExpr or the
 * reason the formula's domain was breached. Callers pass any breach they have already found,
 * together with a deferred formula, to CreepShrinkageOutcome.Of. Consumers then branch with Match
 * instead of testing types. DesignWorkingLife.Age_days supplies the long-term age as whole years
 * times 365.
 */
using System;
using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;

/// <summary>
///     Inputs of EC2 cl. 3.1.4(5) <i>Ultimate Drying Shrinkage</i>. <see cref="H0_mm" /> is a
///     plain <c>double</c> in millimetres.
/// </summary>
public sealed record UltimateDryingShrinkageInputs(
    Pressure Fcm,
    double RH,
    CementClass CementClass,
    double H0_mm);

/// <summary>
///     Inputs of EC2 cl. 3.1.4(4) <i>Autogenous Shrinkage</i>.
/// </summary>
public sealed record UltimateAutogenousShrinkageInputs(
    Pressure Fck,
    Pressure Fcm,
    CementClass CementClass);

public abstract record CreepShrinkageOutcome
{
    /// <summary>
    /// The private constructor means only the nested Computed and OutsideDomain records can derive,
    /// so Match always covers every case.
    /// </summary>
    private CreepShrinkageOutcome() { }

    /// <summary>
    /// Both handlers must be supplied; exactly one runs, chosen by the concrete case.
    /// </summary>
    public abstract T Match<T>(Func<CalcExpr, T> computed, Func<CreepShrinkageDomainBreach, T> outsideDomain);

    public static CreepShrinkageOutcome Of(CreepShrinkageDomainBreach? breach, Func<CalcExpr> produce)
    {
        // A known breach short-circuits before produce is invoked, so the formula is never
        // evaluated for inputs already rejected.
        if (breach is not null)
            return new OutsideDomain(breach);

        var value = produce();
        // A NaN or infinite formula result is reported as OutsideFormulaRange instead of being
        // returned as a computed value.
        return !double.IsFinite(value.Value)
            ? new OutsideDomain(new CreepShrinkageDomainBreach.OutsideFormulaRange())
            : new Computed(value);
    }

    public sealed record Computed(CalcExpr Value) : CreepShrinkageOutcome
    {
        public override T Match<T>(Func<CalcExpr, T> computed, Func<CreepShrinkageDomainBreach, T> outsideDomain) =>
            computed(Value);
    }

    public sealed record OutsideDomain(CreepShrinkageDomainBreach Breach) : CreepShrinkageOutcome
    {
        public override T Match<T>(Func<CalcExpr, T> computed, Func<CreepShrinkageDomainBreach, T> outsideDomain) =>
            outsideDomain(Breach);
    }
}

public abstract record CreepShrinkageDomainBreach
{
    /// <summary>
    /// Same closed-set pattern: only the four nested breaches can exist, and Match takes one
    /// handler per breach.
    /// </summary>
    private CreepShrinkageDomainBreach() { }

    public abstract T Match<T>(Func<T> ageBeforeLoading, Func<T> ageBeforeDrying,
        Func<T> notionalSizeNotPositive, Func<T> outsideFormulaRange);

    public sealed record AgeBeforeLoading : CreepShrinkageDomainBreach
    {
        public override T Match<T>(Func<T> ageBeforeLoading, Func<T> ageBeforeDrying,
            Func<T> notionalSizeNotPositive, Func<T> outsideFormulaRange) => ageBeforeLoading();
    }

    public sealed record AgeBeforeDrying : CreepShrinkageDomainBreach
    {
        public override T Match<T>(Func<T> ageBeforeLoading, Func<T> ageBeforeDrying,
            Func<T> notionalSizeNotPositive, Func<T> outsideFormulaRange) => ageBeforeDrying();
    }

    public sealed record NotionalSizeNotPositive : CreepShrinkageDomainBreach
    {
        public override T Match<T>(Func<T> ageBeforeLoading, Func<T> ageBeforeDrying,
            Func<T> notionalSizeNotPositive, Func<T> outsideFormulaRange) => notionalSizeNotPositive();
    }

    public sealed record OutsideFormulaRange : CreepShrinkageDomainBreach
    {
        public override T Match<T>(Func<T> ageBeforeLoading, Func<T> ageBeforeDrying,
            Func<T> notionalSizeNotPositive, Func<T> outsideFormulaRange) => outsideFormulaRange();
    }
}

/// <summary>
///     The long-term design age used as t (Clauses 3.1.4(5) drying and (4) autogenous),
///     derived from the design working life of the given life class.
/// </summary>
public static class DesignWorkingLife
{
    public const double DaysPerYear = 365.0;

    /// <summary>
    /// An enum value outside the three listed classes throws instead of falling back to a default
    /// life.
    /// </summary>
    public static double Years(LifeClass lifeClass) => lifeClass switch
    {
        LifeClass.L20 => 20,
        LifeClass.L50 => 50,
        LifeClass.L100 => 100,
        _ => throw new ArgumentOutOfRangeException(nameof(lifeClass))
    };

    /// <summary>
    /// For example, L50 gives 50 × 365 = 18250 days; leap days are not counted.
    /// </summary>
    public static double Age_days(LifeClass lifeClass) => Years(lifeClass) * DaysPerYear;
}
