/*
 * Turns the combinations enumerated for one equation into envelope rows. Envelopes decides once,
 * across the whole list, whether leading and accidental loads need labels, then builds each row's
 * name from its 1-based position and the list count and hands it to BuildCombination, which builds
 * the identity, factor dictionary and formula. Every load id a header references must be in
 * basicLoads, since the dictionary indexer is used without a check.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Assembly of enumerated <see cref="CombinationOfActions"/> headers into
/// <see cref="EnvelopeCombination"/> rows: the name / formula / identity construction.
/// Pure — given the headers, the equation set, and the basic loads.
/// </summary>
internal static class EnvelopeCombinationAssembly
{
    /// <summary>
    /// Assembles the enumerated headers into envelope rows, one per header. Leading /
    /// accidental labels are added to the names only when they differ across the headers.
    /// </summary>
    internal static IEnumerable<EnvelopeCombination> Envelopes(
        ImmutableList<CombinationOfActions> enumeratedByOneEquation,
        IReadOnlyDictionary<Guid, BasicLoadState> basicLoads,
        CombinationEquationSet set)
    {
        // A null leading id counts as its own distinct value, so leading ids {A, A} give false
        // while {A, B} or {null, A} give true.
        bool labelMainAccompanying = enumeratedByOneEquation
            .Select(c => c.LeadingVariableLoadId).Distinct().Count() > 1;
        bool labelAccidental = enumeratedByOneEquation
            .Select(c => c.AccidentalLoadId).Distinct().Count() > 1;

        // The result is a lazy Select, so the names and rows are only built when the caller
        // enumerates it; i + 1 makes the numbering start at 1.
        return enumeratedByOneEquation.Select((combination, i) => BuildCombination(
            combination,
            Name(combination, set, enumeratedByOneEquation.Count, i + 1,
                labelMainAccompanying, labelAccidental, basicLoads),
            basicLoads));
    }

    private static string Name(
        CombinationOfActions combination,
        CombinationEquationSet set,
        int totalCombos,
        int comboIndex,
        bool labelMainAccompanying,
        bool labelAccidental,
        IReadOnlyDictionary<Guid, BasicLoadState> basicLoads)
    {
        string prefix = NamePrefix(combination.Equation, set);

        // Returns before numbering and labels are applied, so a permanent-only combination never
        // gets an "(n)" suffix.
        if (combination.Equation == CombinationEquationKey.UlsPermanentOnly)
            return $"{prefix} - Permanent only";

        var parts = new List<string>();
        // The accidental load's name comes before the leading load's type, giving a suffix such as
        // " - {accidental name}, {type} leading".
        if (combination.AccidentalLoadId is { } accId && labelAccidental)
            parts.Add(basicLoads[accId].Name);
        if (combination.LeadingVariableLoadId is { } leadId && labelMainAccompanying)
            parts.Add($"{basicLoads[leadId].Type} leading");

        var suffix = parts.Count > 0 ? " - " + string.Join(", ", parts) : "";
        return ComposedName(prefix, totalCombos, comboIndex, suffix);
    }

    /// <summary>
    /// The set-scoped spelling of a combination's kind
    /// (<see cref="CombinationEquations.CombinationNamePrefix"/>).
    /// </summary>
    private static string NamePrefix(
        CombinationEquationKey key, CombinationEquationSet set)
        => CombinationEquations.CombinationNamePrefix(key, set);

    /// <summary>
    /// A lone header gets just the prefix and its suffix is dropped. With 3 headers, index 2 and
    /// suffix " - X leading", the name is "prefix (2) - X leading".
    /// </summary>
    private static string ComposedName(string prefix, int totalCombos, int comboIndex, string suffix)
        => totalCombos <= 1
            ? prefix
            : $"{prefix} ({comboIndex}){suffix}";

    private static EnvelopeCombination BuildCombination(
        CombinationOfActions combination,
        string name,
        IReadOnlyDictionary<Guid, BasicLoadState> basicLoads)
    {
        var identity = new GeneratedCombinationIdentity
        {
            EquationKey = combination.Equation,
            LeadingVariableLoadId = combination.LeadingVariableLoadId,
            AccidentalLoadId = combination.AccidentalLoadId,
        };

        var loadFactors = combination.FactorsInTermOrder;
        // ToImmutableDictionary throws if the same load id appears twice in the terms.
        var factorPairs = loadFactors.ToImmutableDictionary(p => p.LoadId, p => p.Pair);

        var formulaTerms = loadFactors.Select(p =>
        {
            // "0.00##" shows two to four decimals: 1.5 gives "1.50" and 0.12345 gives "0.1235". A
            // paired factor is shown as "(1.35/1.00)".
            var pairStr = p.Pair.IsSingleFactor
                ? p.Pair.Superior.ToString("0.00##")
                : $"({p.Pair.Superior.ToString("0.00##")}/{p.Pair.Inferior.ToString("0.00##")})";

            var name = basicLoads[p.LoadId].Name;

            // A single factor within 0.001 of 1.0 drops the coefficient, so the term is just the
            // load name. A factor of 1.5 gives "1.50·name".
            var coeff = Math.Abs(p.Pair.Superior - 1.0) < 0.001 && p.Pair.IsSingleFactor
                ? ""
                : $"{pairStr}·";

            return $"{coeff}{name}";
        });

        // The limit state is derived from the equation key rather than taken from the header.
        return new EnvelopeCombination
        {
            Identity = identity,
            Name = name,
            LimitState = CombinationEquationKeyLimitStates.LimitState(identity.EquationKey),
            Formula = string.Join(" + ", formulaTerms),
            FactorPairs = factorPairs,
        };
    }
}
