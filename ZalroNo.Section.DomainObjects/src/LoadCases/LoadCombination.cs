namespace ZalroNo.Section.DomainObjects.LoadCases;

using System.Collections.Immutable;
using UnitsNet;

/// <summary>
/// A load combination consists of basic loads with load factors applied.
/// It references basic loads by their IDs (Guid).
/// </summary>
/// <param name="Name">The name of the load combination (user-defined, e.g., "1.2D + 1.6L").</param>
/// <param name="LimitState">ULS or SLS.</param>
/// <param name="Factors">The basic load factors. Maps the basic load ID (Guid) to the multiplication factor.</param>
public record LoadCombination(
    string Name,
    LimitState LimitState,
    ImmutableDictionary<Guid, double> Factors)
{
    /// <summary>
    /// Each component sums factor × basic load. For example, factors 1.35 and 1.5 on loads with N =
    /// 100 kN and 40 kN give N = 195 kN. Empty Factors gives all zeros.
    /// </summary>
    public (Force N, Torque Mx, Torque My, Force Vx, Force Vy, Torque T) CalculateResults(
        IReadOnlyDictionary<Guid, BasicLoad> basicLoads)
    {
        var totalN = Force.Zero;
        var totalMx = Torque.Zero;
        var totalMy = Torque.Zero;
        var totalVx = Force.Zero;
        var totalVy = Force.Zero;
        var totalT = Torque.Zero;

        foreach (var (loadId, factor) in Factors)
        {
            // IDs missing from basicLoads are skipped, so a removed basic load adds nothing
            // instead of failing.
            if (basicLoads.TryGetValue(loadId, out var basicLoad))
            {
                totalN += basicLoad.N * factor;
                totalMx += basicLoad.Mx * factor;
                totalMy += basicLoad.My * factor;
                totalVx += basicLoad.Vx * factor;
                totalVy += basicLoad.Vy * factor;
                totalT += basicLoad.T * factor;
            }
        }

        return (totalN, totalMx, totalMy, totalVx, totalVy, totalT);
    }

    public static LoadCombination Empty => new(
        Name: "New Combination",
        LimitState: LimitState.ULS,
        Factors: ImmutableDictionary<Guid, double>.Empty);

    /// <summary>
    /// Repeated load IDs are not summed. A repeat with a different factor makes
    /// ToImmutableDictionary throw ArgumentException.
    /// </summary>
    public static LoadCombination Create(
        string name,
        LimitState limitState,
        IEnumerable<(Guid loadId, double factor)> factors) =>
        new(name, limitState, factors.ToImmutableDictionary(f => f.loadId, f => f.factor));
}
