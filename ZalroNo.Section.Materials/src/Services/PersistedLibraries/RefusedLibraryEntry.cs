namespace ZalroNo.Section.Materials.Services.PersistedLibraries;

/// <summary>
/// One entry of a library file that this build could not read, held exactly as the file wrote it,
/// so a save can put it back where it stood.
/// </summary>
public sealed record RefusedLibraryEntry
{
    /// <summary>The entry's position in its own array of the file.</summary>
    public required int Index { get; init; }

    /// <summary>The entry's JSON as it stands in the file.</summary>
    public required string RawJson { get; init; }

    /// <summary>What the entry reads as to a person, or <see langword="null"/> where it names nothing.</summary>
    public required string? DisplayName { get; init; }

    /// <summary>The kind of the refusal (the exception's type name), which telemetry counts by.</summary>
    public required string ReasonKind { get; init; }

    /// <summary>Why the entry was refused, in the reader's own words.</summary>
    public required string ReasonDetail { get; init; }
}
