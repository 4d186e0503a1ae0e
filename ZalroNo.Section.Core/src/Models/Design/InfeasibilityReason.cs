namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// Why a batch produced no passing candidate.
/// </summary>
/// <remarks>
/// A run can fail a check; this is the reason the whole batch did. The three cases are
/// distinct and call for distinct responses, which is why this is a closed choice and not
/// a count left to infer from.
/// </remarks>
public abstract record InfeasibilityReason
{
    /// <summary>
    /// The private constructor confines the reasons to the three nested cases, so every Match
    /// handles all of them.
    /// </summary>
    private InfeasibilityReason() { }

    /// <summary>Calls the branch that matches this reason's kind.</summary>
    public abstract TResult Match<TResult>(Func<Stopped, TResult> stopped, Func<Stalled, TResult> stalled, Func<NoneFound, TResult> noneFound);

    /// <summary>
    /// The run was stopped before it finished.
    /// </summary>
    /// <remarks>
    /// Carries no size range and names no closest candidate.
    /// </remarks>
    public sealed record Stopped : InfeasibilityReason
    {
        /// <summary>
        /// Whether any candidate was checked before the stop arrived.
        /// </summary>
        public required bool AnythingWasVerified { get; init; }

        /// <summary>
        /// A stop carries only the verified flag, so a handler must not expect a range or closest
        /// candidate from it.
        /// </summary>
        public override TResult Match<TResult>(Func<Stopped, TResult> stopped, Func<Stalled, TResult> stalled, Func<NoneFound, TResult> noneFound)
            => stopped(this);
    }

    /// <summary>
    /// The range's candidates stopped moving, without finding a passing one.
    /// </summary>
    public sealed record Stalled : InfeasibilityReason
    {
        /// How many candidates were verified before movement stopped.
        public required int Verified { get; init; }

        /// The size bounds the stop was judged against.
        public required SearchedSizeRange Range { get; init; }

        /// The nearest failed candidate, with the check it failed.
        public required ClosestCandidate Closest { get; init; }

        /// The layout check that stopped the most candidates.
        public required HeaviestLayoutFailure HeaviestLayoutFails { get; init; }

        /// <summary>
        /// Stalled differs from NoneFound only by its Verified count. Both carry the range, the
        /// closest candidate and the heaviest layout failure.
        /// </summary>
        public override TResult Match<TResult>(Func<Stopped, TResult> stopped, Func<Stalled, TResult> stalled, Func<NoneFound, TResult> noneFound)
            => stalled(this);
    }

    /// <summary>
    /// The run reached the end of its range with nothing passing.
    /// </summary>
    public sealed record NoneFound : InfeasibilityReason
    {
        /// <summary>The size range the run was given to explore.</summary>
        public required SearchedSizeRange Range { get; init; }

        /// The candidate closest to passing, with the check it failed.
        public required ClosestCandidate Closest { get; init; }

        /// The layout check that stopped the most candidates.
        public required HeaviestLayoutFailure HeaviestLayoutFails { get; init; }

        public override TResult Match<TResult>(Func<Stopped, TResult> stopped, Func<Stalled, TResult> stalled, Func<NoneFound, TResult> noneFound)
            => noneFound(this);
    }
}
