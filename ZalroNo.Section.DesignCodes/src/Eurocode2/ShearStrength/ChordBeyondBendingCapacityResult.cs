namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
/// The result for a chord taken beyond its bending capacity. Its utilization is unbounded and has
/// no derivation behind it.
/// </summary>
public sealed record ChordBeyondBendingCapacityResult : IPopupDesignResult
{
	private readonly Expr _utilizationExpr;

	public ChordBeyondBendingCapacityResult()
	{
		// Built once and never derived, so the expression and the ratio both always report
		// positive infinity.
		_utilizationExpr = RatioCheck.Underived(double.PositiveInfinity);
	}

	public Expr UtilizationExpr => _utilizationExpr;

	public double UtilizationRatio => double.PositiveInfinity;
}
