using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.StrandPatterns;

/// How a saved pattern's record is anchored when it is placed in a section: fixed
/// heights, or carried along with the section's covers.
public abstract record StrandPatternAnchor
{
    /// <summary>
    /// With a private constructor, only the nested records can derive from this type. SavedHeights
    /// and SavedCovers are the only anchors.
    /// </summary>
    private StrandPatternAnchor() { }

    /// The fixed heights the pattern is saved at, kept whatever the section it is
    /// placed in.
    public sealed record SavedHeights : StrandPatternAnchor;

    /// The covers the saved record has above the top surface and below the bottom,
    /// taken from the taking section and carried over to the section it's placed in
    /// — rather than the fixed heights, which stay where the taking section left
    /// them.
    public sealed record SavedCovers : StrandPatternAnchor
    {
        /// The height of the section the record were saved from — what the record
        /// were measured against, and so the shift the new section carries the
        /// pattern with.
        public required double SectionHeight_mm { get; init; }
    }
}
