using System.Collections.Generic;

using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The ordered, priced list the explorer contract reads: alternatives priced through
/// <see cref="DesignObjective.PriceRated"/> and ordered by the objective's tie-break.
/// </summary>
public sealed record ProposalRanking
{
    /// <summary>
    /// Construction goes through For or At, which store the Objective and Rates that Ranked was
    /// priced under.
    /// </summary>
    private ProposalRanking()
    {
    }

    public required DesignObjective Objective { get; init; }

    public required MaterialRateResolution Rates { get; init; }

    public required IReadOnlyList<Entry> Ranked { get; init; }

    public static ProposalRanking For(DesignProposalSet set) =>
        At(set.Proposals, set.SourceCriteria.Objective, set.SourceCriteria.Rates);

    /// <summary>
    /// The ranking of an explicit alternative list under an explicit objective + rate sheet.
    /// </summary>
    public static ProposalRanking At(
        IReadOnlyList<DesignProposal> proposals, DesignObjective objective, MaterialRateResolution rates)
    {
        // Identity: the index WITHIN the alternative set.
        Dictionary<DesignProposal, int> order = new(ReferenceEqualityComparer.Instance);
        // Keyed by reference so value-equal records keep separate indices; a repeated instance
        // keeps its last index.
        for (int index = 0; index < proposals.Count; index++)
            order[proposals[index]] = index;

        // Ids come from set position, not ranked position, since the tie-break reorders entries.
        IReadOnlyList<Entry> entries =
        [
            .. DesignProposalService.ApplyTieBreak(
                    proposals.Select(p => (Proposal: p, ObjectiveValue: (CalcExpr?)objective.PriceRated(p.Takeoff, rates))),
                    objective)
                .Select(e => new Entry(e.Proposal, e.ObjectiveValue!.Value, DesignProposalIdentity.At(order[e.Proposal])))
        ];

        return new ProposalRanking { Objective = objective, Rates = rates, Ranked = entries };
    }

    /// <summary>
    /// Same objective and rates as the entries, so the baseline price and Entry.Priced compare
    /// directly.
    /// </summary>
    public CalcExpr? Price(DesignProposal? baseline) =>
        baseline is null ? null : this.Objective.PriceRated(baseline.Takeoff, this.Rates);

    public readonly record struct Entry(DesignProposal Proposal, CalcExpr Priced, Guid Id);
}
