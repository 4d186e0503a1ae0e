// Stand-in for the Triangle.NET package, which is not served here. Written from its callers only.
using TriangleNet.Geometry;
using TriangleNet.Topology;

namespace TriangleNet.Meshing;

/// <summary>
/// A triangulation. <see cref="Vertices"/> always enumerates in the same order, and each vertex's
/// ID is its position in it.
/// </summary>
public interface IMesh
{
    ICollection<Vertex> Vertices { get; }

    ICollection<Triangle> Triangles { get; }
}
