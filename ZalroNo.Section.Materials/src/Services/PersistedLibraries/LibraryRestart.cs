namespace ZalroNo.Section.Materials.Services.PersistedLibraries;

/// <summary>What a save that could not read its own file left behind: where the unreadable file was kept, and whether the new library landed in its place.</summary>
/// <param name="KeptAs">The name the unreadable file was kept under.</param>
/// <param name="Saved"><see langword="true" /> when the new library landed in the original's place; otherwise <see langword="false" />.</param>
public readonly record struct LibraryRestart(string KeptAs, bool Saved);
