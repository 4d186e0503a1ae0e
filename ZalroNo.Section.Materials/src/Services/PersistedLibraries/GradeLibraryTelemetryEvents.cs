namespace ZalroNo.Section.Materials.Services.PersistedLibraries;

/// <summary>
/// The named, property-less events left by the grade libraries' load handling.
/// </summary>
public static class GradeLibraryTelemetryEvents
{
    // An entry that was refused.
    public const string EntryRefused = "Material.GradeLibraryEntryRefused";

    // The whole file was refused.
    public const string FileRefused = "Material.GradeLibraryFileRefused";

    // A new library was started.
    public const string Restarted = "Material.GradeLibraryRestarted";

    // A save that did not land.
    public const string SaveNotLanded = "Material.GradeLibrarySaveNotLanded";
}
