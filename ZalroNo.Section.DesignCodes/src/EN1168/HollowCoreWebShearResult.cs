/*
 * Record holding the V_Ed force, the calculated V_Rd, their ratio check, transfer data and a T_Ed
 * variable.
 */
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.EN1168;

public sealed record HollowCoreWebShearResult(Force V_Ed, CalcValue<Force> V_Rd, RatioCheck Utilization,
	TransferAtSection Transfer, Var T_Ed) : IPopupDesignResult
{
	/// <summary>
	/// The popup expression and ratio both come from Utilization, so they stay consistent.
	/// </summary>
	public Expr UtilizationExpr => Utilization.Eta;
	
	public double UtilizationRatio => Utilization.Ratio;
}
