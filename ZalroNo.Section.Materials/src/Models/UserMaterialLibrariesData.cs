using System.Collections.Immutable;
using System.Linq;
using System.Text.Json.Nodes;
using ZalroNo.Persistence;
using ZalroNo.Section.Materials.Services.PersistedLibraries;

namespace ZalroNo.Section.Materials.Models;

/// <summary>
/// Every persisted material library the engineer has defined, with each
/// library's grades.
/// </summary>
[Migratable(2)]
public sealed record UserMaterialLibrariesData
{
    /// <summary>The name of <see cref="Libraries"/>.</summary>
    public const string EntriesProperty = "libraries";

    public required ImmutableList<ConcreteLibrary> Libraries { get; init; }

    /// <summary>
    /// An entry's stated grade name.
    /// </summary>
    public static string EntryDisplayName(JsonNode entry)
    {
        // The name as stated in the raw entry, before any version upgrade.
        return LibraryEntryDisplayName.Stated(entry);
    }

    /// <summary>
    /// Rewrites each library's flat grade entries into the shape version 2's
    /// reader requires.
    /// </summary>
    private static JsonNode Migrate_2(JsonNode data)
    {
        // A document without a "libraries" array is passed on unchanged rather than refused.
        if (data[EntriesProperty] is not JsonArray libraries)
        {
            return data;
        }

        // Library entries that are not objects, or whose "grades" is missing or not an array, are
        // skipped.
        foreach (var grades in libraries
                     .OfType<JsonObject>()
                     .Select(library => library["grades"])
                     .OfType<JsonArray>())
        {
            MaterialLibraryGradesData.UpgradeFlatEntries(grades);
        }

        // The same node comes back, so any upgrade must happen on the grades arrays inside it.
        return data;
    }
}
