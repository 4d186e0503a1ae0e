using System.Collections.Immutable;

using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The part of the application state that the combination tables read: the load combinations
/// state and the inputs of the generated cases that live alongside it.
/// </summary>
public sealed record CombinationSetInputs
{
    public required LoadCombinationsState LoadCombinations { get; init; }

    /// <summary>
    /// Supplies the basic loads that GetAllLoadCombinationsWithResults passes on when filling in
    /// results.
    /// </summary>
    public required CombinationProjectionInputs Generated { get; init; }

    /// <summary>
    /// Both parts are read from the same state, so the tables never pair load combinations with
    /// generated-case inputs from a different state.
    /// </summary>
    public static CombinationSetInputs From(ApplicationState s) => new()
    {
        LoadCombinations = s.LoadCombinations,
        Generated = CombinationProjectionInputs.From(s),
    };

    /// <summary>
    /// A set's cases, with the results the tables read filled in.
    /// </summary>
    public ImmutableList<LoadCombinationState> GetAllLoadCombinationsWithResults(ImmutableList<LoadCombinationState> generatedCases)
        => LoadCombinations.GetAllLoadCombinationsWithResults(Generated.BasicLoads, generatedCases);
}
