namespace ZalroNo.Section.DesignCodes.PrestressLossCalculators;

using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;
using static ZalroNo.Section.DomainObjects.Expressions.Expr;

/// <summary>
/// EC2 §5.10.4 elastic-shortening loss — pre & post tensioned branches, each a
/// <see cref="StepExpr"/>.
/// </summary>
public static class ElasticShorteningCalculator
{
    /// <summary>
    /// EC2 §5.10.4 elastic-shortening loss — pre & post tensioned branches. Both branches
    /// multiply the modular ratio at transfer by <paramref name="concreteStressAtTendon"/>;
    /// <paramref name="concreteStressBasis"/> explains how that stress was taken.
    /// </summary>
    public static CalcValue<Pressure> Compute(
        ElasticShorteningMethod method, Pressure Ep, Pressure concreteModulusAtTransfer,
        Pressure concreteStressAtTendon, string concreteStressBasis)
    {
        var ep = Var("E_p", Ep, PressureUnit.Megapascal) with { Label = "tendon elastic modulus" };
        var ecm = Var((SymbolDef)"E_{\\mathrm{cm}}(t)", concreteModulusAtTransfer, PressureUnit.Megapascal)
            with { Label = "concrete modulus at transfer" };
        var sigma_c = Var("σ_c", concreteStressAtTendon, PressureUnit.Megapascal)
            with { Label = "concrete stress at tendon" };
        // Example: E_p = 195 000 MPa over E_cm(t) = 30 000 MPa gives α_e = 6.5. The same ratio
        // feeds both branches.
        var alpha_e = Step((SymbolDef)"\\alpha_{\\mathrm{e}}(t)", ep / ecm,
            description: "Modular ratio at transfer",
            conversion: UnitConversion.Dimensionless) with { EurocodeRef = "EC2 5.10.5.1" };

        // A null method matches neither arm and throws. The closed hierarchy means these two arms
        // are the only subtypes.
        return method switch
        {
            ElasticShorteningMethod.Pretensioned =>
                (Step("Δσ_el", alpha_e * sigma_c,
                    description: "Elastic-shortening loss (pre-tensioned)",
                    conversion: UnitConversion.Megapascals) with
                {
                    EurocodeRef = "EC2 5.10.4(1)(iii)",
                    Explanation = concreteStressBasis,
                }).AsCalcValue<Pressure>(),

            ElasticShorteningMethod.PostTensioned(var strandCount) =>
                BuildPostTensioned(strandCount, alpha_e, sigma_c,
                    concreteStressBasis),
        };
    }

    /// <summary>
    /// The post-tensioned branch — EC2 Eq. 5.44, with the sequential-stressing factor
    /// <c>j</c> as a sub-name (a <see cref="StepExpr"/> in its own right), the caller passing
    /// the strand count.
    /// </summary>
    private static CalcValue<Pressure> BuildPostTensioned(
        int strandCount, Expr alpha_e, Expr sigma_c, string concreteStressBasis)
    {
        var n = Var("n", strandCount) with { Label = "number of tendons" };
        // j averages the loss over tendons stressed in turn. n = 4 gives 3/8, and n = 1 gives 0
        // because a lone tendon is anchored after the shortening.
        var j = Step("j", (n - 1.0) / (2.0 * n),
            description: "Sequential-stressing averaging factor",
            conversion: UnitConversion.Dimensionless) with { EurocodeRef = "EC2 Eq. 5.44" };

        // Continuing the example with σ_c = 10 MPa: pre-tensioned gives 65 MPa, and post-tensioned
        // with four tendons gives 0.375 · 65 ≈ 24.4 MPa.
        return (Step("Δσ_el", j * alpha_e * sigma_c,
            description: "Elastic-shortening loss (post-tensioned)",
            conversion: UnitConversion.Megapascals) with
        {
            EurocodeRef = "EC2 Eq. 5.44",
            Explanation = concreteStressBasis,
        }).AsCalcValue<Pressure>();
    }
}
