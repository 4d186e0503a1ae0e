using System.Collections.Immutable;

namespace ZalroNo.Section.Materials.Services.PersistedLibraries;

/// <summary>The ids of the entries a library file held when it was last written or read.</summary>
public sealed class SavedLibraryContents
{
    private readonly ImmutableHashSet<string> _ids;

    private SavedLibraryContents(ImmutableHashSet<string> ids) => _ids = ids;

    public static SavedLibraryContents Of(IEnumerable<string> ids) => new(ids.ToImmutableHashSet(StringComparer.Ordinal));

    /// <summary>Whether the file held the entry of this id.</summary>
    public bool States(string id) => _ids.Contains(id);
}
