namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// The unit every money figure a design carries is written in, held in one
/// place so every surface reads the same money in the same units.
/// </summary>
public static class MoneyUnit {
    /// <summary>
    /// All three units build on this; for example, PerKilogram reads "SEK/kg". A change of currency
    /// is made here only.
    /// </summary>
    private const string Currency = "SEK";

    /// <summary>The unit each money figure is written in, framed to one metre.</summary>
    public const string PerMetre = Currency + "/m";

    /// <summary>The unit a steel content is priced in.</summary>
    public const string PerKilogram = Currency + "/kg";

    /// <summary>The unit a concrete content is priced in.</summary>
    public const string PerCubicMetre = Currency + "/m³";
}
