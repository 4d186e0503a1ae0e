namespace ZalroNo.Section.DesignCodes.Checks.MemberRows;

using System.Linq;

using ZalroNo.Section.DomainObjects.Expressions;

/// <param name="Side">The ledge the anchor is fixed through.</param>
/// <param name="Hanger">The hanger check.</param>
/// <param name="Shear">The shear-stress check.</param>
/// <param name="Torsion">The torsion-stress check.</param>
public sealed record LedgeHangerResult(
    LedgeSide Side, StepExpr Hanger, StepExpr Shear, StepExpr Torsion) : IPopupDesignResult
{
    /// <summary>The sum of the three subordinate checks.</summary>
    public Expr UtilizationExpr { get; } = new Expr[] { Shear, Torsion }
        .OfType<Expr>()
        .Aggregate((Expr)Hanger, (sum, term) => sum + term);

    /// <summary>The evaluated utilization.</summary>
    public double UtilizationRatio => UtilizationExpr.Evaluate();
}
