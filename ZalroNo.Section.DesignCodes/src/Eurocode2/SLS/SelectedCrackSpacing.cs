using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// Selected crack spacing.
/// Discriminates on where the actual crack spacing falls relative to the crack band [smin, smax]:
/// closely spaced cracks (lower bound), widely spaced cracks (upper bound, full expression), or beyond the
/// band entirely (capped).
/// </summary>
public abstract record SelectedCrackSpacing
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so a switch over these
    /// three cases covers every selection.
    /// </summary>
    private SelectedCrackSpacing() { }

    /// <summary>The maximum crack spacing sr,max.</summary>
    public abstract StepExpr SrMax { get; }

    public sealed record CloselySpaced(StepExpr Eq7_11) : SelectedCrackSpacing
    {
        public override StepExpr SrMax => Eq7_11;
    }

    public sealed record WidelySpaced(StepExpr Eq7_14) : SelectedCrackSpacing
    {
        public override StepExpr SrMax => Eq7_14;
    }

    /// <summary>
    /// The actual crack spacing exceeds the upper band bound; <see cref="SrMax"/> is the capped value.
    /// </summary>
    public sealed record BeyondTheBand(StepExpr Eq7_11, Expr Eq7_14, StepExpr Capped) : SelectedCrackSpacing
    {
        /// <summary>
        /// Both equations are carried alongside, but sr,max is always the capped value, never
        /// Eq7_11 or Eq7_14.
        /// </summary>
        public override StepExpr SrMax => Capped;
    }
}
