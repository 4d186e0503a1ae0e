using ZalroNo.Section.DomainObjects.Expressions;

using ZalroNo.Section.DesignCodes.Checks;

using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// The flange verification of a reinforced web-flange junction.
/// </summary>
/// <param name="CotThetaF">The cotangent of the flange strut angle.</param>
/// <param name="CotThetaFWasClamped">Whether cot θ_f was held at a limit.</param>
/// <param name="SteelResistance">v_Rd,f,u, N/mm², the reinforcement yield outcome of Eq (6.21).</param>
/// <param name="CrushingResistance">v_Rd,f,max, N/mm², the concrete crushing outcome of Eq (6.22).</param>
public sealed record ReinforcedWebFlangeShearResult(CalcValue<Pressure> LongitudinalShearStress, Length FlangeThickness, CalcValue<Pressure> ExemptionLimit, double CotThetaF, bool CotThetaFWasClamped, CalcValue<Pressure> SteelResistance, CalcValue<Pressure> CrushingResistance, CalcValue<Pressure> Resistance, RatioCheck Utilization) : WebFlangeShearResult(LongitudinalShearStress, FlangeThickness, ExemptionLimit, Resistance, Utilization)
{
    /// <summary>
    /// Whether concrete crushing gives the lower resistance and so governs.
    /// </summary>
    public bool CrushingGoverns => CrushingResistance.Megapascals < SteelResistance.Megapascals;
}
