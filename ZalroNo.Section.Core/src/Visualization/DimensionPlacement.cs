namespace ZalroNo.Section.Core.Visualization;

/// <summary>Where a dimension line sits relative to the section edge it measures.</summary>
public enum DimensionPlacement
{
    Above,
    Below,
    Left,
    Right,
}
