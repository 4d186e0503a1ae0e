namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// The units every kg CO2e figure a design carries is written in.
/// <see cref="MoneyUnit"/> says the same for SEK.
/// </summary>
public static class Co2Unit {
    /// <summary>
    /// Every public unit is built on this; for example, PerMetre reads "kg CO₂e/m". Changing it
    /// here changes all four.
    /// </summary>
    private const string Gwp = "kg CO₂e";

    /// <summary>The unit each kg CO2e figure is written in, framed to one metre.</summary>
    public const string PerMetre = Gwp + "/m";

    /// <summary>The unit per kilogram of material.</summary>
    public const string PerKilogram = Gwp + "/kg";

    /// <summary>The unit per tonne of material.</summary>
    public const string PerTonne = Gwp + "/ton";

    /// <summary>The unit per cubic metre of material.</summary>
    public const string PerCubicMetre = Gwp + "/m³";
}
