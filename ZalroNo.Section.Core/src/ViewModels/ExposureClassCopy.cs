using ZalroNo.DesignCodes.Eurocode2.Durability;

namespace ZalroNo.Section.Core.ViewModels;

/// <summary>
/// The fixed English exposure-class option vocabulary: each
/// <see cref="ExposureClass"/> value with its code, environmental condition
/// and attack mechanism, in the order the options are offered.
/// </summary>
public static class ExposureClassCopy
{
    /// <summary>The label of the equivalent water/cement-ratio value.</summary>
    public const string EquivalentWaterCementRatioName = "Equivalent w/c ratio";

    /// <summary>
    /// The single source of the option vocabulary, so the pairings and their
    /// order cannot drift.
    /// </summary>
    public static IReadOnlyList<ExposureClassItem> Items { get; } =
    [
        new(ExposureClass.X0, "X0", "Very dry", "No risk"),
        new(ExposureClass.XC1, "XC1", "Dry or permanently wet", "Carbonation"),
        new(ExposureClass.XC2, "XC2", "Wet, rarely dry", "Carbonation"),
        new(ExposureClass.XC3, "XC3", "Moderate humidity", "Carbonation"),
        new(ExposureClass.XC4, "XC4", "Cyclic wet and dry", "Carbonation"),
        new(ExposureClass.XD1, "XD1", "Moderate humidity", "Chloride (non-marine)"),
        new(ExposureClass.XD2, "XD2", "Wet, rarely dry", "Chloride (non-marine)"),
        new(ExposureClass.XD3, "XD3", "Cyclic wet and dry", "Chloride (non-marine)"),
        new(ExposureClass.XS1, "XS1", "Airborne salt", "Chloride (marine)"),
        new(ExposureClass.XS2, "XS2", "Submerged", "Chloride (marine)"),
        new(ExposureClass.XS3, "XS3", "Tidal / splash", "Chloride (marine)"),
    ];
}
