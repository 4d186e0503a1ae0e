/*
 * Maps each named age of a member to a display name, to a broader stage, and to the section
 * deformation to read from a stage's deformation, and stores one value per age. Each switch lists
 * exactly these five ages, so any other enum value throws at run time. DeflectionAge can be either
 * a named age or the end of a stage. AtNamedAges holds one value for each of the five ages.
 */
using System;
using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.StageSteps;

namespace ZalroNo.Section.Member;

public static class NamedAges
{
    /// <summary>
    /// Dispatch is shown to users as "Storage", matching the stage it maps to below.
    /// </summary>
    public static string Name(this NamedAge age) => age switch
    {
        NamedAge.Transfer => "Transfer",
        NamedAge.Dispatch => "Storage",
        NamedAge.ErectionBeforeTopping => "Erection, before new loads",
        NamedAge.ErectionAfterTopping => "Erection, with new loads",
        NamedAge.Final => "Final"
    };

    /// <summary>
    /// Both erection ages fall in the single Erection stage, and Final maps to FinalLong.
    /// </summary>
    public static Stage Stage(this NamedAge age) => age switch
    {
        NamedAge.Transfer => Member.Stage.Transfer,
        NamedAge.Dispatch => Member.Stage.Storage,
        NamedAge.ErectionBeforeTopping or NamedAge.ErectionAfterTopping => Member.Stage.Erection,
        NamedAge.Final => Member.Stage.FinalLong
    };

    /// <summary>
    /// Chooses a deformation within the given stage deformation: for example, ErectionAfterTopping
    /// reads AtStart, while ErectionBeforeTopping reads BeforeNewLoads.
    /// </summary>
    public static SectionDeformation Of(this StageDeformation deformation, NamedAge age) => age switch
    {
        NamedAge.Transfer or NamedAge.ErectionAfterTopping => deformation.AtStart,
        NamedAge.Dispatch or NamedAge.Final => deformation.AtEnd,
        NamedAge.ErectionBeforeTopping => deformation.BeforeNewLoads
    };

    /// <summary>
    /// A named age uses the overload above, and EndOfStage always reads AtEnd.
    /// </summary>
    public static SectionDeformation Of(this StageDeformation deformation, DeflectionAge age) => age switch
    {
        DeflectionAge.Named span => deformation.Of(span.Age),
        DeflectionAge.EndOfStage => deformation.AtEnd
    };

    public static ImmutableArray<NamedAge> InOrder { get; } =
    [
        NamedAge.Transfer,
        NamedAge.Dispatch,
        NamedAge.ErectionBeforeTopping,
        NamedAge.ErectionAfterTopping,
        NamedAge.Final
    ];
}

public abstract record DeflectionAge
{
    /// <summary>
    /// The private constructor lets only the nested records derive from this class, so the switch
    /// above covers every case.
    /// </summary>
    private DeflectionAge() { }

    public sealed record Named(NamedAge Age) : DeflectionAge;

    public sealed record EndOfStage : DeflectionAge;
}

public sealed record AtNamedAges<T>
{
    public required T Transfer { get; init; }

    public required T Dispatch { get; init; }

    public required T ErectionBeforeTopping { get; init; }

    public required T ErectionAfterTopping { get; init; }

    public required T Final { get; init; }

    public T this[NamedAge age] => age switch
    {
        NamedAge.Transfer => Transfer,
        NamedAge.Dispatch => Dispatch,
        NamedAge.ErectionBeforeTopping => ErectionBeforeTopping,
        NamedAge.ErectionAfterTopping => ErectionAfterTopping,
        NamedAge.Final => Final
    };
}

public static class AtNamedAges
{
    /// <summary>
    /// Calls valueAt five times, once per age, in the order from Transfer to Final.
    /// </summary>
    public static AtNamedAges<T> Of<T>(Func<NamedAge, T> valueAt) => new()
    {
        Transfer = valueAt(NamedAge.Transfer),
        Dispatch = valueAt(NamedAge.Dispatch),
        ErectionBeforeTopping = valueAt(NamedAge.ErectionBeforeTopping),
        ErectionAfterTopping = valueAt(NamedAge.ErectionAfterTopping),
        Final = valueAt(NamedAge.Final)
    };
}
