using System.Text.Json.Serialization;
using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Materials.Models;

/// <summary>
/// A grade from the steel grade libraries, for the grade editor's picker: the
/// grade with its identity, which library it came from, and whether it is one
/// of the bundled grades rather than a user library's own. Built-ins carry
/// their lower-cased name behind a <c>builtin-</c> prefix as the id.
/// </summary>
public sealed record SteelLibraryGrade
{
    /// <summary>
    /// Any id starting with "builtin-" makes IsBuiltIn true, so a user library's own ids must not
    /// begin with that prefix.
    /// </summary>
    public required string Id { get; init; }

    /// <summary>
    /// Not required, so a grade built without it keeps the type's default value.
    /// </summary>
    public MaterialLibrary? Library { get; init; }

    public required ReinforcementGrade Grade { get; init; }

    /// <summary>
    /// Whether this is one of the bundled grades rather than a user library's
    /// own, told apart by the <c>builtin-</c> prefix of its id.
    /// </summary>
    [JsonIgnore]
    public bool IsBuiltIn => Id.StartsWith("builtin-", StringComparison.Ordinal);

    /// <summary>
    /// The picker row for a <paramref name="published"/> built-in grade.
    /// </summary>
    public static SteelLibraryGrade ForBuiltIn(PublishedGrade published)
    {
        // A published grade named "B500B" gets the id "builtin-b500b". Names differing only in
        // case give the same id.
        return new SteelLibraryGrade()
        {
            Id = "builtin-" + published.Grade.Name.ToLowerInvariant(),
            Grade = published.Grade,
            Library = published.Library,
        };
    }
}
