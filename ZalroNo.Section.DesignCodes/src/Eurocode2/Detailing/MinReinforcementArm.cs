namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

/// <summary>
/// The Eurocode 2 9.2.1.1 minimum-reinforcement arm. Its bound is the <see cref="MinimumArea"/>: a known
/// <c>A_s,min</c> or the cause that leaves it unknown.
/// </summary>
/// <param name="UtilizationExpr">The arm's ratio in symbolic form.</param>
/// <param name="UtilizationRatio">The arm's ratio as a number.</param>
/// <param name="As_provided">The provided longitudinal area the check reads.</param>
public abstract record MinReinforcementArm(
    Expr UtilizationExpr,
    double UtilizationRatio,
    CalcValue<Area> As_provided) : IDetailingArm
{
    public abstract MinimumArea Minimum { get; }

    public abstract bool ReadsTotal { get; }

    public abstract string Clause { get; }

    /// <summary>
    /// A ratio of exactly 1 passes; NaN compares false and so fails.
    /// </summary>
    public bool IsPassing => UtilizationRatio <= 1;

    Expr IDetailingArm.Ratio => UtilizationExpr;

    /// <summary>
    /// A known minimum becomes an area bound; an unknown one becomes ArmBound.Unknown with its
    /// cause, so the interface never sees a number for an unknown minimum.
    /// </summary>
    ArmBound IDetailingArm.Bound => Minimum.Match<ArmBound>(asMin => new ArmBound.OfArea(asMin),
        unknown => new ArmBound.Unknown(unknown.Reason));
}
