using Serilog;
using ZalroNo.Telemetry;

namespace ZalroNo.Section.Materials.Services.PersistedLibraries;

/// <summary>Keeps an unreadable library file under another name, so a new library can start in its place.</summary>
public static class GradeLibraryRestart
{
    /// <summary>
    /// Renames the file at <paramref name="path"/> to a free <c>name.unreadable[-n].ext</c> beside it and
    /// reports the restart. <see langword="null"/> when there is no unreadable file to move (no fault, or a
    /// file from a newer build, which is left alone) or when the move failed.
    /// </summary>
    /// <returns>The name the unreadable file was kept as.</returns>
    public static string? MoveTheUnreadableFileAside(string path, LibraryFileFault? fault, ITelemetryService? telemetry)
    {
        if (fault is not LibraryFileFault.Unreadable unreadable)
        {
            return null;
        }

        try
        {
            var folder = Path.GetDirectoryName(path) ?? "";
            var stem = Path.GetFileNameWithoutExtension(path) + ".unreadable";
            var extension = Path.GetExtension(path);
            var keptAs = Path.Combine(folder, stem + extension);
            for (var n = 2; File.Exists(keptAs); n++)
            {
                keptAs = Path.Combine(folder, $"{stem}-{n}{extension}");
            }

            File.Move(path, keptAs);
            LibraryRefusalReport.ReportRestart(path, keptAs, unreadable, telemetry);
            return keptAs;
        }
        catch (Exception exception)
        {
            Log.Warning(exception, "The unreadable library file at {Path} could not be moved aside, so no new library was started", path);
            return null;
        }
    }
}
