/*
 * Record of a ledge node check's four values, whose utilization is worked out from Stress against
 * Strength alone.
 */
using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Expressions;
using Serilog;
using Serilog.Core;

namespace ZalroNo.Section.DesignCodes.Checks.MemberRows;

public sealed record LedgeNodeResult(
    StepExpr Stress,
    StepExpr Strength,
    StepExpr BearingFace,
    StepExpr StrutFace) : IPopupDesignResult
{
    /// <summary>
    /// This runs once at construction, so UtilizationExpr and UtilizationRatio always read the same
    /// check result.
    /// </summary>
    private RatioCheck Check { get; } = RatioCheck.For(Stress, Strength);
    public Expr UtilizationExpr => Check.Eta;
    public double UtilizationRatio => Check.Ratio;
}
