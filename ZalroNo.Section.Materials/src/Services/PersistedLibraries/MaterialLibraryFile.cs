using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using ZalroNo.Section.Materials.Models;
using ZalroNo.Persistence;

namespace ZalroNo.Section.Materials.Services.PersistedLibraries;

/// <summary>
/// Reads the material library file: entry by entry, so one damaged concrete grade
/// costs that grade instead of refusing the whole file
/// ("A damaged library refuses the entry that is wrong, not the file"). The shape
/// and the engine are shared with the other libraries
/// (<see cref="PerEntryLibraryFile"/>); this file supplies the concrete's quirk:
/// a library record holds the grades it states, and a damaged grade is refused
/// on its own while its library record stands.
/// </summary>
public static class MaterialLibraryFile
{
    /// <summary>
    /// Opens and reads a library file. A missing file states an empty read with no
    /// fault; a library record that fails on its own comes back among the refused
    /// libraries, or, when only its grades fail, stands with the grades that read
    /// while the others are refused, the rest untouched; a document that cannot be
    /// read at all comes back with the whole read refused, empty, and the fault
    /// saying why.
    /// </summary>
    public static MaterialLibraryFileRead Read(string path, JsonSerializerOptions options) =>
        PerEntryLibraryFile.Open<UserMaterialLibrariesData>(path) switch
        {
            LibraryDocument.Absent => NothingRead(fault: null),
            LibraryDocument.Faulted faulted => NothingRead(faulted.Fault),
            LibraryDocument.Opened opened => ReadLibraries(opened.Root, options),
        };

    /// <summary>
    /// Two passes: whole records first, then a grade-by-grade re-read of only the records that
    /// failed. A document-level fault from the first pass ends the read with nothing taken.
    /// </summary>
    private static MaterialLibraryFileRead ReadLibraries(JsonObject root, JsonSerializerOptions options)
    {
        var read = PerEntryLibraryFile.ReadEntries<UserMaterialLibrariesData, ConcreteLibrary>(
            root, "libraries", d => d.Libraries, UserMaterialLibrariesData.EntryDisplayName, options);
        if (read.Fault is { } fault)
        {
            // The document is not a library document at all: nothing it holds is
            // taken, and the fault is the whole story.
            return NothingRead(fault);
        }

        // Nothing refused means no second pass, and the first pass's entries are already in file
        // order.
        if (read.Refused.IsEmpty)
        {
            return Result(read.Entries, [], []);
        }

        // Some library records would not read. Each gets its grades read one at a time
        // too, so a damaged grade is refused alone while its library and every healthy
        // grade keep their place.
        var libraries = ImmutableList.CreateBuilder<ConcreteLibrary>();
        var refusedGrades = ImmutableList.CreateBuilder<RefusedGradeInLibrary>();
        var refusedLibraries = ImmutableList.CreateBuilder<RefusedLibraryEntry>();

        // The records that read, held as a queue; a refused grade names its parent
        // library by the library's id, since a grade has no id of its own. File order
        // is kept: the healthy records are taken back in turn, and a re-read record is
        // put in at the index the file stated.
        var healthyLibraries = new Queue<ConcreteLibrary>(read.Entries);
        // Indexes are unique because ReadEntries refuses each array position at most once, so
        // ToDictionary cannot meet a duplicate key.
        var refusedLibraryByIndex = read.Refused.ToDictionary(r => r.Index);
        // The array is known to exist here, since ReadEntries reported no fault. Its count is the
        // healthy entries plus the refused ones. For example, with 5 records where 1 and 3 are
        // refused, positions 0, 2 and 4 take the three healthy records in turn.
        var totalEntries = root["libraries"]!.AsArray().Count;
        for (var index = 0; index < totalEntries; index++)
        {
            if (!refusedLibraryByIndex.TryGetValue(index, out var refusedLibrary))
            {
                // The queue cannot run dry: the number of unrefused positions equals
                // read.Entries.Count.
                libraries.Add(healthyLibraries.Dequeue());
                continue;
            }

            // Gets the refused record's raw text back, not its position in the live root.
            var reread = ReadGradeByGrade(root, refusedLibrary, options);
            if (reread is null)
            {
                // The record's own grades cannot be named: the record stands
                // damaged, with nothing of it taken.
                refusedLibraries.Add(refusedLibrary);
                continue;
            }

            libraries.Add(reread.Value.Library);
            // Each refused grade keeps its index within its own library's grades array, not within
            // the file. The id comes from the record that read, so it is the id the saved library
            // will carry.
            refusedGrades.AddRange(reread.Value.RefusedGrades
                .Select(entry => new RefusedGradeInLibrary { LibraryId = reread.Value.Library.Id, Entry = entry }));
        }

        // Every position in the file lands in exactly one of these: libraries, or refused
        // libraries. Refused grades ride along beside their library.
        return Result(libraries.ToImmutable(), refusedGrades.ToImmutable(), refusedLibraries.ToImmutable());
    }

    /// <summary>
    /// Re-reads one library record that the batch refused, grade by grade, into the
    /// record itself holding the grades that read, and the grades that were refused.
    /// Returns null when the record has no grades array of its own, when the record
    /// without its grades still does not read, or when its grades cannot be read at
    /// all; the record then stands damaged instead.
    /// </summary>
    private static (ConcreteLibrary Library, ImmutableList<RefusedLibraryEntry> RefusedGrades)? ReadGradeByGrade(
        JsonObject root, RefusedLibraryEntry refusedLibrary, JsonSerializerOptions options)
    {
        // A refused entry that was JSON null has the raw text "null", which parses to null and
        // fails here. The same happens to a record without a grades array.
        if (JsonNode.Parse(refusedLibrary.RawJson) is not JsonObject recordJson
            || recordJson["grades"] is not JsonArray grades)
        {
            return null;
        }

        // The record is tried with an empty grades array, so a failure at this step belongs to the
        // record itself and not to its grades.
        var recordWithoutGrades = recordJson.DeepClone().AsObject();
        recordWithoutGrades["grades"] = new JsonArray();

        // The record in isolation: the file is rebuilt around the one record, in
        // place of the others so that the file's own version property governs either
        // dialect's shape, and read with the same migrator as the whole file.
        var recordRead = PerEntryLibraryFile.ReadEntries<UserMaterialLibrariesData, ConcreteLibrary>(
            RootHolding(root, "libraries", new JsonArray(recordWithoutGrades)),
            "libraries", d => d.Libraries, UserMaterialLibrariesData.EntryDisplayName, options);
        // A one-record array that read gives exactly one entry. Anything else means the record
        // still fails without its grades.
        if (recordRead.Entries.Count != 1)
        {
            return null;
        }

        // The grades go under a root that keeps the file's other properties, version included, but
        // drops "libraries". They are read through the grades document type, so each grade meets
        // the same migration as the file.
        var gradesRead = PerEntryLibraryFile.ReadEntries<MaterialLibraryGradesData, ConcreteLibraryGrade>(
            RootHolding(root, "grades", grades.DeepClone().AsArray()),
            "grades", d => d.Grades, MaterialLibraryGradesData.EntryDisplayName, options);
        // A fault can only mean no grades array, and one is always put in just above. The check
        // keeps a null return as the single way to refuse the record.
        if (gradesRead.Fault is not null)
        {
            return null;
        }

        // The grades that read replace the empty array the record was tried with, kept in their
        // file order.
        return (recordRead.Entries[0] with { Grades = gradesRead.Entries }, gradesRead.Refused);
    }

    /// <summary>
    /// The file root with its own entries array replaced by <paramref name="entries"/>
    /// and every property of the original carried along; delegated to
    /// <see cref="PerEntryLibraryFile"/>, which owns the shared shape.
    /// </summary>
    private static JsonObject RootHolding(JsonObject fileRoot, string property, JsonArray entries)
        => PerEntryLibraryFile.RootHolding(
            fileRoot, "libraries", property, entries);

    /// <summary>Full refusal, for when the read cannot continue at all.</summary>
    private static MaterialLibraryFileRead NothingRead(LibraryFileFault? fault) =>
        new()
        {
            Libraries = ImmutableList<ConcreteLibrary>.Empty,
            RefusedGrades = ImmutableList<RefusedGradeInLibrary>.Empty,
            RefusedLibraries = ImmutableList<RefusedLibraryEntry>.Empty,
            Fault = fault,
        };

    /// <summary>Result where the document itself read: no fault, the refused ones named.</summary>
    private static MaterialLibraryFileRead Result(
        ImmutableList<ConcreteLibrary> libraries,
        ImmutableList<RefusedGradeInLibrary> refusedGrades,
        ImmutableList<RefusedLibraryEntry> refusedLibraries) =>
        new()
        {
            Libraries = libraries,
            RefusedGrades = refusedGrades,
            RefusedLibraries = refusedLibraries,
            Fault = null,
        };
}

/// <summary>What the concrete library file read gave: the libraries and their grades that state their own shape, and the damage.</summary>
public sealed record MaterialLibraryFileRead
{
    /// <summary>Every library record and its healthy grades, in file order (empty when refused at the document level).</summary>
    public required ImmutableList<ConcreteLibrary> Libraries { get; init; }

    /// <summary>Grades refused by the read, each with the id of the library record that stated it (the repair to do).</summary>
    public required ImmutableList<RefusedGradeInLibrary> RefusedGrades { get; init; }

    /// <summary>Library records refused by the read, raw and untouched (the repair to do).</summary>
    public required ImmutableList<RefusedLibraryEntry> RefusedLibraries { get; init; }

    /// <summary>Set when the document itself could not be read at all; everything else is then empty.</summary>
    public required LibraryFileFault? Fault { get; init; }
}

/// <summary>
/// One grade refused by the read, locatable to the library record that stated it.
/// Grades carry no id of their own, so the record naming its parent is the only
/// address the damage has.
/// </summary>
public sealed record RefusedGradeInLibrary
{
    /// <summary>The id of the library record the grade was stated inside.</summary>
    public required string LibraryId { get; init; }

    /// <summary>The refused grade itself: raw JSON, index among its library's grades, display name, reason.</summary>
    public required RefusedLibraryEntry Entry { get; init; }
}
