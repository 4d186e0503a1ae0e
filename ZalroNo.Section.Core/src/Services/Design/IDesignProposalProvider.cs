using System;
using System.Reactive;

using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Services.Design;

public interface IDesignProposalProvider {
    IObservable<Computed<DesignProposalSet>> Proposals { get; }

    Computed<DesignProposalSet> Current { get; }

    IObservable<DesignProgress> Progress { get; }

    IObservable<DesignProposal> Verified { get; }

    IObservable<ProposalSetStaleness> Staleness { get; }

    IObservable<Unit> Cancelled { get; }

    /// <summary>
    /// Starts a background run for the given state and criteria, cancelling any running run,
    /// and publishes its <see cref="Progress"/> and results.
    /// </summary>
    void RequestRun(ApplicationState state, DesignCriteria criteria, int seed);

    /// <summary>
    /// RequestRun already cancels a running run, so call this only to stop without starting
    /// another.
    /// </summary>
    void CancelRun();
}
