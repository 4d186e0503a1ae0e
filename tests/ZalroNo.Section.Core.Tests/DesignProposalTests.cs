/*
 * Runs the design proposal search on the standard reinforced rectangle, using the default resolved
 * criteria, a fixed run seed, silent sinks and no engineer stop. It checks that the search finds
 * proposals and that the ranking lists them in sorted order.
 */
using Microsoft.Extensions.DependencyInjection;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Tests;

public sealed class DesignProposalTests
{
    [Fact]
    public async Task TheProposalSearchReturnsRankedProposals()
    {
        using var services = SectionCore.Compose();
        var state = SectionCore.RectangularReinforced();
        var criteria = DesignCriteriaResolver.Resolve(DesignCriteriaPreferences.Default, state).Criteria;
        Assert.NotNull(criteria);

        var set = await services.GetRequiredService<IDesignProposalService>().ProposeSectionDesignAsync(
            state, criteria, DesignCriteriaPreferences.RunSeed, DesignRunSinks.Silent, EngineerStop.None);

        Assert.IsType<DesignRunOutcome.Found>(set.Outcome);
        Assert.NotEmpty(set.Proposals);
        // Ranked: feasible proposals before infeasible ones, and within each, better on the objective first.
        var ranking = ProposalRanking.For(set);
        // The ranking holds as many entries as the set holds proposals.
        Assert.Equal(set.Proposals.Count, ranking.Ranked.Count);
        var objective = ranking.Objective;
        // Each ranked entry maps to 0 if feasible or 1 if not, paired with the sort key of its
        // priced value's tie band; OrderBy is stable, so the list equals its sorted self only if
        // it was already in order.
        var keys = ranking.Ranked
            .Select(entry => (Feasible: entry.Proposal.Feasibility.Match(() => 0, () => 1),
                              Key: objective.SortKey(objective.TieBand(entry.Priced.Value))))
            .ToList();
        Assert.Equal(keys.OrderBy(k => k.Feasible).ThenBy(k => k.Key), keys);
    }
}
