// Stand-in for the Triangle.NET package, which is not served here. Written from its callers only.
using TriangleNet.Geometry;
using TriangleNet.Topology;

namespace TriangleNet;

/// <summary>
/// Hands out the triangles of one mesh and keeps them in the order they were made.
/// </summary>
public sealed class TrianglePool
{
    private readonly List<Triangle> _triangles = [];

    internal Triangle Create(Vertex v0, Vertex v1, Vertex v2)
    {
        var triangle = new Triangle(v0, v1, v2);
        _triangles.Add(triangle);
        return triangle;
    }

    internal IReadOnlyList<Triangle> Triangles => _triangles;
}
