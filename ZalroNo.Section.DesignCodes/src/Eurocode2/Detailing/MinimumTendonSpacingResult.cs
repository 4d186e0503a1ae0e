using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>
/// Tendon spacing demand check: required minimum spacing S_min against the
/// provided spacing S_provided, in the given spacing direction.
/// </summary>
public sealed record MinimumTendonSpacingResult(
    CalcValue<Length> S_min,
    CalcValue<Length> S_provided,
    RatioCheck Utilization,
    TendonSpacingEvaluator.SpacingDirection Direction) : IPopupDesignResult
{
    /// <inheritdoc/>
    public Expr UtilizationExpr => Utilization.Eta;
    
    /// <inheritdoc/>
    public double UtilizationRatio => Utilization.Ratio;
    
    /// <inheritdoc/>
    public bool IsPassing => Utilization.IsPassing;
}
