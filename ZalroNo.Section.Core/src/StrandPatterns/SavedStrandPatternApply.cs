using System.Collections.Immutable;
using System.Diagnostics;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.StrandPatterns;

/// Applying a saved strand pattern to a section's prestressing: from what the user keeps among the
/// pattern's units, moved to where the placement puts them.
public static class SavedStrandPatternApply
{ /// Whether a section of one arm's drawing holds a pattern of the same arm's
    /// drawing — a section of discrete strands holds discrete strands, and a
    /// slab section holds layers of strands; a pattern of the other arm's
    /// drawing can't be applied to it, whose units don't mean anything there.
    public static bool FitsTheArmOf(PrestressLayout sectionLayout,
        PrestressLayout patternLayout)
    {
        ArgumentNullException.ThrowIfNull(sectionLayout);
        ArgumentNullException.ThrowIfNull(patternLayout);
        // The section's own arm decides which pattern type fits. Any other pairing returns false.
        return sectionLayout.Match(
            discrete: _ => patternLayout is DiscreteStrands,
            smeared: _ => patternLayout is SmearedSlabStrands);
    }

    /// <summary>
    /// Applies <paramref name="pattern"/> to a section's prestressing — every unit of
    /// it, at its height on file, with a new identity of its own so the copy is
    /// separate from the one the user saved.
    /// </summary>
    public static PrestressingState ApplyTo(
        SavedStrandPattern pattern,
        PrestressingState prestressing,
        StrandPatternPlacement placement)
    {
        // The prestressing, kept-units and anchor arguments are null-checked in the full overload
        // this calls.
        ArgumentNullException.ThrowIfNull(pattern);
        // This places every unit of the pattern at its saved heights.
        return ApplyTo(pattern, prestressing,
            StrandPatternSelection.AllUnitsOf(pattern.Layout), placement);
    }

    /// <summary>
    /// Applies the part of <paramref name="pattern"/> the user kept (from
    /// <paramref name="keptUnits"/>, the pattern's own units' ids) to a section's
    /// prestressing, each kept unit moved to its height on file. So that no two of
    /// the copy's units share an identity (but the saved pattern keeps its own
    /// units); nothing else of the pattern or of the section changes.
    /// </summary>
    /// <returns>The updated prestressing</returns>
    /// <exception cref="InvalidOperationException">when keeping none of the
    /// pattern's units</exception>
    public static PrestressingState ApplyTo(
        SavedStrandPattern pattern,
        PrestressingState prestressing,
        IReadOnlySet<Guid> keptUnits,
        StrandPatternPlacement placement)
        => ApplyTo(pattern, prestressing, keptUnits, placement, new StrandPatternAnchor.SavedHeights());

    /// <summary>
    /// Applies the part of <paramref name="pattern"/> the user kept to a section's
    /// prestressing, its record anchored by <paramref name="anchor"/> — read back at
    /// the heights the chosen record stated (<see cref="StrandPatternAnchor.SavedHeights"/>)
    /// or measured from the section's own top or bottom covers
    /// (<see cref="StrandPatternAnchor.SavedCovers"/>) — so the copy sits at the
    /// same heights above, or below, the section as the record.
    /// </summary>
    /// <exception cref="InvalidOperationException">when keeping none of the
    /// pattern's units</exception>
    public static PrestressingState ApplyTo(
        SavedStrandPattern pattern,
        PrestressingState prestressing,
        IReadOnlySet<Guid> keptUnits,
        StrandPatternPlacement placement,
        StrandPatternAnchor anchor)
    {
        ArgumentNullException.ThrowIfNull(pattern);
        ArgumentNullException.ThrowIfNull(prestressing);
        ArgumentNullException.ThrowIfNull(keptUnits);
        ArgumentNullException.ThrowIfNull(anchor);

        // The arm is checked before selecting. A mismatched pattern then fails with this message,
        // and never reaches the unreachable throw in Beside.
        if (!FitsTheArmOf(prestressing.Layout, pattern.Layout))
            throw new InvalidOperationException($"The {pattern.Name} pattern holds " +
                $"{pattern.Layout.GetType().Name} and cannot be " +
                $"applied to a section holding {prestressing.Layout.GetType().Name}.");

        // The whole pattern is anchored first, and only then cut down to the kept unit ids.
        var saved = StrandPatternSelection.Keeping(StrandPatternAnchoring.AnchoredTo(pattern, anchor), keptUnits);
        // Keeping nothing throws. It does not clear the section under Replace or leave it
        // unchanged under Add.
        if (saved.IsEmpty)
            throw new InvalidOperationException(
                $"Applying the {pattern.Name} pattern was asked to place none of its units.");
        // Only Layout changes; everything else in the prestressing is carried over by "with".
        // Replace discards the section's units. Add keeps them, with their ids, and appends the
        // pattern's copies after them. Either way, only the copied units get fresh Guids. A
        // placement other than Replace or Add matches no arm and throws at run time.
        return prestressing with
        {
            Layout = placement switch
            {
                StrandPatternPlacement.Replace => LaidIntoASection(saved),
                //inner function checks for previous layout's type and re-concatenates to
                //new Layout.
                StrandPatternPlacement.Add => Beside(prestressing.Layout, saved),
            }
        };
    }

    /// <summary>Brings <paramref name="pattern"/>'s units in beside the units
    /// <paramref name="section"/> already holds, leaving them as they stand —
    /// the section standing first, as when making another layer over
    /// one.</summary>
    private static PrestressLayout Beside(PrestressLayout section, PrestressLayout pattern)
        => section.Match<PrestressLayout>(
            standing => pattern is DiscreteStrands discrete
                ? standing with
                {
                    Strands = standing.Strands.AddRange(
                        discrete.Strands.Select(s => s with { Id = Guid.NewGuid() }))
                }
                : throw MixedArms(section, pattern),
            standing => pattern is SmearedSlabStrands smeared
                ? standing with
                {
                    Layers = standing.Layers.AddRange(
                        smeared.Layers.Select(l => l with { Id = Guid.NewGuid() }))
                }
                : throw MixedArms(section, pattern));

    /// <summary>
    /// ApplyTo checks FitsTheArmOf first, so a mixed pairing should never reach Beside.
    /// </summary>
    private static UnreachableException MixedArms(PrestressLayout section, PrestressLayout pattern) =>
        new UnreachableException(
            $"{section.GetType().Name} cannot take a {pattern.GetType().Name} beside it.");

    /// Keeps only the strands the user chose, trying nothing else about them: they lay
    /// where they stand, and a slab's layering and count setting ride along with each
    /// of its layers. So never a << Discrete to Smeared >> change, never a << Smeared to Discrete >> change.
    private static PrestressLayout LaidIntoASection(PrestressLayout saved) =>
        saved.Match<PrestressLayout>(
            discrete => discrete with
            {
                Strands = ImmutableList.Create(discrete.Strands
                    .Select(s => s with { Id = Guid.NewGuid() }).ToArray())
            },
            smeared => smeared with
            {
                Layers = ImmutableList.Create(smeared.Layers
                    .Select(l => l with { Id = Guid.NewGuid() }).ToArray())
            });
}
