using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.PrestressLossCalculators;

/// <summary>
/// Loss of prestress from heat curing, EC2 10.5.2 (3). A step kernel
/// like <see cref="PrestressLossFormula"/>, for the same reason: callers get
/// a legible <see cref="Expr"/> and the engineer's data parameters, and the
/// numeric plan is derived rather than hand-built.
///
/// The loss arises when the steel expands with the curing temperature while
/// the concrete it bonds to is still at its casting temperature.
/// </summary>
public static class EC2HeatCuringLoss
{
    /// <summary>
    /// α, the thermal expansion of concrete K⁻¹, fixed at 1 × 10⁻⁵ K⁻¹, so the
    /// kernel takes no per-project thermal figure.
    /// </summary>
    public const double ConcreteThermalExpansion_perK = 1e-5;

    /// <summary>
    /// Δσ(p,θ) = 0,5 Ep α Δt — EC2 10.5.2 (3)
    ///
    /// <para>where:</para>
    /// <list type="bullet">
    /// <item>Δσ(p,θ) = loss of prestress from heat curing of the concrete,
    /// N/mm² — positive as written, since it is the magnitude of a loss the
    /// sign convention leaves to the caller</item>
    /// <item>Ep = modulus of elasticity of the tendons</item>
    /// <item>α = coefficient of thermal expansion of the concrete, 1 × 10⁻⁵
    /// K⁻¹</item>
    /// <item>Δt = the temperature difference between the tendons and the
    /// concrete during heat curing, K</item>
    /// </list>
    /// </summary>
    /// <param name="ep_MPa">E_p, the tendon elastic modulus, MPa.</param>
    /// <param name="rise_K">Δt, the temperature difference between the tendons
    /// and the concrete during heat curing, K.</param>
    public static StepExpr Of(double ep_MPa, double rise_K)
    {
        // The negated comparison also rejects NaN, and IsFinite rejects infinities.
        if (!(ep_MPa > 0) || !double.IsFinite(ep_MPa))
            throw new ArgumentOutOfRangeException(nameof(ep_MPa), ep_MPa, "A tendon modulus above zero.");
        // A zero rise is rejected, so no zero-loss step is ever produced.
        if (!(rise_K > 0) || !double.IsFinite(rise_K))
            throw new ArgumentOutOfRangeException(nameof(rise_K), rise_K, "A heat-curing temperature rise above zero.");

        var symbol = new SymbolDef(@"\Delta\sigma", "p,\\theta");
        Expr epTerm = Expr.Var("E_p", ep_MPa, "MPa") with { Label = "tendon elastic modulus" };
        Expr alphaTerm = Expr.Var(
            new SymbolDef(@"\alpha", "c"), ConcreteThermalExpansion_perK, "1/K") with { Label = "concrete thermal expansion" };
        Expr tempTerm = Expr.Var(new SymbolDef(@"\Delta", "T"), rise_K, "K") with { Label = "heat-curing temperature rise" };
        // For example, E_p = 195000 MPa and ΔT = 40 K give 0.5 × 195000 × 1e-5 × 40 = 39 MPa.
        Expr formula = 0.5 * epTerm * alphaTerm * tempTerm;
        // The result is expressed in MPa. The reference is set on the returned record through the
        // with expression.
        return Expr.Step(symbol, formula,
                "Loss of prestress from heat curing, taken before transfer",
                UnitConversion.Megapascals)
            with
            { EurocodeRef = "EC2 10.5.2, Eq. (10.3)" };
    }
}
