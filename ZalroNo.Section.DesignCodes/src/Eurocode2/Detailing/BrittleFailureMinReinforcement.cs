using ZalroNo.Section.DomainObjects.Expressions;
using AsExpr = ZalroNo.Section.DomainObjects.Expressions.Expr;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

public sealed record BrittleFailureMinReinforcement(
    StepExpr AsMinStep,
    AsExpr UtilizationExpr,
    double UtilizationRatio,
    CalcValue<UnitsNet.Area> As_provided,
    UnitsNet.Torque M_cr,
    LoadAxisMomentResistance M_Rd)
    : MinReinforcementArm(UtilizationExpr, UtilizationRatio, As_provided)
{
    public const string ClauseText = "9.2.1.1";

    /// <summary>
    /// This is evaluated once at construction. A solved M_Rd yields the AsMinStep area as Known,
    /// and the torque value itself is not read. Axial overload or a non-converged bending solve
    /// yields Unknown with the matching cause.
    /// </summary>
    public override MinimumArea Minimum { get; } = M_Rd.Match<MinimumArea>(
        solved: _ => new MinimumArea.Known(AsMinStep.AsCalcValue<UnitsNet.Area>()),
        axialCapacityExceeded: () => new MinimumArea.Unknown(new UnknownMinimumCause.NoMomentResistanceAtAxialLoad()),
        notConverged: () => new MinimumArea.Unknown(new UnknownMinimumCause.BendingSolveNotConverged()));
    
    public override bool ReadsTotal => false;

    public override string Clause => ClauseText;
}
