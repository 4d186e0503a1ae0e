using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json.Nodes;

using ZalroNo.Persistence;
using ZalroNo.Section.Materials.Services.PersistedLibraries;

namespace ZalroNo.Section.Materials.Models;

/// <summary>
/// Envelope for the user's own reinforcement grades: one document for <b>all</b> of them, not
/// one per grade.
/// </summary>
[Migratable(2)]
public sealed record CustomSteelGradesData
{
    /// <summary>
    /// The key the entries live under on disk and in a migration. Named so that no second
    /// spelling is ever typed; schema 1 files carry this key already, which is why upgrading
    /// their entries in place is the whole migration.
    /// </summary>
    public const string EntriesProperty = "grades";

    public required ImmutableList<SteelLibraryGrade> Grades { get; init; }

    /// <summary>
    /// The display name of one entry, without materializing the grade to read it.
    /// </summary>
    public static string EntryDisplayName(JsonNode entry) =>
        LibraryEntryDisplayName.OfGrade(entry);

    /// <summary>
    /// Version 1 stored the grade's leaves <b>flat</b> on the entry. Every stored grade
    /// upgrades rather than becoming unreadable.
    /// </summary>
    private static JsonNode Migrate_2(JsonNode data)
    {
        // Only an array under the key is upgraded; a missing entries key, or one holding anything
        // else, passes through unchanged.
        if (data[EntriesProperty] is JsonArray grades)
        {
            // Items that are not objects are skipped and left as they are.
            foreach (var entry in grades.OfType<JsonObject>())
            {
                UpgradeFlatEntry(entry);
            }
        }
        return data;
    }

    /// <summary>
    /// Moves the flat leaves of one entry into its nested grade object.
    /// </summary>
    private static void UpgradeFlatEntry(JsonObject entry)
    {
        // An entry that already has a nested grade is left alone, so running the migration twice
        // changes nothing.
        if (entry.ContainsKey("grade"))
        {
            return;
        }

        // Each leaf is removed as it is read, so no flat copy stays beside the nested grade. A
        // missing key gives null.
        JsonNode? take(string key)
        {
            var node = entry[key];
            entry.Remove(key);
            return node;
        }

        // Of the nested leaves, only "bond" gets a default, 0, when absent. Every other absent
        // leaf is stored as null.
        entry["grade"] = new JsonObject
        {
            ["name"] = take("name"),
            ["fyk_MPa"] = take("fyk"),
            // A bare number read its class from its position (0→A, 1→B, 2→C). A class read as
            // text is taken as written; anything else has no class it can name and is not
            // guessed at.
            ["ductility"] =
                DuctilityNode(take("ductility"), take("ductilityClass")),
            ["bond"] = take("bond") ?? 0,
            ["esOverride"] = take("es"),
            ["description"] = take("description"),
        };
    }

    /// <summary>
    /// Both arguments are taken before this runs, so "ductilityClass" is removed even when
    /// "ductility" is present and wins.
    /// </summary>
    private static JsonNode DuctilityNode(JsonNode? ductility, JsonNode? legacyOrdinal)
    {
        if (ductility is not null)
        {
            return ductility;
        }

        string? klass;
        // A missing class, or one stored as an object or array, reaches the "no class" exception
        // below.
        if (legacyOrdinal is JsonValue value)
        {
            // An ordinal outside 0 to 2 throws rather than being mapped to a nearby class.
            if (value.TryGetValue<int>(out var ordinal))
            {
                klass = ordinal switch
                {
                    0 => "A",
                    1 => "B",
                    2 => "C",
                    _ => throw new InvalidOperationException(
                        $"A custom reinforcement grade states the ductility class {ordinal}, which " +
                        "ZalroNo Section has never published."),
                };
            }
            else if (value.TryGetValue<string>(out var written) && written is "A" or "B" or "C")
            {
                klass = written;
            }
            else
            {
                klass = null;
            }
        }
        else
        {
            klass = null;
        }

        // Text other than exactly "A", "B" or "C" ends here, and the exception stops the whole
        // migration.
        if (klass is null)
        {
            throw new InvalidOperationException(
                "A custom reinforcement grade states no ductility class.");
        }

        // The class is stored as the "$type" discriminator of its own object, for example {
        // "$type": "B" }.
        return new JsonObject { ["$type"] = klass };
    }
}
