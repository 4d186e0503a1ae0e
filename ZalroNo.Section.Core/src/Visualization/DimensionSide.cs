namespace ZalroNo.Section.Core.Visualization;

/// <summary>The side of its measured line a dimension is offset to, looking from the first point to the second.</summary>
public enum DimensionSide
{
    Left,
    Right,
}
