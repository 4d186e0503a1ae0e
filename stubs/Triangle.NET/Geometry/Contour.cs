// Stand-in for the Triangle.NET package, which is not served here. Written from its callers only.
namespace TriangleNet.Geometry;

/// <summary>
/// A closed ring of vertices. A last vertex repeating the first is allowed and closes nothing
/// more: the ring is always closed from the last distinct vertex back to the first.
/// </summary>
public class Contour
{
    public Contour(IEnumerable<Vertex> points)
    {
        ArgumentNullException.ThrowIfNull(points);
        Points = [.. points];
    }

    internal List<Vertex> Points { get; }
}
