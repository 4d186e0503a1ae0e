using System.Collections.Immutable;
using System.Runtime.InteropServices;

namespace ZalroNo.Section.Member;

/// <summary>
/// The arclength positions the section's cross sections are taken at - always including every
/// support, every load break, the midspan, and every boundary that moves where a stage's plastic
/// moment first develops (a cut edge, a strand layer's development end). Merged with the uniform sections
/// and sorted, so the sections cover the span without ever placing two within 1 µm of each other -
/// the labeled section inputs then cover it too, and SectionInputs.For can read a LOAD_POINT segment's
/// V_NW off its column.
/// </summary>
internal static class SectionPlacement
{
    /// <summary>The fixed placement's interval count - a section at i·L/20 for i = 0..20.</summary>
    public const int UniformIntervals = 20;

    /// <summary>
    /// Positions closer than this are treated as the same section - a shared breakpoint must not
    /// place a pair of sections 1 µm apart.
    /// </summary>
    private const double Coincident_m = 1e-6;

    /// <summary>
    /// The result is sorted ascending, lies within [0, L], and holds no two positions within 1 µm.
    /// The categories below are placed in order, and the first one to claim a spot keeps its exact
    /// x.
    /// </summary>
    public static ImmutableArray<double> Place(MemberDefinition definition, SectionFacts facts)
    {
        var length_m = definition.Length_m;
        var placed = new List<double>();

        void Place(double x_m)
        {
            // A position outside the member [0, L] is dropped, as is one that coincides with a
            // position already placed.
            if (x_m < 0 || x_m > length_m)
                return;
            // Later near-duplicates are dropped, not averaged. A support placed first keeps its
            // own x even when a uniform or load position falls within 1 µm of it.
            if (placed.Any(existing_m => Math.Abs(existing_m - x_m) <= Coincident_m))
                return;
            placed.Add(x_m);
        }

        // Supports - both of each stage's supports and the centerline between them.
        foreach (var stage in Stages.InOrder)
        {
            var supports = definition.StageChain[stage].Supports;
            Place(supports.Left.X_m);
            Place(supports.Right.X_m);
            // The centerline between the stage's supports, which is not always L/2 when the
            // supports sit unevenly.
            Place((supports.Left.X_m + supports.Right.X_m) / 2);
        }

        // Breakpoints - a point load, or a uniform load's segment end. A load's along-the-slab
        // position moves with the transition width and the skew (MemberLoad.AlongSlabOf), so
        // both the deck-corner and the component-CL d of a skew load hold a section
        // at the along-slab position of either.
        foreach (var load in definition.Loads)
        {
            // Both along-slab positions are placed. On a square, zero-width load they coincide and
            // collapse into one section.
            var (component_m, deckCorner_m) = load.AlongSlabOf(length_m);
            Place(component_m);
            Place(deckCorner_m);
        }

        // Uniform sections - a fixed twenty intervals of L.
        for (var i = 0; i <= UniformIntervals; i++)
            Place(length_m * i / UniformIntervals);

        // The inner faces of both supports (Fig. 9.3.2-1) where the step checks this stage - a
        // deck-only stage reads no section, so its supports draw no faces here - with the middle
        // of a half-depth span at each face marching into the span (Ch. 7, M7.4).
        foreach (var stage in Stages.InOrder.Where(definition.IsCheckedAtUltimateIn))
        {
            var supports = definition.StageChain[stage].Supports;
            Place(supports.LeftInnerFace_m);
            Place(supports.RightInnerFace_m);
            // The section half a depth inward of each face. With a face at 0.3 and height 1.2, it
            // lands at 0.9.
            Place(supports.LeftInnerFace_m + facts.Height_m / 2);
            Place(supports.RightInnerFace_m - facts.Height_m / 2);
        }

        // Each strand layer's development ends - a section at each length measured from either end.
        foreach (var layer in facts.StrandLayers)
        {
            // Each length is measured from both member ends. With L = 20 and Lpt = 0.75, sections
            // fall at 0.75 and 19.25. A length over L yields two out-of-range positions, and both
            // are dropped.
            foreach (var lpt_m in Lengths(layer))
            {
                Place(lpt_m);
                Place(length_m - lpt_m);
            }
        }
        // Debonded lengths (F5.11.4.3-1): a section at each cutoff, and at each development
        // length measured inward of it.
        foreach (var (layer, debond) in facts.DebondedLayers)
        {
            // A debond length of zero or less means that end is fully bonded, and no cutoff
            // section is placed there.
            if (debond.Left_m > 0)
            {
                Place(debond.Left_m);
                foreach (var lpt_m in Lengths(layer))
                    Place(debond.Left_m + lpt_m);
            }
            if (debond.Right_m > 0)
            {
                // The right cutoff is measured from the far end. With L = 20 and Right = 3, it
                // sits at 17, and a 0.6 development length adds 16.4.
                Place(length_m - debond.Right_m);
                foreach (var lpt_m in Lengths(layer))
                    Place(length_m - debond.Right_m - lpt_m);
            }
        }

        // Cut blocks: a section at both of a block's edges, and at each cut layer's development
        // lengths measured outward of them.
        if (facts.Cuts is SectionCuts.Taken taken)
            foreach (var (block, blockFacts) in definition.Blocks.Zip(taken.Blocks))
            {
                // Blocks pair with taken.Blocks by position, and the pairing stops at the shorter
                // of the two.
                Place(block.FromX_m);
                Place(block.ToX_m);
                foreach (var lpt_m in blockFacts.CutLayers.SelectMany(Lengths))
                {
                    // Outward positions can fall outside [0, L]. Place drops those instead of
                    // clamping them to the member end.
                    Place(block.FromX_m - lpt_m);
                    Place(block.ToX_m + lpt_m);
                }
            }

        // The array comes fresh from ToArray and nothing else holds it. Wrapping it without a copy
        // leaves the result unchangeable afterwards.
        return ImmutableCollectionsMarshal.AsImmutableArray(placed.OrderBy(x_m => x_m).ToArray());
    }

    /// <summary>
    /// The same sections with extra positions merged in - the principal-tension read's site sections
    /// (Art. 5.8.3.4.3), which <see cref="Place"/> omits. Identical to <see cref="Place"/>'s merging otherwise:
    /// a position inside the span merges only if no existing position lies within 1 µm of it, then the positions
    /// sort - so <c>SectionInputs.For</c> can read a site's shear off the column the other sections built.
    /// </summary>
    public static ImmutableArray<double> Merged(ImmutableArray<double> placed_m, IEnumerable<double> added_m, double length_m)
    {
        // Existing positions are kept as given. Only the added ones are range-checked and
        // de-duplicated.
        var merged = placed_m.ToList();
        foreach (var x_m in added_m)
        {
            // Written as a negated range test, so a NaN fails both comparisons and is skipped as
            // well.
            if (!(x_m >= 0 && x_m <= length_m))
                continue;
            if (merged.Any(existing_m => Math.Abs(existing_m - x_m) <= Coincident_m))
                continue;
            merged.Add(x_m);
        }
        return ImmutableCollectionsMarshal.AsImmutableArray(merged.OrderBy(x_m => x_m).ToArray());
    }

    /// <summary>A fully stressed or partially stressed layer's two transfer lengths Lpt₁ and
    /// Lpt₂ - the development ends a section is taken at - followed by a stated-length
    /// layer's Lbpd.</summary>
    private static IEnumerable<double> Lengths(StrandLayerLengths layer) => layer.Anchorage switch
    {
        AnchorageLength.Stated stated => [layer.Lpt1_m, layer.Lpt2_m, stated.Lbpd_m],
        AnchorageLength.OnTheMembersPrestress => [layer.Lpt1_m, layer.Lpt2_m],
    };
}
