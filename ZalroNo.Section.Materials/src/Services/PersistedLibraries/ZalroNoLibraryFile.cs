using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using ZalroNo.Persistence;

namespace ZalroNo.Section.Materials.Services.PersistedLibraries;

/// <summary>
/// The <c>.aslib</c> container format — what makes a library file versioned, attributable and
/// forward-refusable. Every container names which library it holds; this reads that before any entry
/// is expected, so a subscriber opens a library file through <see cref="Open{TDocument}"/> rather than
/// parsing the root itself.
/// </summary>
public static class ZalroNoLibraryFile
{
    /// <summary>The file extension every subscriber's library file carries.</summary>
    public const string Extension = ".aslib";

    /// <summary>The top-level property that names which library a container holds.</summary>
    public const string KindProperty = "kind";

    /// <summary>
    /// Opens one container's document node: reads and parses the file, names its library, and refuses a
    /// file that names one this build does not know (a subscriber added after this build - the entries
    /// are never parsed as one of this build's models) or whose format version is past the one this
    /// build targets. An unreadable file and a too-new version both take the <c>Refused(FileFault…)</c>
    /// case — neither can be repaired entry by entry.
    /// </summary>
    /// <typeparam name="TDocument">
    /// The library's document model, whose schema declarations drive the version check.
    /// </typeparam>
    public static ZalroNoLibraryFileOpen Open<TDocument>(string path) where TDocument : class
    {
        string text;
        JsonObject root;
        int version;
        string kindText;
        try
        {
            text = File.ReadAllText(path);
            // A root that is not an object throws here and so becomes Unreadable, the same as a
            // parse error.
            root = JsonNode.Parse(text) as JsonObject
                ?? throw new InvalidOperationException(
                    "An ZalroNo library file states a JSON value that is not an object at its root.");

            static JsonValue? ValueAt(JsonObject parent, string key) => parent[key] as JsonValue;

            // A kind given as an object, array or number fails here, since only a string value is
            // accepted.
            if (ValueAt(root, KindProperty) is not { } kindValue
                || !kindValue.TryGetValue<string>(out var decodedKind))
            {
                throw new InvalidOperationException(
                    "An ZalroNo library file states which library it holds; this one states no 'kind'.");
            }

            kindText = decodedKind;
            // Any exception from reading the version is caught along with the others and reported
            // as Unreadable.
            version = PerEntryLibraryFile.VersionOf(root);
        }
        catch (Exception ex)
        {
            return Refused(new LibraryFileFault.Unreadable(ex.GetType().Name, ex.Message));
        }

        // Matching the names ordinally rejects differently cased names, and also the numeric or
        // comma-joined text that Enum.Parse would otherwise accept.
        if (!Enum.GetNames<ZalroNoLibraryKind>()
                .Contains(kindText, StringComparer.Ordinal))
        {
            return new ZalroNoLibraryFileOpen.Refused(
                new ZalroNoLibraryRefusal.UnknownKind(kindText));
        }

        var kind = Enum.Parse<ZalroNoLibraryKind>(kindText);
        var migration = JsonMigrator.CheckCompatibility<TDocument>(text);
        var target = migration.TargetVersion;
        // Only a version past the target is refused. An equal or older version opens.
        return version > target
            ? Refused(new LibraryFileFault.NewerThanThisBuild(version))
            : new ZalroNoLibraryFileOpen.Opened(kind, root);
    }

    /// <summary>
    /// Takes one subscriber's serialized bare document and returns it wearing the container form — the
    /// same document plus the top-level <see cref="KindProperty"/> naming the library it holds.
    /// </summary>
    public static string WithKind(
        string documentJson,
        ZalroNoLibraryKind kind,
        JsonSerializerOptions options)
    {
        var root = JsonNode.Parse(documentJson) as JsonObject
            ?? throw new InvalidOperationException(
                "A serialized library document must be a JSON object.");
        // Any kind the document already held is overwritten.
        root[KindProperty] = kind.ToString();
        return root.ToJsonString(options);
    }

    private static ZalroNoLibraryFileOpen Refused(LibraryFileFault fault) =>
        new ZalroNoLibraryFileOpen.Refused(new ZalroNoLibraryRefusal.FileFault(fault));
}
