using System.Diagnostics;
using ZalroNo.DesignCodes.Eurocode2.Durability;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>How a crack-width limit is scaled by the member's cover.</summary>
public abstract record CrackWidthCoverScaling
{
    /// <summary>
    /// A private constructor keeps None and CoverRatio the only cases, which Match relies on.
    /// </summary>
    private CrackWidthCoverScaling() { }

    public T Match<T>(Func<None, T> none, Func<CoverRatio, T> coverRatio) => this switch
    {
        None n => none(n),
        CoverRatio r => coverRatio(r),
        _ => throw new UnreachableException(),
    };

    /// <summary>No scaling at all.</summary>
    public sealed record None : CrackWidthCoverScaling
    {
        private None() { }

        /// <summary>
        /// Only this single instance exists, so any two None values compare equal.
        /// </summary>
        public static None Instance { get; } = new();
    }

    /// <summary>NA 7.3.1(4): the limit is scaled by the ratio of nominal cover, capped at <see cref="Cap"/>.</summary>
    public sealed record CoverRatio : CrackWidthCoverScaling
    {
        public CoverRatio(double cap, ExposureTable<bool> scalesReinforcedRow)
        {
            // Written as a negated comparison so that NaN, which fails every comparison, is
            // rejected too.
            if (!(cap >= 1.0))
                throw new ArgumentOutOfRangeException(nameof(cap), cap,
                    "A cover factor cap below 1 would shrink the limit of a member whose cover meets c_min,dur.");
            Cap = cap;
            ScalesReinforcedRow = scalesReinforcedRow;
        }

        /// <summary>The largest factor the cover ratio may reach.</summary>
        public double Cap { get; }

        /// <summary>Whether the limit of a member with no bonded tendons is scaled in each exposure class.</summary>
        public ExposureTable<bool> ScalesReinforcedRow { get; }

        /// <summary>Whether this member's limit is scaled. A member with bonded tendons is always scaled.</summary>
        public bool Scales(ExposureClass exposureClass, CrackWidthColumn column)
        {
            // The bonded-tendon column is scaled in every exposure class; the table is read only
            // for the other column.
            return column == CrackWidthColumn.BondedTendons || ScalesReinforcedRow.For(exposureClass);
        }
    }
}
