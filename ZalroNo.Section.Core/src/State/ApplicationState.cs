using System.Text.Json.Serialization;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Core.State;

public sealed record ApplicationState
{
    /// <summary>
    /// JSON can set these three properties through their private init accessors. Code can change
    /// them only through the With methods, which keep the links consistent with the member type and
    /// shape. A deserialized state is not checked, so call Normalised() on it.
    /// </summary>
    [JsonInclude]
    public MemberType MemberType { get; private init; }

    /// <summary>True for <see cref="MemberType.Slab"/>.</summary>
    public bool IsSlab => MemberType == MemberType.Slab;

    [JsonInclude]
    public GeometryState Geometry { get; private init; } = RectangularGeometryState.Create(300d, 500d);

    /// <summary>
    /// Has no default, so every object initializer must set it.
    /// </summary>
    public required ConcreteState Concrete { get; init; }

    public SteelState Steel { get; init; } = SteelState.Empty;

    public ReinforcementState Reinforcement { get; init; } = ReinforcementState.Empty;

    public SlabReinforcementState SlabReinforcement { get; init; } = SlabReinforcementState.Empty;

    [JsonInclude]
    public StirrupState Stirrups { get; private init; } = StirrupState.ClosedLink.Empty;

    /// <summary>
    /// Whether this section may host a stirrup cage: both the member type and the member type
    /// derived from the geometry's <see cref="GeometryState.Shape"/> must host one.
    /// </summary>
    public bool CanHoldAStirrupCage =>
        MemberTypeCapabilities.HostsStirrupCage(MemberType) && MemberTypeCapabilities.HostsStirrupCage(MemberTypeForShape.Of(Geometry.Shape));

    public BasicLoadsState BasicLoads { get; init; } = BasicLoadsState.Empty;

    public LoadCombinationsState LoadCombinations { get; init; } = LoadCombinationsState.Empty;

    /// <summary>Per-entry combination under/over intent. Travels with
    /// <see cref="LoadCombinations"/>. See <see cref="CombinationIntentState"/>.</summary>
    public CombinationIntentState CombinationIntent { get; init; } = CombinationIntentState.Empty;

    public CreepShrinkageState CreepShrinkage { get; init; } = CreepShrinkageState.Empty;

    public PrestressingState Prestressing { get; init; } = PrestressingState.Empty;

    public DesignCheckSettingsState DesignCheckSettings { get; init; } = DesignCheckSettingsState.Empty;

    public CapacityReadoutState CapacityReadout { get; init; } = CapacityReadoutState.Empty;

    public ExposureClassParametersState ExposureClassParameters { get; init; } = ExposureClassParametersState.Empty;

    public FireState Fire { get; init; } = FireState.Empty;

    public MemberState Member { get; init; } = MemberState.Empty;

    /// <summary>Where each design-code YAML currently comes from. Travels in the state so a
    /// switched/opened section can restore it, and is part of the check-inputs hash.</summary>
    public DesignCodeState DesignCode { get; init; } = DesignCodeState.Empty;

    private readonly ConcreteRateTable _concreteRates = ConcreteRateTable.PublishedSeed;

    /// <summary>Creep/shrinkage rates in effect for this section, validated on assignment.
    /// Part of the state hash but not of the design hash.</summary>
    public ConcreteRateTable ConcreteRates
    {
        get => _concreteRates;
        // Every assigned table goes through Validated(). The PublishedSeed field default is never
        // passed through it.
        init => _concreteRates = value.Validated();
    }

    [JsonConverter(typeof(ToleratedResultsReadSet))]
    public ResultsReadSet? LastReadResults { get; init; }

    /// <summary>Sets the member type, re-enters the links for the new type and clears a
    /// stirrup cage the section can no longer hold.</summary>
    public ApplicationState WithMemberType(MemberType memberType) =>
        Normalised(this with { MemberType = memberType, Stirrups = StirrupState.EnteredAsFor(memberType, Stirrups) });

    /// <summary>Sets the section geometry and clears the stirrup cage when the new shape may not
    /// carry one.</summary>
    public ApplicationState WithGeometry(GeometryState geometry) => Normalised(this with { Geometry = geometry });

    /// <summary>Copies the state with its configured links replaced, then clears the stirrup
    /// cage when the section may not carry one.</summary>
    /// <remarks>Throws <see cref="ArgumentException"/> on links the member type forbids.</remarks>
    public ApplicationState WithStirrups(StirrupState stirrups) => Normalised(this with { Stirrups = LinksFor(MemberType, stirrups) });

    /// <summary>The state with its links checked against the member type and the stirrup cage
    /// cleared when the section may not carry one.</summary>
    public ApplicationState Normalised() => Normalised(this with { Stirrups = LinksFor(MemberType, Stirrups) });

    /// <summary>Throws <see cref="ArgumentException"/> on links the member type forbids.</summary>
    private static StirrupState LinksFor(MemberType memberType, StirrupState stirrups) =>
        StirrupState.AreEnteredAsFor(memberType, stirrups)
            ? stirrups
            : throw new ArgumentException(
                $"A {memberType} section's links are a {StirrupState.EmptyFor(memberType).GetType().Name}, never a {stirrups.GetType().Name}.",
                nameof(stirrups));

    /// <summary>A state that cannot hold a cage but has enabled stirrups gets its cage cleared;
    /// anything else is returned unchanged.</summary>
    private static ApplicationState Normalised(ApplicationState state) =>
        state.CanHoldAStirrupCage || !state.Stirrups.IsEnabled ? state : state with { Stirrups = state.Stirrups.ClearCage() };

    /// <summary>
    /// Same as the overload below, using the empty design-code state.
    /// </summary>
    public static ApplicationState CreateDefault() => CreateDefault(DesignCodeState.Empty);

    /// <summary>A fresh section's initial state for the given design-code state.</summary>
    public static ApplicationState CreateDefault(DesignCodeState designCode) => new()
    {
        Geometry = RectangularGeometryState.Create(300d, 500d),
        Concrete = new() { Grade = ConcreteState.SeedGrade },
        DesignCode = designCode,
        CombinationIntent = CombinationIntentState.SeededFor(designCode),
        ConcreteRates = ConcreteRateTable.SeededFor(ConcreteState.SeedGrade.Name),
    };

    /// <summary>
    /// Adds the concrete rates to the design hash. Changing only the rates therefore changes this
    /// hash but leaves the design hash the same.
    /// </summary>
    public int ComputeStateHash()
    {
        var hash = new HashCode();
        hash.Add(ComputeDesignHash());
        hash.Add(ConcreteRates.ComputeHash());
        return hash.ToHashCode();
    }

    /// <summary>
    /// This includes the check-inputs hash, so any check-input change also changes the design hash.
    /// Geometry is added through its own equality, not a ComputeHash call.
    /// </summary>
    public int ComputeDesignHash()
    {
        var hash = new HashCode();
        hash.Add(ComputeCheckInputsHash());
        hash.Add(Geometry);
        hash.Add(Reinforcement.ComputeHash());
        hash.Add(Stirrups.ComputeHash());
        return hash.ToHashCode();
    }

    /// <summary>
    /// Only settings feed this hash: the default steel grade and the stirrup grade, not the bar or
    /// link layout. LastReadResults feeds no hash. HashCode is seeded per process, so compare these
    /// values only within one run, never across runs.
    /// </summary>
    public int ComputeCheckInputsHash()
    {
        var hash = new HashCode();
        hash.Add(MemberType);
        hash.Add(Concrete.ComputeHash());
        hash.Add(Steel.ComputeHash());
        hash.Add(Reinforcement.DefaultSteelGrade);
        hash.Add(SlabReinforcement.ComputeHash());
        hash.Add(Stirrups.Grade);
        hash.Add(BasicLoads.ComputeHash());
        hash.Add(LoadCombinations.ComputeHash());
        hash.Add(CombinationIntent.ComputeHash());
        hash.Add(CreepShrinkage.ComputeHash());
        hash.Add(Prestressing.ComputeHash());
        hash.Add(DesignCheckSettings.ComputeHash());
        hash.Add(CapacityReadout.ComputeHash());
        hash.Add(ExposureClassParameters.ComputeHash());
        hash.Add(Fire.ComputeHash());
        hash.Add(Member.ComputeHash());
        hash.Add(DesignCode.ComputeHash());
        return hash.ToHashCode();
    }
}
