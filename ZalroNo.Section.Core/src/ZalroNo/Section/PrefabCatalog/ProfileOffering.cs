namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// Whether a prefab is still offered — distinct from whether it still exists.
/// </summary>
public abstract record ProfileOffering
{
    /// <summary>The default — the standard catalog.</summary>
    public static ProfileOffering Offered { get; } = new StillOffered();
    /// <summary>Retired — the producer's choice; the design is unchanged.</summary>
    public static ProfileOffering WithdrawnByProducer { get; } = new RetiredByItsProducer();
    /// <summary>Withdrawn — found unsound after a catalog error.</summary>
    public static ProfileOffering WithdrawnAsUnsound { get; } = new WithdrawnAfterOurOwnError();

    /// <summary>
    /// The private constructor limits the subtypes to the three nested records, so every case must
    /// implement Match.
    /// </summary>
    private ProfileOffering() { }

    /// <summary>Still offered (the default catalog).</summary>
    public bool IsOffered => Match(() => true, () => false, () => false);

    /// <summary>Exhaustively match on the three offering states.</summary>
    public abstract TResult Match<TResult>(
        Func<TResult> offered,
        Func<TResult> withdrawnByProducer,
        Func<TResult> withdrawnAsUnsound);

    /// <summary>
    /// Each case invokes only its own delegate and never calls the other two. The static properties
    /// hand out one shared instance per state.
    /// </summary>
    private sealed record StillOffered : ProfileOffering
    {
        public override TResult Match<TResult>(
            Func<TResult> offered,
            Func<TResult> withdrawnByProducer,
            Func<TResult> withdrawnAsUnsound)
            => offered();
    }

    private sealed record RetiredByItsProducer : ProfileOffering
    {
        public override TResult Match<TResult>(
            Func<TResult> offered,
            Func<TResult> withdrawnByProducer,
            Func<TResult> withdrawnAsUnsound)
            => withdrawnByProducer();
    }

    private sealed record WithdrawnAfterOurOwnError : ProfileOffering
    {
        public override TResult Match<TResult>(
            Func<TResult> offered,
            Func<TResult> withdrawnByProducer,
            Func<TResult> withdrawnAsUnsound)
            => withdrawnAsUnsound();
    }
}
