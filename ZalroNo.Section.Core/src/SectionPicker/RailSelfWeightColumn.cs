using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>
/// The rail column the picker shows for self-weight: the calculated number and nothing else,
/// under the same label for every profile.
/// </summary>
/// <remarks>
/// The weight's citation belongs to the sheet (<see cref="PickedProfileSheet.SelfWeightCitation"/>).
/// </remarks>
public static class RailSelfWeightColumn
{
    public const string Heading = "CALCULATED SELF-WEIGHT";

    public static string For(ProfileSelfWeight selfWeight)
    {
        ArgumentNullException.ThrowIfNull(selfWeight);

        // Only the calculated figure with kg/m appended appears here. The weight's citation stays
        // on the sheet.
        return $"{PickedProfileSheet.CalculatedNumber(selfWeight.Calculated_kg_per_m)} kg/m";
    }
}
