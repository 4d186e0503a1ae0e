using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

namespace ZalroNo.Section.Core.State;

public abstract partial record StirrupState
{
    /// <summary>
    /// A closed link as entered: its leg count, flange transverse bars and column zone,
    /// besides the shared cage.
    /// </summary>
    public sealed record ClosedLink : StirrupState
    {
        /// <summary>
        /// Empty and JSON deserialization of the "closedLink" discriminator both build through this
        /// constructor, since the base constructor is private.
        /// </summary>
        public ClosedLink()
        {
        }

        /// <summary>
        /// Chains to the record's synthesized copy constructor of StirrupState, copying every
        /// shared field and default, IsEnabled included. LegCount, DefaultLegCount,
        /// FlangeTransverseReinforcement and ColumnZone keep their initial values, so nothing from
        /// the other kind leaks in.
        /// </summary>
        private ClosedLink(StirrupState cage) : base(cage)
        {
        }

        /// <summary>
        /// This kind's empty record: every field at its default. The single place the
        /// closed-link default is spelled out.
        /// </summary>
        public static ClosedLink Empty => new();

        /// <summary>
        /// The number of legs in the link; at least two, the standard stirrup pair.
        /// </summary>
        public int LegCount
        {
            get;
            init
            {
                // Two is both the floor and the initial value. Enable copies DefaultLegCount
                // through here, so a DefaultLegCount below two makes Enable throw.
                if (value < 2)
                    throw new ArgumentOutOfRangeException(nameof(LegCount), value,
                        "A closed link has at least two legs.");
                field = value;
            }
        } = 2;

        /// <summary>
        /// The leg count a freshly entered closed link offers; the standard stirrup pair.
        /// </summary>
        public int DefaultLegCount
        {
            get;
            init;
        } = 2;

        /// <summary>
        /// The flange-bulb transverse bars a column link cage carries for its bulbs, if any.
        /// </summary>
        public FlangeTransverseReinforcementState FlangeTransverseReinforcement
        {
            get;
            init;
        }

        /// <summary>
        /// Which bar container the column link cage wraps; see <see cref="ColumnLinkZone"/>.
        /// </summary>
        public ColumnLinkZone ColumnZone
        {
            get;
            init;
        }

        /// <summary>
        /// The cast holds because a with-expression on a ClosedLink yields a ClosedLink.
        /// FlangeTransverseReinforcement and ColumnZone pass through unchanged; only LegCount is
        /// reset.
        /// </summary>
        public override ClosedLink Enable() => (ClosedLink)EnabledAtSharedDefaults() with { LegCount = DefaultLegCount };

        public override TResult Match<TResult>(
            Func<ClosedLink, TResult> closedLink,
            Func<SmearedLinks, TResult> smearedLinks)
            => closedLink(this);

        /// <summary>
        /// Builds a fresh ClosedLink from a sibling's cage: shared values from the cage, own fields
        /// at their initial values.
        /// </summary>
        private protected override StirrupState CarryingSharedValuesOf(StirrupState cage) => new ClosedLink(cage);

        /// <summary>
        /// The kind's name keeps this hash apart from SmearedLinks even when the other fields
        /// coincide.
        /// </summary>
        private protected override int LinkHash() =>
            HashCode.Combine(nameof(ClosedLink), LegCount, DefaultLegCount, FlangeTransverseReinforcement,
                ColumnZone);
    }
}
