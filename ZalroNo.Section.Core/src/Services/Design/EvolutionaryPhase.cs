using System.Collections.Immutable;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// One evolutionary pass over a population: it breeds, reprices under the current context, and reports which member is the best
/// feasible design so far.
/// </summary>
internal abstract class EvolutionaryPhase
{
    /// <summary>Every best genome met so far, so that a generation adding none counts toward the stall.</summary>
    private readonly HashSet<SectionGenome> _seen;

    protected EvolutionaryPhase(ImmutableArray<ScoredCandidate> population)
    {
        Population = population;
        _seen = [];
    }

    /// <summary>The current generation.</summary>
    public ImmutableArray<ScoredCandidate> Population { get; protected set; }

    /// <summary>The pool whose feasible members are offered to verification. Read after the phase has run.</summary>
    public abstract IEnumerable<ScoredCandidate> Verifiable { get; }

    /// <summary>Whole generations bred.</summary>
    public int Generations { get; private set; }

    /// <summary>The best members, as genomes, for the stall to read.</summary>
    protected abstract IEnumerable<SectionGenome> Nondominated();

    /// <summary>Breeds one generation.</summary>
    protected abstract void Advance(SectionSearchContext context);

    /// <summary>Scores the population again under <paramref name="context"/>'s fitness.</summary>
    public virtual void Reprice(SectionSearchContext context)
    {
        Population = [.. Population.Select(member => context.Fitness.Score(member.Genome))];
    }

    /// <summary>
    /// Breeds until <paramref name="stallGenerations"/> generations in a row add no new best genome, or until the search is cancelled.
    /// </summary>
    /// <param name="generationsEarlierPhasesBred"><see cref="SectionSearchContext.GenerationEnded"/> reports a count of generations since the first phase of the search, not of this one.</param>
    public void Run(SectionSearchContext context, int stallGenerations, int generationsEarlierPhasesBred)
    {
        Begin(context);

        // The starting best genomes are recorded first, so the first generation counts as progress
        // only if it brings a best genome the fill did not already have.
        foreach (var member in Nondominated()) _seen.Add(member);

        var step = 0;

        while (step < stallGenerations && !context.Cancellation.IsCancellationRequested)
        {
            Advance(context);

            Generations++;
            // The count runs across phases: if earlier phases bred 40 generations, this phase's
            // third reports 43.
            context.GenerationEnded(generationsEarlierPhasesBred + Generations);

            var advanced = false;

            foreach (var member in Nondominated())
            {
                // The non-short-circuiting |= records every best genome, even after one has
                // already proved new.
                advanced |= _seen.Add(member);
            }

            // Any new best restarts the count, so only stallGenerations dry generations in a row
            // end the loop; zero or less breeds none.
            step = advanced ? 0 : step + 1;
        }
    }

    /// <summary>Once, before any generation is bred.</summary>
    protected virtual void Begin(SectionSearchContext context) { }
}
