using System.Diagnostics.CodeAnalysis;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The focused inputs to the combination projection - only the slices it reads: the
/// <see cref="BasicLoadsState"/>, the design code, the derived
/// <see cref="CombinationIntentState"/>, and whether a fire class is set. Every property is
/// <c>required</c>, so a combination slice is never named then left unread. The fire class is
/// projected as its presence because only presence changes the enumeration.
/// </summary>
/// <remarks>
/// <para>
/// The combination semantics live in the
/// generator <c>EN1990CombinationGenerator</c> and the
/// per-code offered set <c>CombinationEquationSets</c>, so this projection calls them rather
/// than reproducing parallel logic. Its inputs are the basic loads, the code format and the
/// combination intent (the equation selection); the record's equality over them keys the
/// expansion memo.
/// </para>
/// </remarks>
public sealed record CombinationProjectionInputs
{
    /// <summary>
    /// Record equality over these four properties keys ExpansionMemo, so cache hits depend on each
    /// state type's own equality.
    /// </summary>
    public required BasicLoadsState BasicLoads { get; init; }
    public required DesignCodeState DesignCode { get; init; }
    public required CombinationIntentState Intent { get; init; }
    /// <summary>
    /// Holds only whether a fire class is set. Switching between two classes leaves the inputs
    /// equal, so the memo is reused.
    /// </summary>
    public required bool FireCombination { get; init; }

    /// <summary>Projects the inputs from the full state.</summary>
    public static CombinationProjectionInputs From(ApplicationState s) => new()
    {
        BasicLoads = s.BasicLoads,
        DesignCode = s.DesignCode,
        Intent = s.CombinationIntent,
        FireCombination = FireState.ClassInForce(s.Fire) is not null
    };

    /// <summary>The inputs under an empty design - no basic loads, no intent, no fire.</summary>
    public static CombinationProjectionInputs EmptyUnder(DesignCodeState designCode) => new()
    {
        BasicLoads = BasicLoadsState.Empty,
        DesignCode = designCode,
        Intent = CombinationIntentState.Empty,
        FireCombination = false
    };
}
