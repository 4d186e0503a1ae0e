using ZalroNo.DesignCodes.Eurocode2.Materials;

namespace ZalroNo.DesignCodes.Sustainability;

/// <summary>
/// The register of indicative market costs (July 2026) the design search prices a seeded rate
/// from: a cubic metre of concrete by strength class, a kilogram of rebar by grade. This build
/// carries no figures in the register, so every lookup finds none and the rate stays unresolved
/// until the engineer enters one.
/// </summary>
public static class IndicativeMarketCosts_2026_07
{
    /// <summary>The listed cost of a cubic metre of concrete of this class; null when none is listed.</summary>
    public static double? TryConcreteCostPerM3(ConcreteStrengthClass strengthClass) => null;

    /// <summary>The listed cost of a kilogram of rebar of this grade; null when none is listed.</summary>
    public static double? TryRebarCostPerKg(string steelGradeName) => null;
}
