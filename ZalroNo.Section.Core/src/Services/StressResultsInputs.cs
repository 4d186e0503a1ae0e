using System.Collections.Immutable;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Loads;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Everything <see cref="SlsStressCase"/> reads off <see cref="ApplicationState"/>,
/// captured once so a same-valued write can't redo the stress calculation.
/// </summary>
public sealed record StressResultsInputs
{
    public required MemberType MemberType { get; init; }
    public required LoadCombinationsState LoadCombinations { get; init; }
    public required CombinationProjectionInputs Generated { get; init; }

    /// <summary>
    /// Takes all three values from the one snapshot s, so the member type, combinations and
    /// generated inputs always describe the same state.
    /// </summary>
    public static StressResultsInputs From(ApplicationState s)
        => new()
        {
            MemberType = s.MemberType,
            LoadCombinations = s.LoadCombinations,
            Generated = CombinationProjectionInputs.From(s),
        };

    /// <summary>
    /// Basic loads plus generated combinations, each with a Calcpad program
    /// that exists. This is the stress calculation's iteration order.
    /// </summary>
    public ImmutableList<LoadCombinationState> GetAllLoadCombinationsWithResults()
        => LoadCombinations.GetAllLoadCombinationsWithResults(Generated);

    /// <summary>
    /// Regenerates the combinations from Generated on each call. Use the overload below when the
    /// caller holds its own list and must check programs over those same cases.
    /// </summary>
    public ImmutableList<SlsStressCase> GetScopedLoadCases()
        => GetAllLoadCombinationsWithResults()
            .Select(lc => SlsStressCase.For(lc, MemberType))
            .ToImmutableList();

    /// <param name="generatedCases">
    /// Generated combinations already materialised, so the caller can run its
    /// own program existence checks over the very same list.
    /// </param>
    public ImmutableList<SlsStressCase> GetScopedLoadCases(ImmutableList<LoadCombinationState> generatedCases)
        => LoadCombinations
            .GetAllLoadCombinationsWithResults(Generated.BasicLoads, generatedCases)
            .Select(lc => SlsStressCase.For(lc, MemberType))
            .ToImmutableList();
}
