using BeamEC2.Core.Domain.Geometry.Reinforcement;

namespace BeamEC2.Model.Design;

/// <summary>
/// Describes moved reinforcement groups at the upper and lower edge.
/// </summary>
public sealed record CoverMove(
    IReadOnlyList<LongitudinalReinforcementGroup> UpperEdge,
    IReadOnlyList<LongitudinalReinforcementGroup> LowerEdge) {

    /// <summary>
    /// Gets whether the upper and lower edge contain no groups.
    /// </summary>
    public bool IsEmpty => UpperEdge.Count == 0 && LowerEdge.Count == 0;

    /// <summary>
    /// Applies this move to an option.
    /// </summary>
    public LongitudinalReinforcementOption ApplyTo(LongitudinalReinforcementOption option) =>
        UpperEdge.Concat(LowerEdge).Aggregate(option, (current, moved) => current.ReplaceReinforcementGroup(moved));
}
