/*
 * Builds a torsion result from a design torque and a capacity: For takes the torque's magnitude,
 * names it T_Ed and checks it against the capacity's T_Rdmax expression through RatioCheck.
 */
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

public sealed record TorsionDesignResult(
    Torque T_Ed,
    TorsionCapacityResult Capacity,
    RatioCheck Utilization
) : IPopupDesignResult
{
    public Expr UtilizationExpr => Utilization.Eta;

    public double UtilizationRatio => Utilization.Ratio;

    public static TorsionDesignResult For(Torque TEd, TorsionCapacityResult capacity)
    {
        // The utilization is taken on the magnitude of the moment.
        var tMagnitude = Torque.FromKilonewtonMeters(Math.Abs(TEd.KilonewtonMeters));
        var TDemand = Expr.Var("T_Ed", tMagnitude, TorqueUnit.KilonewtonMeter) with
        {
            Label = "design torsional moment",
        };
        // The stored T_Ed is that magnitude, so −12 kNm is held and reported as 12 kNm.
        return new TorsionDesignResult(
            tMagnitude,
            capacity,
            RatioCheck.For(TDemand, capacity.T_Rdmax.Expr)
        );
    }
}
