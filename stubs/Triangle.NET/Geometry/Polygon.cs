// Stand-in for the Triangle.NET package, which is not served here. Written from its callers only.
namespace TriangleNet.Geometry;

/// <summary>
/// Contours whose edges the mesh keeps as segments, each either bounding the region meshed or a
/// hole cut from it, and loose vertices the mesh passes through.
/// </summary>
public class Polygon : IPolygon
{
    internal List<(Contour Contour, bool Hole)> Contours { get; } = [];

    internal List<Vertex> Points { get; } = [];

    /// <summary>Adds a contour; <paramref name="hole"/> true cuts the area it encloses out of the mesh.</summary>
    public void Add(Contour contour, bool hole = false)
    {
        ArgumentNullException.ThrowIfNull(contour);
        Contours.Add((contour, hole));
    }

    /// <summary>Adds a loose vertex.</summary>
    public void Add(Vertex vertex)
    {
        ArgumentNullException.ThrowIfNull(vertex);
        Points.Add(vertex);
    }

    public Rectangle Bounds()
    {
        var all = Points.Concat(Contours.SelectMany(c => c.Contour.Points)).ToList();
        if (all.Count == 0)
            return new Rectangle(0, 0, 0, 0);
        return new Rectangle(all.Min(v => v.X), all.Min(v => v.Y), all.Max(v => v.X), all.Max(v => v.Y));
    }
}
