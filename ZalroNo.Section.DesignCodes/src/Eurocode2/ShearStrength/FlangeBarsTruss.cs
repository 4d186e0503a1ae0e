using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// The reinforcement-yield and concrete-crushing outcomes of the EN 1992-1-1 §6.2.4 flange truss, together with the strut angle they use.
/// </summary>
/// <param name="CotThetaF">The cotangent of the flange strut angle θ_f.</param>
/// <param name="CotThetaFWasClamped">Whether cot θ_f was held at a limit.</param>
/// <param name="SteelResistance">v_Rd,f,u, N/mm², the reinforcement yield outcome.</param>
/// <param name="CrushingResistance">v_Rd,f,max, N/mm², the crushing outcome.</param>
public sealed record FlangeBarsTruss(double CotThetaF, bool CotThetaFWasClamped, CalcValue<Pressure> SteelResistance, CalcValue<Pressure> CrushingResistance);
