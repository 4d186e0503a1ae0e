using System.Threading;
using System.Threading.Tasks;

namespace ZalroNo.Licensing.Trial;

/// <summary>
/// The one licensing capability the trial flow relies on: whether the current
/// account already holds, or already has a pending request for,
/// a qualifier-bearing license.
/// </summary>
public interface IQualifyingLicense
{
    /// <summary>True when the account holds an approved, unexpired qualifier-bearing license
    /// or a pending request for one — either one suppresses the offer.</summary>
    Task<bool> IsHeldAsync(CancellationToken cancellationToken);
}
