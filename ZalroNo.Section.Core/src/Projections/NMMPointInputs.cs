using System.Collections.Immutable;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Loads;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The input cluster used to build the load combinations with results, grouped into one record.
/// <see cref="From"/> assembles it from an <see cref="ApplicationState"/>; a host holding its own generated list
/// can build the record inline and call <see cref="GetAllLoadCombinationsWithResults(ImmutableList{LoadCombinationState})"/>.
/// </summary>
public sealed record NMMPointInputs {
    /// <summary>
    /// The combinations and the generated inputs are both read from the same state s, so they
    /// describe one snapshot. The section and the per-floor senses come from the caller, not from
    /// s.
    /// </summary>
    public static NMMPointInputs From(ApplicationState s, ConcreteSection section, ImmutableDictionary<Guid, MinimumMomentSense> bendingFloorSenses)
        => new() {
            MemberType = s.MemberType,
            MinimumEccentricityMode = s.DesignCheckSettings.MinimumEccentricityMode,
            LoadCombinations = s.LoadCombinations,
            Generated = CombinationProjectionInputs.From(s),
            Section = section,
            BendingFloorSenses = bendingFloorSenses,
        };

    /// <summary>The member type the combinations apply to.</summary>
    public required MemberType MemberType { get; init; }

    /// <summary>How the minimum eccentricity is applied.</summary>
    public required MinimumEccentricityMode MinimumEccentricityMode { get; init; }

    /// <summary>The user-defined load combinations.</summary>
    public required LoadCombinationsState LoadCombinations { get; init; }

    /// <summary>The generated load inputs, including the basic loads.</summary>
    public required CombinationProjectionInputs Generated { get; init; }

    /// <summary>The concrete section.</summary>
    public required ConcreteSection Section { get; init; }

    /// <summary>Per-floor bending senses.</summary>
    public required ImmutableDictionary<Guid, MinimumMomentSense> BendingFloorSenses { get; init; }

    /// <summary>
    /// This passes the whole of Generated to the load combinations. The overload below passes only
    /// Generated.BasicLoads and takes the generated cases from the caller, so nothing else in
    /// Generated is used there.
    /// </summary>
    public ImmutableList<LoadCombinationState> GetAllLoadCombinationsWithResults()
        => LoadCombinations.GetAllLoadCombinationsWithResults(Generated);

    /// <summary>Builds the combinations with results from the generated basic loads and the caller's list of generated cases.</summary>
    public ImmutableList<LoadCombinationState> GetAllLoadCombinationsWithResults(ImmutableList<LoadCombinationState> generatedCases)
        => LoadCombinations.GetAllLoadCombinationsWithResults(Generated.BasicLoads, generatedCases);
}
