namespace ZalroNo.Section.Materials.Services.PersistedLibraries;

/// <summary>
/// The engineer's two recoveries after a refused grade library.
/// </summary>
public interface IGradeLibraryRecovery
{
    /// <summary>
    /// Keep the valid entries and move the refused ones to a recovery copy.
    /// </summary>
    /// <returns>
    /// <see langword="true"/> when the refused entries were moved aside;
    /// otherwise <see langword="false"/>.
    /// </returns>
    bool MoveRefusedEntriesAside();

    /// <summary>
    /// Start a new library: <see langword="null"/> when nothing is pending,
    /// otherwise how the restart went.
    /// </summary>
    LibraryRestart? StartNewLibrary();
}
