namespace ZalroNo.Section.Core.State;

public abstract partial record StirrupState
{
    /// <summary>
    /// Smeared node-to-node links as entered: the transverse spacing they run at, besides
    /// the shared cage.
    /// </summary>
    public sealed record SmearedLinks : StirrupState
    {
        /// <summary>
        /// Empty and JSON deserialization of the "smearedLinks" discriminator both build through
        /// this constructor, since the base constructor is private.
        /// </summary>
        public SmearedLinks()
        {
        }

        /// <summary>
        /// Copies every StirrupState field from the cage through the base record's copy
        /// constructor; TransverseSpacing keeps its 200 mm initial value.
        /// </summary>
        private SmearedLinks(StirrupState cage) : base(cage)
        {
        }

        /// <summary>
        /// This kind's empty record: every field at its default. The single place the
        /// smeared-links default is spelled out.
        /// </summary>
        public static SmearedLinks Empty => new();

        /// <summary>
        /// The default transverse (out-of-plane) spacing of the smeared links, in mm.
        /// </summary>
        public const double DefaultTransverseSpacing = 200;

        /// <summary>
        /// The transverse (out-of-plane) spacing of the smeared links, in mm.
        /// </summary>
        public double TransverseSpacing
        {
            get;
            init
            {
                // Rejects NaN as well as zero and negatives, the same rule as Spacing.
                if (!(value > 0))
                    throw new ArgumentOutOfRangeException(nameof(TransverseSpacing), value, "A link spacing is positive.");
                field = value;
            }
        } = DefaultTransverseSpacing;

        /// <summary>
        /// Resets to the 200 mm constant. No per-record DefaultTransverseSpacing exists, so unlike
        /// the shared fields, the last entered transverse spacing is not offered again.
        /// </summary>
        public override SmearedLinks Enable() =>
            (SmearedLinks)EnabledAtSharedDefaults() with { TransverseSpacing = DefaultTransverseSpacing };

        public override TResult Match<TResult>(
            Func<ClosedLink, TResult> closedLink,
            Func<SmearedLinks, TResult> smearedLinks)
            => smearedLinks(this);

        private protected override StirrupState CarryingSharedValuesOf(StirrupState cage) => new SmearedLinks(cage);

        /// <summary>
        /// Only TransverseSpacing and the kind's name are mixed in, since this kind has no
        /// offered-next value of its own.
        /// </summary>
        private protected override int LinkHash() =>
            HashCode.Combine(nameof(SmearedLinks), TransverseSpacing);
    }
}
