using System.Linq;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.State;

/// <summary>Expands an ultimate-limit-state combination into every superior/inferior factor permutation of its
/// variable-factor loads.</summary>
public static class SubCombinationExpander
{
    /// <summary>The smallest factor magnitude that counts as contributing; a permutation with no contributing factor
    /// on any known load is skipped.</summary>
    public const double ContributingFactor = 0.00005;

    /// <summary>The most variable-factor loads that are expanded, capping the 2^n permutations.</summary>
    public const int MaxVariableFactorLoads = 12;

    /// <summary>The label for a permutation index, in A-to-Z order in lower case, wrapping past 26 onto two-letter
    /// labels.</summary>
    public static string LabelFor(int index)
    {
        var label = string.Empty;
        var value = index;
        while (true)
        {
            label = (char)('a' + (value % 26)) + label;
            if (value < 26) return label;
            // Subtracting one makes the labels bijective base 26: 25 gives "z", 26 "aa", 27 "ab",
            // 701 "zz", 702 "aaa".
            value = (value / 26) - 1;
        }
    }

    /// <summary>Expands the combination, or reports it as not expanded when it has more than
    /// <see cref="MaxVariableFactorLoads"/> variable-factor loads.</summary>
    /// <param name="factorPairs">The combination's factor pair per load id.</param>
    /// <param name="basicLoads">The basic loads, by id, whose actions are summed.</param>
    public static SubCombinationExpansion Expand(
        global::System.Collections.Immutable.ImmutableDictionary<global::System.Guid, LoadFactorPair> factorPairs,
        global::System.Collections.Generic.IReadOnlyDictionary<global::System.Guid, BasicLoadState> basicLoads)
    {
        // The canonical order fixes which variable load owns which bit of the permutation index,
        // and so which label each permutation gets.
        var allLoadIds = CanonicalLoadOrder.Sort(factorPairs.Keys, basicLoads).ToList();
        var uncontributing = new List<(global::System.Guid id, double value)>();                // Single-factor loads, always at their superior factor
        var variable = new List<(global::System.Guid id, double superior, double inferior)>();  // Loads with distinct superior and inferior factors
        foreach (var id in allLoadIds)
        {
            var pair = factorPairs[id];
            if (pair.IsSingleFactor)
                uncontributing.Add((id, pair.Superior));
            else
                variable.Add((id, pair.Superior, pair.Inferior));
        }

        // Checked before the shift, keeping 1 << n within range and the output at most 4,096
        // permutations; with no variable loads there is one permutation.
        if (variable.Count > MaxVariableFactorLoads)
            return new SubCombinationExpansion.NotExpanded(variable.Count, MaxVariableFactorLoads);

        // Loads without a basic entry still get a resolved factor but add no action and no factor
        // row.
        var knownLoadIds = allLoadIds.Where(basicLoads.ContainsKey).ToList();

        var permutationCount = 1 << variable.Count;  // 2^n permutations, n at most 12 for up to 4,096 permutations.
        var builder = global::System.Collections.Immutable.ImmutableList.CreateBuilder<SubCombinationPermutation>();
        for (var i = 0; i < permutationCount; i++)
        {
            var factors = global::System.Collections.Immutable.ImmutableDictionary.CreateBuilder<global::System.Guid, double>();

            // Bit set -> inferior factor.
            var mask = global::System.Collections.Immutable.ImmutableSortedSet.CreateBuilder<global::System.Guid>();
            foreach (var entry in uncontributing)
                factors[entry.id] = entry.value;
            for (var index = 0; index < variable.Count; index++)
            {
                var (id, superior, inferior) = variable[index];
                // Bit k of i selects the inferior factor of the k-th variable load: i = 5 (binary
                // 101) puts loads 0 and 2 on inferior.
                var useInferior = (i & (1 << index)) != 0;
                factors[id] = useInferior ? inferior : superior;
                if (useInferior) mask.Add(id);
            }

            var n = 0.0;
            var mx = 0.0;
            var my = 0.0;
            var vx = 0.0;
            var vy = 0.0;
            var t = 0.0;
            var anyContributing = false;
            foreach (var id in allLoadIds)
            {
                if (!basicLoads.TryGetValue(id, out var basic)) continue;
                var factor = factors[id];
                // A permutation is kept only if some known load's factor magnitude reaches
                // 0.00005; factors on ids missing from the basic loads never count.
                if (global::System.Math.Abs(factor) >= ContributingFactor) anyContributing = true;
                n += basic.N_kN * factor;
                mx += basic.Mx_kNm * factor;
                my += basic.My_kNm * factor;
                vx += basic.Vx_kN * factor;
                vy += basic.Vy_kN * factor;
                t += basic.T_kNm * factor;
            }

            // Labels come from i, not the number kept, so a skipped permutation leaves a gap in
            // the letters.
            if (!anyContributing) continue;

            var permutationMask = mask.ToImmutable();
            var permutationEntries = global::System.Collections.Immutable.ImmutableList.ToImmutableList(
                knownLoadIds.Select(id =>
                {
                    var basic = basicLoads[id];
                    return new FactorEntry(id, basic.Name, basic.Action, factors[id], permutationMask.Contains(id));
                }));
            builder.Add(new SubCombinationPermutation
            {
                Label = LabelFor(i),
                InferiorLoadIds = permutationMask,
                ResolvedFactors = factors.ToImmutable(),
                N_kN = n,
                Mx_kNm = mx,
                My_kNm = my,
                Vx_kN = vx,
                Vy_kN = vy,
                T_kNm = t,
                FactorEntries = permutationEntries,
            });
        }

        return new SubCombinationExpansion.Expanded(builder.ToImmutable());
    }
}
