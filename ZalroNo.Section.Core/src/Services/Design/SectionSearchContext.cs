using System;
using System.Collections.Immutable;
using System.Threading;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.Core.Models.Section;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>The seams one generational search narrows and reports through — one object, not five parameters.</summary>
public sealed record SectionSearchContext
{
    /// <summary>The bounded manifold the generator samples.</summary>
    public required SectionSearchSpace Space { get; init; }

    /// <summary>What the code makes of a decoded genome.</summary>
    public required ISectionFitness Fitness { get; init; }

    /// <summary>The slenderness ceiling a valid candidate must clear — the moves keep their offspring inside it.</summary>
    public required SlendernessCap Cap { get; init; }

    /// <summary>The round size the search runs for.</summary>
    public required RoundSize RoundSize { get; init; }

    /// <summary>The run's stream — the seed's, so a run repeats to the candidate.</summary>
    public required Random Random { get; init; }

    /// <summary>Every genome this run scores, as it scores it.</summary>
    public required Action<ScoredCandidate> Evaluated { get; init; }

    /// <summary>Called once per spent generation with its number — a no-op by default.</summary>
    public Action<int> GenerationEnded { get; init; } = _ => { };

    /// <summary>Whether the run would breed the next generation after a dry pass — the caller's patience gate, default: never.</summary>
    public Func<bool> BreedsOnAfterADryPhase { get; init; } = () => false;

    /// <summary>Whether a dry generation leaves a broken seed's failing basin — default: never.</summary>
    public Func<bool> LeavesAFailingBasin { get; init; } = () => false;

    /// <summary>The run's own cancellation token.</summary>
    public required CancellationToken Cancellation { get; init; }

    /// <summary>Whether the cap admits a genome's cross-section — the wall the moves keep theirs inside.</summary>
    public bool Admits(SectionGenome genome)
    {
        // Only the geometry genes, decoded through the bounds, reach the cap. Bars and stirrups
        // never decide admission.
        return Cap.Admits(Space.Bounds.Geometry(genome.Geometry));
    }

    /// <summary>Scores a genome and records it — the one entrance to the fitness on the search's path.</summary>
    public ScoredCandidate Evaluate(SectionGenome genome)
    {
        // Every score on the search's path is reported here before it is returned, including the
        // ones Fill makes. Scoring through Fitness directly goes unreported. If Evaluated throws,
        // the candidate never reaches the caller.
        var scored = Fitness.Score(genome);
        Evaluated(scored);
        return scored;
    }
}
