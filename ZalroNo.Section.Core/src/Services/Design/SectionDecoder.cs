/*
 * Collects the inputs for decoding a section and defines a record that holds the decoded result.
 * SectionDecodeContext.For reads an ApplicationState once and copies its stirrup, reinforcement,
 * member-type, design-code and check settings into one immutable context. DecodedSection pairs a
 * SectionGenome with the geometry, reinforcement, stirrup and edge-steel objects.
 */
namespace ZalroNo.Section.Core.Services.Design;

using System.Collections.Immutable;

using ZalroNo.Section.DesignCodes;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Materials;

public sealed record SectionDecodeContext
{
    /// <summary>
    /// Cover comes from the caller's argument, not from the state, so one state can be paired with
    /// different cover rules.
    /// </summary>
    public required BarCoverRule Cover { get; init; }

    public required LinkCoverSetting LinkCover { get; init; }

    public required string SteelGrade { get; init; }

    public required ReinforcementGrade LinkGrade { get; init; }

    /// <summary>
    /// Nullable but required: an initializer must still assign it, even when ColumnZoneOf returns
    /// null.
    /// </summary>
    public required ColumnLinkZone? ColumnZone { get; init; }

    public required MemberType MemberType { get; init; }

    public required IReadOnlyList<ShearAxis> LinkDetailingDirections { get; init; }

    public required IReadOnlyList<LoadCombinationState> UlsCases { get; init; }

    public required ZalroNo.Section.DesignCodes.Eurocode2.Eurocode2DesignCode DesignCode { get; init; }

    public required MinimumEccentricityMode MinimumEccentricity { get; init; }

    public required SectionBuildInputs SectionBuild { get; init; }

    public static SectionDecodeContext For(ApplicationState state, BarCoverRule cover)
    {
        SectionDecodeContext context;
        // The combination list is built once and shared by LinkDetailingDirections and UlsCases.
        // Both therefore see the same set, including generated envelopes.
        var combinations = ApplicationStateExtensions.GetAllLoadCombinationsWithResults(state.LoadCombinations, state.BasicLoads, state.GetGeneratedEnvelopes());
        context = new()
        {
            Cover = cover,
            LinkCover = state.Stirrups.Cover,
            SteelGrade = state.Reinforcement.DefaultSteelGrade,
            LinkGrade = state.Stirrups.Grade,
            ColumnZone = StirrupState.ColumnZoneOf(state.Stirrups),
            MemberType = state.MemberType,
            LinkDetailingDirections = ZalroNo.Section.DesignCodes.Eurocode2.Detailing.LinkDetailingDirections.Of(combinations, state.MemberType),
            UlsCases = SectionResistanceCases.Of(combinations),
            DesignCode = state.DesignCode.CreateDesignCode(),
            MinimumEccentricity = state.DesignCheckSettings.MinimumEccentricityMode,
            SectionBuild = SectionBuildInputs.From(state)
        };
        return context;
    }
}

public sealed record DecodedSection
{
    public required SectionGenome Genome { get; init; }

    public required GeometryState Geometry { get; init; }

    public required ReinforcementState Reinforcement { get; init; }

    public required StirrupState Stirrups { get; init; }

    /// <summary>
    /// Bottom, Top and Side are set independently, and this record does not check them against
    /// Reinforcement.
    /// </summary>
    public required EdgeSteel Bottom { get; init; }

    public required EdgeSteel Top { get; init; }

    public required EdgeSteel Side { get; init; }
}
