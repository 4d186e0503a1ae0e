// Stand-in for the Triangle.NET package, which is not served here. Written from its callers only.
using TriangleNet.Geometry;

namespace TriangleNet.Topology;

/// <summary>A triangle of a mesh; its corners run counter-clockwise.</summary>
public class Triangle
{
    private readonly Vertex[] _vertices;

    internal Triangle(Vertex v0, Vertex v1, Vertex v2) => _vertices = [v0, v1, v2];

    /// <summary>Corner 0, 1 or 2.</summary>
    public Vertex GetVertex(int index) => _vertices[index];
}
