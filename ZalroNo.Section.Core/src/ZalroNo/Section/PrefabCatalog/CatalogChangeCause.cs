namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// <list type="bullet">
///   <item>
///     <term><see cref="PrefabCatalog.CatalogChangeCause.OurCorrection"/></term>
///     <description>We transcribed it wrong; the producer did nothing.</description>
///   </item>
///   <item>
///     <term><see cref="PrefabCatalog.CatalogChangeCause.ProducerRevision"/></term>
///     <description>We copied a good value and the producer revised the drawing afterwards.</description>
///   </item>
/// </list>
/// <para>
/// Two designations pointing at the same drawing is ambiguous on its own; this is what says which
/// is which. When <see cref="ProducerRevision"/>, someone should ask the manufacturer whether the
/// older designation meant the same properties then, or <b>what those properties were</b>. We
/// have not, and do not fetch outside anyone's explicit control.
/// </para>
/// </summary>
public abstract record CatalogChangeCause
{
    /// <summary>
    /// Each cause is one shared instance. The nested records carry no fields, so any two instances
    /// of the same case compare equal anyway.
    /// </summary>
    public static CatalogChangeCause OurCorrection { get; } = new WeTranscribedItWrong();
    public static CatalogChangeCause ProducerRevision { get; } = new TheProducerRevisedIt();

    /// <summary>
    /// Callers must give both branches, since there is no default.
    /// </summary>
    public abstract TResult Match<TResult>(Func<TResult> ourCorrection, Func<TResult> producerRevision);

    /// <summary>
    /// The private constructor means only the two nested records can derive, so Match always covers
    /// every case and no outside subclass can appear.
    /// </summary>
    private CatalogChangeCause()
    {
    }

    private sealed record WeTranscribedItWrong : CatalogChangeCause
    {
        public override TResult Match<TResult>(Func<TResult> ourCorrection, Func<TResult> producerRevision)
            => ourCorrection();
    }

    private sealed record TheProducerRevisedIt : CatalogChangeCause
    {
        public override TResult Match<TResult>(Func<TResult> ourCorrection, Func<TResult> producerRevision)
            => producerRevision();
    }
}
