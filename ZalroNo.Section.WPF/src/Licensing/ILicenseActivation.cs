using System.Threading;
using System.Threading.Tasks;
using ZalroNo.Licensing;

namespace ZalroNo.Section.WPF.Licensing
{
    /// <summary>
    /// Startup activation: activates a licence key, resumes a saved key, and removes the
    /// activated key.
    /// </summary>
    public interface ILicenseActivation
    {
        /// <summary>
        /// The token defaults to none, so callers may leave it out.
        /// </summary>
        Task<LicenseState> ActivateAsync(string licenseKey, CancellationToken cancellationToken = default);
        Task<LicenseState> ResumeSavedKeyAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// Nullable, so callers must handle there being no activated key.
        /// </summary>
        string? ActivatedKey { get; }
        void RemoveKey();
    }
}
