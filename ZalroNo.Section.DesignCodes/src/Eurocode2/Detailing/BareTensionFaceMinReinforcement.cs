/*
 * Represents a minimum-reinforcement arm whose required area cannot be found, recording the cause
 * and a caller-supplied clause.
 */
using ZalroNo.Section.DomainObjects.Expressions;
using AsExpr = ZalroNo.Section.DomainObjects.Expressions.Expr;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>
/// The base receives double.NaN as its utilization ratio, and Minimum always wraps Cause as
/// Unknown.
/// </summary>
public sealed record BareTensionFaceMinReinforcement(
    AsExpr UtilizationExpr,
    CalcValue<UnitsNet.Area> As_provided,
    string Clause,
    UnknownMinimumCause Cause)
    : MinReinforcementArm(UtilizationExpr, double.NaN, As_provided)
{
    public override MinimumArea.Unknown Minimum { get; } = new(Cause);

    public override bool ReadsTotal => false;

    public override string Clause { get; } = Clause;
}
