namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// Why a search stopped. The private constructor keeps the set of cases closed.
/// </summary>
public abstract record SearchEnded
{
    /// <summary>
    /// Private so the four nested cases are exactly the ones Match names. The flags below answer
    /// through Match rather than type tests. Converged and Exhausted both count as having walked
    /// every point, so LeftPointsUnwalked is false for them and true only for Stalled and
    /// Cancelled. A new case changes Match's signature, which forces each flag to decide about it.
    /// </summary>
    private SearchEnded()
    {
    }

    /// <summary>Whether the search stopped before walking every point.</summary>
    public bool LeftPointsUnwalked => StoppedItself || StoppedByEngineer;

    /// <summary>Whether the search gave up on its own by stalling.</summary>
    public bool StoppedItself => Match( () => false, () => false, () => true, () => false );

    /// <summary>Whether the engineer cancelled the search.</summary>
    public bool StoppedByEngineer => Match( () => false, () => false, () => false, () => true );

    /// <summary>The search converged.</summary>
    public sealed record Converged : SearchEnded
    {
        /// <inheritdoc/>
        public override TResult Match<TResult>( Func<TResult> converged, Func<TResult> exhausted, Func<TResult> stalled, Func<TResult> cancelled ) => converged();
    }

    /// <summary>The search ran out of points to try.</summary>
    public sealed record Exhausted : SearchEnded
    {
        /// <inheritdoc/>
        public override TResult Match<TResult>( Func<TResult> converged, Func<TResult> exhausted, Func<TResult> stalled, Func<TResult> cancelled ) => exhausted();
    }

    /// <summary>The search stopped making progress.</summary>
    public sealed record Stalled : SearchEnded
    {
        /// <inheritdoc/>
        public override TResult Match<TResult>( Func<TResult> converged, Func<TResult> exhausted, Func<TResult> stalled, Func<TResult> cancelled ) => stalled();
    }

    /// <summary>The search was cancelled.</summary>
    public sealed record Cancelled : SearchEnded
    {
        /// <inheritdoc/>
        public override TResult Match<TResult>( Func<TResult> converged, Func<TResult> exhausted, Func<TResult> stalled, Func<TResult> cancelled ) => cancelled();
    }

    /// <summary>Names every way a search can end.</summary>
    public abstract TResult Match<TResult>( Func<TResult> converged, Func<TResult> exhausted, Func<TResult> stalled, Func<TResult> cancelled );
}
