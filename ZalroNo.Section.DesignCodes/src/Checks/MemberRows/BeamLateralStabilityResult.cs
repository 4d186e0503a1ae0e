/*
 * Carries the stepwise terms of a beam lateral stability check and takes utilization as the larger
 * of the span and depth ratios.
 */
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks.MemberRows;

public sealed record BeamLateralStabilityResult(
    StepExpr Width,
    StepExpr DepthRatio,
    StepExpr SpanRatio,
    StepExpr SpanLimit,
    Var DepthLimit,
    StepExpr Imperfection) : IPopupDesignResult
{
    /// <summary>
    /// Width and Imperfection take no part in it.
    /// </summary>
    public Expr UtilizationExpr { get; }
        = Expr.Max(SpanRatio / SpanLimit, DepthRatio / DepthLimit).Utilization();

    public double UtilizationRatio => UtilizationExpr.Evaluate();
}
