using ZalroNo.Section.Core.Models.Design;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// Walks a run of <see cref="EvolutionaryPhase"/>s offering each member stepped onto a verification's processor, earlier ones
/// before later.
/// </summary>
internal static class EvolutionarySearch
{
    /// <summary>
    /// Five members is where the stochastic ranking's comparisons have something to vote over. Below this a round's size, and so
    /// where the algorithm breeds from, is too thin to tell a feasible member from an infeasible one.
    /// </summary>
    public const int PopulationFloor = 5;

    /// <summary>The population a round of <paramref name="roundSize"/> breeds from: its size, but at least <see cref="PopulationFloor"/>.</summary>
    public static int PopulationFor(RoundSize roundSize) => Math.Max(roundSize.Designs, PopulationFloor);

    /// <summary>
    /// A lazy sequence of the feasible designs <paramref name="drawPhase"/>'s phases breed, best first, each genome at most once and
    /// at most a round's worth after each stalled phase. It ends when the search is cancelled, when the first population is empty,
    /// or when a phase yields nothing new and the context breeds on no further.
    /// </summary>
    public static IEnumerable<ScoredCandidate> Phases(
        SectionSearchContext context, Func<EvolutionaryPhase> drawPhase, int stallGenerations)
    {
        var phase = drawPhase();

        if (phase.Population.IsEmpty) yield break;

        // Shared by all phases, so a genome that a later phase breeds again is never offered
        // twice.
        var offered = new HashSet<SectionGenome>();

        var generationsEarlierPhasesBred = 0;

        while (!context.Cancellation.IsCancellationRequested)
        {
            phase.Run(context, stallGenerations, generationsEarlierPhasesBred);

            var novel = phase.Verifiable
                .Where(member => member.IsFeasible && !offered.Contains(member.Genome))
                .ToList();

            if (novel.Count == 0)
            {
                if (!context.BreedsOnAfterADryPhase()) yield break;

                // Added before the swap, so the reported generation count keeps rising across
                // phases.
                generationsEarlierPhasesBred += phase.Generations;

                phase = drawPhase();

                continue;
            }

            // At most a round's designs are offered per pass; leftover novel members may be
            // offered after a later pass if they are still in the pool.
            foreach (var member in SearchRanking.BestFirst(novel, context.Cancellation).Take(context.RoundSize.Designs))
            {
                offered.Add(member.Genome);

                yield return member;
            }

            // This runs lazily, only once the consumer asks past the last member yielded; the same
            // phase then breeds on under the repriced scores unless the context leaves a failing
            // basin.
            phase.Reprice(context);

            if (context.LeavesAFailingBasin())
            {
                generationsEarlierPhasesBred += phase.Generations;

                phase = drawPhase();

                continue;
            }
        }
    }
}
