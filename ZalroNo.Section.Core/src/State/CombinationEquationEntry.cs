using System.Collections.Immutable;

using ZalroNo.Section.DesignCodes.Combinations;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The per-document override for one combination equation: the <see cref="EquationInSet"/> each published
/// set offers for it.
/// </summary>
public sealed record CombinationEquationEntry
{
    /// <summary>Gets the <see cref="EquationInSet"/> the <c>EN 1990</c> set offers.</summary>
    public required EquationInSet En1990 { get; init; }

    /// <summary>Gets the <see cref="EquationInSet"/> the <c>BFS 2024:6</c> set offers.</summary>
    public required EquationInSet Bfs2024_6 { get; init; }

    /// <summary>
    /// Gets the <see cref="EquationInSet"/> the <c>EKS, Avdelning B</c> set offers, shared by the
    /// <see cref="CombinationEquationSet.Eks11"/> and <see cref="CombinationEquationSet.Eks12"/> sets.
    /// </summary>
    public required EquationInSet EksAvdelningB { get; init; }

    /// <summary>Gets the <see cref="EquationInSet"/> this entry publishes for <paramref name="set"/>.</summary>
    /// <param name="set">The <see cref="CombinationEquationSet"/> queried.</param>
    /// <returns>The equation the set is offered; never throws on a defined set.</returns>
    public EquationInSet In(CombinationEquationSet set)
        => set switch
        {
            CombinationEquationSet.En1990    => En1990,
            CombinationEquationSet.Bfs2024_6 => Bfs2024_6,

            CombinationEquationSet.Eks11
          or CombinationEquationSet.Eks12   => EksAvdelningB
        };
}
