using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Services.Design;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Why the Proposals page is holding its space instead of showing a list. Heading and
/// description stay separable because the two views prescribe different handling: the panel
/// folds both onto one line, while the page keeps the heading as a row and says the
/// description beside it.
/// </summary>
public sealed record ProposalsEmptyState(string Heading, string Description)
{
    /// <summary>
    /// Nothing has been searched on this open: no run in flight, no failure and no settled set.
    /// </summary>
    public static bool BeforeFirstRun(Computed<DesignProposalSet>? run) =>
        run is { InFlight: false, Error: null, Ghost: null };

    /// <summary>
    /// A search that settled with a set to read: nothing in flight, and a set held. A generation
    /// in flight is <i>not</i> this state — its stragglers can make the prefix disappear, and
    /// flashing "No proposals" between the two would be an event-ordering artifact.
    /// </summary>
    public static bool SettledWithASet(Computed<DesignProposalSet>? run) =>
        run is { InFlight: false, Ghost: not null };

    /// <summary>
    /// Why there is no list, in the runtime's own words: a search that errored says so, a run
    /// with no set yet invites one, an infeasible settled search explains why nothing passed
    /// every check, and an ingress refusal states its <see cref="DesignProposalSet.Refusal"/>
    /// sentence. Returns null while a run is in flight, and for a set that found proposals.
    /// </summary>
    public static ProposalsEmptyState? For(Computed<DesignProposalSet> run)
    {
        // In flight is checked first: an error or set the run still holds is not read until the
        // generation settles, so no message flashes between stragglers.
        if (run.InFlight)
        {
            return null;
        }
        // An error outranks a held set: a run that both errored and holds a set still reads as
        // stopped.
        if (run.Error is not null)
        {
            return new ProposalsEmptyState(
                "The search could not finish",
                "This run stopped on an error, so nothing was ranked. Run design again.");
        }
        // Not in flight, with no error and no set, is the BeforeFirstRun state.
        if (run.Ghost is not { } set)
        {
            return new ProposalsEmptyState(
                "No proposals yet",
                "Run design to list layouts that pass every check, best first.");
        }
        // Found and Rescued both have proposals to list. The switch has no default arm, so an
        // outcome it does not list throws SwitchExpressionException.
        return set.Outcome switch
        {
            DesignRunOutcome.Found or DesignRunOutcome.Rescued => null,
            DesignRunOutcome.Infeasible infeasible => new ProposalsEmptyState(
                "No proposals to show", DesignProposalsCopy.Describe(infeasible.Reason)),
            DesignRunOutcome.Refused r => new ProposalsEmptyState("No proposals to show", r.Sentence),
        };
    }
}
