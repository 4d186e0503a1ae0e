namespace ZalroNo.Licensing.Floating;

using ZalroNo.Licensing.Trial;

/// <summary>
/// Keeps the one <see cref="CachedEntitlement"/> under <c>%LocalAppData%\ZalroNo\Licensing\entitlement.bin</c>, machine-bound under
/// the shared machine fingerprint.
/// </summary>
/// <param name="fingerprint">The machine fingerprint; binds the protection to this machine.</param>
/// <param name="path">Where to keep the grant; <c>null</c> selects <see cref="DefaultPath"/>.</param>
public sealed class EncryptedFileEntitlementCache(IMachineFingerprint fingerprint, string? path = null) : IEntitlementCache
{
    private const string Purpose = "ZalroNo.Licensing.Entitlement";

    private readonly string _path = path ?? DefaultPath();
    private readonly IMachineFingerprint _fingerprint = fingerprint;

    /// <summary>The cache's location in the default per-user application data folder.</summary>
    public static string DefaultPath() => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ZalroNo",
        "Licensing",
        "entitlement.bin");

    /// <inheritdoc />
    public CachedEntitlement? Load() => MachineBoundJson.Load<CachedEntitlement>(_path, Purpose, _fingerprint.Current);

    /// <inheritdoc />
    public void Save(CachedEntitlement cached) => MachineBoundJson.Save(_path, Purpose, _fingerprint.Current, cached);

    /// <inheritdoc />
    public void Clear() => MachineBoundJson.Delete(_path);
}
