namespace ZalroNo.Section.Materials.Services.PersistedLibraries;

/// <summary>Why a library file could not be read.</summary>
public abstract record LibraryFileFault
{
    /// <summary>
    /// The private constructor keeps these two faults the only kinds, which both switches in
    /// LibraryRefusalReport match on.
    /// </summary>
    private LibraryFileFault()
    {
    }

    /// <summary>The file could not be opened or parsed at all.</summary>
    public sealed record Unreadable(string ReasonKind, string ReasonDetail) : LibraryFileFault;

    /// <summary>The file is written in a version this build cannot read.</summary>
    public sealed record NewerThanThisBuild(int FileVersion) : LibraryFileFault;
}
