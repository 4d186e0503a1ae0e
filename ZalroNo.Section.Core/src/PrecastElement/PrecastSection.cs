using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.Member;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// A precast unit -- a pretensioned beam or a hollow-core slab strip -- with its
/// reinforcement: the bars held in the section, and the bars set into each end.
/// </summary>
public sealed record PrecastSection
{
    private readonly OwnStrandLayout? _ownStrands;

    private readonly ZalroNo.Section.Core.State.SlabReinforcementState? _barLayers;

    public required GeometryState Geometry { get; init; }

    public required ConcreteState Concrete { get; init; }

    public required PrestressingState Prestressing { get; init; }

    public ReinforcementState Reinforcement { get; init; } = ReinforcementState.Empty;

    public StirrupState Stirrups { get; init; } = StirrupState.ClosedLink.Empty;

    public UnstatedConcreteGrade? UnstatedGrade { get; init; }

    /// <summary>
    /// The setbacks of the ledge bearings from the unit's ends.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public LedgeBearingSetbacks? LedgeBearingSetbacks { get; init; }

    /// <summary>
    /// One shared instance with both automatic calculations off, so every profile takes these
    /// manual values.
    /// </summary>
    public static CreepShrinkageState ProfileCreepShrinkage { get; } = new()
    {
        IsCreepAutoCalculation = false,
        IsShrinkageAutoCalculation = false,
        ManualCreepCoefficient = 0.0,
        ManualShrinkageStrain = 0.0003
    };

    /// <summary>
    /// The bars at the left end of the unit.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public PrecastEndBars? LeftEndBars { get; init; }

    /// <summary>
    /// The bars at the right end of the unit, detailed as those at the left.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public PrecastEndBars? RightEndBars { get; init; }

    /// <summary>
    /// The straight bar layers of the unit. Absent where the unit's kind takes no bar layers;
    /// bars that sit in the section itself are carried in <see cref="Reinforcement"/>.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ZalroNo.Section.Core.State.SlabReinforcementState? BarLayers
    {
        // The stored layers are kept but hidden while the kind takes no bar layers; a geometry
        // that restores such a kind brings them back.
        get => Kind.TakesBarLayers ? _barLayers : null;
        init => _barLayers = value;
    }

    public OwnStrandLayout? OwnStrands
    {
        // The stored layout is returned only while it still fits the current strand layout and
        // geometry, so a copy made with other prestressing or geometry reads null here without
        // clearing the field.
        get => _ownStrands is { } layout && layout.IsTheLayoutOf(Prestressing.Layout, Geometry) ? layout : null;
        init => _ownStrands = value;
    }

    [JsonIgnore]
    public int PlacedSteel => PlacedStrands + PlacedBars;

    /// <summary>
    /// Smeared slab strands count one per layer; any other layout counts one for an own layout that
    /// still fits, else zero.
    /// </summary>
    [JsonIgnore]
    public int PlacedStrands => Prestressing.Layout is SmearedSlabStrands smeared
        ? smeared.Layers.Count
        : (OwnStrands is null ? 0 : 1);

    /// <summary>
    /// Absent bar layers or end bars add zero.
    /// </summary>
    [JsonIgnore]
    public int PlacedBars =>
        Reinforcement.Bars.Count + (BarLayers?.Layers.Count ?? 0)
        + (LeftEndBars?.Reinforcement.Bars.Count ?? 0) + (RightEndBars?.Reinforcement.Bars.Count ?? 0);

    /// <summary>
    /// True only while the concrete still carries the placeholder name; choosing a named grade
    /// makes this false.
    /// </summary>
    public bool ConcreteGradeIsNotStated() =>
        UnstatedGrade is { } unstatedGrade && unstatedGrade.Placeholder == Concrete.Grade.Name;

    /// <summary>
    /// The kind of unit, as its geometry makes it.
    /// </summary>
    [JsonIgnore]
    public PrecastKind Kind => PrecastKind.Of(Geometry);

    internal bool IsParametricBeam => Kind is PrecastKind.Beam;

    internal bool IsSlabStrip => Kind is PrecastKind.SlabStrip;

    /// <summary>
    /// Whether this unit takes bars at all: a parametric beam, or a hollow-core slab.
    /// </summary>
    internal bool TakesBars => IsParametricBeam || MemberType is MemberType.HollowCoreSlab;

    /// <summary>
    /// The member type that the unit's shape maps to.
    /// </summary>
    public MemberType MemberType => MemberTypeForShape.Of(Geometry.Shape);

    public ApplicationState Profile(DesignCodeState designCode)
    {
        var defaults = ApplicationState.CreateDefault(designCode);
        // Starts from the code's defaults and overrides only the unit's own states; absent bar
        // layers become the empty state.
        return (defaults with
        {
            Concrete = Concrete,
            Reinforcement = Reinforcement,
            SlabReinforcement = BarLayers ?? ZalroNo.Section.Core.State.SlabReinforcementState.Empty,
            Prestressing = Prestressing,
            CreepShrinkage = ProfileCreepShrinkage,
            ExposureClassParameters = defaults.ExposureClassParameters with
            {
                CorrosionSensitivity = Prestressing.IsPrestressed
                    ? CorrosionSensitivity.Sensitive
                    : CorrosionSensitivity.NonSensitive
            },
        }).WithMemberType(MemberType).WithGeometry(Geometry).WithStirrups(Stirrups);
    }
}
