using System.Collections.Immutable;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// LoadCount is 1 for a term shown under a load name, and the number of merged loads for a term
/// shown under a symbol.
/// </summary>
public sealed record ResolvedFactorTerm(string Text, double Factor, bool IsInferior, int LoadCount);

public sealed record ResolvedFactorExpression
{
    public required ImmutableList<ResolvedFactorTerm> Terms { get; init; }

    public int LoadCount => Terms.Sum(t => t.LoadCount);
}

public static class ResolvedFactorExpressionProjection
{
    public static ResolvedFactorExpression For(IEnumerable<FactorEntry> factorEntries)
    {
        // Drops factors below 5e-05 in magnitude, zero included. Negative factors at or above that
        // size stay.
        var contributing = factorEntries
            .Where(e => Math.Abs(e.Factor) >= 5e-05)
            .ToList();

        var grouped = Merge(contributing);

        // A symbol may head several groups when its loads differ in factor or inferiority.
        // Count the groups of each symbol so that only a symbol held by a single group
        // shows as one merged term; otherwise each load shows under its own name.
        var symbolCounts = grouped
            .Where(g => g.Symbol is not null)
            .GroupBy(g => g.Symbol!, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.Count(), StringComparer.Ordinal);

        // Each term keeps the position of its first contributing entry, so the output follows
        // input order. For example, G at 1.35, Q at 1.5, G at 1.35 gives "G" (2 loads), then "Q".
        var terms = new List<(int FirstContributor, ResolvedFactorTerm Term)>();

        foreach (var group in grouped)
        {
            if (group.Symbol is not null && symbolCounts[group.Symbol] == 1)
            {
                terms.Add((group.Entries[0].Index, new ResolvedFactorTerm(group.Symbol, group.Factor, group.IsInferior, group.Entries.Count)));
                continue;
            }

            foreach (var (index, entry) in group.Entries)
                terms.Add((index, new ResolvedFactorTerm(entry.LoadName, entry.Factor, entry.IsInferior, 1)));
        }

        return new ResolvedFactorExpression
        {
            Terms = [.. terms.OrderBy(p => p.FirstContributor).Select(p => p.Term)],
        };
    }

    private static List<TermGroup> Merge(List<FactorEntry> contributing)
    {
        var groups = new List<TermGroup>();
        // The key compares factors exactly, so factors that differ in any bit stay in separate
        // groups.
        var bySymbol = new Dictionary<(string Symbol, double Factor, bool IsInferior), int>();

        for (var index = 0; index < contributing.Count; index++)
        {
            var entry = contributing[index];
            var symbol = entry.Action.ActionSymbol();
            var contributor = (Index: index, Entry: entry);

            // Only actions with a symbol merge. An action without one keeps
            // its own term under its own name, so no value the caller holds is dropped.
            if (symbol is null)
            {
                groups.Add(new TermGroup(null, entry.Factor, entry.IsInferior, [contributor]));
                continue;
            }

            var key = (symbol, entry.Factor, entry.IsInferior);
            if (bySymbol.TryGetValue(key, out var existing))
                groups[existing].Entries.Add(contributor);
            else
            {
                // Records where the group sits so that later matching entries join it in place.
                bySymbol[key] = groups.Count;
                groups.Add(new TermGroup(symbol, entry.Factor, entry.IsInferior, [contributor]));
            }
        }

        return groups;
    }

    private sealed record TermGroup(string? Symbol, double Factor, bool IsInferior, List<(int Index, FactorEntry Entry)> Entries);
}
