using ZalroNo.Section.Core.Models.Design;

using System.Collections.Immutable;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// Breeds a batch of designs generation by generation off the set bars, keeping a population of <see cref="EvolutionarySearch.PopulationFor"/>
/// under the stochastic ranking rule of Runarsson and Yao.
/// </summary>
/// <param name="settings">The stall length and the stochastic ranking's objective comparison probability.</param>
public sealed class GeneticAlgorithmSearch(GeneticAlgorithm settings) : ISectionSearch
{
    /// <summary>
    /// Breeds from a filled population until <see cref="GeneticAlgorithm.StallGenerations"/> generations in a row bring no new best
    /// genome, then offers the novel feasible members, drawing a fresh population whenever a phase comes up dry or the search leaves
    /// a failing basin.
    /// </summary>
    public IEnumerable<ScoredCandidate> Search(SectionSearchContext context)
    {
        // Computed once and shared by every phase this search draws.
        var movable = SectionGenomeOperators.Movable(context.Space.Bounds);
        var size = EvolutionarySearch.PopulationFor(context.RoundSize);

        return EvolutionarySearch.Phases(context,
            () => new Generations(SectionGenomeOperators.Fill(context, movable, size),
                size, movable, settings.ObjectiveComparisonProbability),
            settings.StallGenerations);
    }

    /// <summary>Takes <paramref name="population"/>'s <paramref name="size"/> fittest of its children and its parents.</summary>
    private static ImmutableArray<ScoredCandidate> NextGeneration(
        SectionSearchContext context, ImmutableArray<ScoredCandidate> population, int size,
        ImmutableArray<int> movable, double objectiveComparisons)
    {
        // Room for every parent plus size children.
        var pool = ImmutableArray.CreateBuilder<ScoredCandidate>(population.Length + size);

        pool.AddRange(population);

        for (var child = 0; child < size; child++)
        {
            // The population is ranked best first, so the lower index a tournament keeps is the
            // fitter member. With five members, index 0 is drawn with probability 9/25 and index 4
            // with 1/25.
            var mother = population[Tournament(context, population.Length)].Genome;
            var father = population[Tournament(context, population.Length)].Genome;

            pool.Add(context.Evaluate(SectionGenomeOperators.Breed(context, mother, father, movable)));
        }

        var built = new HashSet<SectionGenome>();

        // Parents go in first, so a child repeating a parent's genome, or an earlier child's, is
        // dropped and the first score kept.
        var children = pool.Where(member => built.Add(member.Genome)).ToList();

        // Parents and children compete for the size places, so a parent outlives its generation
        // only by ranking among them.
        return [.. Ranked(context, children, objectiveComparisons).Take(size)];
    }

    /// <summary>Fitter of two uniformly drawn members of a population of <paramref name="size"/>, to breed from. <see cref="Ranked"/>'s order is best first.</summary>
    private static int Tournament(SectionSearchContext context, int size)
        => Math.Min(context.Random.Next(size), context.Random.Next(size));

    /// <summary>Orders <paramref name="pool"/> best first under <see cref="StochasticRanking"/>'s comparison rule.</summary>
    private static ImmutableArray<ScoredCandidate> Ranked(
        SectionSearchContext context, IReadOnlyList<ScoredCandidate> pool, double objectiveComparisons)
        => [.. StochasticRanking.Order(pool.Select(SingleObjectiveMember.Of).ToList(), objectiveComparisons, context.Random)
            .Select(place => pool[place])];

    /// <summary>
    /// One run of generations, whose best members are the feasible ones of least objective where one is feasible, else every member
    /// tied at the smallest violation.
    /// </summary>
    private sealed class Generations(
        ImmutableArray<ScoredCandidate> population, int size, ImmutableArray<int> movable, double objectiveComparisons)
        : EvolutionaryPhase(population)
    {
        /// <summary>
        /// The whole population is offered; Phases keeps only its feasible members.
        /// </summary>
        public override IEnumerable<ScoredCandidate> Verifiable => Population;

        /// <summary>The fill breeds nothing, but leaves its best members first so that the generation after it selects parents from a pool already ranked.</summary>
        protected override void Begin(SectionSearchContext context)
        {
            Population = Ranked(context, Population, objectiveComparisons);
        }

        protected override IEnumerable<SectionGenome> Nondominated()
        {
            var members = Population.Select(SingleObjectiveMember.Of).ToList();

            var feasible = members.Where(member => member.IsFeasible).ToList();

            if (feasible.Count > 0)
            {
                var best = feasible.Min(member => member.Objective);

                // The <= keeps every member tied at the best objective, so a new genome that only
                // ties it still counts as progress.
                return feasible.Where(member => member.Objective <= best).Select(member => member.Candidate.Genome);
            }

            var least = members.Min(member => member.Violation);

            // With no feasible member, the members tied at the least violation are reported as
            // best.
            return members.Where(member => member.Violation <= least).Select(member => member.Candidate.Genome);
        }

        protected override void Advance(SectionSearchContext context)
        {
            Population = NextGeneration(context, Population, size, movable, objectiveComparisons);
        }
    }
}
