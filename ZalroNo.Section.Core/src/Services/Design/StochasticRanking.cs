using System.Collections.Immutable;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>Stochastic ranking (Runarsson–Yao): bubble-sort passes over the population where an
/// adjacent pair is compared by objective when both members are feasible or, otherwise, when a
/// random draw falls below the objective-comparison probability, and by violation magnitude
/// otherwise; passes stop when none swaps or after as many passes as there are members.</summary>
/// <remarks>The result is an index permutation (<c>result[i]</c> is the population index ranked
/// i-th), so the caller's population is never reordered.</remarks>
public static class StochasticRanking
{
    /// <summary>The ranked population indices, best first.</summary>
    /// <param name="population">the scored members, any order; equal members keep their
    /// relative order.</param>
    /// <param name="objectiveComparisonProbability">the probability of comparing an adjacent
    /// pair by objective when not both members are feasible.</param>
    /// <param name="random">the draw stream; a draw is taken only for pairs that are not both
    /// feasible, so equal seeds reproduce equal rankings.</param>
    public static ImmutableArray<int> Order(
        IReadOnlyList<SingleObjectiveMember> population,
        double objectiveComparisonProbability,
        Random random)
    {
        // This is an identity permutation. An empty population returns an empty array, and a
        // single member is never compared.
        var order = Enumerable.Range(0, population.Count).ToArray();
        // At most as many passes as there are members.
        for (int pass = 0; pass < order.Length; pass++)
        {
            bool swapped = false;
            for (int k = 0; k < order.Length - 1; k++)
            {
                var a = population[order[k]];
                var b = population[order[k + 1]];
                // && binds tighter than ||, and ?: binds loosest. Short-circuiting means a draw is
                // taken only when the pair is not both feasible. The strict > never swaps ties.
                bool swap = a.IsFeasible && b.IsFeasible ||
                            random.NextDouble() < objectiveComparisonProbability
                    ? a.Objective > b.Objective
                    : a.Violation > b.Violation;
                if (swap)
                {
                    (order[k], order[k + 1]) = (order[k + 1], order[k]);
                    swapped = true;
                }
            }
            // A pass with no swap means the order is settled, so further passes would change
            // nothing.
            if (!swapped)
                break;
        }
        return [.. order];
    }
}
