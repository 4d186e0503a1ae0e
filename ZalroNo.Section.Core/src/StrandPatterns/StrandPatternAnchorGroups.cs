using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.StrandPatterns;

/// How many of a pattern's units sit in each of the three anchor groups, with the
/// heights that give the shift between the section the pattern was saved against
/// and the present section.
public sealed record StrandPatternAnchorGroups
{
    public required int Bottom { get; init; }
    public required int Middle { get; init; }
    public required int Top { get; init; }
    /// The height, in mm, of the section the pattern was saved against.
    public required double SavedOnHeight_mm { get; init; }
    public required double SectionHeight_mm { get; init; }
    /// <summary>
    /// Only a pattern with units in the top group offers a choice. Patterns with bottom or middle
    /// units only have nothing to choose.
    /// </summary>
    public bool OffersAChoice => Top > 0;
    /// <summary>
    /// For example, a 600 mm section and a 500 mm saved height give a 100 mm shift. The shift is
    /// negative when the present section is shallower.
    /// </summary>
    public double Shift_mm => SectionHeight_mm - SavedOnHeight_mm;
}
