/*
 * Record holding the Tau_Ed and Tau_Rd pressures with their ratio check and transfer data.
 */
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.EN1168;

public sealed record HollowCoreToppedWebShearResult(CalcValue<Pressure> Tau_Ed, CalcValue<Pressure> Tau_Rd,
	RatioCheck Utilization, TransferAtSection Transfer) : IPopupDesignResult
{
	/// <summary>
	/// Both interface members read from Utilization, so the expression and the number always agree.
	/// </summary>
	public Expr UtilizationExpr => Utilization.Eta;
	
	public double UtilizationRatio => Utilization.Ratio;
}
