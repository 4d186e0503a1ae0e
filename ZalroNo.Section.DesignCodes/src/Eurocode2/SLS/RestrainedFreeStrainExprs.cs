using ZalroNo.Section.DomainObjects.Expressions;
using static ZalroNo.Section.DomainObjects.Expressions.Expr;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// Every term is summed as passed, so contractions enter as positive magnitudes. A negative
/// shrinkage input would lower ε_free rather than raise it.
/// </summary>
internal static class RestrainedFreeStrainExprs {
    /// <summary>
    /// Per kelvin. For example, T1 = 20 K gives ε_T1 = 1.0e-5 × 20 = 2.0e-4. Adding ε_ca = 0.5e-4
    /// gives an early-age ε_free of 2.5e-4.
    /// </summary>
    internal const double α_c_perK = 1.0e-5;

    // F-CS2-A: early-age free contraction = thermal T1 + autogenous drop, no drying shrinkage.
    internal static Expr En1992_3EarlyAge(double t1_degC, double epsCa_magnitude)
        => FreeStrain(
            ThermalT1(t1_degC) + (Var("ε_ca", epsCa_magnitude) with { Label = "autogenous shrinkage" }),
            "Free contraction strain, early age: thermal drop plus autogenous shrinkage",
            "No drying shrinkage at early age (EN 1992-3 M.3).");

    // F-CS2-B: long-term = thermal T1 + seasonal-drop contraction + ultimate shrinkage.
    // The shrinkage composition cells keep their Expr.Add operands so a F-AG21 diff can walk into them.
    internal static Expr En1992_3LongTerm(
        double t1_degC, double t2_degC,
        Expr epsCaInf, Expr epsCdInf)
        => FreeStrain(
            ThermalT1(t1_degC) + epsCaInf + ThermalContraction("ε_T2", "T2", "seasonal temperature drop", t2_degC,
                "Long-term thermal contraction (seasonal temperature range $T_2$)") + epsCdInf,
            "Free contraction strain, long term: thermal drops plus ultimate autogenous and drying shrinkage",
            null);

    /// <summary>
    /// This step is shared by the early-age and long-term sums, so the T1 cell reads identically in
    /// both reports. The long-term sum is ε_T1 + ε_ca∞ + ε_T2 + ε_cd∞, and passes a null
    /// explanation.
    /// </summary>
    private static StepExpr ThermalT1(double t1_degC)
        => ThermalContraction("ε_T1", "T1", "early-age temperature drop", t1_degC,
            "Early-age thermal contraction (hydration peak-to-ambient drop $T_1$)");

    // Final contraction-side step: Display Ratio, Dimensionless.
    private static StepExpr FreeStrain(Expr composition, string description, string? explanation)
        => Step("ε_free", composition, description, UnitConversion.Dimensionless)
            with { Display = RatioDisplay.Ratio, EurocodeRef = "EN 1992-3 Annex M", Explanation = explanation };

    // A contraction-magnitude step: Display Ratio, Dimensionless.
    private static StepExpr ThermalContraction([NaturalNotation] string symbol,
        [NaturalNotation] string tSymbol, string tLabel, double t_degC, string description)
        => Step(symbol,
                Var("α_c", α_c_perK, "1/K") with { Label = "concrete thermal expansion coefficient" }
                * Var(tSymbol, t_degC, "K") with { Label = tLabel },
                description, UnitConversion.Dimensionless)
            with { Display = RatioDisplay.Ratio, EurocodeRef = "EC2 3.1.3(5)" };
}
