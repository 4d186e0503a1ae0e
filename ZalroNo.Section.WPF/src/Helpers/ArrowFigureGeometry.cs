using System.Windows;
using System.Windows.Media;
using ZalroNo.Section.Core.Visualization;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>An arrow's outlines (head, shaft) as one WPF path geometry: a figure an outline, closed and filled as
/// the outline says. Outlines of fewer than two points are left out.</summary>
internal static class ArrowFigureGeometry
{
    public static PathGeometry ToPathGeometry(IReadOnlyList<ArrowFigure> figures)
    {
        var geometry = new PathGeometry();
        foreach (var figure in figures)
        {
            if (figure.Points.Count < 2) continue;
            var points = figure.Points.Select(p => new Point(p.X, p.Y)).ToList();
            geometry.Figures.Add(new PathFigure(points[0], [new PolyLineSegment(points.Skip(1), true)], figure.IsClosed)
            {
                IsFilled = figure.IsFilled,
            });
        }

        return geometry;
    }
}
