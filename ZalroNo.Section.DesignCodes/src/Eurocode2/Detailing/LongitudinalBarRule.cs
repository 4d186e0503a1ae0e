namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

using ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
/// Eurocode 2 clause 9.2.1 longitudinal-bar arm: the ratio of the longitudinal reinforcement area to its
/// ceiling, with the bound and the limit that set it. Immutable; carries the computed facts only.
/// </summary>
/// <param name="Ratio">The arm's ratio to its ceiling.</param>
/// <param name="Bound">How <see cref="Ratio"/> is bound.</param>
/// <param name="Limit">The longitudinal reinforcement limit binding the ratio.</param>
/// <param name="Clause">The code clause the arm cites.</param>
public sealed record LongitudinalBarRule(
    Expr Ratio,
    ArmBound.Known Bound,
    LongitudinalReinforcementLimit Limit,
    string Clause) : IDetailingArm
{
    /// <summary>
    /// The explicit implementation widens the bound to ArmBound for the interface, while the public
    /// Bound stays typed as ArmBound.Known.
    /// </summary>
    ArmBound IDetailingArm.Bound => Bound;
}
