using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>
/// Section-level result of a chord-propagation sweep. The utilization
/// ratio is evaluated once from <see cref="UtilizationExpr"/> when the
/// result is created.
/// </summary>
/// <param name="UtilizationExpr">
/// Named expression tree whose evaluation gives <see cref="UtilizationRatio"/>.
/// </param>
/// <param name="N_Vd">
/// Optional design force carried with the result.
/// </param>
public sealed record StrainPlaneChordResult(
    NamedExpr UtilizationExpr,
    CalcValue<Force>? N_Vd
) : IPopupDesignResult
{
    Expr IPopupDesignResult.UtilizationExpr => UtilizationExpr;
    /// <summary>
    /// Evaluated once, in the primary constructor. A `with` copy keeps this value even if
    /// UtilizationExpr is replaced.
    /// </summary>
    public double UtilizationRatio { get; } = UtilizationExpr.Evaluate();
}
