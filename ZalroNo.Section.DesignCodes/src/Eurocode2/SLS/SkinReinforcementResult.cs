using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;


namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// Result of skin reinforcement design.
/// </summary>
public sealed record SkinReinforcementResult(
    CalcValue<Area> As_surf_req,    // minimum skin reinforcement required
    CalcValue<Area> As_provided,    // provided
    Checks.RatioCheck Utilization
) : IPopupDesignResult
{
    /// <summary>
    /// All three members read from Utilization, so the expression, ratio and pass flag cannot
    /// disagree.
    /// </summary>
    public Expr UtilizationExpr => Utilization.Eta;

    public double UtilizationRatio => Utilization.Ratio;

    public bool IsPassing => Utilization.IsPassing;
}
