using ZalroNo.Section.Cad;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Visualization;

namespace ZalroNo.Section.Core.ViewModels.Geometry.Import;

/// <summary>
/// The refused boundaries the import picture shows as ghosts, in millimetres.
/// </summary>
public static class RefusedBoundaryGhosts
{
    /// <summary>
    /// Every refusal that carries a traced path, the selected one highlighted. While a region is
    /// previewed, only the refusals that lie within its outline's extent are shown.
    /// </summary>
    public static IReadOnlyList<RefusedBoundary> For(
        IEnumerable<CadRejection> rejections, CadRegion? previewed, CadRejection? selected)
    {
        var ghosts = new List<RefusedBoundary>();
        foreach (var rejection in rejections)
        {
            if (rejection is not CadRejection.Traced traced || traced.Path.Corners.IsDefaultOrEmpty)
            {
                continue;
            }

            var points = traced.Path.Corners
                .Select(corner => new Point2D(corner.Position.X.Millimeters, corner.Position.Y.Millimeters))
                .ToList();
            if (previewed is not null && !points.All(point => Within(previewed, point)))
            {
                continue;
            }

            // The previewed section is drawn on the bottom-left origin, so its ghosts are moved there with it.
            if (previewed is not null)
            {
                var (dx, dy) = previewed.Outline.Bounds.ShiftToOrigin;
                points = [.. points.Select(p => new Point2D(p.X + dx.Millimeters, p.Y + dy.Millimeters))];
            }

            // An open boundary is marked where its ends fail to meet.
            Point2D? gap = traced.Path.IsClosed
                ? null
                : new Point2D((points[0].X + points[^1].X) / 2, (points[0].Y + points[^1].Y) / 2);
            ghosts.Add(new RefusedBoundary(points, traced.Path.IsClosed, gap, ReferenceEquals(rejection, selected)));
        }

        return ghosts;
    }

    private static bool Within(CadRegion region, Point2D point)
    {
        var outline = region.Outline.Points;
        return point.X >= outline.Min(p => p.X.Millimeters) && point.X <= outline.Max(p => p.X.Millimeters)
            && point.Y >= outline.Min(p => p.Y.Millimeters) && point.Y <= outline.Max(p => p.Y.Millimeters);
    }
}
