using System;

namespace ZalroNo.Section.PrefabCatalog
{
    /// <summary>
    /// The conditions under which a publisher states its safe working
    /// load. The catalog stores this so the SWL carries its own basis
    /// with it.
    ///
    /// <para>Closed-ended by design: either the figure is per slab
    /// including self-weight, or the publisher does not state the basis
    /// at all.</para>
    ///
    /// <para>A nested sum type rather than an enum: callers branch on
    /// the cases through <see cref="Match{TResult}"/>.</para>
    /// </summary>
    public abstract record PublishedCapacityBasis
    {
        /// <summary>
        /// The private constructor lets only the nested records derive, so the two static cases are
        /// the only ones and Match covers every possibility.
        /// </summary>
        private PublishedCapacityBasis() { }

        public static PublishedCapacityBasis PerSlabIncludingSelfWeight { get; } = new PerSlab();
        public static PublishedCapacityBasis NotStated { get; } = new BasisNotStated();

        /// <summary>
        /// Every caller must pass both branches, so adding a case breaks every call site instead of
        /// falling through silently.
        /// </summary>
        public abstract TResult Match<TResult>(
            Func<TResult> perSlabIncludingSelfWeight,
            Func<TResult> notStated);

        private sealed record PerSlab : PublishedCapacityBasis
        {
            public override TResult Match<TResult>(
                Func<TResult> perSlabIncludingSelfWeight,
                Func<TResult> notStated)
                => perSlabIncludingSelfWeight();
        }

        private sealed record BasisNotStated : PublishedCapacityBasis
        {
            public override TResult Match<TResult>(
                Func<TResult> perSlabIncludingSelfWeight,
                Func<TResult> notStated)
                => notStated();
        }
    }
}
