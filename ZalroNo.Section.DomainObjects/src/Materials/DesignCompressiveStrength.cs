using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// EC2 §3.1.6(1)P design compressive strength <c>f_cd = α_cc × f_ck / γ_c</c>.
/// The formula is elaborated as a chain (reduction × f_ck, then / γ_c) so:
/// when <c>α_cc == 1</c> the reduction factor is omitted from the display via
/// the <c>ExprDisplayHelper</c> identity pass; and when <c>f_ck</c> is a
/// <c>Qty</c>, its value is dimension-converted (kN/m² → MPa) before the
/// division renders, so no bare kN/m² value leaks through.
/// </summary>
public sealed class DesignCompressiveStrength
{
    /// <summary>
    /// Private, so Of is the only builder, and Expr always carries the same f_ck and γ_c this
    /// instance stores.
    /// </summary>
    private DesignCompressiveStrength(
        double reduction, double gammaC,
        Pressure f_ck, Expressions.StepExpr expr)
    {
        // Holds α_cc already evaluated to a number; its symbolic form lives only inside Expr.
        Reduction = reduction;
        GammaC = gammaC;
        F_ck = f_ck;
        Expr = expr;
        // F_cd is read back from the built step, not recomputed from the fields above. Example:
        // α_cc = 1.0, f_ck = 30 MPa, γ_c = 1.5 gives 20 MPa.
        F_cd = Expr.AsCalcValue<Pressure>();
    }

    public double Reduction { get; }
    public double GammaC { get; }
    public Pressure F_ck { get; }
    public Expressions.StepExpr Expr { get; }
    public Expressions.CalcValue<Pressure> F_cd { get; }

    /// <summary>
    /// α_cc-parameterised builder for §3.1.6(1)P's reduction axis.
    /// </summary>
    public static DesignCompressiveStrength Of(
        Expressions.Expr reduction,
        string clause,
        Pressure f_ck,
        double gamma_c) =>
        new(reduction.Evaluate(), gamma_c, f_ck, Expressions.Expr.Step(
            symbol: "f_cd",
            inner:
            reduction *
            (Expressions.Expr.Var("f_ck", f_ck, PressureUnit.Megapascal)
                with { Label = "characteristic concrete strength" }) /
            (Expressions.Expr.Var("γ_c", gamma_c) with { Label = "partial factor for concrete" }),
            description: "Design compressive strength",
            conversion: Expressions.UnitConversion.Megapascals) with { EurocodeRef = clause });
}
