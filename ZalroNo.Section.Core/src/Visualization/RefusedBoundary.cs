using ZalroNo.Section.Core.Models;

namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// A drawn boundary the import refused, shown as a ghost: its points (mm), whether it closes, the
/// mark at its gap when it does not, and whether it is the one highlighted.
/// </summary>
public sealed record RefusedBoundary(IReadOnlyList<Point2D> Points, bool IsClosed, Point2D? Gap, bool IsHighlighted)
{
    /// <summary>The box around every point of the boundaries; empty when there are none.</summary>
    public static Rect2D ExtentOf(IReadOnlyList<RefusedBoundary> boundaries)
    {
        var points = boundaries.SelectMany(b => b.Points).ToList();
        if (points.Count == 0) return Rect2D.Empty;
        var minX = points.Min(p => p.X);
        var minY = points.Min(p => p.Y);
        return new Rect2D(minX, minY, points.Max(p => p.X) - minX, points.Max(p => p.Y) - minY);
    }
}
