
namespace ZalroNo.Section.PrefabCatalog
{
    /// <summary>
    /// Tells whether an <see cref="FittingSlab"/> could be made to
    /// fit a cross-section, and if not, why.
    /// </summary>
    /// <remarks>
    /// A fitted slab yields an <see cref="Fitted"/>; every other
    /// outcome yields one of the non-fitted cases, each carrying its
    /// discovery.
    /// </remarks>
    public abstract record FittingSlabClip
    {
        /// <summary>
        /// The private constructor closes the hierarchy: only the records nested here can derive,
        /// because nested types may call it and no outside type can. That is why Match lists
        /// exactly these five cases and callers can branch on them in full. A new outcome must be
        /// nested here and also given an arm and a parameter in Match. Otherwise Match's switch
        /// finds no arm for it and throws at run time.
        /// </summary>
        private FittingSlabClip()
        { }

        /// <summary>
        /// The cross-section could take the slab.
        /// </summary>
        public sealed record Fitted(FittingSlab Slab)
            : FittingSlabClip;

        /// <summary>
        /// The cross-section was not narrower than the slab's module
        /// width. Carries that width in millimetres.
        /// </summary>
        public sealed record NotNarrowerThanTheSlab(double ModuleWidth_mm)
            : FittingSlabClip;

        /// <summary>
        /// The cross-section provided nothing to measure.
        /// </summary>
        public sealed record NoCores()
            : FittingSlabClip;

        /// <summary>
        /// The remaining width was narrower than a fitting slab. Carries
        /// that remaining width in millimetres.
        /// </summary>
        public sealed record NarrowerThanAFittingSlab(double WidthLeft_mm)
            : FittingSlabClip;

        /// <summary>
        /// The cross-section offered fewer than two webs. Carries the
        /// number of webs found.
        /// </summary>
        public sealed record FewerThanTwoWebs(int Webs)
            : FittingSlabClip;

        /// <summary>
        /// Dispatches on the outcome, one function per case.
        /// </summary>
        public T Match<T>(
            System.Func<FittingSlab, T> fitted,
            System.Func<double, T> notNarrowerThanTheSlab,
            System.Func<T> noCores,
            System.Func<double, T> narrowerThanAFittingSlab,
            System.Func<int, T> fewerThanTwoWebs) => this switch
            {
                Fitted { Slab: var s }
                    => fitted(s),
                NotNarrowerThanTheSlab { ModuleWidth_mm: double w }
                    => notNarrowerThanTheSlab(w),
                NoCores
                    => noCores(),
                NarrowerThanAFittingSlab { WidthLeft_mm: double left }
                    => narrowerThanAFittingSlab(left),
                FewerThanTwoWebs { Webs: int webs }
                    => fewerThanTwoWebs(webs),
            };

        /// <summary>
        /// The fitted slab, when the cross-section could take one;
        /// otherwise <see langword="null"/>.
        /// </summary>
        public FittingSlab? SlabOrNull => (this as Fitted)?.Slab;
    }
}
