using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;

/// <summary>
/// The creep and shrinkage of a section, built step by step over its ageing
/// history, each interval taken at its own humidity and notional size.
/// </summary>
public static class SteppedCreepShrinkageExprs
{
    /// <summary>
    /// The creep coefficient at the end of each interval from the loading,
    /// element k of the result being φ(t_{loadedAtIndex+1+k}, t_{loadedAtIndex}).
    ///
    /// <para>Each interval adds its own increment of the development factor
    /// (EC2 Eq. B.1), at the humidity and notional size of that interval.</para>
    ///
    /// <para><paramref name="loadedAtIndex"/> must lie within the history.</para>
    /// </summary>
    public static ImmutableArray<CalcExpr> CreepCoefficientsAfter(
        int loadedAtIndex, Pressure f_cm, CementClass cementClass, AgeingHistory history)
    {
        // Loading at t_n would leave no interval after it and an empty result, so the last valid
        // index is Intervals.Length - 1.
        if (loadedAtIndex < 0 || loadedAtIndex >= history.Intervals.Length)
            throw new ArgumentOutOfRangeException(nameof(loadedAtIndex), loadedAtIndex,
                $"A load is applied at one of t_0 to t_{history.Intervals.Length - 1}.");

        var concrete = f_cm.Megapascals;
        var f_cm_var = Expr.Var("f_cm", concrete, "MPa") with { Label = "mean concrete strength" };

        var ages = Ages(history);                         // t_0 .. t_n
        var loadedAt = ages[loadedAtIndex];               // the concrete's age at loading

        // The capacity equals the number of loop passes, which MoveToImmutable requires. For
        // example, 4 intervals loaded at index 1 give 3 elements: φ(t_2,t_1), φ(t_3,t_1) and
        // φ(t_4,t_1).
        var steps = ImmutableArray.CreateBuilder<CalcExpr>(
            history.Intervals.Length - loadedAtIndex);
        // Null only before the first interval after loading, which takes φ_0·β_c whole rather than
        // as an increment.
        StepExpr? phi = null;

        var strengthFactor = MaterialExprs.CreepStrengthFactor(f_cm_var);     // fixed throughout: the concrete has one strength
        var loadingAgeFactor = MaterialExprs.LoadingAgeFactor(              // likewise: the concrete is one age at loading
            $@"\beta(t_{{{loadedAtIndex}}})",
            MaterialExprs.AdjustedLoadingAge(
                SymbolDef.Natural("t").WithSubscriptSuffix($"{loadedAtIndex},adj"),
                AgeAtLoading(history, ages, loadedAtIndex), cementClass));

        for (int i = loadedAtIndex + 1; i <= history.Intervals.Length; i++)
        {
            // Interval i runs from t_{i-1} to t_i, so its humidity and size are read at index i -
            // 1.
            var thickness = history.NotionalSizeAt(i - 1);

            var humidity = Expr.Var(SymbolDef.Natural("RH").Indexed(i),
                history.Intervals[i - 1].RelativeHumidityFraction * 100, "%")
                with { Label = "relative humidity" };

            var notionalCoefficient = MaterialExprs.NotionalCreepCoefficient(
                SymbolDef.Natural("φ_0").Indexed(i),
                MaterialExprs.CreepHumidityFactor(
                    SymbolDef.Natural("φ_RH").Indexed(i), thickness, f_cm_var,
                    humidity, concrete),
                strengthFactor, loadingAgeFactor);

            var humiditySizeFactor = MaterialExprs.CreepHumiditySizeFactor(
                SymbolDef.Natural("β_H").Indexed(i), thickness, f_cm_var,
                humidity, concrete);

            // The factor takes the time since loading, not the interval's length. The
            // start-of-interval factor is evaluated again with this interval's β_H, so each
            // increment follows one curve at this interval's humidity and size.
            var developmentFactor = MaterialExprs.CreepDevelopmentFactor(
                $@"\beta_{{\mathrm{{c}},{i}}}(t_{{{i}}},t_{{{loadedAtIndex}}})",
                ages[i] - loadedAt,
                humiditySizeFactor);

            // φ at the end of interval i: the coefficient so far plus this interval's increment
            var phiBefore = phi is null
                ? notionalCoefficient * developmentFactor
                : phi + notionalCoefficient * (developmentFactor -
                    MaterialExprs.CreepDevelopmentFactor(
                        $@"\beta_{{\mathrm{{c}},{i}}}(t_{{{i - 1}}},t_{{{loadedAtIndex}}})",
                        ages[i - 1] - loadedAt,
                        humiditySizeFactor));

            phi = Expr.Step($@"\varphi(t_{{{i}}},t_{{{loadedAtIndex}}})",
                phiBefore,
                "Creep coefficient, each interval at its own humidity (B.1)",
                UnitConversion.Dimensionless, mandatoryDecimals: 2)
                with { EurocodeRef = "EC2 Eq. B.1" };

            steps.Add(new CalcExpr(phi));
        }

        // Throws if the count differs from the capacity set above.
        return steps.MoveToImmutable();
    }

    /// <summary>
    /// The concrete's age at loading at t_j, for the loading-age factor
    /// (EC2 10.3.1.2(2)).
    /// <para>Under a clock the loading age is the age itself. Under a matured
    /// loading age it is the matured age at transfer plus the time since
    /// transfer.</para>
    /// </summary>
    private static Expr AgeAtLoading(
        AgeingHistory history, ImmutableArray<Var> ages, int j)
    {
        switch (history.LoadingAge)
        {
            case LoadingAge.Clock:
                // t_0 to t_n are already the concrete's ages, so no adjustment applies.
                return ages[j];
            case LoadingAge.Matured { AgeAtTransfer: var ageAtTransfer }:
                // At t_0 no time has passed since transfer. Example for later j: a matured age at
                // transfer of 3 days, t_0 = 1 and t_j = 29 give 3 + 28 = 31 days.
                if (j == 0) return ageAtTransfer;
                return Expr.Step($"t_{{{j},\\mathrm{{T}}}}",
                    ageAtTransfer + (ages[j] - ages[0]),
                    "Matured age at loading: the age the stated strength at transfer gives, "
                    + "plus the time since transfer",
                    UnitConversion.Days, mandatoryDecimals: 1)
                    with { EurocodeRef = "EC2 10.3.1.2(2)" };
            // A loading-age kind with no case here throws.
            default:
                throw new SwitchExpressionException(history.LoadingAge);
        }
    }

    /// <summary>
    /// The shrinkage strain ε_cs at the end of each interval, over the history
    /// from transfer: element m is ε_cs(t_{m+1}) (negative, EC2 Eq. 3.8).
    ///
    /// <para>Each interval adds its increments of drying and autogenous
    /// shrinkage, the drying one at the interval's own humidity and notional
    /// size.</para>
    /// </summary>
    public static ImmutableArray<CalcExpr> ShrinkageStrainsDryingFromTransfer_permille(
        Pressure f_ck, Pressure f_cm, CementClass cementClass, AgeingHistory history)
    {
        var fcm = Expr.Var("f_cm", f_cm.Megapascals, "MPa")
            with { Label = "mean concrete strength" };
        var transfer = Expr.Var("t_s", history.TransferAge_days, "days")
            with { Label = "age at start of drying" };
        var ages = Ages(history);

        var autogenous = MaterialExprs.FinalAutogenousShrinkage(f_ck);

        // One strain per interval, exactly filling the capacity that MoveToImmutable needs.
        var multipliers = ImmutableArray.CreateBuilder<CalcExpr>(history.Intervals.Length);
        // All three stay null through the first interval only, so it takes the total strains at
        // t_1 rather than increments.
        StepExpr? cumulative = null, earlierDryingTime = null, earlierAutogenousTime = null;

        for (int intervalIndex = 1; intervalIndex <= history.Intervals.Length; intervalIndex++)
        {
            var drying_mm = history.Intervals[intervalIndex - 1].NotionalSize_mm;
            var thickness = history.NotionalSizeAt(intervalIndex - 1);
            var sizeCoefficient = MaterialExprs.SizeCoefficient(thickness, drying_mm);

            var humidity = Expr.Var(SymbolDef.Natural("RH").Indexed(intervalIndex),
                history.Intervals[intervalIndex - 1].RelativeHumidityFraction * 100, "%")
                with { Label = "relative humidity" };
            var nominalDrying = MaterialExprs.NominalDryingShrinkage(
                SymbolDef.Natural("ε_cd,0").Indexed(intervalIndex),
                SymbolDef.Natural("β_RH").Indexed(intervalIndex),
                fcm, humidity, cementClass);

            var dryingTime = MaterialExprs.DryingTimeFactor(
                $@"\beta_{{\mathrm{{ds}}}}(t_{{{intervalIndex}}},t_{{\mathrm{{s}}}})",
                ages[intervalIndex], transfer, thickness);
            // Autogenous shrinkage does not depend on the notional size, so a change of size
            // leaves its earlier factor valid.
            var autogenousTime = MaterialExprs.AutogenousTimeFactor(
                $@"\beta_{{\mathrm{{as}}}}(t_{{{intervalIndex}}})", ages[intervalIndex]);

            // A change of notional size takes the earlier drying factor again at the new size.
            if (intervalIndex > 1 && drying_mm != history.Intervals[intervalIndex - 2].NotionalSize_mm)
            {
                // Both ends of the drying increment must sit on the same size curve. Without this,
                // the increment would join two curves and jump by their difference at t_{i-1}.
                earlierDryingTime = MaterialExprs.DryingTimeFactor(
                    $@"\beta_{{\mathrm{{ds}},{intervalIndex}}}(t_{{{intervalIndex - 1}}},t_{{\mathrm{{s}}}})",
                    ages[intervalIndex - 1], transfer, thickness);
            }

            // Shrinkage strains are negative, so each factor difference is negated. Drying
            // increments take this interval's humidity and size coefficient.
            var strain = cumulative is { } previous
                && earlierDryingTime is { } earlierDrying
                && earlierAutogenousTime is { } earlierAutogenous
                ? previous
                  + Strain($@"\Delta\varepsilon_{{\mathrm{{cd}},{intervalIndex}}}",
                      -(dryingTime - earlierDrying) * sizeCoefficient * nominalDrying,
                      "Drying shrinkage over the interval, at its humidity (3.9)", "EC2 Eq. 3.9")
                  + Strain($@"\Delta\varepsilon_{{\mathrm{{ca}},{intervalIndex}}}",
                      -(autogenousTime - earlierAutogenous) * autogenous,
                      "Autogenous shrinkage over the interval (3.11)", "EC2 Eq. 3.11")
                : Strain($@"\varepsilon_{{\mathrm{{cd}}}}(t_{{{intervalIndex}}})",
                      -dryingTime * sizeCoefficient * nominalDrying,
                      "Drying shrinkage (3.9)", "EC2 Eq. 3.9")
                  + Strain($@"\varepsilon_{{\mathrm{{ca}}}}(t_{{{intervalIndex}}})",
                      -autogenousTime * autogenous,
                      "Autogenous shrinkage (3.11)", "EC2 Eq. 3.11");

            // Its terms are already in per mille, hence the identity conversion.
            cumulative = Expr.Step($@"\varepsilon_{{\mathrm{{cs}}}}(t_{{{intervalIndex}}})",
                strain, "Total shrinkage strain (3.8)",
                UnitConversion.PermilleIdentity, 1, 3)
                with { EurocodeRef = "EC2 Eq. 3.8" };

            // The next interval starts from these end values, unless a change of size evaluates
            // drying again.
            earlierDryingTime = dryingTime;
            earlierAutogenousTime = autogenousTime;

            multipliers.Add(new CalcExpr(cumulative));
        }

        return multipliers.MoveToImmutable();
    }

    /// <summary>One shrinkage-increment or shrinkage-strain step, in per mille.</summary>
    private static StepExpr Strain(SymbolDef symbol, Expr fraction, string description, string clause) =>
        Expr.Step(symbol, fraction, description, UnitConversion.Permille, 1, 3)
            with { EurocodeRef = clause };

    /// <summary>
    /// The concrete's age t_0 .. t_n at the ends of the intervals, in days.
    /// </summary>
    private static ImmutableArray<Var> Ages(AgeingHistory history) =>
        [.. Enumerable.Range(0, history.Intervals.Length + 1)
            .Select(index => Expr.Var(
                SymbolDef.Natural("t").Indexed(index),
                history.AgeAt(index), "days") with { Label = "concrete age" })];
}
