/*
 * Holds the stepwise expressions of a beam-end anchorage check and derives its utilization by
 * comparing Demand against AnchoredForce.
 */
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.MemberRows;

public sealed record BeamEndAnchorageResult(
    StepExpr       Demand,
    StepExpr       StrandForce,
    StepExpr       AnchoredForce,
    CalcValue<Area> RequiredBars) : IPopupDesignResult
{
    /// <summary>
    /// StrandForce and RequiredBars take no part in this ratio.
    /// </summary>
    private RatioCheck Check { get; } = RatioCheck.For(Demand, AnchoredForce);

    public bool LeftEnd { get; init; }

    public Expr    UtilizationExpr  => Check.Eta;
    public double  UtilizationRatio => Check.Ratio;
}
