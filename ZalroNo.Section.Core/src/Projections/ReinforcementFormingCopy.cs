/*
 * Maps each reinforcement forming to display words and to a string key, and maps a key back to a
 * forming by searching the ordered list.
 */
using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The human words for a reinforcement forming — a project's choice and a section's reading of its forming share one vocabulary.
/// </summary>
public static class ReinforcementFormingCopy
{
    /// <summary>
    /// FromKey searches only these four entries, so this order also decides which formings can be
    /// read back from a key.
    /// </summary>
    public static readonly IReadOnlyList<ReinforcementForming> Ordered =
    [
        ReinforcementForming.HotRolled.Anonymous,
        ReinforcementForming.HeatTreated.Anonymous,
        ReinforcementForming.ColdWorked.Anonymous,
        ReinforcementForming.UnspecifiedByStandard.Anonymous
    ];

    private static readonly string ColdWorkedNote =
        $"Halved in compression only where the project's “Cold-worked bar in compression” " +
        $"is set to “{ColdWorkedCompressionCopy.Name(ColdWorkedCompressionSource.OriginRegulation)}”.";

    /// <summary>
    /// Only cold-worked gets a note; every other case yields an empty string, not null.
    /// </summary>
    public static string NoteFor(ReinforcementForming forming) =>
        forming.Match(
            ifHotRolled: "",
            ifHeatTreated: "",
            ifColdWorked: ColdWorkedNote,
            ifUnspecified: "");

    /// <summary>
    /// Keys are the case names taken with nameof, so renaming a case changes its key. An unknown
    /// key makes FromKey return null.
    /// </summary>
    public static string Key(ReinforcementForming forming) =>
        forming.Match(nameof(ReinforcementForming.HotRolled), nameof(ReinforcementForming.HeatTreated), nameof(ReinforcementForming.ColdWorked), nameof(ReinforcementForming.UnspecifiedByStandard));

    public static ReinforcementForming? FromKey(string key) =>
        Ordered.FirstOrDefault(f => Key(f) == key);
}
