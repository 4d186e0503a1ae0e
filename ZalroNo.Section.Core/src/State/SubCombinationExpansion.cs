using System;
using System.Collections.Immutable;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The outcome of expanding a member's sub-combinations into concrete permutations:
/// <see cref="Expanded"/>, or <see cref="NotExpanded"/> when the factorial blows the
/// configured budget.
/// </summary>
public abstract record SubCombinationExpansion
{
    /// <summary>
    /// The private constructor closes the hierarchy to the two nested records, so the switch in
    /// Match covers every variant without a fallback arm.
    /// </summary>
    private SubCombinationExpansion()
    {
    }

    public sealed record Expanded(ImmutableList<SubCombinationPermutation> Permutations) : SubCombinationExpansion;

    public sealed record NotExpanded(int LoadCount, int Limit) : SubCombinationExpansion;

    /// <summary>
    /// Maps each variant, so every consumer handles both explicitly.
    /// </summary>
    public T Match<T>(Func<ImmutableList<SubCombinationPermutation>, T> expanded, Func<int, int, T> notExpanded) =>
        this switch
        {
            Expanded e => expanded(e.Permutations),
            NotExpanded n => notExpanded(n.LoadCount, n.Limit)
        };
}
