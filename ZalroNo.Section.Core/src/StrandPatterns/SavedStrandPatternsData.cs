using System.Collections.Immutable;
using System.Text.Json.Nodes;
using ZalroNo.Persistence;
using ZalroNo.Section.Materials.Services.PersistedLibraries;

namespace ZalroNo.Section.Core.StrandPatterns;

/// <summary>
/// The user's kept strand patterns, as written to disk.
/// The <see cref="MigratableAttribute" /> marks the document version this record stands at
/// for the persistence layer's migrations.
/// </summary>
[Migratable(2)]
public sealed record SavedStrandPatternsData
{
    /// <summary>
    /// This names the property that holds the entries in the written document. Files written under
    /// another name won't be read by it.
    /// </summary>
    public const string EntriesProperty = "patterns";
    private readonly ImmutableList<SavedStrandPattern> _patterns;
    public required ImmutableList<SavedStrandPattern> Patterns
    {
        get => _patterns;
        // The list is not validated here. Null or duplicate-id patterns pass through unchanged.
        init => _patterns = value;
    }

    /// <summary>The name to show for one entry of the kept patterns — the name its file stated,
    /// or the id it is kept under when none is stated.</summary>
    public static string EntryDisplayName(JsonNode entry) => LibraryEntryDisplayName.Stated(entry);
}
