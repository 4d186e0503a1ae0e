using System.Threading;
using System.Threading.Tasks;
using ZalroNo.Section.Core.Models.DesignChecks;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Proposes the strut angle the Advanced shear inputs ask for, from the
/// section's design check basis.
/// </summary>
public interface IStrutAngleProposer {
    /// <summary>
    /// Runs asynchronously; cancel it through ct if the basis changes before a proposal returns.
    /// </summary>
    Task<StrutAngleProposal> ProposeStrutAngleAsync(DesignCheckBasis basis, CancellationToken ct);
}
