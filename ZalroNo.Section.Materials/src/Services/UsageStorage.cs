using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZalroNo.Section.Materials.Services;

/// <summary>
/// JSON file persistence for the small ranking ledgers (synonym usage and grade
/// usage). Two writers share one file, so each only rewrites its own key:
/// callers <see cref="Load{T}"/> the document, replace the one field they own,
/// and <see cref="Save{T}"/> it back — otherwise whichever writer saved last
/// would erase the other's data.
/// </summary>
public static class UsageStorage
{
    /// <summary>
    /// The serializer options behind the ledgers.
    /// </summary>
    public static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        RespectNullableAnnotations = true,
        Converters =
        {
            // Choice-enum members travel by name: an ordinal member inserted mid-enum
            // would renumber the stored values and silently rewrite every saved session.
            new JsonStringEnumConverter(),
        },
    };

    /// <summary>The shared ledger/document folder under %LocalAppData%.</summary>
    public static string DefaultFolder =>
        Path.Combine(
            Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData),
            "ZalroNo",
            "Section");

    /// <summary>
    /// Deserializes the document at <paramref name="path"/> as <typeparamref name="T"/>,
    /// returning <paramref name="fallback"/> when the file is absent, unreadable,
    /// or malformed — a fresh install or a lost ledger must never block the app.
    /// </summary>
    public static T Load<T>(string path, T fallback)
    {
        try
        {
            // A missing file is the fresh-install case and yields the fallback without an
            // attempted read.
            if (!File.Exists(path)) return fallback;
            var root = JsonSerializer.Deserialize<T>(File.ReadAllText(path), JsonOptions);
            // A file holding the JSON literal null deserialises to null and also yields the
            // fallback.
            return root ?? fallback;
        }
        catch
        {
            // Any failure, from IO to malformed JSON, gives the fallback, so a caller cannot tell
            // a missing ledger from a corrupt one.
            return fallback;
        }
    }

    /// <summary>
    /// Serializes <paramref name="value"/> to <paramref name="path"/>, creating the
    /// parent folder as needed. Swallows IO failure: ledger loss is tolerable;
    /// a save-blocking exception is not.
    /// </summary>
    public static void Save<T>(string path, T value)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // Failures are swallowed, so a caller never learns that its ledger was not written.
            File.WriteAllText(path, JsonSerializer.Serialize(value, JsonOptions));
        }
        catch
        {
        }
    }
}
