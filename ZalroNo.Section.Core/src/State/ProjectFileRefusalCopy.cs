/*
 * Builds the Refused results a project file is turned away with. Every refusal shares one title
 * and pairs a fixed message for the user with a detail line; version numbers are formatted with
 * the invariant culture, so the detail reads the same in every locale.
 */
using System.Globalization;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The words a project file that cannot be opened is refused in.
/// </summary>
public static class ProjectFileRefusalCopy
{
    private const string Title = "Could not open the project";

    public static ProjectFileRead.Refused NotAProject(string detail) =>
        new(Title, "The file is not a ZalroNo Section project.", detail);

    /// <summary>
    /// For a file at schema 5 read by a build that reads up to 4, the detail is "File schema 5;
    /// this version reads up to schema 4."
    /// </summary>
    public static ProjectFileRead.Refused Newer(int fileVersion, int currentVersion) =>
        new(Title,
            "The project was saved by a newer version of ZalroNo Section. Update the application to open it.",
            string.Format(CultureInfo.InvariantCulture, "File schema {0}; this version reads up to schema {1}.", fileVersion, currentVersion));

    public static ProjectFileRead.Refused Older(int fileVersion, int minimumVersion) =>
        new(Title,
            "The project was saved by a version of ZalroNo Section too old to open.",
            string.Format(CultureInfo.InvariantCulture, "File schema {0}; the oldest schema this version reads is {1}.", fileVersion, minimumVersion));

    public static ProjectFileRead.Refused Unreadable(string detail) =>
        new(Title, "The project file is damaged or holds values this version cannot read.", detail);

    /// <summary>
    /// Only the file name is passed in, so the message names the file without its folder.
    /// </summary>
    public static ProjectFileRead.Refused ReadFailed(string fileName, string detail) =>
        new(Title, $"{fileName} could not be read.", detail);

    /// <summary>A persisted enum ordinal the frozen vocabulary has no name for.</summary>
    public static string UnmappedPersistedValue(string path, int ordinal) =>
        string.Format(CultureInfo.InvariantCulture, "The value {0} at {1} names nothing this version knows.", ordinal, path);
}
