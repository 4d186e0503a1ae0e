namespace ZalroNo.Licensing.Trial;

/// <summary>
/// Persists one <see cref="TrialRecord"/> under <c>%LocalAppData%\ZalroNo\Licensing\&lt;product file name&gt;</c>,
/// machine-bound under the shared machine fingerprint.
///
/// <para>
/// Purpose <c>ZalroNo.Licensing.Trial</c>; the store name varies per product through the caller-supplied path — callers go through
/// <see cref="PathFor"/>, never a hardcoded file name.
/// </para>
/// </summary>
/// <param name="fingerprint">The product's machine fingerprint; binds the protection to this machine.</param>
/// <param name="path">Where to store the record; <c>null</c> selects <see cref="DefaultPath"/></param>
public sealed class EncryptedFileTrialStore(IMachineFingerprint fingerprint, string? path = null) : ITrialStore
{
    private const string Purpose = "ZalroNo.Licensing.Trial";

    private readonly string _path = path ?? DefaultPath();
    private readonly IMachineFingerprint _fingerprint = fingerprint;

    /// <summary>Binds the path to <paramref name="product"/>'s store name (see <see cref="PathFor"/>).</summary>
    public EncryptedFileTrialStore(IMachineFingerprint fingerprint, LicensedProduct product)
        : this(fingerprint, PathFor(product))
    {
    }

    /// <summary>The store's location in the default per-user application data folder.</summary>
    public static string DefaultPath() => Path.Combine(Folder(), "trial.bin");

    /// <summary><paramref name="product"/>'s store location in the default per-user application data folder.</summary>
    public static string PathFor(LicensedProduct product) => Path.Combine(Folder(), product.TrialFileName);

    private static string Folder() => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ZalroNo",
        "Licensing");

    /// <inheritdoc />
    public TrialRecord? Load() => MachineBoundJson.Load<TrialRecord>(_path, Purpose, _fingerprint.Current);

    /// <inheritdoc />
    public void Save(TrialRecord record) => MachineBoundJson.Save(_path, Purpose, _fingerprint.Current, record);
}
