using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using ZalroNo.Persistence;

namespace ZalroNo.Section.Materials.Services.PersistedLibraries;

/// <summary>
/// The file shape shared by every library that is persisted: one JSON document whose
/// entries array holds independent records, each naming its own identity. The shape and
/// the damage detail are uniform, so the read is too: each entry is deserialized on its
/// own, a failure costs that one record, and the entries that read are kept in file
/// order ("A damaged library refuses the entry that is wrong, not
/// the file"). What differs between libraries is only what a record is made of, and that
/// stays with each library's own service and file.
/// </summary>
public static class PerEntryLibraryFile
{
    /// <summary>
    /// Opens and reads a library file: a missing file states nothing with no
    /// fault; an entry that fails on its own is refused on its own
    /// (<see cref="PerEntryLibraryRead{TEntry}.Refused"/>) while the entries
    /// that read stand and the rest of the file is untouched; a document that
    /// cannot be read at all gets its fault and nothing of the file (a plain
    /// deserialize of the file would lose the rest of a file to its first
    /// failure). <typeparamref name="TDocument"/> is the file's TARGET
    /// generation (<c>UserMaterialLibrariesData</c>).
    /// </summary>
    /// <param name="path">The library file.</param>
    public static PerEntryLibraryRead<TEntry> Read<TDocument, TEntry>(
        string path, string entriesProperty, Func<TDocument, IEnumerable<TEntry>> entriesOf,
        Func<JsonNode?, string> displayNameOf, JsonSerializerOptions options)
        where TDocument : class =>
        Open<TDocument>(path) switch
        {
            // A missing file is an empty read with no fault, unlike NothingRead, which always
            // carries one.
            LibraryDocument.Absent => Result(ImmutableList<TEntry>.Empty, ImmutableList<RefusedLibraryEntry>.Empty, fault: null),
            LibraryDocument.Faulted faulted => NothingRead<TEntry>(faulted.Fault),
            LibraryDocument.Opened opened => ReadEntries<TDocument, TEntry>(
                opened.Root, entriesProperty, entriesOf, displayNameOf, options),
        };

    /// <summary>
    /// Reads the library file's root at its own version, or states nothing of it:
    /// a missing file is its own state, and a document that will not parse, or the
    /// newer generation than this build states, is refused whole, with the fact,
    /// before any entry is read. One hand for every open of the file this engine
    /// serves (<see cref="Read"/>, and anything that complements its references from
    /// the same root afterwards), so what is read and what the refusal covers cannot
    /// come out to two different facts about one document.
    /// </summary>
    public static LibraryDocument Open<TDocument>(string path)
        where TDocument : class
    {
        string json;
        JsonObject root;
        int stampedVersion;

        // EVERY failure to make sense of the file at its own prefix is one thing said
        // the same way: not a missing file (that is the Absent answer), but an
        // unreadable document. A version that is not a whole number fails here too
        // (VersionOf).
        try
        {
            if (!File.Exists(path))
            {
                return new LibraryDocument.Absent();
            }

            json = File.ReadAllText(path);
            // A root that is valid JSON but an array, a scalar or null still fails here. It
            // becomes Unreadable, not Absent.
            root = JsonNode.Parse(json) as JsonObject
                   ?? throw new InvalidOperationException("A library file states a JSON value that is not an object at its root.");
            // A version that is not a whole number throws inside the try, so it too reaches the
            // caller as Unreadable.
            stampedVersion = VersionOf(root);
        }
        catch (Exception ex)
        {
            // Only the exception's type name and message are kept in the fault.
            return new LibraryDocument.Faulted(new LibraryFileFault.Unreadable(ex.GetType().Name, ex.Message));
        }

        // The current generation and every older one are readable; a NEWER
        // one is refused whole, with the fact, never an act over a generation
        // this build does not state. The target version
        // comes from the persistence's own migration chain.
        var expected = JsonMigrator.CheckCompatibility<TDocument>(json).TargetVersion;
        // Equal or lower passes, including 0 for an unstamped file, so older dialects go on to
        // migration per entry.
        if (stampedVersion > expected)
        {
            return new LibraryDocument.Faulted(new LibraryFileFault.NewerThanThisBuild(stampedVersion));
        }

        // The document at its own pass; every entry is then read on its own
        // by ReadEntries.
        return new LibraryDocument.Opened(root);
    }

    /// <summary>
    /// Reads the entries of a library document already opened by <see cref="Open"/>:
    /// the same document <see cref="Read"/> reads, so a consumer that needs the
    /// document's own table next to its entries opens the file once and reads both
    /// from that one opening through this hand, instead of naming the JSON node shape
    /// at both ends.
    /// </summary>
    public static PerEntryLibraryRead<TEntry> ReadEntries<TDocument, TEntry>(
        JsonObject root, string entriesProperty, Func<TDocument, IEnumerable<TEntry>> entriesOf,
        Func<JsonNode?, string> displayNameOf, JsonSerializerOptions options)
        where TDocument : class
    {
        // With no entries array the document is refused whole: no entry is read and nothing is
        // refused one by one.
        if (root[entriesProperty] is not JsonArray entries)
        {
            return NothingRead<TEntry>(new LibraryFileFault.Unreadable(
                "InvalidOperationException", $"A library file states no '{entriesProperty}' array at its root."));
        }

        var built = ImmutableList.CreateBuilder<TEntry>();
        var refused = ImmutableList.CreateBuilder<RefusedLibraryEntry>();
        // The index is the position in the file's own array. Callers rely on it to rebuild file
        // order and to put refused entries back.
        for (var index = 0; index < entries.Count; index++)
        {
            var entry = entries[index];
            try
            {
                // Each entry is deserialized inside its own one-entry document, so a throw costs
                // only this entry and the rest keep reading.
                built.Add(ReadOne<TDocument, TEntry>(root, entriesProperty, entry, entriesOf, options));
            }
            catch (Exception ex)
            {
                // The reason is taken from the unwrapped exception, so a wrapper from reflection
                // does not hide the real fault.
                refused.Add(new RefusedLibraryEntry
                {
                    Index = index,
                    RawJson = entry?.ToJsonString() ?? "null",
                    DisplayName = displayNameOf(entry),
                    ReasonKind = Unwrap(ex).GetType().Name,
                    ReasonDetail = Unwrap(ex).Message,
                });
            }
        }

        return Result(built.ToImmutable(), refused.ToImmutable(), fault: null);
    }

    /// <summary>
    /// Puts the entries a read refused back into a serialized library document, each
    /// at the index the file stated it (or at the end when the array is shorter), so a
    /// save of what read does not drop what did not. With nothing refused the text is
    /// returned unchanged. The entries are placed under the file's own
    /// <paramref name="entriesProperty"/>; a document without that array is refused.
    /// </summary>
    public static string WithRefusedEntries(
        string json,
        string entriesProperty,
        IReadOnlyList<RefusedLibraryEntry> refused,
        JsonSerializerOptions options)
    {
        // With nothing refused the text is returned as given, not re-serialized with the options.
        if (refused.Count == 0)
        {
            return json;
        }

        var root = JsonNode.Parse(json) as JsonObject
                   ?? throw new InvalidOperationException("A serialized library document must be a JSON object.");
        var entries = (root[entriesProperty] as JsonArray)
                      ?? throw new InvalidOperationException(
                          $"A serialized library document must state its '{entriesProperty}' array.");
        // Ascending order restores the original positions. For example, with [A,B,C,D] and B and C
        // refused, the save holds [A,D]. Inserting B at 1 and then C at 2 gives [A,B,C,D], while
        // inserting in descending order would give [A,B,D,C].
        foreach (var entry in refused.OrderBy(e => e.Index))
        {
            // Clamping appends any entry whose index lies past the end of the current array.
            entries.Insert(Math.Min(entry.Index, entries.Count), JsonNode.Parse(entry.RawJson));
        }

        return root.ToJsonString(options);
    }

    /// <summary>
    /// Throws on any failure, and the caller turns that into a refusal. Passing the entries
    /// property as both the dropped and the set name means none of the file's other entries are
    /// copied in.
    /// </summary>
    private static TEntry ReadOne<TDocument, TEntry>(
        JsonObject root, string entriesProperty, JsonNode? entry,
        Func<TDocument, IEnumerable<TEntry>> entriesOf, JsonSerializerOptions options)
        where TDocument : class
    {
        // The file's own contract stated over the single entry: the file's VERSION
        // property, everything else of the root carried as it stands, and the entries
        // array holding just the one record. The holding root must carry the file's
        // VERSION, so that whichever dialect the load came in through (a generation
        // earlier than the target) meets this generation's own steps.
        var document = JsonMigrator.Deserialize<TDocument>(
            RootHolding(root, entriesProperty, entriesProperty, new JsonArray(entry?.DeepClone())).ToJsonString(), options);
        var read = entriesOf(document).ToList();
        // A JSON null entry reads as a null element and is refused here, so the built list never
        // holds null.
        return read is [var one]
            ? one ?? throw new InvalidOperationException("A library entry states null, which is not an entry.")
            : throw new InvalidOperationException(
                $"One library entry read as {read.Count} entries, which no shape of these files states.");
    }

    /// <summary>
    /// The file root with the property named <paramref name="statedProperty"/> left
    /// out, every other property of the original carried along as a copy, and
    /// <paramref name="entries"/> set under <paramref name="property"/>: the version
    /// governs the document, the rest is the library's context. The file's version is
    /// carried only when the root holds one, so a property a document never stated is
    /// not invented.
    /// </summary>
    public static JsonObject RootHolding(
        JsonObject root, string statedProperty, string property, JsonArray entries)
    {
        var holding = new JsonObject();
        foreach (var (key, value) in root)
        {
            if (!string.Equals(key, statedProperty, StringComparison.Ordinal))
            {
                // A node can have only one parent in System.Text.Json, so each value is cloned.
                // Adding the original node would throw and would also tie the holding root to the
                // file's root.
                holding[key] = value?.DeepClone();
            }
        }

        // Set after the copy, so it replaces any property of the same name. The array passed in
        // must have no parent, which is why callers pass a new or cloned array.
        holding[property] = entries;
        return holding;
    }

    /// <summary>
    /// The version a root document states on its own face. An absent property is 0,
    /// the dialect before any generation was stamped; a value that is not a whole
    /// number cannot name a shape, and is refused at the file's own prefix instead of
    /// being read as some version.
    /// </summary>
    /// <exception cref="InvalidOperationException">The declared version is not a whole number.</exception>
    public static int VersionOf(JsonObject root)
    {
        ArgumentNullException.ThrowIfNull(root);
        var stated = root["version"];
        // An explicit JSON null reads as absent and gives 0. A string, a fraction or a number
        // beyond int range throws.
        return stated is null
            ? 0
            : stated is JsonValue versionValue && versionValue.TryGetValue<int>(out var version)
                ? version
                : throw new InvalidOperationException(
                    "A library file states a 'version' that is not a whole number, so which shape it is in cannot be established.");
    }

    /// <summary>The fault itself, not the reflection wrapper a deserializer may have put around it.</summary>
    private static Exception Unwrap(Exception ex) =>
        ex is TargetInvocationException { InnerException: { } inner } ? inner : ex;

    /// <summary>Full refusal, for when the read cannot continue at all.</summary>
    private static PerEntryLibraryRead<TEntry> NothingRead<TEntry>(LibraryFileFault fault) =>
        Result(ImmutableList<TEntry>.Empty, ImmutableList<RefusedLibraryEntry>.Empty, fault);

    private static PerEntryLibraryRead<TEntry> Result<TEntry>(
        ImmutableList<TEntry> entries, ImmutableList<RefusedLibraryEntry> refused, LibraryFileFault? fault) =>
        new() { Entries = entries, Refused = refused, Fault = fault };
}
