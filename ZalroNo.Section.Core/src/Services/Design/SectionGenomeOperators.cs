using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>The genome's three moves — draw, crossover, mutate — over a context's own stream.</summary>
/// <remarks>
/// <para>Every <c>Random</c> here has exactly one borrower at a time: the search owns the context for
/// its whole run, so no lock appears anywhere. Pinned genes are never drawn, crossed, or mutated —
/// their alleles inherit from the seed through every move.</para>
/// </remarks>
public static class SectionGenomeOperators
{
    /// <summary>The probability a crossover exchanges any movable gene at all — below it the first parent passes through.</summary>
    private const double CrossoverProbability = 0.9;

    /// <summary>How many admitted offspring a child slot tries before passing its first parent through.</summary>
    private const int AdmissionAttempts = 16;

    /// <summary>How many draws a fill spends per wanted individual before settling for fewer.</summary>
    private const int FillAttempts = 32;

    /// <summary>Every movable gene of <paramref name="bounds"/>, ascending.</summary>
    /// <remarks>Positions rather than flags, because the moves address alleles by gene and the count is what the mutation rate divides into.</remarks>
    public static ImmutableArray<int> Movable(SectionGenomeBounds bounds)
    {
        // Pinned genes are left out, so every move reads this list and never touches them. When
        // every gene is pinned the list is empty and mutation returns its input unchanged.
        return Enumerable.Range(0, bounds.Length).Where(gene => !bounds.Genes[gene].IsPinned).ToArray().ToImmutableArray();
    }

    /// <summary>A starting population of up to <paramref name="size"/> distinct <b>admitted</b> individuals.</summary>
    /// <remarks>
    /// <para>The seed heads it whenever the cap admits it, so a run begins from the bars the user designed.
    /// The rest are draws — <b>inside</b> the cap; a draw may miss the cap and the fill draws again,
    /// so effort is spent on individuals that can win. The result may hold fewer than
    /// <paramref name="size"/> when the attempts run out or the run is cancelled.</para>
    /// </remarks>
    public static ImmutableArray<ScoredCandidate> Fill(SectionSearchContext context, ImmutableArray<int> movable, int size)
    {
        var scored = ImmutableArray.CreateBuilder<ScoredCandidate>(size);
        // Guards against duplicates, so a repeated draw is neither scored twice nor counted toward
        // size.
        var seen = new HashSet<SectionGenome>();

        // Admission is tested before the seed is recorded as seen. It is scored first so it heads
        // the population.
        if (context.Admits(context.Space.Seed) && seen.Add(context.Space.Seed))
        {
            scored.Add(context.Evaluate(context.Space.Seed));
        }

        // The budget is size times FillAttempts draws in all, e.g. size 20 allows 640. It stops
        // early once size individuals are admitted.
        for (var attempt = 0; attempt < size * FillAttempts && scored.Count < size; attempt++)
        {
            // Checked once per draw. A cancelled fill returns what it has scored so far.
            if (context.Cancellation.IsCancellationRequested)
            {
                break;
            }

            var genome = Draw(context, movable);
            if (context.Admits(genome) && seen.Add(genome))
            {
                scored.Add(context.Evaluate(genome));
            }
        }

        return scored.ToImmutable();
    }

    /// <summary>Every movable gene at a fresh allele — a draw the space's walled box placed.</summary>
    public static SectionGenome Draw(SectionSearchContext context, ImmutableArray<int> movable)
    {
        var bounds = context.Space.Bounds;
        // Starting from the seed keeps every pinned gene at the seed's allele.
        var genome = context.Space.Seed;
        foreach (var gene in movable)
        {
            genome = bounds.With(genome, gene, Between(context.Random, bounds.Genes[gene]));
        }

        return genome;
    }

    /// <summary>
    /// One offspring of two parents: crossover and mutation each <b>until the cap admits it</b>,
    /// then the first parent when none arrives.
    /// </summary>
    /// <remarks>
    /// <para>A cross-section past the slenderness cap is not a candidate but a refusal to design, so the
    /// moves are drawn until an admitted offspring arrives and the first parent is the last resort.</para>
    /// </remarks>
    public static SectionGenome Breed(SectionSearchContext context, SectionGenome first, SectionGenome second, ImmutableArray<int> movable)
    {
        for (var attempt = 0; attempt < AdmissionAttempts; attempt++)
        {
            // Each attempt crosses and mutates afresh, drawing further from the run's stream. That
            // keeps a run's sequence fixed by its seed.
            var genome = Mutate(context, Crossover(context, first, second, movable), movable);
            if (context.Admits(genome))
            {
                return genome;
            }
        }

        return first;
    }

    /// <summary>Uniform: each movable gene of the first parent takes the second's allele for a fair coin.</summary>
    private static SectionGenome Crossover(SectionSearchContext context, SectionGenome first, SectionGenome second, ImmutableArray<int> movable)
    {
        // With 0.9, one call in ten returns the first parent unchanged, though Breed still mutates
        // it.
        if (context.Random.NextDouble() >= CrossoverProbability)
        {
            return first;
        }

        var bounds = context.Space.Bounds;
        // The second parent's alleles are read once and then indexed by gene.
        var donor = bounds.Read(second);
        var offspring = first;
        foreach (var gene in movable)
        {
            // Next(2) yields 0 or 1, a fair coin for each gene.
            if (context.Random.Next(2) == 0)
            {
                offspring = bounds.With(offspring, gene, donor[gene]);
            }
        }

        return offspring;
    }

    /// <summary>Each movable gene redrawn with probability one in |movable|, at a fresh allele inside its bound.</summary>
    private static SectionGenome Mutate(SectionSearchContext context, SectionGenome genome, ImmutableArray<int> movable)
    {
        if (movable.IsEmpty)
        {
            return genome;
        }

        var bounds = context.Space.Bounds;
        // With 4 movable genes each is redrawn with probability 0.25, one gene per offspring on
        // average. A redraw may land on the old allele.
        var probability = 1.0 / movable.Length;
        foreach (var gene in movable)
        {
            if (context.Random.NextDouble() < probability)
            {
                genome = bounds.With(genome, gene, Between(context.Random, bounds.Genes[gene]));
            }
        }

        return genome;
    }

    /// <summary>An allele drawn uniformly across the bound's walled box — both ends included.</summary>
    private static int Between(Random random, GeneBound bound)
    {
        // Random.Next excludes its upper argument, so the +1 includes Upper. Upper must stay below
        // int.MaxValue for the sum not to overflow.
        return random.Next(bound.Lower, bound.Upper + 1);
    }
}
