using System.Collections.Immutable;
using System.IO;
using System.Reactive.Subjects;
using System.Text.Json;
using System.Text.Json.Serialization;
using ZalroNo.Persistence;
using ZalroNo.Section.Materials.Services.PersistedLibraries;
using ZalroNo.Telemetry;
using Serilog;

namespace ZalroNo.Section.Core.StrandPatterns;

/// <summary>
/// Saved prestressing-strand patterns: named, geometry-only snapshots of a prestressed layout a designer can reapply to a section as often as they like. One library
/// shared across every project, persisted as the same stamped document the other material libraries use; <see cref="Patterns"/> re-emits on every change, so anything
/// showing the library is just subscribed to it.
///
/// Every operation here is bounded on purpose: saving, renaming, and deleting rewrite one small file synchronously on the caller's thread and return whether the write
/// landed, and the file is read exactly once, at construction.
/// </summary>
public sealed class StrandPatternLibraryService
{
    /// <summary>
    /// These options shape the file on disk, the export and the import read, and StatesTheSame
    /// compares patterns by their JSON under them. Changing naming or converters changes both the
    /// stored format and what counts as an unchanged pattern on import.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        RespectNullableAnnotations = true,
        Converters = { new JsonStringEnumConverter() }
    };

    private readonly string _storagePath;

    private readonly LibrarySaveLanding _saveLanding;

    private readonly ImmutableList<RefusedLibraryEntry> _refusedEntries;

    private readonly BehaviorSubject<ImmutableList<SavedStrandPattern>> _patterns;

    private static string DefaultStorageFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ZalroNo",
        "Section");

    public StrandPatternLibraryService(ITelemetryService telemetry, string? storageFolder = null)
    {
        // The file name is fixed. A null folder falls back to the per-user local application data
        // folder.
        _storagePath = Path.Combine(storageFolder ?? DefaultStorageFolder, "strand-patterns.json");
        _saveLanding = new LibrarySaveLanding(_storagePath, telemetry);
        // This is the only read of the file. An entry that won't read on its own is set aside into
        // Refused rather than failing the whole file; a whole-file problem comes back as Fault.
        PerEntryLibraryRead<SavedStrandPattern> opened = PerEntryLibraryFile.Read<SavedStrandPatternsData, SavedStrandPattern>(
            _storagePath, "patterns", document => document.Patterns, SavedStrandPatternsData.EntryDisplayName, JsonOptions);
        _patterns = new BehaviorSubject<ImmutableList<SavedStrandPattern>>(opened.Entries);
        _refusedEntries = opened.Refused;
        FileFault = opened.Fault;
        // Reported once here, so later saves only log their own write outcome.
        LibraryRefusalReport.Report(_storagePath, FileFault, _refusedEntries, telemetry);
    }

    /// <summary>The saved patterns in library order, and again on every save, rename, or delete. The current library on subscribe.</summary>
    public IObservable<ImmutableList<SavedStrandPattern>> Patterns => _patterns;

    /// <summary>The current saved patterns in library order, for code that needs a value rather than a stream.</summary>
    public ImmutableList<SavedStrandPattern> Current => _patterns.Value;

    /// <summary>
    /// Why the file was not read this session, when it was there to read but could not be: malformed, or written by a newer version than this understands. While set the
    /// library starts empty, nothing is written to disk, and a save reports failure: the file is never overwritten with data this session could not read.
    /// </summary>
    public LibraryFileFault? FileFault { get; }

    /// <summary>
    /// True while the saves recorded this session have not all landed on disk: a save couldn't be written, or the file couldn't be read this session and was left untouched.
    /// </summary>
    public bool SavesAreNotLanding => _saveLanding.SavesAreNotLanding;

    /// <summary>
    /// The pattern entries in the file this service reads and rewrites that wouldn't read in this version's terms (removed or reshaped values), kept verbatim and written
    /// back unchanged on every save so this version's rewrite of the file can't destroy what a later one can still read. Not part of <see cref="Patterns"/>.
    /// </summary>
    public IReadOnlyList<RefusedLibraryEntry> RefusedEntries => _refusedEntries;

    /// <summary>How many entries the file holds this session: the readable patterns plus the refused ones. 0 when the file was absent or wholly unreadable.</summary>
    public int EntryCount => _patterns.Value.Count + _refusedEntries.Count;

    /// <summary>
    /// Adds a pattern to the end of the library and writes it through.
    /// </summary>
    /// <returns>Whether the pattern landed on disk.</returns>
    public bool Save(SavedStrandPattern pattern)
    {
        ArgumentNullException.ThrowIfNull(pattern);
        // The in-memory list and every subscriber move on before the write. A failed write leaves
        // the pattern showing for this session, and the return value is the only sign it didn't
        // persist.
        _patterns.OnNext(_patterns.Value.Add(pattern));
        // Each outcome goes through the landing record so SavesAreNotLanding stays true after any
        // failed write.
        return _saveLanding.Record(Write(), attempted: FileFault is null);
    }

    /// <summary>
    /// Renames the pattern with the given id and writes it through. A no-op returning <c>false</c> (no write) when there is no such pattern.
    /// </summary>
    /// <returns>Whether there was such a pattern and it landed on disk.</returns>
    public bool Rename(Guid id, string newName)
    {
        // The name is checked before the lookup, so a blank name throws even for an id that isn't
        // held.
        ArgumentException.ThrowIfNullOrWhiteSpace(newName);
        int index = _patterns.Value.FindIndex(p => p.Id == id);
        if (index < 0)
        {
            return false;
        }

        // The with-copy keeps the id and every other field, and SetItem keeps the pattern's place
        // in library order.
        _patterns.OnNext(_patterns.Value.SetItem(index, _patterns.Value[index] with { Name = newName }));
        return _saveLanding.Record(Write(), attempted: FileFault is null);
    }

    /// <summary>
    /// Removes the pattern with the given id and writes it through; a no-op returning false when there is no such pattern.
    /// </summary>
    /// <returns>Whether there was such a pattern and it landed on disk.</returns>
    public bool Delete(Guid id)
    {
        int index = _patterns.Value.FindIndex(p => p.Id == id);
        if (index < 0)
        {
            return false;
        }

        // Only readable patterns can be removed; refused entries are still written back by
        // Serialized.
        _patterns.OnNext(_patterns.Value.RemoveAt(index));
        return _saveLanding.Record(Write(), attempted: FileFault is null);
    }

    /// <summary>
    /// Writes the library to <paramref name="path"/>, stamped as an ZalroNo library file ready to import on another machine. The file is written the same way a save
    /// writes this service's own file, so the entries this version couldn't read are carried along verbatim. Refused outright while this service's own file couldn't be
    /// read this session.
    /// </summary>
    /// <returns>Whether the file was written; a file that could not be written is logged and reported as false.</returns>
    public bool Export(string path)
    {
        LibraryFileFault? fault = FileFault;
        if (fault is not null)
        {
            // WHY: there is no clean library to export from while the own file is what couldn't be read, so this refuses outright rather than writing an empty
            // library that reads like a successful backup.
            Log.Warning(
                "The saved strand patterns at {Path} were not read this session ({Reason}), so there is no library to export",
                _storagePath,
                LibraryRefusalReport.Describe(fault));
            return false;
        }

        try
        {
            // This bypasses Write and the landing record, so an export failure never sets
            // SavesAreNotLanding. No directory is created, so a missing target folder throws here
            // and comes back as false.
            File.WriteAllText(path, ZalroNoLibraryFile.WithKind(Serialized(), ZalroNoLibraryKind.StrandPatterns, JsonOptions));
            return true;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "The saved strand patterns could not be exported to {Path}", path);
            return false;
        }
    }

    /// <summary>
    /// Merges the patterns saved at <paramref name="path"/> into this service's own library: a pattern it doesn't hold yet (by id) is added, one it does hold with a different
    /// configuration in any field replaces what it was held as, and one it already holds unchanged is skipped, so importing a file this service itself exported changes nothing.
    /// </summary>
    /// <returns>
    /// Refused when the file couldn't be opened as a strand-pattern library file, or when the patterns within couldn't be read this session (malformed, or written by a newer
    /// version); otherwise merged, with the counts and whether the change landed on disk. A pattern inside the file that wouldn't read in this version is set aside and counted
    /// on its own (<see cref="StrandPatternImport.Merged.CouldNotBeRead"/>) rather than failing the whole import.
    /// </returns>
    public StrandPatternImport Import(string path)
    {
        // A file that couldn't be opened as a library file never reaches Merge, so this library
        // stays as it was.
        return ZalroNoLibraryFile.Open<SavedStrandPatternsData>(path) switch
        {
            ZalroNoLibraryFileOpen.Refused refused => new StrandPatternImport.Refused(refused.Reason),
            ZalroNoLibraryFileOpen.Opened file => Merge(file)
        };
    }

    private StrandPatternImport Merge(ZalroNoLibraryFileOpen.Opened file)
    {
        // Only the strand-pattern kind maps to a key; an opened file of any other kind would throw
        // a SwitchExpressionException here rather than return Refused.
        string key = file.Kind switch
        {
            ZalroNoLibraryKind.StrandPatterns => "patterns"
        };
        PerEntryLibraryRead<SavedStrandPattern> incoming = PerEntryLibraryFile.ReadEntries<SavedStrandPatternsData, SavedStrandPattern>(
            file.Root, key, document => document.Patterns, SavedStrandPatternsData.EntryDisplayName, JsonOptions);
        if (incoming.Fault is { } readFault)
        {
            // WHY: the file wasn't there to read as this kind at all, so there's nothing to classify or count pattern by pattern.
            return new StrandPatternImport.Refused(new ZalroNoLibraryRefusal.FileFault(readFault));
        }

        // Changes build on a local list so subscribers get one emission for the whole import, or
        // none when nothing changed.
        ImmutableList<SavedStrandPattern> merged = _patterns.Value;
        int added = 0;
        int updated = 0;
        foreach (SavedStrandPattern entry in incoming.Entries)
        {
            // The lookup runs against the growing merged list, so a repeated id inside the file
            // matches its own earlier copy. If ids X and X differ, the first is added (added 1)
            // and the second replaces it (updated 1).
            int existing = merged.FindIndex(held => held.Id == entry.Id);
            if (existing < 0)
            {
                merged = merged.Add(entry);
                added++;
                continue;
            }

            // Any serialized field counts, including the name, so a renamed pattern with the same
            // id is an update.
            if (StatesTheSame(merged[existing], entry))
            {
                continue;
            }

            // A replacement takes the held pattern's position, and new ones go to the end.
            merged = merged.SetItem(existing, entry);
            updated++;
        }

        if (added == 0 && updated == 0)
        {
            // WHY NOT WRITE: nothing this file held that this library doesn't already, so rewriting its own file would land the exact same bytes for no reason.
            return Merged(added, updated, incoming.Refused.Count, landed: true);
        }

        _patterns.OnNext(merged);
        // Entries unreadable in the imported file are only counted. They are not added to this
        // library's refused entries, so they don't reach its own file.
        return Merged(added, updated, incoming.Refused.Count, landed: _saveLanding.Record(Write(), attempted: FileFault is null));
    }

    private static bool StatesTheSame(SavedStrandPattern held, SavedStrandPattern incoming)
        => JsonSerializer.Serialize(held, JsonOptions) == JsonSerializer.Serialize(incoming, JsonOptions);

    private static StrandPatternImport.Merged Merged(int added, int updated, int couldNotBeRead, bool landed)
        => new()
        {
            Added = added,
            Updated = updated,
            CouldNotBeRead = couldNotBeRead,
            Landed = landed
        };

    /// <summary>
    /// Readable patterns are serialized first, then the refused entries are spliced back under the
    /// same "patterns" key, so both the own file and an export carry them.
    /// </summary>
    private string Serialized() => PerEntryLibraryFile.WithRefusedEntries(
        JsonMigrator.Serialize(new SavedStrandPatternsData { Patterns = _patterns.Value }, JsonOptions), "patterns", _refusedEntries, JsonOptions);

    private bool Write()
    {
        LibraryFileFault? fault = FileFault;
        if (fault is not null)
        {
            // WHY: writing back the patterns this session read because the real file could not be read would silently overwrite it with a reset library.
            Log.Warning(
                "The saved strand patterns at {Path} were not read this session ({Reason}), so the file is left untouched rather than rewritten without them; "
                + "patterns saved this session will not survive a restart",
                _storagePath,
                LibraryRefusalReport.Describe(fault));
            return false;
        }

        try
        {
            // The folder may not exist before the first save; the path always has a directory part
            // because it was combined from a folder and a file name.
            Directory.CreateDirectory(Path.GetDirectoryName(_storagePath)!);
            // The whole file is rewritten from the current list on every change.
            File.WriteAllText(_storagePath, Serialized());
            return true;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "The saved strand patterns could not be written to {Path}; patterns saved this session will not survive a restart", _storagePath);
            return false;
        }
    }
}
