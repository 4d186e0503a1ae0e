using System.Diagnostics;
using UnitsNet;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

// EN 1992-1-1:2004 clause 9.5.3(3) caps the spacing of the links along a column. A national
// annex states this cap in one of two shapes — a least-of list, or a base rule with a
// reduction for heavy columns.
//
// The two shapes do not reduce to one "cap with extra inputs": under the list shape, raising
// a term that is not the smallest one has no effect. So the variant is part of the value,
// not a field next to it.
public abstract record ColumnLinkSpacing
{
    private readonly double barDiameterFactor;

    private readonly Length cap;

    /// <summary>
    /// The constructor is private, so only the two nested records can derive from this type and
    /// Match can treat any other case as unreachable.
    /// </summary>
    private ColumnLinkSpacing(double barDiameterFactor, Length cap)
    {
        this.barDiameterFactor = barDiameterFactor;
        this.cap = cap;
    }

    // The cap's term in longitudinal-bar diameters.
    public double BarDiameterFactor => barDiameterFactor;

    // The cap's flat maximum spacing.
    public Length Cap => cap;

    /// <summary>
    /// Callers must handle both shapes; a new shape needs a new parameter here, which breaks every
    /// call site.
    /// </summary>
    public T Match<T>(Func<LeastOf, T> leastOf, Func<ReducedInHeavyColumns, T> reducedInHeavyColumns) => this switch
    {
        LeastOf least => leastOf(least),
        ReducedInHeavyColumns reduced => reducedInHeavyColumns(reduced),
        _ => throw new UnreachableException(),
    };

    // The cap is the least of its terms.
    public sealed record LeastOf : ColumnLinkSpacing
    {
        public LeastOf(double barDiameterFactor, Length cap)
            : base(barDiameterFactor, cap)
        {
        }
    }

    // A base cap with a reduction for heavy columns.
    public sealed record ReducedInHeavyColumns : ColumnLinkSpacing
    {
        /// <summary>
        /// Stores the three factors as given, with no range checks on the reduction factor, steel
        /// ratio or strength.
        /// </summary>
        public ReducedInHeavyColumns(
            double barDiameterFactor,
            Length cap,
            double reductionFactor,
            double steelRatio,
            Pressure highStrength) : base(barDiameterFactor, cap)
        {
            this.ReductionFactor = reductionFactor;
            this.SteelRatio = steelRatio;
            this.HighStrength = highStrength;
        }

        /// <summary>
        /// Applied to the base cap only when both heavy-column conditions hold, not in place of the
        /// least-of terms.
        /// </summary>
        public double ReductionFactor { get; }

        public double SteelRatio { get; }

        public Pressure HighStrength { get; }
    }
}
