/*
 * Builds telemetry properties for project open and save events, naming each file by a keyed hash
 * of its path instead of the path itself. The key is 32 random bytes kept per install and loaded
 * lazily on the first FileId call. KeyPath can change only before that load, and Saved extends the
 * Opened set with the previous schema version when one is given.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace ZalroNo.Section.Core.Services.Telemetry;

public static class ProjectFileTelemetry
{
    private static readonly Lazy<byte[]> InstallKey = new(() => LoadOrCreateKey(_keyPath));
    private static string _keyPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ZalroNo", "Section", "file-id.key");

    public static string KeyPath
    {
        get => _keyPath;
        set
        {
            // After the lazy key is read, a new path could no longer take effect, so the setter
            // throws. Assigning the same path again is allowed.
            if (InstallKey.IsValueCreated && value != _keyPath)
                throw new InvalidOperationException($"The install key was already read from {_keyPath}.");
            _keyPath = value;
        }
    }

    public static Dictionary<string, string> Opened(string path, int schemaVersion) =>
        new()
        {
            ["FileId"] = FileId(path),
            ["SchemaVersion"] = schemaVersion.ToString(CultureInfo.InvariantCulture),
        };

    public static Dictionary<string, string> Saved(string path, int schemaVersion, int? previousSchemaVersion)
    {
        var properties = Opened(path, schemaVersion);
        if (previousSchemaVersion is { } previous)
            properties["PreviousSchemaVersion"] = previous.ToString(CultureInfo.InvariantCulture);
        return properties;
    }

    public static string FileId(string path) => FileId(path, InstallKey.Value);

    public static string FileId(string path, byte[] key)
    {
        // Upper-casing the full path gives one id for different casings or relative spellings of a
        // file. The first 8 HMAC bytes become 16 lowercase hex characters.
        var canonical = Path.GetFullPath(path).ToUpperInvariant();
        return Convert.ToHexString(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(canonical)), 0, 8).ToLowerInvariant();
    }

    public static byte[] LoadOrCreateKey(string keyPath)
    {
        try
        {
            if (File.Exists(keyPath))
            {
                var existing = File.ReadAllBytes(keyPath);
                // A key file of any other length is replaced by a fresh key.
                if (existing is { Length: 32 }) return existing;
            }

            var generated = RandomNumberGenerator.GetBytes(32);
            Directory.CreateDirectory(Path.GetDirectoryName(keyPath)!);
            // Writing to a unique temporary file and moving it over the target means a partly
            // written file is never read as the key.
            var temporary = $"{keyPath}.{Guid.NewGuid():N}.tmp";
            File.WriteAllBytes(temporary, generated);
            File.Move(temporary, keyPath, overwrite: true);
            return generated;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // If the key cannot be read or stored, a key held only in memory is used, so ids stay
            // stable only within this process.
            return RandomNumberGenerator.GetBytes(32);
        }
    }
}
