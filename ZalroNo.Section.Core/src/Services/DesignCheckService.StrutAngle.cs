using ZalroNo.Section.Core.Models.DesignChecks;

namespace ZalroNo.Section.Core.Services;

public partial class DesignCheckService
{
    /// <summary>
    /// The strut-angle proposal. The search over cot θ that would back a proposal is not present in
    /// this code base, so the proposer answers that it has nothing to propose (the editor then
    /// keeps the engineer's angle).
    /// </summary>
    public Task<StrutAngleProposal> ProposeStrutAngleAsync(DesignCheckBasis basis, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        return Task.FromResult<StrutAngleProposal>(StrutAngleProposal.NothingToPropose.Instance);
    }
}
