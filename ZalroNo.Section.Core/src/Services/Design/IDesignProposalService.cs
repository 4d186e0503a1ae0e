using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Threading.Tasks;

using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// IDesignProposalProvider.RequestRun takes the same state, criteria and seed to make this run in
/// the background with progress.
/// </summary>
public interface IDesignProposalService {
    /// <summary>
    /// Runs the section search for the given state and criteria and returns the resulting
    /// <see cref="DesignProposalSet"/>.
    /// </summary>
    Task<DesignProposalSet> ProposeSectionDesignAsync(
        ApplicationState state,
        DesignCriteria criteria,
        int seed,
        DesignRunSinks sinks,
        EngineerStop stop);
}
