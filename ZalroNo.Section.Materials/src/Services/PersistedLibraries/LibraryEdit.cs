namespace ZalroNo.Section.Materials.Services.PersistedLibraries;

/// <summary>A change to a library: the resulting entry, and whether a save behind it landed.</summary>
/// <param name="Entry">The entry as the change left it, whichever way the save turned out.</param>
/// <param name="Saved"><see langword="true" /> when the save landed; otherwise <see langword="false" />.</param>
public readonly record struct LibraryEdit<TEntry>(TEntry Entry, bool Saved);
