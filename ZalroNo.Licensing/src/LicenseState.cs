using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Licensing.Floating;
using ZalroNo.Licensing.Wire;

namespace ZalroNo.Licensing;

/// <summary>
/// What the licensing layer knows about the current user:
///   none / active trial / read-only / licensed / grace / reconnect warning / seats full.
/// </summary>
public abstract record LicenseState
{
    /// <summary>No trial started on this machine.</summary>
    public sealed record Unlicensed : LicenseState;

    /// <summary>
    /// Trial running, with both the usage left (<see cref="UsageLeft"/>) and
    /// the calendar end (<see cref="CalendarEndsUtc"/>).
    /// </summary>
    public sealed record Trial(
        DateTimeOffset CalendarEndsUtc,
        TimeSpan CalendarWindow,
        TimeSpan UsageLeft) : LicenseState;

    /// <summary>
    /// Read-only access, carrying the machine fingerprint and its recorded
    /// start, last-seen time and active usage.
    /// </summary>
    public sealed record ReadOnly(
        string MachineFingerprint,
        DateTimeOffset StartedUtc,
        DateTimeOffset LastSeenUtc,
        TimeSpan ActiveUsage) : LicenseState;

    /// <summary>
    /// Licensed: <see cref="SeatsUsed"/> of the <see cref="SeatCount"/> seats
    /// of the entitlement are in use.
    /// </summary>
    public sealed record Licensed(Entitlement Entitlement, int SeatsUsed) : LicenseState
    {
        public int SeatCount => Entitlement.SeatCount;
    }

    /// <summary>
    /// Heartbeat lost recently.
    /// <see cref="Cached"/> is null when entitlement could not be confirmed
    /// before the outage.
    /// </summary>
    public sealed record Grace(CachedEntitlement? Cached) : LicenseState
    {
        /// <summary>
        /// False means the grace period began without a confirmed entitlement.
        /// </summary>
        public bool EntitlementConfirmed => Cached is not null;
    }

    /// <summary>
    /// The user should be warned to reconnect; carries the cached entitlement.
    /// </summary>
    public sealed record WarnReconnect(CachedEntitlement Cached) : LicenseState;

    /// <summary>
    /// Every seat on the plan is taken. See
    /// <see cref="ILicenseService.ReleaseSeatAsync"/> and
    /// <see cref="ILicenseService.ClaimSeatAsync"/>.
    /// </summary>
    public sealed record SeatsFull(Entitlement Entitlement) : LicenseState
    {
        public int SeatCount => Entitlement.SeatCount;
    }
}

/// <summary>
/// Small JSON files encrypted with AES-GCM under a key derived from a
/// purpose and the machine fingerprint, so they only load on the same
/// machine. Failures to read or write are swallowed.
/// </summary>
internal static class MachineBoundJson
{
    private const int NonceSize = 12;
    private const int TagSize = 16;

    public static T? Load<T>(string path, string purpose, string fingerprint) where T : class
    {
        try
        {
            var raw = File.ReadAllBytes(path);
            // A file of 28 bytes or fewer holds no ciphertext and loads as null.
            if (raw.Length <= NonceSize + TagSize) return null;

            var plain = new byte[raw.Length - NonceSize - TagSize];
            using var aes = new System.Security.Cryptography.AesGcm(KeyFor(purpose, fingerprint), TagSize);
            // The file is laid out as a 12-byte nonce, then the 16-byte tag, then the ciphertext,
            // so a 100-byte file yields 72 bytes of JSON.
            aes.Decrypt(raw.AsSpan(0, NonceSize), raw.AsSpan(NonceSize + TagSize), raw.AsSpan(NonceSize, TagSize), plain);
            return System.Text.Json.JsonSerializer.Deserialize<T>(plain);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException
                                  or System.Security.Cryptography.CryptographicException
                                  or System.Text.Json.JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Callers get no signal that a save failed; the next load simply returns the old contents or
    /// null.
    /// </summary>
    public static void Save<T>(string path, string purpose, string fingerprint, T value)
    {
        try { Write(path, purpose, fingerprint, value); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException
                                  or System.Security.Cryptography.CryptographicException) { }
    }

    private static void Write<T>(string path, string purpose, string fingerprint, T value)
    {
        var json = System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(value);
        var payload = new byte[NonceSize + TagSize + json.Length];
        // Every save reuses the same key, so each write needs a fresh random nonce.
        System.Security.Cryptography.RandomNumberGenerator.Fill(payload.AsSpan(0, NonceSize));
        using var aes = new System.Security.Cryptography.AesGcm(KeyFor(purpose, fingerprint), TagSize);
        aes.Encrypt(payload.AsSpan(0, NonceSize), json, payload.AsSpan(NonceSize + TagSize), payload.AsSpan(NonceSize, TagSize));
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Writing beside the target and then moving it over means a failed write leaves the
        // previous file intact.
        var tempPath = path + ".new";
        File.WriteAllBytes(tempPath, payload);
        File.Move(tempPath, path, overwrite: true);
    }

    public static void Delete(string path)
    {
        try { File.Delete(path); } catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }

    /// <summary>
    /// The unit separator keeps pairs such as "ab"+"c" and "a"+"bc" from hashing alike. SHA-256
    /// gives a 32-byte, AES-256 key.
    /// </summary>
    private static byte[] KeyFor(string purpose, string fingerprint) =>
        System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(purpose + "\u001F" + fingerprint));
}

/// <summary>
/// Inert <see cref="ILicenseService"/>: always reports
/// <see cref="LicenseState.Unlicensed"/> and every operation is a no-op.
/// </summary>
public sealed class NullLicenseService : ILicenseService
{
    /// <summary>
    /// New subscribers receive Unlicensed at once, and the value never changes afterwards.
    /// </summary>
    private readonly BehaviorSubject<LicenseState> _state = new(new LicenseState.Unlicensed());
    public IObservable<LicenseState> State => _state.AsObservable();
    public LicenseState CurrentState => _state.Value;

    public Task<LicenseState> StartOrResumeTrialAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(CurrentState);
    public Task<LicenseState> ClaimSeatAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(CurrentState);
    public Task ReleaseSeatAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
    public Task<LicenseState> RefreshAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(CurrentState);
    public void Dispose() => _state.Dispose();
}
