using System.Collections.Immutable;

namespace ZalroNo.Section.Materials.Services.PersistedLibraries;

/// <summary>What a per-entry read of a library file gave: the entries that read, those refused, and a whole-file fault.</summary>
public sealed record PerEntryLibraryRead<TEntry>
{
    /// <summary>The entries that read, in file order.</summary>
    public required ImmutableList<TEntry> Entries { get; init; }

    /// <summary>The entries refused one by one, raw and untouched.</summary>
    public required ImmutableList<RefusedLibraryEntry> Refused { get; init; }

    /// <summary>Set when the document itself could not be read; everything else is then empty.</summary>
    public required LibraryFileFault? Fault { get; init; }
}
