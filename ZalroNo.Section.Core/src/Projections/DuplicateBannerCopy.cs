using System.Linq;

namespace ZalroNo.Section.Core.Projections;

// The design-force and characteristic-load banners both name their duplicates and only the subject word and the reconciliation verb differ, so that grammar lives here once.
public static class DuplicateBannerCopy
{
    // The subject listing caps at three named duplicates - past three the number alone reads.
    public const int MaxNamedDuplicates = 3;

    /// <summary>
    /// The closing question is singular for one duplicate and plural otherwise.
    /// </summary>
    public static string DesignForces(IReadOnlyList<string> duplicateNames, string keeperName) =>
        Subject(duplicateNames, "design forces") +
        $" the same values as \"{keeperName}\" - " +
        (duplicateNames.Count == 1 ? "remove duplicate?" : "remove duplicates?");

    /// <summary>
    /// For example, 2 groups from 5 rows reads "(5 rows → 2 rows)".
    /// </summary>
    public static string DesignForceGroups(int groupCount, int rowsBefore) =>
        $"Found {groupCount} groups of identical design forces ({rowsBefore} rows → {groupCount} rows)";

    public static string CharacteristicLoads(IReadOnlyList<string> duplicateNames, string keeperName) =>
        Subject(duplicateNames, "loads") +
        $" the same values as \"{keeperName}\" - merge into one?";

    public static string CharacteristicLoadGroups(int groupCount, int loadsBefore) =>
        $"Found {groupCount} groups of identical loads ({loadsBefore} loads → {groupCount} loads)";

    // Four or more named duplicates collapse to the plural counted-others shape.
    static string Subject(IReadOnlyList<string> duplicateNames, string plural) => duplicateNames.Count switch
    {
        <= MaxNamedDuplicates and 1 => $@"""{duplicateNames[0]}"" has",
        <= MaxNamedDuplicates => $"{string.Join(", ", duplicateNames.Select(n => $@"""{n}""")) } have",
        _ => $"{duplicateNames.Count} other {plural} have",
    };
}
