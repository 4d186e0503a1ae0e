using System.Text.Json.Nodes;

namespace ZalroNo.Section.Materials.Services.PersistedLibraries;

/// <summary>What an entry reads as to a person, drawn from its editable fields rather than its id.</summary>
public static class LibraryEntryDisplayName
{
    /// <summary>The stated <c>name</c> of an entry, where the data carries one.</summary>
    public static string? Stated(JsonNode entry) => NameIn(entry as JsonObject);

    /// <summary>The grade name of one grade entry, falling back to the entry's own name.</summary>
    public static string? OfGrade(JsonNode entry) =>
        entry is not JsonObject fields
            ? null
            : NameIn(fields["grade"] as JsonObject) ?? NameIn(fields);

    /// <summary>
    /// Only a string value that is not blank counts as a name. A number, null or whitespace gives
    /// null, so OfGrade falls back to the entry's own name.
    /// </summary>
    private static string? NameIn(JsonObject? fields) =>
        fields?["name"] is JsonValue name && name.TryGetValue<string>(out var text) && !string.IsNullOrWhiteSpace(text) ? text : null;
}
