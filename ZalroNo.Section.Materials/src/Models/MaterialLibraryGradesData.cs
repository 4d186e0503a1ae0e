using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json.Nodes;

using ZalroNo.Persistence;
using ZalroNo.Section.Materials.Services.PersistedLibraries;

namespace ZalroNo.Section.Materials.Models;

/// <summary>
/// Envelope for the user's own concrete grades: one document for <b>all</b> of them, not one
/// per grade.
/// </summary>
///
/// <remarks>
/// Each entry is a grade this user typed, stored under an id.
/// </remarks>
[Migratable(2)]
public sealed record MaterialLibraryGradesData
{
    /// <summary>
    /// The key the entries live under on disk and in a migration. Named so that no second
    /// spelling is ever typed.
    /// </summary>
    public const string EntriesProperty = "grades";

    public required ImmutableList<ConcreteLibraryGrade> Grades { get; init; }

    /// <summary>
    /// The display name of one entry, without materializing the grade to read it.
    /// </summary>
    public static string EntryDisplayName(JsonNode entry) =>
        LibraryEntryDisplayName.OfGrade(entry);

    /// <summary>
    /// A grade's leaves were stored <b>flat</b> on its entry before schema 2. Every stored
    /// grade upgrades rather than becoming unreadable.
    /// </summary>
    internal static void UpgradeFlatEntries(JsonArray grades)
    {
        // Items that are not objects are skipped and left as they are.
        foreach (var entry in grades.OfType<JsonObject>())
        {
            UpgradeFlatEntry(entry);
        }
    }

    private static JsonNode Migrate_2(JsonNode data)
    {
        // Only an array under the key is upgraded; a missing entries key passes through unchanged.
        if (data[EntriesProperty] is JsonArray grades)
        {
            UpgradeFlatEntries(grades);
        }

        return data;
    }

    /// <summary>
    /// Moves the flat leaves of one entry into its nested grade object.
    /// </summary>
    private static void UpgradeFlatEntry(JsonObject entry)
    {
        // An entry that already has a nested grade is left alone, so a second run changes nothing.
        if (entry.ContainsKey("grade"))
        {
            return;
        }

        // Each leaf is removed as it is read, so no flat copy remains. A missing key gives null,
        // which leaves that override unset.
        JsonNode? take(string key)
        {
            var node = entry[key];
            entry.Remove(key);
            return node;
        }

        // No defaults are filled in here. Short keys are renamed, for example "ecu3" becomes
        // "epsilonCu3Override".
        entry["grade"] = new JsonObject
        {
            ["name"] = take("name"),
            ["fck_MPa"] = take("fck"),
            ["fcmOverride"] = take("fcm"),
            ["fctmOverride"] = take("fctm"),
            ["fctk005Override"] = take("fctk005"),
            ["ecmOverride"] = take("ecm"),
            ["epsilonCu3Override"] = take("ecu3"),
            ["description"] = take("description"),
        };
    }
}
