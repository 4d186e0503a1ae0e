using System.Text.Json;

namespace ZalroNo.Section.Materials.Services.PersistedLibraries;

/// <summary>
/// The refusal record beside a library file: the entries moved out of the file, kept as the file
/// wrote them, so that moving them aside never destroys them.
/// </summary>
public static class RefusedEntrySidecar
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    /// <summary>The record beside <paramref name="libraryPath"/>: <c>steel-grades.json</c> keeps <c>steel-grades.refused.json</c>.</summary>
    public static string PathFor(string libraryPath) =>
        Path.Combine(Path.GetDirectoryName(libraryPath) ?? "",
            Path.GetFileNameWithoutExtension(libraryPath) + ".refused" + Path.GetExtension(libraryPath));

    /// <summary>
    /// Adds <paramref name="records"/> after those the record already holds. Throws when the record
    /// cannot be read or written, so the caller leaves the entries where they are.
    /// </summary>
    public static void Append(string path, IEnumerable<SidecarEntry> records)
    {
        var held = File.Exists(path)
            ? JsonSerializer.Deserialize<List<SidecarEntry>>(File.ReadAllText(path), JsonOptions)
              ?? throw new InvalidOperationException($"The refusal record at {path} states null.")
            : [];
        held.AddRange(records);
        File.WriteAllText(path, JsonSerializer.Serialize(held, JsonOptions));
    }
}

/// <summary>One entry moved into the refusal record, with the library it stood in where there are several.</summary>
public sealed record SidecarEntry
{
    public required RefusedLibraryEntry Entry { get; init; }

    /// <summary>The library record the entry stood inside, or <see langword="null"/> for an entry of the file's own list.</summary>
    public string? LibraryId { get; init; }
}
