using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using UnitsNet;
using UnitsNet.Units;
using Math = System.Math;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// Outcome of the bar anchorage stress check (EN 1992-1-1 §7.3.4) at one tension reinforcement bar: the
/// tension-positive recoverable stress against the anchorage cap <c>σ_s,max = ζ_A · f_y</c>.
/// </summary>
public sealed record BarAnchorageStressResult : IPopupDesignResult
{
    /// <summary>
    /// Built only through For, which derives the ratio from the stress.
    /// </summary>
    private BarAnchorageStressResult(
        BarAnchorageAtSection anchorage,
        Pressure stress,
        RatioCheck utilization)
    {
        Anchorage = anchorage;
        Stress = stress;
        Utilization = utilization;
    }

    /// <summary>The tension reinforcement bar the cap is taken for.</summary>
    public BarAnchorageAtSection Anchorage { get; }

    /// <summary>The recoverable steel stress at the bar, magnitude with tension positive.</summary>
    public Pressure Stress { get; }

    /// <summary>
    /// The anchorage-stress ratio <c>σ_s / σ_s,max</c> as a dimensionless check, its proof expression and its
    /// capped value.
    /// </summary>
    public RatioCheck Utilization { get; }

    /// <summary>The proof expression for the anchorage stress utilization ratio.</summary>
    public Expr UtilizationExpr => Utilization.Eta;

    /// <summary>The anchorage stress utilization ratio, in the range 0 to 1.</summary>
    public double UtilizationRatio => Utilization.Ratio;

    /// <summary>
    /// Stress keeps the signed value as passed, but the ratio uses its magnitude, so -120 MPa
    /// enters as σ_s = 120 MPa. The cap is still chosen from the signed value.
    /// </summary>
    public static BarAnchorageStressResult For(
        BarAnchorageAtSection anchorage, Pressure tensionPositiveStress)
    {
        // Indexed by the bar so each bar's stress is its own symbol in the report.
        var stress = Expr.Var(
                SymbolDef.Natural("σ_s").Indexed(anchorage.Bar),
                Pressure.FromMegapascals(Math.Abs(tensionPositiveStress.Megapascals)),
                PressureUnit.MeganewtonPerSquareMeter) with
            { Label = "steel stress in the bar" };

        return new BarAnchorageStressResult(anchorage, tensionPositiveStress, RatioCheck.For(stress, anchorage.CapFor(tensionPositiveStress).Expr));
    }
}
