using System.Collections.Immutable;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// What one design run produced, with the state it searched from and its counts.
/// </summary>
public sealed record DesignProposalSet(ApplicationState SourceState)
{
    public required DesignRunOutcome Outcome { get; init; }

    /// <summary>The searched-from design verified as a proposal; null when it was not verified.</summary>
    public required DesignProposal? CurrentBaseline { get; init; }

    public required int CandidatesGenerated { get; init; }

    public required int CandidatesPruned { get; init; }

    public required int CandidatesVerified { get; init; }

    public required int CandidatesFailedVerification { get; init; }

    /// <summary>The checks the search scored by estimate rather than by verification.</summary>
    public required ImmutableHashSet<DesignCheckType> EstimatedChecks { get; init; }

    public required DesignCriteria SourceCriteria { get; init; }

    /// <summary>The outcome's proposals, in the order they were found.</summary>
    public ImmutableList<DesignProposal> Proposals => Outcome.Proposals;

    /// <summary>The refusal sentence of a refused run; null otherwise.</summary>
    public string? Refusal => Outcome is DesignRunOutcome.Refused refused ? refused.Sentence : null;

    /// <summary>
    /// Where the editor's state stands against this set: at the design it searched from, holding
    /// one of its proposals, or moved off both.
    /// </summary>
    public DesignRunStanding StandingIn(ApplicationState state)
    {
        if (state.Geometry == SourceState.Geometry
            && state.Reinforcement.ComputeHash() == SourceState.Reinforcement.ComputeHash()
            && state.Stirrups.ComputeHash() == SourceState.Stirrups.ComputeHash())
        {
            return DesignRunStanding.AtTheSearchedDesign.Instance;
        }

        for (var index = 0; index < Proposals.Count; index++)
        {
            if (Proposals[index].Candidate.IsTheDesignOf(state))
            {
                return new DesignRunStanding.Applied(Proposals[index], DesignProposalIdentity.At(index));
            }
        }

        return DesignRunStanding.DesignMoved.Instance;
    }
}
