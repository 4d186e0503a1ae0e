namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// Per-corner radii in CAD world units. BL/BR/TR/TL.
/// </summary>
public sealed record CornerRadii(double BottomLeft, double BottomRight, double TopRight, double TopLeft)
{
    /// <summary>True when all four corners share the same radius.</summary>
    public bool AreEqual => BottomLeft == BottomRight && BottomRight == TopRight && TopRight == TopLeft;
}
