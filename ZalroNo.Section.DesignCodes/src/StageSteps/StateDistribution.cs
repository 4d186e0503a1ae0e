using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>
/// A stage's uncracked and cracked states distributed by the coefficient ζ (EC2 Eq. 7.18):
/// α = ζ·α_II + (1 − ζ)·α_I.
/// </summary>
internal static class StateDistribution
{
    private const string EurocodeRef = "EC2 Eq. (7.18)";

    /// <summary>A strain-plane part between its uncracked and cracked values.</summary>
    public static StrainPlane Distributed(this StrainPlane uncracked, StrainPlane cracked, StepExpr zeta, int k, string part) =>
        new(new CalcExpr(Expr.Step(new SymbolDef(@"\bar{\varepsilon}", "r," + part, true).Indexed(k),
                    zeta * cracked.AxialStrain.Expr + (1.0 - zeta) * uncracked.AxialStrain.Expr,
                    "Strain at the reference axis between the uncracked and cracked states", UnitConversion.Dimensionless)
                with { EurocodeRef = EurocodeRef }, 1),
            (Expr.Step(new SymbolDef(@"\bar{\kappa}", part, true).Indexed(k),
                    zeta * cracked.Curvature.Expr + (1.0 - zeta) * uncracked.Curvature.Expr,
                    "Curvature between the uncracked and cracked states", UnitConversion.PerMetre)
                with { EurocodeRef = EurocodeRef }).AsCalcValue<ReciprocalLength>());

    /// <summary>A tendon layer's stress between its uncracked and cracked values, under the uncracked stress's subscript.</summary>
    public static TendonLayerState Distributed(this TendonLayerState uncracked, TendonLayerState cracked, StepExpr zeta, int k)
    {
        var symbol = ((NamedExpr)uncracked.Stress.Expr).Symbol;
        return uncracked with
        {
            Stress = (Expr.Step(new SymbolDef(@"\bar{\sigma}", symbol.Subscript, symbol.UseMathrm),
                    zeta * cracked.Stress.Expr + (1.0 - zeta) * uncracked.Stress.Expr,
                    $"Tendon stress of stage {k} between the uncracked and cracked states", UnitConversion.Megapascals)
                with { EurocodeRef = EurocodeRef }).AsCalcValue<Pressure>(),
        };
    }
}
