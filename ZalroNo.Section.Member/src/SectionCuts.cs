using System;
using System.Collections.Immutable;
using System.Linq;

namespace ZalroNo.Section.Member;

/// <summary>
/// The cuts made into a section: either none, or the blocks that bracket it and the runs that
/// partition the distances off its end.
/// </summary>
public abstract record SectionCuts
{
    /// <summary>
    /// The private constructor closes the hierarchy, so only NotTaken and Taken can derive from it.
    /// </summary>
    private SectionCuts() { }

    /// <summary>No cut anywhere near the section.</summary>
    public sealed record NotTaken : SectionCuts;

    /// <summary>
    /// The cuts a cross-section survived. <see cref="Blocks"/> bracket this section;
    /// <see cref="Runs"/> follow each other from its end at 0 with no gap.
    /// </summary>
    public sealed record Taken : SectionCuts
    {
        public Taken(double slabCentre_m,
            ImmutableArray<CutBlockFacts> blocks,
            ImmutableArray<CutRunWeight> runs)
        {
            // The centre line need only be finite; zero or negative values pass.
            if (!double.IsFinite(slabCentre_m))
                throw new ArgumentException(
                    $"A cut slab needs a finite centre line; got {slabCentre_m} m.");

            // Runs must be non-empty, start exactly at 0 and each end exactly where the next
            // begins, with no tolerance: 0–1.5, 1.5–4 passes; 0–1.5, 1.6–4 throws.
            if (runs.IsEmpty
                || runs[0].From_m != 0
                || runs.Zip(runs.Skip(1)).Any(pair => pair.First.To_m != pair.Second.From_m))
                throw new ArgumentException(
                    "A cut slab's runs follow each other from its end at 0 with no gap; got "
                    + string.Join(", ", runs.Select(run => $"{run.From_m} m to {run.To_m} m")) + ".");

            SlabCentre_m = slabCentre_m;
            Blocks = blocks;
            Runs = runs;
        }

        public double SlabCentre_m { get; }
        public ImmutableArray<CutBlockFacts> Blocks { get; }
        public ImmutableArray<CutRunWeight> Runs { get; }
    }
}

/// <summary>
/// What the section at one side of a cut keeps of its own strand.
/// </summary>
/// <param name="CutLayers">The layers this side keeps.</param>
public sealed record CutBlockFacts(ImmutableArray<StrandLayerLengths> CutLayers);
