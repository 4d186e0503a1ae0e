using ZalroNo.Section.Core.Models;

namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// Pure world-space geometry — vocabulary only. No colours, no views, no
/// renderer, no mutable state. Only the nested figure kinds derive from it.
/// </summary>
public abstract record SectionFigure
{
    /// <summary>
    /// A private constructor lets only the nested records derive, so these four kinds are the
    /// complete set a consumer must handle.
    /// </summary>
    private SectionFigure()
    {
    }

    public sealed record Path(
        IReadOnlyList<Point2D> Points,
        bool IsClosed,
        bool IsFilled,
        IReadOnlyList<bool>? SegmentStroked = null) : SectionFigure;

    public sealed record Circle(Point2D Center, double Diameter) : SectionFigure;

    public sealed record RoundedRect(Rect2D Rect, CornerRadii Radii) : SectionFigure;

    public sealed record Segment(Point2D A, Point2D B) : SectionFigure;
}
