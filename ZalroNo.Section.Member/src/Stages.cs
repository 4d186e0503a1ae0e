using System.Collections.Immutable;

namespace ZalroNo.Section.Member;

/// <summary>The life stages of a member, in order, and the names they are shown by.</summary>
public static class Stages
{
    /// <summary>Every stage, in the order a member passes through them.</summary>
    public static ImmutableArray<Stage> InOrder { get; } =
    [
        Stage.Transfer,
        Stage.Storage,
        Stage.Transport,
        Stage.Erection,
        Stage.FinalShort,
        Stage.FinalLong
    ];

    /// <summary>
    ///     The stages on the main chain, in order: transport lies off it, a side branch rather
    ///     than a stage the member ages through.
    /// </summary>
    public static ImmutableArray<Stage> OnTheChain { get; } =
    [
        Stage.Transfer,
        Stage.Storage,
        Stage.Erection,
        Stage.FinalShort,
        Stage.FinalLong
    ];

    /// <summary>The stage's name, as the reports print it.</summary>
    public static string Name(this Stage stage) => stage switch
    {
        Stage.Transfer => "Transfer",
        Stage.Storage => "Storage",
        Stage.Transport => "Transport",
        Stage.Erection => "Erection",
        Stage.FinalShort => "Final short",
        Stage.FinalLong => "Final long"
    };

    /// <summary>
    ///     The stage a member next ages into once it has sat out this one, <c>null</c> after the
    ///     final stage, which holds. Transport goes on to erection.
    /// </summary>
    public static Stage? Next(this Stage stage) => stage switch
    {
        Stage.Transfer => Stage.Storage,
        Stage.Storage => Stage.Erection,
        Stage.Transport => Stage.Erection,
        Stage.Erection => Stage.FinalShort,
        Stage.FinalShort => Stage.FinalLong,
        Stage.FinalLong => null
    };

    /// <summary>
    ///     The stage whose member this one's own is built on, <c>null</c> where it stands
    ///     alone — transfer. Erection builds on storage rather than on transport.
    /// </summary>
    public static Stage? Inherits(this Stage stage) => stage switch
    {
        Stage.Transfer => null,
        Stage.Storage => Stage.Transfer,
        Stage.Transport => Stage.Storage,
        Stage.Erection => Stage.Storage,
        Stage.FinalShort => Stage.Erection,
        Stage.FinalLong => Stage.FinalShort
    };

    /// <summary>Whether the stage lies off the main chain, a branch stacked back in rather than aged into.</summary>
    public static bool IsABranch(this Stage stage) => stage switch
    {
        Stage.Transport => true,
        Stage.Transfer or Stage.Storage or Stage.Erection or Stage.FinalShort or Stage.FinalLong
            => false
    };

    /// <summary>The stage whose prestress its age reads — a branch ages as the storage it stacks directly on.</summary>
    public static Stage AgesAs(this Stage stage) => stage switch
    {
        Stage.Transport => Stage.Storage,
        Stage.Transfer or Stage.Storage or Stage.Erection or Stage.FinalShort or Stage.FinalLong
            => stage
    };

    /// <summary>How far the stage falls down the main chain a member stands on, for ordering on it.</summary>
    public static int ChainOrdinal(this Stage stage) => stage switch
    {
        Stage.Transfer => 0,
        Stage.Storage => 1,
        Stage.Transport => 2,
        Stage.Erection => 2,
        Stage.FinalShort => 3,
        Stage.FinalLong => 4
    };

    /// <summary>The stage at a chain ordinal: the given stage where it sits there, else the main chain's.</summary>
    public static Stage StageAtOrdinal(int ordinal, Stage stepping) =>
        ordinal == stepping.ChainOrdinal() ? stepping : OnTheChain[ordinal];
}
