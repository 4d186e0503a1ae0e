using System.IO;
namespace ZalroNo.Section.WPF.Licensing;

/// <summary>
/// The seat key a user typed, in a file of its own (DC-0303).
/// </summary>
/// <remarks>
/// Not Settings.Default: that file is the one a new release overwrites wholesale (GOV-0028),
/// and a key next to Beam's own settings is a key that vanishes on exactly the kind of
/// upgrade that happens most often. Not the registry: a per-user, per-computer key has no
/// business in a corporate-policy location. LocalApplicationData is per user and per machine.
/// </remarks>
public sealed class FileLicenseKeyStore(string? path = null) : ILicenseKeyStore
{
    /// <summary>
    /// A null path means the per-user default location. Passing a path points the store elsewhere.
    /// </summary>
    private readonly string path = path ?? DefaultPath();

    public static string DefaultPath() => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ZalroNo",
        "Licensing",
        "key.txt");

    /// <returns><see langword="null"/> when there is no key, and also when the file is unreadable: a key that cannot be read is no key at all.</returns>
    public string? Read()
    {
        try
        {
            // A missing file or folder raises an IOException and reads as no key. A file holding
            // only whitespace also reads as no key.
            var text = File.ReadAllText(path).Trim();
            return text.Length == 0 ? null : text;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>A key that fails to save costs this computer its seat on next launch; it must not cost it the app.</summary>
    public void Save(string licenseKey)
    {
        try
        {
            // Creates the folder on first save. CreateDirectory does nothing if the folder already
            // exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);

            // Temp then move: a launch that reads mid-write must find the old key or the new one,
            // never half of one.
            var temporary = path + ".tmp";
            File.WriteAllText(temporary, licenseKey);
            // overwrite replaces the previous key in one step. A .tmp file left by a failed write
            // is simply rewritten on the next save.
            File.Move(temporary, path, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }

    public void Clear()
    {
        try
        {
            // Deleting a file that does not exist does not throw, so clearing twice is harmless.
            File.Delete(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }
}
