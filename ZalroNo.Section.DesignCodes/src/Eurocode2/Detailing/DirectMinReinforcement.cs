/*
 * Represents a minimum-reinforcement arm whose minimum area is always known, read directly from
 * AsMinStep, with the clause given by the caller.
 */
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

public sealed record DirectMinReinforcement(StepExpr AsMinStep, Expr UtilizationExpr, double UtilizationRatio, CalcValue<Area> As_provided, Expr ClauseRatioArea, string Clause)
    : MinReinforcementArm(UtilizationExpr, UtilizationRatio, As_provided)
{
    /// <summary>
    /// Narrowing the property type to Known means callers holding this record need no check for
    /// Unknown.
    /// </summary>
    public override MinimumArea.Known Minimum { get; } = new(AsMinStep.AsCalcValue<Area>());
    
    public override bool ReadsTotal => false;

    public override string Clause { get; } = Clause;
}
