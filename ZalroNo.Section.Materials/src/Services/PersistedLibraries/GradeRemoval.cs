namespace ZalroNo.Section.Materials.Services.PersistedLibraries;

/// <summary>A grade taken out of a library: the entry, the library it stood in, whether the save landed, and whether the file held it.</summary>
/// <param name="Entry">The removed entry, as it stood.</param>
/// <param name="LibraryId">The library the entry stood in, or <see langword="null"/> where the grades form one list.</param>
/// <param name="Saved"><see langword="true" /> when the save landed; otherwise <see langword="false" />.</param>
/// <param name="WasOnDisk"><see langword="true" /> when the file as last written or read held the entry.</param>
public readonly record struct GradeRemoval<TEntry>(TEntry Entry, string? LibraryId, bool Saved, bool WasOnDisk);
