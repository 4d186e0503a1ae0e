using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text.Json;
using ZalroNo.Persistence;
using ZalroNo.Section.Materials.Models;
using ZalroNo.Section.Materials.Services.PersistedLibraries;
using ZalroNo.Telemetry;
using DomainGrade = ZalroNo.Section.DomainObjects.Materials.ReinforcementGrade;
using DomainStandard = ZalroNo.Section.DomainObjects.Materials.StandardMaterials;
using Serilog;

namespace ZalroNo.Section.Materials.Services;

/// <summary>
/// The steel grade set: the built-in library — rows of the published reinforcement standards — plus
/// the engineer's own custom grades on top. The built-in library is rebuilt from those standards on
/// every launch, never persisted; the custom grades are a JSON file (steel-grades.json) in the
/// caller-supplied folder, or %LocalAppData%/ZalroNo/Section by default.
///
/// Each mutation of the custom grade set (<see cref="AddCustomGrade"/>, <see cref="UpdateCustomGrade"/>,
/// <see cref="RemoveCustomGrade"/>) saves the whole set as one document and reports whether the save
/// landed. The file is read per entry: an entry this build cannot deserialise surfaces in
/// <see cref="RefusedEntries"/> rather than emptying the library, and <see cref="MoveRefusedEntriesAside"/>
/// moves it out once the engineer has seen it. A whole-library failure sets <see cref="FileFault"/>;
/// <see cref="StartNewLibrary"/> recovers from it.
/// </summary>
public sealed class SteelGradeService : IGradeLibraryRecovery
{
    private readonly string _storagePath;
    private readonly ITelemetryService _telemetry;
    private readonly LibrarySaveLanding _saveLanding;
    private readonly IReadOnlyList<SteelLibraryGrade> _builtInGrades;
    private ImmutableList<RefusedLibraryEntry> _refusedEntries;
    private ImmutableList<SteelLibraryGrade> _customGrades = ImmutableList<SteelLibraryGrade>.Empty;

    /// <summary>
    /// The ids of the custom grades this service last wrote to or read from disk.
    /// </summary>
    private SavedLibraryContents _savedLibrary;

    private static string DefaultStorageFolder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalroNo", "Section");

    /// <summary>
    /// Fired after any change to the grade set — an add, an update, a restore or a remove. Subscribers
    /// re-read <see cref="GetAllGrades"/>.
    /// </summary>
    public event Action? GradesChanged;

    /// <summary>
    /// The error that made <see cref="SteelGradeService"/> read nothing from the library file, or null
    /// when the file was read — or when there was nothing to read. While non-null the custom grade set
    /// is not written back and the file is left untouched.
    /// </summary>
    public LibraryFileFault? FileFault { get; private set; }

    /// <summary>
    /// Whether saves are failing to land, as the save-landing record reports it.
    /// </summary>
    public bool SavesAreNotLanding => _saveLanding.SavesAreNotLanding;

    /// <summary>
    /// The entries of the file that could not be deserialised as a grade, each held whole with its
    /// refusal. Written back into the file on every save, so none is destroyed.
    /// </summary>
    public IReadOnlyList<RefusedLibraryEntry> RefusedEntries => _refusedEntries;

    public SteelGradeService(ITelemetryService telemetry, string? storageFolder = null)
    {
        // A null folder means the shared LocalAppData folder. The file name is fixed, so two
        // services given one folder share one file.
        _storagePath = Path.Combine(storageFolder ?? DefaultStorageFolder, "steel-grades.json");
        _telemetry = telemetry;
        _saveLanding = new LibrarySaveLanding(_storagePath, telemetry);
        _builtInGrades = BuildBuiltInGrades();
        // Only the constructor reads the file. A whole-file failure comes back as read.Fault and
        // becomes FileFault, which later blocks every write.
        var read = PerEntryLibraryFile.Read<CustomSteelGradesData, SteelLibraryGrade>(
            _storagePath, "grades", document => document.Grades,
            CustomSteelGradesData.EntryDisplayName, JsonOptions);
        _customGrades = read.Entries;
        _refusedEntries = read.Refused;
        FileFault = read.Fault;
        // This snapshot of ids on disk is what RemoveCustomGrade checks. It is refreshed only
        // after a write succeeds.
        _savedLibrary = GradeIdsOnDisk();
        LibraryRefusalReport.Report(_storagePath, FileFault, _refusedEntries, telemetry);
    }

    /// <summary>
    /// The complete grade set: the built-in library followed by the engineer's custom grades.
    /// Duplicates by Name are not guarded.
    /// </summary>
    internal IReadOnlyList<SteelLibraryGrade> GetAllGrades() =>
        [.. _builtInGrades, .. _customGrades];

    /// <summary>The built-in library alone — the bundled grades with nothing read from disk.</summary>
    internal IReadOnlyList<SteelLibraryGrade> GetBuiltInGrades() => _builtInGrades;

    /// <summary>
    /// The engineer's own grades alone — exactly what <see cref="UpdateCustomGrade"/>,
    /// <see cref="RemoveCustomGrade"/> and <see cref="AddCustomGrade"/> accept, so an editor holding a
    /// grade from this set can act on it without a filtering search.
    /// </summary>
    internal IReadOnlyList<SteelLibraryGrade> GetCustomGrades() => _customGrades;

    /// <summary>
    /// The first grade — built-in then custom — whose <c>Name</c> matches, ignoring case, or null.
    /// </summary>
    public SteelLibraryGrade? FindByName(string name) =>
        _builtInGrades.FirstOrDefault(g => string.Equals(g.Grade.Name, name, StringComparison.OrdinalIgnoreCase))
        ?? _customGrades.FirstOrDefault(
            g => string.Equals(g.Grade.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The engineer's custom grade whose definition equals <paramref name="grade"/>, or null. Built-in
    /// grades are never matched. Null also on two or more custom grades sharing the definition: which
    /// one was meant cannot be decided, so none is returned rather than guessing.
    /// </summary>
    public SteelLibraryGrade? FindCustomByDefinition(DomainGrade grade)
    {
        SteelLibraryGrade? match = null;
        foreach (var candidate in _customGrades)
        {
            // Grades are compared by definition, not by id or name.
            if (candidate.Grade != grade) continue;
            // A second match ends the search with null, so ambiguous definitions are never
            // resolved to either one.
            if (match is not null) return null;
            match = candidate;
        }

        return match;
    }

    /// <summary>
    /// Registers a new engineer-owned custom grade. A grade carrying a built-in id gets a fresh one
    /// rather than colliding with the built-in library. Persists and notifies subscribers.
    /// </summary>
    /// <returns>
    /// The added grade and whether the save landed (<see cref="LibraryEdit{TEntry}.SavedSuccessfully"/>).
    /// </returns>
    public LibraryEdit<SteelLibraryGrade> AddCustomGrade(SteelLibraryGrade grade)
    {
        // Only ids with the ordinal "builtin-" prefix are replaced. Other ids are stored as given.
        var stored = grade with
        {
            Id = grade.Id.StartsWith("builtin-", StringComparison.Ordinal) ? Guid.NewGuid().ToString() : grade.Id,
        };
        // Memory changes before the save. If the save fails the grade still stays for this session
        // and listeners are still told, and the caller learns of it only from the saved flag.
        _customGrades = _customGrades.Add(stored);
        var saved = SaveCustomGrades();
        GradesChanged?.Invoke();
        return new LibraryEdit<SteelLibraryGrade>(stored, saved);
    }

    /// <summary>
    /// Replaces the custom grade whose id matches <paramref name="grade"/>'s with it.
    /// </summary>
    /// <returns>
    /// The edit with its save outcome, or <c>null</c> when no grade matches (nothing to update).
    /// </returns>
    public LibraryEdit<SteelLibraryGrade>? UpdateCustomGrade(SteelLibraryGrade grade)
    {
        // Matching is by id, so an update cannot change a grade's id.
        var index = _customGrades.FindIndex(g => g.Id == grade.Id);
        if (index < 0) return null;
        _customGrades = _customGrades.SetItem(index, grade);
        var saved = SaveCustomGrades();
        GradesChanged?.Invoke();
        return new LibraryEdit<SteelLibraryGrade>(grade, saved);
    }

    /// <summary>
    /// Removes the custom grade whose id matches, if any.
    /// </summary>
    /// <returns>
    /// The removal with its save outcome and whether the grade was in the file as last written or read,
    /// or <c>null</c> when no grade with that id exists.
    /// </returns>
    public GradeRemoval<SteelLibraryGrade>? RemoveCustomGrade(string gradeId)
    {
        var existing = _customGrades.FirstOrDefault(g => g.Id == gradeId);
        if (existing is null) return null;

        // This is read before the removal and the save, because a successful save refreshes the
        // snapshot.
        var wasHoldingTheGradeOnDisk = _savedLibrary.States(gradeId);
        _customGrades = _customGrades.Remove(existing);
        var saved = SaveCustomGrades();
        GradesChanged?.Invoke();
        return new GradeRemoval<SteelLibraryGrade>(existing, null, saved, wasHoldingTheGradeOnDisk);
    }

    /// <inheritdoc/>
    /// <remarks>
    /// The grade returns under the id it was held under, and is not added twice.
    /// </remarks>
    public LibraryEdit<SteelLibraryGrade> RestoreCustomGrade(SteelLibraryGrade grade)
    {
        // An id already present is not added again, yet the set is still saved and listeners still
        // notified.
        if (_customGrades.All(g => g.Id != grade.Id))
            _customGrades = _customGrades.Add(grade);
        var saved = SaveCustomGrades();
        GradesChanged?.Invoke();
        return new LibraryEdit<SteelLibraryGrade>(grade, saved);
    }

    /// <summary>
    /// Moves the refused entries out of the library file — first appended to the refusal record beside
    /// it — and then out of this service. The ordering is the crash invariant: an entry is never removed
    /// from the only place it lives. False when the record could not be written or the rewrite did not
    /// land; the entries are then kept in memory.
    /// </summary>
    public bool MoveRefusedEntriesAside()
    {
        // With nothing refused there is nothing to move, so this counts as success without
        // touching either file.
        if (_refusedEntries.Count == 0) return true;
        try
        {
            var recordPath = RefusedEntrySidecar.PathFor(_storagePath);
            var records = new List<SidecarEntry>();
            records.AddRange(
                _refusedEntries.Select(entry => new SidecarEntry { Entry = entry }));
            // The sidecar is written first; if it throws, the entries stay both in the file and in
            // memory.
            RefusedEntrySidecar.Append(recordPath, records);
        }
        catch (Exception exception)
        {
            Log.Warning(exception, "The grades this build could not read were not moved out of {Path}, so they are left in it untouched", _storagePath);
            return false;
        }

        // They are cleared before saving so the rewrite omits them, and put back if the save
        // fails. That includes a save blocked by FileFault.
        var movedAway = _refusedEntries;
        _refusedEntries = [];
        if (SaveCustomGrades()) return true;
        _refusedEntries = movedAway;   // the rewrite did not land: they are still in the file
        return false;
    }

    /// <summary>
    /// Starts a fresh, empty library when <see cref="FileFault"/> is set: moves the unreadable file aside,
    /// clears the fault and saves. Null when nothing was moved aside.
    /// </summary>
    public LibraryRestart? StartNewLibrary()
    {
        // FileFault is cleared only after the file has been moved aside, because WriteCustomGrades
        // refuses to write while it is set.
        var movedAside = GradeLibraryRestart.MoveTheUnreadableFileAside(_storagePath, FileFault, _telemetry);
        if (movedAside is null) return null;
        FileFault = null;
        return new LibraryRestart(movedAside, SaveCustomGrades());
    }

    private SavedLibraryContents GradeIdsOnDisk() =>
        SavedLibraryContents.Of(_customGrades.Select(grade => grade.Id));

    /// <summary>
    /// Every row of the published reinforcement catalogue as a built-in library grade, materialised
    /// fresh. Never persisted.
    /// </summary>
    private static IReadOnlyList<SteelLibraryGrade> BuildBuiltInGrades()
    {
        var grades = new List<SteelLibraryGrade>();
        // The list is rebuilt from the standards on each construction, so built-in ids and rows
        // always follow the running build.
        grades.AddRange(DomainStandard.Reinforcement.Catalogue
            .Select(SteelLibraryGrade.ForBuiltIn));
        return grades;
    }

    /// <summary>
    /// Saves the custom grades to disk and records the outcome with the save-landing record. False when
    /// no save landed.
    /// </summary>
    private bool SaveCustomGrades() => _saveLanding.Record(
        WriteCustomGrades(),
        FileFault is null);

    private bool WriteCustomGrades()
    {
        var fileFault = FileFault;
        // With a fault the file was never read, so writing would replace grades this session does
        // not hold.
        if (fileFault is not null)
        {
            Log.Warning(
                "The custom reinforcement grades at {Path} were not read this session ({Reason}), so the file is left untouched rather than rewritten without them; grades defined this session will not survive a restart",
                _storagePath, LibraryRefusalReport.Describe(fileFault));
            return false;
        }

        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_storagePath)!);
            var data = new CustomSteelGradesData { Grades = _customGrades };
            // Refused entries are spliced back into the "grades" array, so a save never drops
            // them.
            var json = PerEntryLibraryFile.WithRefusedEntries(
                JsonMigrator.Serialize(data, JsonOptions),
                "grades",
                _refusedEntries, JsonOptions);
            File.WriteAllText(_storagePath, json);
            // The snapshot moves only once the write has succeeded. A failed write leaves it
            // showing what the file last held.
            _savedLibrary = GradeIdsOnDisk();
            return true;
        }
        catch (Exception exception)
        {
            Log.Warning(exception, "The custom reinforcement grades could not be written to {Path}; grades defined this session will not survive a restart", _storagePath);
            return false;
        }
    }

    /// <summary>
    /// CamelCase turns the Grades property into "grades", the key passed to Read and
    /// WithRefusedEntries. Enum values are stored by name.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        RespectNullableAnnotations = true,
        Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() },
    };
}
