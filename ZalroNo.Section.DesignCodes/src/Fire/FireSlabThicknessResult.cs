using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Fire;

/// <summary>Output of the Table 5.8 thickness check.</summary>
public sealed record FireSlabThicknessResult(RatioCheck Utilization) : IPopupDesignResult
{
    /// <inheritdoc />
    public Expr UtilizationExpr => Utilization.Eta;

    /// <inheritdoc />
    public double UtilizationRatio => Utilization.Ratio;
}
