namespace ZalroNo.DesignCodes.Sustainability;

/// <summary>
/// Miljöpåverkan och materialkostnad per material för beräkning av CO₂e och kostnad.
/// </summary>
public sealed record MaterialImpactFactors
{
    /// <summary>
    /// Miljöpåverkan för armeringsstål [kg CO₂e/kg].
    /// </summary>
    public required double SteelCo2PerKg { get; init; }

    /// <summary>
    /// Miljöpåverkan för betong [kg CO₂e/m³].
    /// </summary>
    public required double ConcreteCo2PerM3 { get; init; }

    /// <summary>Materialkostnad armering [kr/kg].</summary>
    public required double SteelCostPerKg { get; init; }

    /// <summary>Materialkostnad betong [kr/m³].</summary>
    public required double ConcreteCostPerM3 { get; init; }
}
