using System.Globalization;
using ZalroNo.Telemetry;
using Serilog;

namespace ZalroNo.Section.Materials.Services.PersistedLibraries;

/// <summary>How a library file that would not open, or entries within one that would not read, is made known rather than swallowed: a log warning, and a telemetry event to match. Nothing of the file is touched here.</summary>
public static class LibraryRefusalReport
{
    /// <summary>Reports the file that would not open, when that is what happened, one log line per refused entry, and one telemetry event per kind of refusal.</summary>
    /// <param name="telemetry">Where the report lands, or <see langword="null" /> where there is no telemetry.</param>
    public static void Report(string path, LibraryFileFault? fault, IReadOnlyList<RefusedLibraryEntry> refused, ITelemetryService? telemetry)
    {
        // A null fault means the file opened; then only its refused entries, if any, are reported.
        if (fault is not null)
            Log.Warning("The library file at {Path} could not be read ({Reason}); it is left untouched and nothing of it is offered this session", path, Describe(fault));

        // Every refused entry is logged by its position, even though telemetry only sees a count
        // per kind.
        foreach (var entry in refused)
            Log.Warning("The entry at position {Index} of its list in {Path} was refused ({Reason}); it stays in the file exactly as written and is not offered this session", entry.Index, path, entry.ReasonDetail);

        // The logging comes first and stays outside this guard, so a telemetry service that throws
        // can neither stop the warnings nor reach the caller.
        try
        {
            if (fault is not null && telemetry is not null)
            {
                // Only the file name goes to telemetry, never the full path.
                telemetry.TrackEvent("Material.GradeLibraryFileRefused", new Dictionary<string, string> { ["File"] = Path.GetFileName(path), ["Reason"] = ReasonKindOf(fault) });
            }

            // There is one event per reason kind, not per entry. Three entries refused for one
            // kind and one for another give two events, counted 3 and 1. An empty list sends none.
            foreach (var group in refused.GroupBy(entry => entry.ReasonKind))
            {
                if (telemetry is not null)
                {
                    telemetry.TrackEvent("Material.GradeLibraryEntryRefused", new Dictionary<string, string>
                    {
                        ["File"] = Path.GetFileName(path),
                        ["Reason"] = group.Key,
                        ["Count"] = group.Count().ToString(CultureInfo.InvariantCulture),
                    });
                }
            }
        }
        catch (Exception exception)
        {
            Log.Warning(exception, "A refused library entry could not be reported to telemetry");
        }
    }

    /// <summary>
    /// The report for a library file that could not be read, was kept under another name, and had a new library started in its place.
    /// </summary>
    /// <param name="keptAs">The file the unreadable library was kept as.</param>
    /// <param name="telemetry">Where the report lands, or <see langword="null" /> where there is no telemetry.</param>
    public static void ReportRestart(string path, string keptAs, LibraryFileFault.Unreadable fault, ITelemetryService? telemetry)
    {
        Log.Warning("The library file at {Path} could not be read ({Reason}), so it was kept as {KeptAs} and a new library started in its place", path, fault.ReasonDetail, keptAs);

        // As in Report, a telemetry failure is logged and never passed to the caller.
        try
        {
            telemetry?.TrackEvent("Material.GradeLibraryRestarted", new Dictionary<string, string> { ["File"] = Path.GetFileName(path), ["Reason"] = fault.ReasonKind });
        }
        catch (Exception exception)
        {
            Log.Warning(exception, "A grade library restart could not be reported to telemetry");
        }
    }

    /// <summary>
    /// The report for a save that could not write the file, so changes made this session will not survive a restart.
    /// </summary>
    public static void ReportSaveNotLanded(string path, ITelemetryService? telemetry)
    {
        Log.Warning("The library file at {Path} would not take a write, so grades defined or changed this session will not survive a restart", path);

        try
        {
            telemetry?.TrackEvent("Material.GradeLibrarySaveNotLanded", new Dictionary<string, string> { ["File"] = Path.GetFileName(path) });
        }
        catch (Exception exception)
        {
            Log.Warning(exception, "A grade library save that did not land could not be reported to telemetry");
        }
    }

    /// <summary>
    /// The newer-version fault carries no kind of its own, so a fixed one names it. Unreadable
    /// faults pass their own kind through.
    /// </summary>
    private static string ReasonKindOf(LibraryFileFault fault) => fault switch
    {
        LibraryFileFault.NewerThanThisBuild => "NewerThanThisBuild",
        LibraryFileFault.Unreadable unreadable => unreadable.ReasonKind,
    };

    /// <summary>What a library file's fault reads as to a person.</summary>
    public static string Describe(LibraryFileFault fault) => fault switch
    {
        LibraryFileFault.NewerThanThisBuild versioned => $"version {versioned.FileVersion} is newer than this build reads",
        LibraryFileFault.Unreadable unreadable => unreadable.ReasonDetail,
    };
}
