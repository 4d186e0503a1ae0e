using System.Collections.Immutable;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.StrandPatterns;

/// <summary>
/// A pattern's units presented as a choice list, and the operations that act on a chosen subset of them: filtering the prestressed layout down to the chosen units, producing the
/// subset readout, and the in-section placement dots this subset would appear as.
///
/// <see cref="UnitsOf"/> presents a discrete layout's strands one numbered tendon at a time and a smeared slab's layers a layer at a time, so a candidate section can reuse part of
/// a pattern without bringing the rest along.
/// </summary>
public static class StrandPatternSelection
{
    /// <summary>One numbered tendon per strand on a discrete layout, one per layer on a smeared slab, each carrying its own id and a displayable position.</summary>
    public static ImmutableArray<StrandPatternUnit> UnitsOf(PrestressLayout layout)
    {
        ArgumentNullException.ThrowIfNull(layout);
        // Names number units from 1 in layout order and aren't stored, so a unit's name shifts
        // when an earlier unit is removed from the layout. Ids stay fixed.
        return layout.Match<ImmutableArray<StrandPatternUnit>>(
            discrete => [.. discrete.Strands.Select((s, i) => new StrandPatternUnit
            {
                Id = s.Id,
                Name = PrestressTendonStrings.Tendon(i + 1),
                Where = SectionPickerCopy.StrandPatternUnitAt(s.X, s.Y, s.StrandCount, s.A_p_strand_mm2)
            })],
            smeared => [.. smeared.Layers.Select((l, i) => new StrandPatternUnit
            {
                Id = l.Id,
                Name = PrestressTendonStrings.Layer(i + 1),
                Where = SectionPickerCopy.StrandPatternLayerAt(l.Depth_Y_mm, l.Diameter_mm, l.Spacing_mm)
            })]);
    }

    /// <summary>The id of every unit the pattern's layout holds: the whole pattern.</summary>
    public static ImmutableHashSet<Guid> AllUnitsOf(PrestressLayout layout)
        => ImmutableHashSet.Create(UnitsOf(layout).Select(u => u.Id).ToArray());

    /// <summary>The layout with only the chosen units remaining, same shape kind it arrives as.</summary>
    public static PrestressLayout Keeping(PrestressLayout layout, IReadOnlySet<Guid> kept)
    {
        ArgumentNullException.ThrowIfNull(layout);
        ArgumentNullException.ThrowIfNull(kept);
        // The layout kind and order are preserved. Ids in kept that the layout doesn't hold are
        // ignored, and an empty set gives an empty layout of the same kind.
        return layout.Match<PrestressLayout>(
            discrete => Keeping(discrete, kept),
            smeared => Keeping(smeared, kept));
    }

    private static DiscreteStrands Keeping(DiscreteStrands layout, IReadOnlySet<Guid> kept)
        => layout with { Strands = ImmutableList.Create(layout.Strands.Where(s => kept.Contains(s.Id)).ToArray()) };

    private static SmearedSlabStrands Keeping(SmearedSlabStrands layout, IReadOnlySet<Guid> kept)
        => layout with { Layers = ImmutableList.Create(layout.Layers.Where(l => kept.Contains(l.Id)).ToArray()) };

    /// <summary>The one-line subset readout: this subset's strand or layer count and area, with the whole pattern's count for comparison.</summary>
    public static string Tally(PrestressLayout layout, IReadOnlySet<Guid> kept)
    {
        ArgumentNullException.ThrowIfNull(layout);
        ArgumentNullException.ThrowIfNull(kept);
        return layout.Match(
            whole =>
            {
                DiscreteStrands subset = Keeping(whole, kept);
                // Subset and whole are measured the same way, through the layout's own
                // StrandCount, so the comparison holds whatever a single strand entry counts for.
                return SectionPickerCopy.StrandPatternSubsetStrands(subset.StrandCount, whole.StrandCount, subset.TotalStrandArea_mm2);
            },
            whole =>
            {
                SmearedSlabStrands subset = Keeping(whole, kept);
                // A smeared slab is tallied by layers, not strands, since each layer is one
                // choosable unit.
                return SectionPickerCopy.StrandPatternSubsetLayers(subset.Layers.Count, whole.Layers.Count, subset.TotalStrandArea_mm2);
            });
    }

    /// <summary>
    /// Where the subset's strands sit, as in-section display dots, resolved against a 1000 mm section height.
    /// </summary>
    public static ImmutableArray<StrandDisplayData> Placements(PrestressLayout layout, IReadOnlySet<Guid> kept)
        => [..
            Keeping(layout, kept).ResolvePlacements(1000d)
                .Select(p => new StrandDisplayData(p.X, p.Y, p.Area_mm2))];
}
