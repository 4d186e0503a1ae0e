using ZalroNo.Section.DomainObjects.Expressions;
using Expr = ZalroNo.Section.DomainObjects.Expressions.Expr;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>
/// Outcome of the EC2 §9.2.2(5) minimum-shear-reinforcement check when no
/// stirrups are provided: reported as failing with an unbounded utilization,
/// with <see cref="Shortfall"/> describing what is missing.
/// </summary>
public sealed record NoStirrupsResult(Expr UtilizationExpr, string Notes, string Shortfall)
    : MinimumShearReinforcementResult(UtilizationExpr,
           double.PositiveInfinity,
           false,
           Notes,
           StirrupDetailingLimit.MinimumRatio)
{
    /// <summary>
    /// Redeclared here; the base always gets an infinite ratio and a false pass flag, so this
    /// result fails whatever the notes say.
    /// </summary>
    public string Shortfall { get; init; } = Shortfall;
}
