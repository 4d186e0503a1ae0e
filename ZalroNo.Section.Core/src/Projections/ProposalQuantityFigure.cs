using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Fraction is relative to the bound: priced 120 against lowest 100 gives 0.2, and against a
/// current of 150 OfCurrent gives -0.2. Of sets End; OfCurrent leaves it null.
/// </summary>
public sealed record ProposalFigureDelta(CalcExpr Fraction, DesignObjective? End)
{
    /// <summary>
    /// Copy depends on End: an objective reads as against the lowest, null as against the current
    /// design.
    /// </summary>
    public string Display => this.End is not null
        ? DesignObjectiveCopy.DeltaAgainst(this.Fraction.Value, this.End)
        : DesignObjectiveCopy.DeltaAgainstCurrent(this.Fraction.Value);

    /// <summary>The alternative priced UP against the lower bound — the relative excess; null when
    /// the bound is unpriced / zero or the alternative is not above it (no "vs lowest" relation).</summary>
    public static ProposalFigureDelta? Of(CalcExpr priced, CalcExpr? lowest, DesignObjective end) =>
        lowest is { Value: > 0 } low && priced.Value > low.Value
            ? new(new CalcExpr((priced.Expr - low.Expr) / low.Expr), end)
            : null;

    /// <summary>The alternative priced AGAINST its own baseline (the current): the signed relative
    /// difference; null when the baseline is unpriced / zero or the priced sum is the baseline.</summary>
    public static ProposalFigureDelta? OfCurrent(CalcExpr priced, CalcExpr? baseline) =>
        baseline is { Value: > 0 } bl && priced.Value != bl.Value
            ? new(new CalcExpr((priced.Expr - bl.Expr) / bl.Expr), null)
            : null;
}

/// <summary>One priced figure of a proposal card.</summary>
/// <param name="ValueDisplay">How the value reads.</param>
/// <param name="Unit">The rate / denominator clause.</param>
/// <param name="Delta">The relation to the lowest priced alternative (not "rank 1" — the ordinal is <see cref="ProposalCard.Rank"/>).</param>
public sealed record ProposalQuantityFigure(
    DesignObjective Objective,
    CalcExpr Priced,
    string ValueDisplay,
    string Unit,
    ProposalFigureDelta Delta)
{
    public double Value => this.Priced.Value;
}
