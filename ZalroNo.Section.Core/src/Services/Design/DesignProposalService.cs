/*
 * Proposes reinforcement layouts for a section and ranks them. ProposeSectionDesignAsync first
 * runs CheckPreconditions, which checks the section shape and then requires at least one
 * resistance case among the load combinations with results. Any refusal text short-circuits to a
 * set with a Refused outcome. Otherwise the run is handed to SectionDesignRun with a
 * genetic-algorithm search built from the criteria's algorithm settings. The static ApplyTieBreak
 * overloads order proposals by feasibility, then objective tie band, then maximum utilization.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.Services.Design
{
    public sealed class DesignProposalService : IDesignProposalService
    {
        private readonly DesignCheckService _designCheckService;

        /// <summary>
        /// The same memory instance is passed into every run this service starts.
        /// </summary>
        private readonly DesignVerificationMemory _memory;

        public DesignProposalService(DesignCheckService designCheckService, DesignVerificationMemory memory)
        {
            _designCheckService = designCheckService;
            _memory = memory;
        }

        public async Task<DesignProposalSet> ProposeSectionDesignAsync(ApplicationState state, DesignCriteria criteria, int seed, DesignRunSinks sinks, EngineerStop stop)
        {
            var refusal = CheckPreconditions(state);

            if (refusal != null)
            {
                return Refused(state, criteria, refusal);
            }

            // The engineer's stop is passed on only as its token, and the sinks are passed through
            // unchanged.
            return await SectionDesignRun.RunAsync(_designCheckService, new GeneticAlgorithmSearch(criteria.Algorithm), criteria.Algorithm, seed, state, criteria, _memory, sinks, stop.Token);
        }

        /// <summary>
        /// Orders proposals by their own objective values, through the priced overload below.
        /// </summary>
        public static IReadOnlyList<DesignProposal> ApplyTieBreak(IEnumerable<DesignProposal> proposals, DesignObjective objective)
        {
            var list = new List<DesignProposal>();

            // Each proposal is paired with its own ObjectiveValue, ranked, and then stripped back
            // to the proposal via Item1.
            list.AddRange(ApplyTieBreak(proposals.Select(p => (p, p.ObjectiveValue)), objective).Select(p => p.Item1));

            return new ReadOnlyCollection<DesignProposal>(list);
        }

        /// <summary>
        /// The rank-time ordering. Rungs:
        /// 1. Feasibility - feasible (0) before infeasible (1).
        /// 2. The objective's own tie band: layouts sharing DesignObjective.TieBand are drawn together,
        ///    ordered by DesignObjective.SortKey.
        /// 3. MaxUtilization ascending, last - then raw order.
        /// </summary>
        public static IReadOnlyList<(DesignProposal Proposal, CalcExpr? ObjectiveValue)> ApplyTieBreak(IEnumerable<(DesignProposal Proposal, CalcExpr? ObjectiveValue)> priced, DesignObjective objective)
        {
            var list = new List<(DesignProposal Proposal, CalcExpr? ObjectiveValue)>();

            // Every entry must carry an objective value, because it is unwrapped here for the tie
            // band. The rungs are strict: a feasible proposal at utilization 0.9 still sorts
            // before an infeasible one at 0.5, since rung 1 decides first. OrderBy is stable, so
            // entries equal on all three keys keep their input order.
            list.AddRange(priced.OrderBy(p => VerificationRank(p.Proposal.Feasibility)).ThenBy(p => objective.SortKey(objective.TieBand(p.ObjectiveValue!.Value))).ThenBy(p => p.Proposal.MaxUtilization));

            return new ReadOnlyCollection<(DesignProposal Proposal, CalcExpr? ObjectiveValue)>(list);
        }

        /// <summary>
        /// Feasibility rank for rung 1: feasible (0) before infeasible (1).
        /// </summary>
        public static int VerificationRank(ProposalFeasibility feasibility)
        {
            return feasibility.Match(() => 0, () => 1);
        }

        public static string? CheckPreconditions(ApplicationState state)
        {
            // The section check runs before the load check. A prestressed or non-rectangular
            // section therefore gets the section message even when there are no combinations at
            // all.
            var shape = CheckSection(state);

            if (shape != null)
            {
                return shape;
            }

            if (SectionResistanceCases.Of(state.GetAllLoadCombinationsWithResults()).Count == 0)
            {
                // Text names the load cases, not the combinations this check actually keys on.
                return DesignProposalsCopy.AddAUlsLoadCase;
            }

            return null;
        }

        public static string? CheckSection(ApplicationState state)
        {
            // Prestressing is checked before geometry, so a prestressed non-rectangular section
            // reports only the prestressing refusal.
            if (state.Prestressing.StrandCount != 0)
            {
                return DesignProposalsCopy.NotForPrestressedSections;
            }

            if (state.Geometry is not RectangularGeometryState)
            {
                return DesignProposalsCopy.RectangularSectionsOnly;
            }

            return null;
        }

        private static DesignProposalSet Refused(ApplicationState state, DesignCriteria criteria, string refusal)
        {
            // No candidates were generated, so every counter is zero, there is no baseline and no
            // checks are estimated. The criteria are still recorded as the set's source.
            return new DesignProposalSet(state)
            {
                Outcome = new DesignRunOutcome.Refused(refusal),
                CurrentBaseline = null,
                CandidatesGenerated = 0,
                CandidatesPruned = 0,
                CandidatesVerified = 0,
                CandidatesFailedVerification = 0,
                EstimatedChecks = ImmutableHashSet<DesignCheckType>.Empty,
                SourceCriteria = criteria,
            };
        }
    }
}
