using ZalroNo.UI.Models;
using System.Collections.Immutable;

namespace ZalroNo.Section.Core.Services.Popups;

/// <summary>
/// Works out which calculation steps are genuinely new, for the changed step indicator.
/// </summary>
/// <remarks>
/// A step is new when no step with the same description and rendering stood before it, counting
/// occurrences rather than steps, so several rows can share a description.
/// Removal alone adds nothing, because the indicator is recomputed against the new list rather than
/// carried across recalculations.
/// </remarks>
public static class ChangedStepDetector
{
    /// <summary>
    /// Gets the indices of the new steps, in the current list's order.
    /// </summary>
    /// <param name="previous">Steps from the last calculation, in order</param>
    /// <param name="current">Steps from this calculation, in order</param>
    /// <returns>Indices into <paramref name="current"/> of the steps absent from <paramref name="previous"/></returns>
    public static ImmutableHashSet<int> ChangedStepIndices(
        IReadOnlyList<CalculationStep> previous,
        IReadOnlyList<CalculationStep> current)
    {
        // Each previous step is keyed by its description and its occurrence of that description,
        // so a previous occurrence can match one current occurrence only.
        Dictionary<(string Description, int Occurrence), (string LaTeX, string? Annotation)> cache = new();
        // Counts how many times each description has appeared so far, to number its occurrences.
        Dictionary<string, int> seen = new();

        foreach (CalculationStep step in previous)
        {
            // The first occurrence of a description is 0, because a missing key yields the
            // default.
            int occurrence = seen.GetValueOrDefault(step.Description);
            seen[step.Description] = occurrence + 1;
            // Previous descriptions A, B, A give the keys (A,0), (B,0) and (A,1).
            cache[(step.Description, occurrence)] = (step.LaTeX, step.Annotation);
        }

        ImmutableHashSet<int>.Builder changed = ImmutableHashSet.CreateBuilder<int>();
        // This is kept apart from seen so that current occurrences are numbered from zero again.
        Dictionary<string, int> counted = new();

        for (int i = 0; i < current.Count; i++)
        {
            CalculationStep step = current[i];
            int occurrence = counted.GetValueOrDefault(step.Description);
            counted[step.Description] = occurrence + 1;

            // With two previous A rows and three current ones, the third current A (occurrence 2)
            // has no match and counts as new.
            if (!cache.TryGetValue((step.Description, occurrence), out var old))
            {
                changed.Add(i);
                continue;
            }

            // Same key but different rendering or annotation still counts as new. Two null
            // annotations compare equal.
            if (old.LaTeX != step.LaTeX || old.Annotation != step.Annotation)
                changed.Add(i);
        }

        // An empty current list gives an empty set. An empty previous list marks every index.
        return changed.ToImmutable();
    }
}
