namespace BeamEC2.WPF.Licensing;

using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

/// <summary>
/// How the payments system describes a Beam license. The seller creates one
/// image of this file per key in Azure storage, named <c>{key}.json</c>; the
/// app fetches it to learn who owns the key, for which product, how many seats,
/// and until when. This shape is the contract between them and the app — keep
/// the two in step.
/// </summary>
public sealed record LicenseEntitlement(
    string LicenseKey,
    string Customer,
    string Product,
    int    SeatCount,
    DateTimeOffset Expiry);

/// <summary>
/// The last entitlement the app verified and the moment it did so.
/// </summary>
public sealed record CachedEntitlement(
    LicenseEntitlement Entitlement,
    DateTimeOffset     VerifiedAt);

/// <summary>
/// What the central record knows about a key. <see cref="Unknown"/> and
/// <see cref="Unreachable"/> are different answers: the first is the service
/// saying it has no record, the second is no answer at all.
/// </summary>
public abstract record LicenseLookupResult
{
    public sealed record Found(LicenseEntitlement Entitlement) : LicenseLookupResult;

    /// <summary>The service answered, and it has nothing on this key.</summary>
    public sealed record Unknown : LicenseLookupResult;

    /// <summary>No answer: offline, timed out, or serving a malformed reply.</summary>
    public sealed record Unreachable : LicenseLookupResult;
}

/// <summary>
/// Where a license key comes from and what it looks like when it arrives.
///
/// A key is 20 characters in four groups of five, read aloud over the phone,
/// and the alphabet drops the look-alikes — no 0/O, no 1/I/L — because a
/// misread character is a failed activation and an hour of the caller's time.
/// </summary>
public static class LicenseKeys
{
    private static readonly System.Text.RegularExpressions.Regex Shape =
        new("^[ABCDEFGHJKLMNPQRSTUVWXYZ23456789]{20}$");

    /// <summary>
    /// Cleans what a person typed or pasted to the canonical
    /// <c>5-5-5-5</c> form, or returns <c>null</c> when it is not a valid shape.
    /// Keys arrive by email, in chat and over the phone, so the app accepts the
    /// dashes, the case and the stray whitespace being put back the way they
    /// were read out.
    /// </summary>
    public static string? Normalize(string? text)
    {
        if (text is null)
            return null;

        var bare = text.ToUpperInvariant().Replace("-", "").Replace(" ", "").Trim();

        return Shape.IsMatch(bare)
            ? string.Join('-', Enumerable.Range(0, 4).Select(group => bare.Substring(group * 5, 5)))
            : null;
    }
}

/// <summary>
/// The serialisation the payments system produced and the application reads
/// back; the two are only in step because both use this. Indented so that
/// someone who opens a cached entitlement by hand is not reading one long line.
/// </summary>
public static class LicenseJson
{
    public static readonly JsonSerializerOptions Options =
        new(JsonSerializerDefaults.Web) { WriteIndented = true };
}

/// <summary>
/// The two files that hold everything the licence system remembers: the key as
/// it was typed, and the last entitlement that came back from the server.
/// </summary>
public static class LicenseStore
{
    private static readonly string Dir =
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ZalroNo",
            "Licensing");

    private static readonly string KeyPath   = Path.Combine(Dir, "beam.key");
    private static readonly string CachePath = Path.Combine(Dir, "beam-entitlement.json");

    public static string? ReadKey()   => File.Exists(KeyPath) ? LicenseKeys.Normalize(File.ReadAllText(KeyPath)) : null;
    public static void    WriteKey(string key) { Directory.CreateDirectory(Dir); File.WriteAllText(KeyPath, key); }

    public static void Delete()
    {
        File.Delete(KeyPath);
        File.Delete(CachePath);
    }

    /// <summary>Returns <c>null</c> when there is no cache or it cannot be read.</summary>
    public static CachedEntitlement? ReadCache()
    {
        try
        {
            return File.Exists(CachePath)
                ? JsonSerializer.Deserialize<CachedEntitlement>(File.ReadAllText(CachePath), LicenseJson.Options)
                : null;
        }
        catch (JsonException) { return null; }
        catch (IOException)   { return null; }
    }

    public static void WriteCache(CachedEntitlement cached)
    {
        Directory.CreateDirectory(Dir);
        File.WriteAllText(CachePath, JsonSerializer.Serialize(cached, LicenseJson.Options));
    }
}

/// <summary>
/// Fetches the sibling entitlement file for a key.
///
/// The seller publishes one plain <c>{key}.json</c> per license, and this
/// class is the only place the app reads it.
///
/// The client only fetches — it never lists the container, so the public
/// container can stay read-only with no listing permission.
/// </summary>
public static class LicenseLookup
{
    private const string DefaultBaseUrl =
        "https://storage.example/stable/licenses/";

    /// <summary>
    /// The BEAMEC2_LICENSE_LOOKUP_URL setting points the lookup at another address.
    /// </summary>
    private static string BaseUrl =>
        Environment.GetEnvironmentVariable("BEAMEC2_LICENSE_LOOKUP_URL") ?? DefaultBaseUrl;

    private static readonly HttpClient Http =
        new() { Timeout = TimeSpan.FromSeconds(10) };

    public static async Task<LicenseLookupResult> FetchAsync(string key)
    {
        try
        {
            using var response = await Http.GetAsync(BaseUrl + key + ".json");

            // The service knowing nothing about a key is an answer, and a
            // different answer from the service being out of reach.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                return new LicenseLookupResult.Unknown();

            response.EnsureSuccessStatusCode();

            var entitlement = await response.Content
                .ReadFromJsonAsync<LicenseEntitlement>(LicenseJson.Options);

            return entitlement is null
                ? new LicenseLookupResult.Unknown()
                : new LicenseLookupResult.Found(entitlement);
        }
        catch (HttpRequestException) { return new LicenseLookupResult.Unreachable(); }
        catch (TaskCanceledException) { return new LicenseLookupResult.Unreachable(); }
        catch (JsonException)        { return new LicenseLookupResult.Unreachable(); }
    }
}
