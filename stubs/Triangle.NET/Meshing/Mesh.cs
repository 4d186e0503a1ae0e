// Stand-in for the Triangle.NET package, which is not served here. Written from its callers only.
using TriangleNet.Geometry;
using TriangleNet.Topology;

namespace TriangleNet.Meshing;

/// <summary>The vertices and triangles a mesher produced; neither list changes afterwards.</summary>
internal sealed class Mesh : IMesh
{
    public Mesh(List<Vertex> vertices, List<Triangle> triangles)
    {
        Vertices = vertices.AsReadOnly();
        Triangles = triangles.AsReadOnly();
    }

    public ICollection<Vertex> Vertices { get; }

    public ICollection<Triangle> Triangles { get; }
}
