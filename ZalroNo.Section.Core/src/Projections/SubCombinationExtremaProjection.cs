using System.Collections.Immutable;

using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Works out which of a job's generated sub-combinations holds
/// the greatest and the least value of each reaction,
/// <see cref="GeneratedSubCombination.N_kN"/> on down to
/// <see cref="GeneratedSubCombination.T_kNm"/>.
/// </summary>
internal static class SubCombinationExtremaProjection
{
    /// <summary>
    /// The least spread between a component's greatest and least
    /// value for its ends to be marked at all.
    /// </summary>
    internal const double Tolerance = 0.05;

    internal const int MaxRangeSettingCount = 12;

    /// <summary>
    /// The components each sub-combination is marked in, under
    /// the names the marks carry.
    /// </summary>
    private static readonly (string Name, Func<GeneratedSubCombination, double> Read)[] Components =
    [
        ("N",  static s => s.N_kN),
        ("Mx", static s => s.Mx_kNm),
        ("My", static s => s.My_kNm),
        ("Vx", static s => s.Vx_kN),
        ("Vy", static s => s.Vy_kN),
        ("T",  static s => s.T_kNm),
    ];

    /// <summary>
    /// What each sub-combination is most extreme in, for the
    /// grid's rider to read out on its own line.
    ///
    /// <para>
    /// A component that holds the same everywhere marks no row,
    /// and a row that holds one component's greatest and another
    /// one's least carries both marks.
    /// </para>
    /// </summary>
    internal static ImmutableArray<ImmutableHashSet<string>> RangeSettingMarks(
        IReadOnlyList<GeneratedSubCombination> subs)
    {
        // One slot per sub-combination, left null until a mark lands, so rows that extreme nothing
        // never get a builder.
        var marks = new ImmutableHashSet<string>.Builder?[subs.Count];

        // A single row has no spread to mark. MarkEnds reads subs[0], so an empty list must not
        // reach it either.
        if (subs.Count > 1)
        {
            foreach (var (name, read) in Components)
                MarkEnds(marks, name, subs, read);
        }

        // Null slots become empty sets, so the result always has exactly one set per
        // sub-combination, in input order.
        return [.. marks.Select(b => b?.ToImmutable() ?? [])];
    }

    /// <summary>
    /// Marks the row that holds a component's greatest value
    /// and the row that holds its least, under the names the
    /// rider says them by. A component that holds one value
    /// has no end to mark.
    /// </summary>
    private static void MarkEnds(
        ImmutableHashSet<string>.Builder?[] marks,
        string component,
        IReadOnlyList<GeneratedSubCombination> subs,
        Func<GeneratedSubCombination, double> read)
    {
        int greatest = 0;
        int least = 0;

        // Both ends start from the first row. The strict comparisons below keep the earliest index
        // on a tie, so of equal extremes the first row is the one marked.
        double extreme = read(subs[0]);
        double floor = extreme;

        for (int i = 1; i < subs.Count; i++)
        {
            double value = read(subs[i]);

            if (value > extreme)
            {
                extreme = value;
                greatest = i;
            }

            if (value < floor)
            {
                floor = value;
                least = i;
            }
        }

        // A spread under Tolerance marks nothing. For example, 10.00 and 10.04 differ by 0.04 <
        // 0.05, so neither row gets this component's marks.
        if (extreme - floor < Tolerance)
            return;

        (marks[greatest] ??= ImmutableHashSet.CreateBuilder<string>()).Add($"{component}_max");
        (marks[least]    ??= ImmutableHashSet.CreateBuilder<string>()).Add($"{component}_min");
    }
}
