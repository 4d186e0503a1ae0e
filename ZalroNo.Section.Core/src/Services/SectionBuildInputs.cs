using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Immutable snapshot of everything a section is built from, taken from ApplicationState in one go
/// by From.
/// </summary>
public sealed record SectionBuildInputs
{
    public required MemberType MemberType { get; init; }
    public bool IsSlab => MemberType == MemberType.Slab;
    public required GeometryState Geometry { get; init; }
    public required ConcreteBody Body { get; init; }
    public required ConcreteGrade ConcreteGrade { get; init; }
    public required ReinforcementGrade ReinforcementGrade { get; init; }
    public required bool IncludeSteelHardening { get; init; }
    public required ColdWorkedCompressionSource ColdWorkedCompressionSource { get; init; }
    public required bool UseParabolicRectangular { get; init; }
    public required ReinforcementState Reinforcement { get; init; }
    public required SlabReinforcementState SlabReinforcement { get; init; }
    public required ExposureClassParametersState ExposureClassParameters { get; init; }
    public required DesignCodeState DesignCode { get; init; }

    /// <summary>
    /// Kept even when not prestressed, since From reads IsPrestressed from it to decide the three
    /// fields below.
    /// </summary>
    public required PrestressingState Prestressing { get; init; }
    public required CreepShrinkageState CreepShrinkage { get; init; }

    // The user's combination list and mode. Their ids key each result below, so they must be the same snapshot those results were built from.
    public required LoadCombinationsState LoadCombinations { get; init; }
    /// <summary>
    /// Built from the same state as LoadCombinations. When not prestressed it is empty, but still
    /// tied to the current design code.
    /// </summary>
    public required CombinationProjectionInputs Generated { get; init; }

    /// <summary>
    /// Empty whenever the section is not prestressed, because it comes from Generated.
    /// </summary>
    public BasicLoadsState BasicLoads => Generated.BasicLoads;

    public static SectionBuildInputs From(ApplicationState s)
    {
        // When the section is not prestressed, its loss of prestress is zero by definition, so build
        // from empty curves and combinations rather than carrying the user's entered shrinkage,
        // creep or combination loads, which would turn every loss value into noise.
        var prestressed = s.Prestressing.IsPrestressed;

        return new SectionBuildInputs
        {
            MemberType = s.MemberType,
            Geometry = s.Geometry,
            Body = null!,
            ConcreteGrade = s.Concrete.Grade,
            ReinforcementGrade = s.Steel.Grade,
            IncludeSteelHardening = s.Steel.IncludeHardening,
            ColdWorkedCompressionSource = s.DesignCheckSettings.ColdWorkedCompressionSource,
            UseParabolicRectangular = s.Concrete.UseParabolicRectangular,
            Reinforcement = s.Reinforcement,
            SlabReinforcement = s.SlabReinforcement,
            ExposureClassParameters = s.ExposureClassParameters,
            DesignCode = s.DesignCode,
            Prestressing = s.Prestressing,
            CreepShrinkage = prestressed ? s.CreepShrinkage : CreepShrinkageState.Empty,
            LoadCombinations = prestressed ? s.LoadCombinations : LoadCombinationsState.Empty,
            Generated = prestressed ? CombinationProjectionInputs.From(s) : CombinationProjectionInputs.EmptyUnder(s.DesignCode),
        };
    }

    /// <summary>
    /// Pairs LoadCombinations with Generated. From chooses both by the same prestressed check, so
    /// their ids match.
    /// </summary>
    public ImmutableList<LoadCombinationState> GetAllLoadCombinationsWithResults()
    {
        return LoadCombinations.GetAllLoadCombinationsWithResults(Generated);
    }
}
