using ZalroNo.Section.DomainObjects.Expressions;
using Expr = ZalroNo.Section.DomainObjects.Expressions.Expr;

using System.Collections.Generic;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>
/// Governed derivations for the EC2 §9.3.1.1 detailing bounds on
/// longitudinal reinforcement: the minimum arm, the optional maximum
/// area and the governing limit with its clause.
/// </summary>
public sealed record ReinforcementLimitsResult(
    MinReinforcementArm MinArm,
    CalcValue<Area>? As_max,
    Expr UtilizationExpr,
    double UtilizationRatio,
    bool IsPassing,
    LongitudinalReinforcementLimit GoverningLimit,
    string GoverningClause,
    IReadOnlyList<LongitudinalBarRule> BarRules) : IPopupDesignResult
{
    public MinReinforcementArm MinArm { get; init; } = MinArm;

    /// <summary>
    /// Null when no maximum area is derived for this section.
    /// </summary>
    public CalcValue<Area>? As_max { get; init; } = As_max;

    /// <summary>
    /// Ratio, pass flag and expression are stored as given; nothing here derives one from another,
    /// so whoever builds the record keeps them in step.
    /// </summary>
    public Expr UtilizationExpr { get; init; } = UtilizationExpr;

    public double UtilizationRatio { get; init; } = UtilizationRatio;

    public bool IsPassing { get; init; } = IsPassing;

    public LongitudinalReinforcementLimit GoverningLimit { get; init; } = GoverningLimit;

    public string GoverningClause { get; init; } = GoverningClause;

    /// <summary>
    /// The layout rules for this limit's bar.
    /// </summary>
    public IReadOnlyList<LongitudinalBarRule> BarRules { get; init; } = BarRules;
}
