namespace ZalroNo.Section.Core.StrandPatterns;

/// <summary>How a saved pattern's units go into a section: in place of its own, or beside them.</summary>
public enum StrandPatternPlacement
{
    Replace,
    Add,
}
