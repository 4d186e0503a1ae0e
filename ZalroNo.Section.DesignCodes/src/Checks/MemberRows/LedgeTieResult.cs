/*
 * Record of a ledge tie check; utilization compares Required with Provided, while LeverArm,
 * TieForce and StrutInclination are only carried along.
 */
using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Expressions;
using Serilog;
using Serilog.Core;

namespace ZalroNo.Section.DesignCodes.Checks.MemberRows;

public sealed record LedgeTieResult(
    StepExpr Required,
    StepExpr Provided,
    StepExpr LeverArm,
    StepExpr TieForce,
    StepExpr StrutInclination) : IPopupDesignResult
{
    /// <summary>
    /// This is evaluated once when the record is built, so both utilization members share one
    /// result.
    /// </summary>
    private RatioCheck Check { get; } = RatioCheck.For(Required, Provided);
    public Expr UtilizationExpr => Check.Eta;
    public double UtilizationRatio => Check.Ratio;
}
