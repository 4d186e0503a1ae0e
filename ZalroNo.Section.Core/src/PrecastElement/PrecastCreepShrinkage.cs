/*
 * Holds a precast case's creep and shrinkage settings and turns them into the input the run takes.
 * Each stage's φ and εcs live in two parallel sets: the overrides used with From inputs, and the
 * typed values. Source picks which set edits write to and the run reads, and Transport has no slot
 * of its own, so it reads Storage. Values are layered field by field with Over, so a set number
 * beats the one under it and a null falls through. ToInput checks that typed stages and, when
 * needed, the topping are complete, then builds either an every-stage typed input or a from-inputs
 * one, and the copy class words its refusals.
 */
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.Member;
using static ZalroNo.Section.Member.Stages;

namespace ZalroNo.Section.Core.PrecastElement;

public sealed record PrecastCreepShrinkage {
    /// <summary>
    /// The starting case has no humidity entered, From inputs as its source, and no value in any
    /// stage of either set.
    /// </summary>
    public static PrecastCreepShrinkage NotEntered { get; } = new PrecastCreepShrinkage {
        RelativeHumidity = StageHumidity.NotEntered,
        Source = AgeingSource.FromInputs,
        Overrides = StageAgeingEntries.None,
        Typed = StageAgeingEntries.None,
    };

    public required StageHumidity RelativeHumidity { get; init; }
    public CementClass? CementClass { get; init; }
    public required AgeingSource Source { get; init; }
    public required StageAgeingEntries Overrides { get; init; }
    public required StageAgeingEntries Typed { get; init; }
    public PrecastToppingAgeing ToppingTyped { get; init; } = PrecastToppingAgeing.None;

    /// <summary>
    /// Picks the overrides for From inputs and the typed set for Typed.
    /// </summary>
    public StageAgeingEntries EntriesOf(AgeingSource source) => source switch {
        AgeingSource.FromInputs => Overrides,
        AgeingSource.Typed => Typed,
    };

    /// <summary>
    /// Edits go into whichever set the current Source reads, so the other set keeps its values when
    /// the user switches back.
    /// </summary>
    public PrecastCreepShrinkage WithEntry(Stage stage, StageAgeingEntry entry) => Source switch {
        AgeingSource.FromInputs => this with { Overrides = Overrides.With(stage, entry) },
        AgeingSource.Typed => this with { Typed = Typed.With(stage, entry) },
        _ => throw new System.ArgumentOutOfRangeException(),
    };

    /// <summary>
    /// Switches the case to Typed and lays what is on screen over the typed values already held, so
    /// a field left empty on screen keeps the held number. Leaving out the topping keeps
    /// ToppingTyped as it is, while passing one merges its two final stages the same way.
    /// </summary>
    public PrecastCreepShrinkage TypedFrom(StageAgeingEntries onScreen, PrecastToppingAgeing toppingOnScreen = null!)
        => this with
        {
            Source = AgeingSource.Typed,
            Typed = onScreen.Over(Typed),
            ToppingTyped = toppingOnScreen is null
                ? ToppingTyped
                : new PrecastToppingAgeing {
                    FinalShort = toppingOnScreen.FinalShort.Over(ToppingTyped.FinalShort),
                    FinalLong = toppingOnScreen.FinalLong.Over(ToppingTyped.FinalLong),
                },
        };

    // The cement class under its own over the project's: the case's when it set one, else the project's.
    public CementClass? CementClassOver(CementClass? project) => CementClass ?? project;

    public PrecastCreepShrinkage WithToppingTyped(Stage stage, StageAgeingEntry entry)
        => this with { ToppingTyped = ToppingTyped.With(stage, entry) };

    // What this case hands to the run. The basis is the default below a case's own.
    internal CreepShrinkageInput ToInput(PrecastBasis basis, bool usesHumidity, bool topped)
    {
        // A Typed source needs φ and εcs in every stage of the chain, or the case is refused with
        // the stages that lack them named.
        if (Source is AgeingSource.Typed)
        {
            var missing = Typed.Missing();
            if (!missing.IsEmpty)
                throw new System.ArgumentException(PrecastCreepShrinkageCopy.TypedMissing(missing));
        }

        // Typed creep and shrinkage need the topping's numbers, both of them, in the final stages.
        if (Source is AgeingSource.Typed && !usesHumidity && topped && !ToppingTyped.IsComplete)
            throw new System.ArgumentException(PrecastCreepShrinkageCopy.ToppingTypedMissing);

        // Without humidity every stage reads the typed set, whatever Source is, and ToAgeing needs
        // both numbers in each stage. The topping goes along only when the section is topped.
        if (!usesHumidity)
            return new CreepShrinkageInput.TypedEveryStage(PerStage.Of(stage => Typed.At(stage).ToAgeing()))
                { Topping = topped ? ToppingTyped.ToAgeing() : null };

        // With humidity, the case's humidity and cement class fall back to the basis when unset.
        // Each stage passes its entry from the current source as an override, nulls included.
        return new CreepShrinkageInput.FromInputs(
            relativeHumidityFraction: RelativeHumidity.Over(basis.RelativeHumidity),
            cementClass: CementClassOver(basis.CementClass),
            typed: PerStage.Of(stage => EntriesOf(Source).At(stage).ToOverride()));
    }
}

/// <summary>
/// One stage's φ and εcs in permille, either of which may be unset.
/// </summary>
public sealed record StageAgeingEntry {
    public static StageAgeingEntry None { get; } = new(null, null);

    private readonly double? phi;
    private readonly double? epsCs;

    public StageAgeingEntry(double? phi, double? epsCs_permille)
    {
        // Building a TypedOverride from the same pair lets its constructor refuse values when the
        // entry is made; the instance itself is thrown away.
        _ = new TypedOverride(phi, epsCs_permille);
        this.phi = phi;
        this.epsCs = epsCs_permille;
    }

    public double? Phi => phi;
    public double? EpsCs_permille => epsCs;

    public StageAgeingEntry WithPhi(double? phi) => new(phi, EpsCs_permille);
    public StageAgeingEntry WithEpsCs(double? epsCs_permille) => new(Phi, epsCs_permille);
    /// <summary>
    /// Works field by field, so (1.8, null) over (2.0, 0.3) gives (1.8, 0.3).
    /// </summary>
    public StageAgeingEntry Over(StageAgeingEntry under) => new(Phi ?? under.Phi, EpsCs_permille ?? under.EpsCs_permille);

    public TypedOverride ToOverride() => new(Phi, EpsCs_permille);

    /// <summary>
    /// Both numbers are required here, and a null in either one throws.
    /// </summary>
    public TypedAgeing ToAgeing() => new(Phi ?? throw new System.InvalidOperationException(
        $"A typed stage without φ is refused before it reaches the run."), EpsCs_permille
        ?? throw new System.InvalidOperationException("A typed stage without ε_cs is refused before it reaches the run."));
}

/// <summary>
/// Five stage slots; Transport has none of its own.
/// </summary>
public sealed record StageAgeingEntries {
    public static StageAgeingEntries None { get; } = new StageAgeingEntries {
        Transfer = StageAgeingEntry.None,
        Storage = StageAgeingEntry.None,
        Erection = StageAgeingEntry.None,
        FinalShort = StageAgeingEntry.None,
        FinalLong = StageAgeingEntry.None,
    };

    public required StageAgeingEntry Transfer { get; init; }
    public required StageAgeingEntry Storage { get; init; }
    public required StageAgeingEntry Erection { get; init; }
    public required StageAgeingEntry FinalShort { get; init; }
    public required StageAgeingEntry FinalLong { get; init; }

    /// <summary>
    /// For reading, Transport shares the Storage slot.
    /// </summary>
    public StageAgeingEntry At(Stage stage) => stage switch {
        Stage.Transfer => Transfer,
        Stage.Storage or Stage.Transport => Storage,
        Stage.Erection => Erection,
        Stage.FinalShort => FinalShort,
        Stage.FinalLong => FinalLong,
    };

    internal const string NoAgeingOfItsOwn
        = "Transport takes no time of its own, so it creeps and shrinks as Storage does.";

    /// <summary>
    /// Writing to Transport is refused with NoAgeingOfItsOwn, since it has no slot to write to.
    /// </summary>
    public StageAgeingEntries With(Stage stage, StageAgeingEntry entry) =>
        stage switch {
            Stage.Transfer => this with { Transfer = entry },
            Stage.Storage => this with { Storage = entry },
            Stage.Transport => throw new System.ArgumentOutOfRangeException(nameof(stage), stage, NoAgeingOfItsOwn),
            Stage.Erection => this with { Erection = entry },
            Stage.FinalShort => this with { FinalShort = entry },
            Stage.FinalLong => this with { FinalLong = entry },
        };

    /// <summary>
    /// Layers this set over another stage by stage, each through StageAgeingEntry.Over.
    /// </summary>
    public StageAgeingEntries Over(StageAgeingEntries under) => new()
    {
        Transfer = Transfer.Over(under.Transfer),
        Storage = Storage.Over(under.Storage),
        Erection = Erection.Over(under.Erection),
        FinalShort = FinalShort.Over(under.FinalShort),
        FinalLong = FinalLong.Over(under.FinalLong),
    };

    // The stages left without a φ or without an εcs.
    public ImmutableArray<Stage> Missing() =>
        OnTheChain.Where(stage => At(stage) is { Phi: null } or { EpsCs_permille: null }).ToArray().ToImmutableArray();
}

public static class PrecastCreepShrinkageCopy {
    public const string TypedNeedsCementClass
        = "The concrete's strength at each stage needs the cement class, which sets how fast it gains strength (EC2 3.1.2(6)).";

    // φ and εcs, the two of them, in every stage before the run.
    public static string TypedMissing(ImmutableArray<Stage> stages) =>
        $"Typed creep and shrinkage need φ and εcs in "
        + (stages.Length == OnTheChain.Length ? "every stage" : StageList(stages)) + ".";

    /// <summary>
    /// Joins the lowercased stage names, so three stages a, b, c read "a, b and c", and one stage
    /// gives its name alone. It needs at least one stage, because the last name is read from
    /// stages[^1].
    /// </summary>
    private static string StageList(ImmutableArray<Stage> stages) => stages.Length switch {
        1 => Stages.Name(stages[0]).ToLowerInvariant(),
        _ => string.Join(", ", stages.Take(stages.Length - 1).Select(stage => Stages.Name(stage).ToLowerInvariant()))
            + " and " + Stages.Name(stages[^1]).ToLowerInvariant(),
    };

    /// <summary>
    /// This is the text ToInput throws when the source is Typed, humidity is unused, the section is
    /// topped and the topping's final stages are not complete.
    /// </summary>
    public const string ToppingTypedMissing
        = "Typed creep and shrinkage need the topping's φ and εcs in final short and final long. Type both in the Topping rows, or set φ, εcs to From inputs.";
}
