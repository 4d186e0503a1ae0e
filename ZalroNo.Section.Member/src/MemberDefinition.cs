using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DomainObjects.LoadCases;
using SafetyClass = ZalroNo.Section.DesignCodes.Common.SafetyClass;

namespace ZalroNo.Section.Member;

/// <summary>A member under load, exposure and its strand pattern: the thing a check acts upon.</summary>
public sealed record MemberDefinition
{
    /// <summary>
    /// Twelve counts the self-weight, so both rules leave room for at most 11 entered loads per
    /// stage.
    /// </summary>
    public const int MostLoadsInOneStage = 12;

    /// <summary>
    /// A reserved id for the self-weight that the member adds itself; an entered load may not use
    /// it.
    /// </summary>
    public static Guid SelfWeightId { get; } = new("5e1f0000-0000-4000-8000-000000000025");

    /// <summary>The id of the member's joint grout, an ordinary permanent load the member owns.</summary>
    public static Guid JointGroutId { get; } = new("5e1f0000-0000-4000-8000-000000000026");

    /// <summary>The id of the member's core fill, an ordinary permanent load the member owns.</summary>
    public static Guid CoreFillId { get; } = new("5e1f0000-0000-4000-8000-000000000027");

    /// <summary>The id of the member's in situ topping, an ordinary permanent load the member owns.</summary>
    public static Guid ToppingWeightId { get; } = new("5e1f0000-0000-4000-8000-000000000028");

    /// <summary>The stage the joint grout joins the slab.</summary>
    public const Stage JointsGroutedIn = Stage.FinalShort;

    /// <summary>The stage the cores are filled at.</summary>
    public const Stage CoresFilledIn = Stage.Erection;

    /// <summary>Whether a coordinate lies on the slab, an end of it counting.</summary>
    public static bool IsOnTheSlab(double x_m, double length_m) => x_m >= 0 && x_m <= length_m;

    /// <summary>
    /// A member with no links given uses the profile's links.
    /// </summary>
    private readonly MemberLinks links = new MemberLinks.AsTheProfile();

    /// <summary>
    /// The first link sits 50 mm from each end unless it is set.
    /// </summary>
    private readonly double firstLink_mm = 50;

    private readonly LedgeBearingSetbacks? ledgeBearingSetbacks;

    /// <summary>
    /// Starts empty, so a member with no debonding stated has no debonded strands.
    /// </summary>
    private readonly ImmutableDictionary<Guid, DebondedLengths> strandDebonding =
        ImmutableDictionary<Guid, DebondedLengths>.Empty;

    private readonly HeatCuring heatCuring = new HeatCuring.NotStated();

    private readonly SpallingAtRelease spallingAtRelease = new SpallingAtRelease.Checked();

    private readonly double selfWeightFactorAtRelease = 1.0;

    private readonly BeamEndBars leftEndBars = BeamEndBars.None;

    private readonly BeamEndBars rightEndBars = BeamEndBars.None;

    /// <summary>
    /// No initializer, so this holds the enum's default value unless PermanentFactors is set.
    /// </summary>
    private readonly PermanentFactors permanentFactors;

    /// <summary>
    /// Refuses a stage that would build past the load cap: one that, per-load, holds twelve
    /// loads besides the self-weight, or that holds twelve variable loads under the one-source
    /// rule. Run on every set a stage can hold, for the rule the permanent loads are factored on.
    /// </summary>
    private static void RefuseAStagePastTheCap(ImmutableArray<MemberLoad> loads, PermanentFactors permanentFactors)
    {
        foreach (var stage in Stages.InOrder)
        {
            // A load counts toward a stage when its window covers that stage.
            var inThe = loads.Where(load => load.Window.Covers(stage)).ToList();
            if (permanentFactors == PermanentFactors.AsOneSource)
            {
                // Under the one-source rule only variable loads count toward the cap, so any
                // number of permanent loads may share a stage.
                var variable = inThe.Count(load => load.Action.IsVariable());
                // At most 11 variable loads per stage; 12 are refused.
                if (variable > MostLoadsInOneStage - 1)
                    throw new ArgumentException(
                        $"{Stages.Name(stage)} would hold {variable} variable loads, and a stage takes at" +
                        $" most {MostLoadsInOneStage - 1}, because each combination is formed for every choice" +
                        $" of which variable loads act and which one leads. Take a variable load off" +
                        $" {Stages.Name(stage)}.");
            }

            // Counts every load in the stage plus the self-weight: 11 entered loads make 12 and
            // pass, while 12 make 13 and are refused.
            if (permanentFactors == PermanentFactors.PerLoad && inThe.Count + 1 > MostLoadsInOneStage)
                throw new ArgumentException(
                    $"{Stages.Name(stage)} would hold {inThe.Count} loads besides the slab's self-weight, and" +
                    $" a stage takes at most {MostLoadsInOneStage - 1} with the permanent loads factored per" +
                    $" load, because each combination is formed for every superior and inferior choice of" +
                    $" its loads. Take a load off {Stages.Name(stage)}.");
        }
    }

    /// <summary>
    /// Builds a member with no cut blocks and no topping.
    /// </summary>
    public MemberDefinition(double length_m,
                            StageChain stages,
                            ImmutableArray<MemberLoad> loads,
                            SafetyClass safetyClass,
                            MemberFire fire,
                            CreepShrinkageInput creepShrinkage,
                            FinalBearings finalBearings,
                            FreeEdges freeEdges,
                            MemberSelfWeight selfWeight)
        : this(length_m, stages, loads, safetyClass, fire, creepShrinkage, finalBearings, freeEdges,
               selfWeight, ImmutableArray<CutBlock>.Empty)
    {
    }

    /// <summary>
    /// Builds a member with no topping.
    /// </summary>
    public MemberDefinition(double length_m,
                            StageChain stages,
                            ImmutableArray<MemberLoad> loads,
                            SafetyClass safetyClass,
                            MemberFire fire,
                            CreepShrinkageInput creepShrinkage,
                            FinalBearings finalBearings,
                            FreeEdges freeEdges,
                            MemberSelfWeight selfWeight,
                            ImmutableArray<CutBlock> blocks)
        : this(length_m, stages, loads, safetyClass, fire, creepShrinkage, finalBearings, freeEdges,
               selfWeight, blocks, new MemberTopping.None())
    {
    }
    /// <summary>The slab's length, in m.</summary>
    public double Length_m { get; }

    /// <summary>The stages the member is held through, in order.</summary>
    public StageChain StageChain { get; }

    /// <summary>Every load the member meets; each one is set up at the stage its window opens.</summary>
    public ImmutableArray<MemberLoad> Loads { get; }

    /// <summary>The member's self-weight, published by the section or straight in kN/m.</summary>
    public MemberSelfWeight SelfWeight { get; }

    /// <summary>The consequence class the member is designed under.</summary>
    public SafetyClass SafetyClass { get; }

    /// <summary>The member's fire rating and conditions of exposure.</summary>
    public MemberFire Fire { get; }

    /// <summary>The creep and shrinkage input the final modulus is found with.</summary>
    public CreepShrinkageInput CreepShrinkage { get; }

    /// <summary>The bearings and stability the member has in its final state.</summary>
    public FinalBearings FinalBearings { get; }

    /// <summary>The member's free edges.</summary>
    public FreeEdges FreeEdges { get; }

    /// <summary>The cut blocks removed from the slab.</summary>
    public ImmutableArray<CutBlock> Blocks { get; }

    /// <summary>The in situ topping, when the member carries one.</summary>
    public MemberTopping Topping { get; }

    /// <summary>The names the loads are calculated under, keyed by load id.</summary>
    public ImmutableDictionary<Guid, string> LoadNames { get; init; } =
        ImmutableDictionary<Guid, string>.Empty;

    /// <summary>The name a load is calculated under here, when one was given to it.</summary>
    /// <remarks>
    /// The load's own name is looked up first, then the names of its left and its right ledge half.
    /// </remarks>
    public string? NameOf(Guid loadId) => new[]
    {
        loadId,
        LedgeAlone.HalfOf(loadId, LedgeSide.Left),
        LedgeAlone.HalfOf(loadId, LedgeSide.Right),
    }.Select(id => LoadNames.GetValueOrDefault(id)).FirstOrDefault(name => name is not null);

    /// <summary>
    /// The links the member's bearings take; a member with no links given opens with
    /// <see cref="MemberLinks.AsTheProfile" />.
    /// </summary>
    public MemberLinks Links
    {
        get => links;
        init
        {
            // Null links are refused before their reach is read.
            ArgumentNullException.ThrowIfNull(value);
            // Written negated so that a NaN end is refused as well; Length_m is already set when
            // this runs.
            if (!(value.FarthestEnd_m <= Length_m))
            {
                throw new ArgumentException(
                    $"A link zone ends at x {value.FarthestEnd_m} m, past the member's end at {Length_m} m.");
            }

            links = value;
        }
    }

    /// <summary>The distance the first link sits from each end, in mm; 50 mm unless set.</summary>
    public double FirstLink_mm
    {
        get => firstLink_mm;
        init
        {
            // Zero, negative, NaN and infinite distances are all refused.
            if (!double.IsFinite(value) || value <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value,
                    "The first link must sit a positive distance from the end.");
            }

            firstLink_mm = value;
        }
    }

    /// <summary>
    /// The link zones a bearing is checked with: <paramref name="cageAt" /> gives the cage at a
    /// point from the end, and every link zone's builds from it.
    /// </summary>
    public ImmutableArray<PlacedLink> LinksFromEnd(
        bool left, Func<double, DesignCodes.Eurocode2.ShearStrength.ProvidedShearReinforcement> cageAt) =>
        Links.FromEnd(Length_m, FirstLink_mm, left, cageAt);

    /// <summary>Where a ledge's bearing sits, measured from the end of the member.</summary>
    public LedgeBearingSetbacks? LedgeBearingSetbacks
    {
        get => ledgeBearingSetbacks;
        init => ledgeBearingSetbacks = value;
    }

    /// <summary>The debonded lengths of the strands, keyed by strand id.</summary>
    public ImmutableDictionary<Guid, DebondedLengths> StrandDebonding
    {
        get => strandDebonding;
        init
        {
            // Depends on Length_m, which is set because init runs after the constructor. On a 6 m
            // member, 3 + 3 m is refused and 2.9 + 3 m passes.
            if (value.Values.Any(ends => ends.Left_m + ends.Right_m >= Length_m))
                throw new ArgumentException(
                    "Reduce the debonded lengths so their sum is less than the member length.", nameof(value));

            // Strands with no debonding are dropped, so every stored entry describes a strand that
            // is actually debonded.
            strandDebonding = value.RemoveRange(
                value.Where(pair => !pair.Value.HasDebonding).Select(pair => pair.Key));
        }
    }

    /// <summary>How the member was (or will be) heat cured.</summary>
    public HeatCuring HeatCuring
    {
        get => heatCuring;
        init => heatCuring = value;
    }

    /// <summary>Whether, or how, the member's ends are checked for spalling at release.</summary>
    public SpallingAtRelease SpallingAtRelease
    {
        get => spallingAtRelease;
        init => spallingAtRelease = value;
    }

    /// <summary>The factor on the self-weight at release, from 1 up to below 2.</summary>
    public double SelfWeightFactorAtRelease
    {
        get => selfWeightFactorAtRelease;
        init
        {
            // Accepts values from 1.0 up to, but not including, 2.0; NaN and infinity are refused.
            if (!double.IsFinite(value) || value < 1.0 || value >= 2.0)
            {
                throw new ArgumentOutOfRangeException(nameof(SelfWeightFactorAtRelease), value,
                    "The self-weight factor at release lies from 1 up to below 2.");
            }

            selfWeightFactorAtRelease = value;
        }
    }

    /// <summary>The bars at the member's left end.</summary>
    public BeamEndBars LeftEndBars
    {
        get => leftEndBars;
        init => leftEndBars = value;
    }

    /// <summary>The bars at the member's right end.</summary>
    public BeamEndBars RightEndBars
    {
        get => rightEndBars;
        init => rightEndBars = value;
    }

    /// <summary>
    /// The rule the permanent loads are factored on; a stage that would build past the load cap
    /// under it is refused.
    /// </summary>
    public PermanentFactors PermanentFactors
    {
        get => permanentFactors;
        init
        {
            // Init accessors run after the constructor body, so Loads is already set here; the
            // constructor has only applied the one-source cap, and this is where the per-load cap
            // is applied.
            RefuseAStagePastTheCap(Loads, value);
            permanentFactors = value;
        }
    }

    public MemberDefinition(double length_m,
                            StageChain stages,
                            ImmutableArray<MemberLoad> loads,
                            SafetyClass safetyClass,
                            MemberFire fire,
                            CreepShrinkageInput creepShrinkage,
                            FinalBearings finalBearings,
                            FreeEdges freeEdges,
                            MemberSelfWeight selfWeight,
                            ImmutableArray<CutBlock> blocks,
                            MemberTopping topping)
    {
        // Topping, free edges and self-weight must be non-null before their patterns are matched.
        ArgumentNullException.ThrowIfNull(topping);
        ArgumentNullException.ThrowIfNull(freeEdges);
        ArgumentNullException.ThrowIfNull(selfWeight);

        // "not > 0" refuses zero, negatives and NaN alike.
        if (selfWeight is MemberSelfWeight.Published { Downward_kNPerM: not > 0 } or
            MemberSelfWeight.Typed { Downward_kNPerM: not > 0 })
        {
            throw new ArgumentException("A self-weight the member is given must be above 0 kN/m.");
        }

        // A grouted floor is a bare floor with joints: it cannot weigh less than the unit it joins.
        if (selfWeight is MemberSelfWeight.Published { Joints: JointGrout.Grouted grouted } joined &&
            !(grouted.Downward_kNPerM >= joined.Downward_kNPerM))
        {
            // The negated test also refuses a NaN grouted weight.
            throw new ArgumentException(
                $"A grouted floor weighs at least its bare unit: {grouted.Downward_kNPerM} kN/m" +
                $" grouted against {joined.Downward_kNPerM} kN/m bare.");
        }

        // The negated test catches NaN and IsFinite catches infinity.
        if (!(length_m > 0) || !double.IsFinite(length_m))
            throw new ArgumentException($"A member needs a length above zero; got {length_m} m.");

        // Every stage's supports must lie on the slab.
        foreach (var stage in Stages.InOrder)
        {
            // Both supports are checked for every stage in Stages.InOrder, including stages that
            // carry no load.
            var supports = stages[stage].Supports;
            foreach (var support in new[] { supports.Left, supports.Right })
            {
                if (!IsOnTheSlab(support.X_m, length_m))
                {
                    throw new ArgumentException(
                        $"{Stages.Name(stage)} has a support at {support.X_m} m, off the {length_m} m slab.");
                }
            }
        }

        // Only the one-source cap can be applied here; the per-load cap waits for the
        // PermanentFactors init, which runs after this constructor.
        RefuseAStagePastTheCap(loads, PermanentFactors.AsOneSource);

        foreach (var load in loads)
        {
            // Each load's extent along the slab must lie within 0..length, both ends included.
            var (from, to) = load.AlongSlabOf(length_m);
            if (from < 0 || to > length_m)
            {
                throw new ArgumentException(load is MemberLoad.Point point
                    ? $"A point load at {point.X_m} m is off the {length_m} m slab."
                    : $"A load from {from} m to {to} m runs off the {length_m} m slab.");
            }
        }

        // These loads are the material the member adds to the check itself: a second one under an id
        // it already owns would be added twice, once by the member and once by another load.
        if (loads.FirstOrDefault(l => l.Id == SelfWeightId || l.Id == JointGroutId ||
                                      l.Id == CoreFillId || l.Id == ToppingWeightId)
            is { } built)
        {
            throw new ArgumentException(
                $"Load {built.Id} is the slab's own weight, its joint grout, its core fill or its" +
                " topping, which the member adds itself; an entered load needs another id.");
        }

        // Runs after the reserved-id check, so two loads under a reserved id are reported as
        // reserved, not as a duplicate.
        if (loads.GroupBy(load => load.Id).FirstOrDefault(same => same.Count() > 1) is { } clash)
            throw new ArgumentException($"Load {clash.Key} is entered {clash.Count()} times.");

        foreach (var block in blocks)
        {
            // Only a block's start is compared against the slab's 0 m.
            if (block.FromX_m < 0)
            {
                throw new ArgumentException(
                    $"A cut block from {block.FromX_m} m to {block.ToX_m} m starts before the slab," +
                    " which starts at 0 m.");
            }
        }

        // Duplicates are found through CutBlock's own equality, because the block itself is the
        // grouping key.
        if (blocks.GroupBy(block => block).FirstOrDefault(same => same.Count() > 1) is { } same2)
            throw new ArgumentException(
                $"The cut block from {same2.Key.FromX_m} m to {same2.Key.ToX_m} m along and" +
                $" {same2.Key.FromY_m} m to {same2.Key.ToY_m} m across is entered {same2.Count()} times.");

        // Fields are assigned only after every check passes, so a refused input never yields a
        // partly built member.
        Length_m = length_m;
        StageChain = stages;
        Loads = loads;
        SafetyClass = safetyClass;
        Fire = fire;
        CreepShrinkage = creepShrinkage;
        FinalBearings = finalBearings;
        FreeEdges = freeEdges;
        SelfWeight = selfWeight;
        Blocks = blocks;
        Topping = topping;
    }

    /// <summary>
    /// Whether the member is checked at the ultimate limit state at a stage: always in the long-term
    /// final stage, in transport when the stage chain checks it, and otherwise at every stage a load
    /// is present at.
    /// </summary>
    public bool IsCheckedAtUltimateIn(Stage stage) => stage switch
    {
        Stage.FinalLong => true,
        Stage.Transport => StageChain.Checks(stage),
        Stage.Transfer or Stage.Storage or Stage.Erection or Stage.FinalShort =>
            Loads.Any(load => load.Window.Covers(stage)),
    };

    /// <summary>
    /// Whether the member is held against rotation at a stage in which a ledge load places slabs
    /// on both its ledges.
    /// </summary>
    public bool IsHeldWhileTheSlabsArePlacedIn(Stage stage)
    {
        // A stage that is not held against rotation gives false whatever its loads are.
        if (!StageChain[stage].HeldAgainstRotation)
            return false;

        // Only ledge line loads can place slabs on both ledges.
        return Loads.OfType<MemberLoad.LedgeLine>().Any(load => load.PlacesSlabsOnBothLedgesIn(stage));
    }
}
