using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.StrandPatterns;

/// <summary>Places a saved strand pattern on a cross-section whose depth may differ from the one it was saved from, and
/// counts how its strands fall into the bottom, middle and top regions of the saved section.</summary>
public static class StrandPatternAnchoring
{
    /// <summary>Section heights closer than this are treated as the same depth.</summary>
    private const double SameDepth_mm = 0.05;

    // -- groups -------------------------------------------------------------

    /// <summary>How many of the pattern's strands stand in each region of the section it was saved from. Nothing when the
    /// pattern does not record that depth, or when this section has the same depth.</summary>
    public static StrandPatternAnchorGroups? GroupsOf(SavedStrandPattern pattern, double sectionHeight_mm)
    {
        ArgumentNullException.ThrowIfNull(pattern);

        // Counting every unit of the layout means the groups cover all of the pattern's strands.
        return GroupsOf(pattern, sectionHeight_mm, StrandPatternSelection.AllUnitsOf(pattern.Layout));
    }

    /// <inheritdoc cref="GroupsOf(SavedStrandPattern, double)"/>
    public static StrandPatternAnchorGroups? GroupsOf(
        SavedStrandPattern pattern, double sectionHeight_mm, IReadOnlySet<Guid> units)
    {
        ArgumentNullException.ThrowIfNull(pattern);
        ArgumentNullException.ThrowIfNull(units);

        // Without the saved depth there is no section to measure regions against, so no groups are
        // reported.
        if (pattern.SavedFromSectionHeight_mm is not { } savedOn)
        {
            return null;
        }

        // Within 0.05 mm counts as the same depth: a pattern saved at 250.00 mm gives no groups on
        // a 250.04 mm section.
        if (Math.Abs(sectionHeight_mm - savedOn) < SameDepth_mm)
        {
            return null;
        }

        // Regions are judged against the saved height, not the new one, because the groups
        // describe where strands stood when the pattern was saved. Only the given units are
        // counted.
        var regions = HeightsOf(StrandPatternSelection.Keeping(pattern.Layout, units))
            .Select(height => SlabReinforcementLayerProjection.FaceRegionOf(height, savedOn))
            .ToList();

        return new StrandPatternAnchorGroups
        {
            Bottom = regions.Count(r => r == SlabFaceRegion.Bottom),
            Middle = regions.Count(r => r == SlabFaceRegion.Middle),
            Top = regions.Count(r => r == SlabFaceRegion.Top),

            SavedOnHeight_mm = savedOn,
            SectionHeight_mm = sectionHeight_mm,
        };
    }

    // -- placement ----------------------------------------------------------

    /// <summary>The pattern's strands as the anchor says: at their saved heights, or with the strands of the top region
    /// moved so their distance from the top face is kept on the given section height.</summary>
    public static PrestressLayout AnchoredTo(SavedStrandPattern pattern, StrandPatternAnchor anchor)
    {
        ArgumentNullException.ThrowIfNull(pattern);
        ArgumentNullException.ThrowIfNull(anchor);

        return anchor switch
        {
            StrandPatternAnchor.SavedHeights => pattern.Layout,

            StrandPatternAnchor.SavedCovers covers => FollowingTheTopFace(pattern, covers.SectionHeight_mm),
            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(anchor),
        };
    }

    /// <summary>Moves every strand that stood in the top region of the saved section by the difference between the new and
    /// the saved section height; all other strands keep their heights.</summary>
    private static PrestressLayout FollowingTheTopFace(SavedStrandPattern pattern, double sectionHeight_mm)
    {
        if (pattern.SavedFromSectionHeight_mm is not { } savedOn)
        {
            // The SavedCovers anchor needs a recorded depth. Failing here keeps a pattern without
            // one from being placed with its strands silently left unshifted.
            throw new InvalidOperationException(
                $"The {pattern.Name} pattern does not record the depth it was saved from, so the distance of its "
                + "strands from a top face is not known.");
        }

        // The shift is negative on a shallower section. For example, saved at 200 mm and placed on
        // 250 mm gives +50, so a top strand at 170 moves to 220 and stays 30 mm below the top
        // face.
        var shift = sectionHeight_mm - savedOn;

        return pattern.Layout.Match<PrestressLayout>(
            discrete => discrete with
            {
                Strands = [..discrete.Strands.Select(s => IsAtTheTop(s.Y, savedOn) ? s with { Y = s.Y + shift } : s)],
            },

            smeared => smeared with
            {
                Layers = [..smeared.Layers.Select(l => IsAtTheTop(l.Depth_Y_mm, savedOn) ? l with { Depth_Y_mm = l.Depth_Y_mm + shift } : l)],
            });
    }

    /// <summary>Whether a height lies in the top region of a section of the given height.</summary>
    private static bool IsAtTheTop(double height_mm, double sectionHeight_mm)
        => SlabReinforcementLayerProjection.FaceRegionOf(height_mm, sectionHeight_mm) == SlabFaceRegion.Top;

    // -- shared -------------------------------------------------------------

    private static IEnumerable<double> HeightsOf(PrestressLayout layout) => layout.Match(
        discrete => discrete.Strands.Select(s => s.Y),

        smeared => smeared.Layers.Select(l => l.Depth_Y_mm));
}
