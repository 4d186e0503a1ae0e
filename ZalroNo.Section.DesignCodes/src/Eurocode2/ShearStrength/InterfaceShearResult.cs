using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// Pass/fail and ratio come only from Utilization, and the three stresses are reported alongside.
/// CrushingGoverns also holds when the resistance equals the crushing limit.
/// </summary>
public sealed record InterfaceShearResult(
    CalcValue<Pressure> ShearStress,        // v_Ed — stress at the plane
    CalcValue<Pressure> Resistance,         // v_Rd
    CalcValue<Pressure> CrushingLimit,      // upper limit on the interface resistance
    bool NormalStressIsTensile,
    RatioCheck Utilization
) : IPopupDesignResult
{
    public Expr UtilizationExpr => Utilization.Eta;
    public double UtilizationRatio => Utilization.Ratio;
    public bool IsPassing => Utilization.IsPassing;

    // Diagnostic, not verdict-carrying: whether the crushing limit caps the resistance.
    public bool CrushingGoverns => Resistance.Megapascals >= CrushingLimit.Megapascals;
}
