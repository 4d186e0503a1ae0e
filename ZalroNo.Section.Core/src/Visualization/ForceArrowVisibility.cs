namespace ZalroNo.Section.Core.Visualization;

/// <summary>Which force arrows the section view draws.</summary>
public enum ForceArrowVisibility
{
    None,
    Glyphs,
    MomentsOnly,
    ShearsOnly,
    All,
}
