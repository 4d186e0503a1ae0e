using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using ZalroNo.Licensing.Wire;

namespace ZalroNo.Licensing.Trial;

/// <summary>
/// Whether <b>Beam</b> holds an Exchange License on this machine.
///
/// <para>
/// Two things ask whether it is held — Bridge, before it will bring a file into the product, and the plugin itself, before it will
/// size a structure — so both go through this one check and cannot disagree.
/// </para>
/// <para>
/// The key Beam installed under is looked up over the network first; the copy of the proof left in the shared folder is read only
/// when the network gives no answer.
/// </para>
/// </summary>
public sealed partial class BeamLicenseOnThisMachine : IQualifyingLicense
{
    /// <summary>The grace the network is given before the file decides it.</summary>
    public static readonly TimeSpan FetchTimeout = TimeSpan.FromSeconds(4);

    static readonly Uri Licenses = new("https://licenses.example/stable/licenses/");

    static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    readonly string _folder;
    readonly HttpClient _http;
    readonly TimeProvider _clock;

    /// <summary>Reads Beam's records from <paramref name="folder"/>, asks over <paramref name="http"/>, and judges expiry against <paramref name="clock"/>.</summary>
    public BeamLicenseOnThisMachine(string folder, HttpClient http, TimeProvider clock)
    {
        _folder = folder;
        _http = http;
        _clock = clock;
    }

    /// <summary>Beam's folder in the shared location, on a new client of its own and the system clock.</summary>
    public static BeamLicenseOnThisMachine Installed() => new(
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalroNo", "Licensing"),
        new HttpClient { Timeout = FetchTimeout },
        TimeProvider.System);

    /// <summary>
    /// Whether Beam is held on this machine: a proof whose expiry lies ahead of the clock.
    ///
    /// <para>
    /// What the network answers decides, including that it knows no such key; the local file is read only when the network could not
    /// answer (a failure, a timeout, or a body it could not read).
    /// </para>
    /// </summary>
    public async Task<bool> IsHeldAsync(CancellationToken cancellationToken)
    {
        string? key = Key();
        if (key is null)
        {
            return false;
        }

        (bool answered, DateTimeOffset? expiry) = await FetchedExpiryAsync(key, cancellationToken);
        DateTimeOffset? cached = answered ? expiry : CachedExpiry();
        return cached is { } date && date > _clock.GetUtcNow();
    }

    /// <summary>
    /// The key Beam installed under, grouped in fives, or <c>null</c> when none was left or it is not a key. Checking the shape first
    /// means what reaches a URL is only ever a key.
    /// </summary>
    string? Key()
    {
        try
        {
            string path = Path.Combine(_folder, "beam.key");
            if (!File.Exists(path))
            {
                return null;
            }

            string bare = File.ReadAllText(path).ToUpperInvariant().Replace("-", "", StringComparison.Ordinal).Replace(" ", "", StringComparison.Ordinal).Trim();
            return !KeyShape().IsMatch(bare)
                ? null
                : string.Join('-', [.. Enumerable.Range(0, 4).Select(group => bare.Substring(group * 5, 5))]);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>
    /// What the network knows about <paramref name="key"/>: whether it answered at all, and the proof's expiry when one was given.
    ///
    /// <para>
    /// A key the service does not know is not a failure: it is a definitive answer, and the file does not overrule it.
    /// </para>
    /// </summary>
    private async Task<(bool Answered, DateTimeOffset? Expiry)> FetchedExpiryAsync(string key, CancellationToken cancellationToken)
    {
        try
        {
            using CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            timeout.CancelAfter(FetchTimeout);

            using HttpResponseMessage response = await _http.GetAsync(new Uri(Licenses, $"{key}.json"), timeout.Token);
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return (true, null);
            }

            if (!response.IsSuccessStatusCode)
            {
                return (false, null);
            }

            Entitlement? entitlement = await response.Content.ReadFromJsonAsync<Entitlement>(Json, timeout.Token);
            return entitlement is null ? (false, null) : (true, entitlement.Expiry);
        }
        catch (Exception exception) when (exception is HttpRequestException or OperationCanceledException or System.Text.Json.JsonException or NotSupportedException)
        {
            return (false, null);
        }
    }

    /// <summary>
    /// The expiry of the proof the file holds, or <c>null</c> if it holds none.
    /// </summary>
    private DateTimeOffset? CachedExpiry()
    {
        try
        {
            string path = Path.Combine(_folder, "beam-entitlement.json");
            if (!File.Exists(path))
            {
                return null;
            }

            return JsonSerializer.Deserialize<CachedEntitlement>(File.ReadAllText(path), Json)?.Entitlement?.Expiry;
        }
        catch (Exception exception) when (exception is System.Text.Json.JsonException or IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>Twenty characters of the key alphabet, checked after the key has been upper-cased and its separators removed.</summary>
    [GeneratedRegex(@"^[ABCDEFGHJKLMNPQRSTUVWXYZ23456789]{20}$")]
    private static partial Regex KeyShape();

    /// <summary>Bridge's copy of the proof keeps the time it was verified; Beam has no use for it, so the field is never read here.</summary>
    private sealed record CachedEntitlement(Entitlement Entitlement, DateTimeOffset VerifiedAt);
}
