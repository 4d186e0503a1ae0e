namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// Whether the set still explains the section a reader is looking at.
/// </summary>
/// 
/// <remarks>
/// <para>
/// One value carries both claims: <see cref="Current"/> is "not stale", and <see cref="Stale"/> carries
/// which input fell behind, so the flag and the cause can never disagree.
/// </para>
/// </remarks>
public abstract record ProposalSetStaleness
{
    /// <summary>
    /// The private constructor lets only the nested records derive, so Current and Stale are the
    /// only states and Match always takes one of its two arms. A Stale cannot be built without a
    /// cause, which keeps the flag and the reason together.
    /// </summary>
    private ProposalSetStaleness()
    {
    }

    /// <summary>
    /// Picks the arm for this state.
    /// </summary>
    public abstract TResult Match<TResult>(Func<TResult> current, Func<Stale, TResult> stale);

    /// <summary>Whether the set is still warranted by what the engineer is looking at.</summary>
    public sealed record Current : ProposalSetStaleness
    {
        /// <summary>The shared instance.</summary>
        public static readonly Current Instance = new();

        /// <inheritdoc />
        public override TResult Match<TResult>(Func<TResult> current, Func<Stale, TResult> stale) =>
            current();
    }

    /// <summary>
    /// The set is old: <see cref="Changed"/> is the reason it is, always.
    /// </summary>
    public sealed record Stale(StaleInput Changed) : ProposalSetStaleness
    {
        /// <inheritdoc />
        public override TResult Match<TResult>(Func<TResult> current, Func<Stale, TResult> stale) =>
            stale(this);
    }
}
