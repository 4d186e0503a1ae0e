// Stand-in for the Triangle.NET package, which is not served here. Written from its callers only.
namespace TriangleNet.Geometry;

/// <summary>
/// A point of the plane. In a mesh, <see cref="ID"/> is the vertex's position in the mesh's
/// vertex list, so IDs are unique within one mesh.
/// </summary>
public class Vertex
{
    public Vertex(double x, double y)
    {
        X = x;
        Y = y;
    }

    public double X { get; }

    public double Y { get; }

    public int ID { get; internal set; }

    public override string ToString() => $"[{ID}] ({X}, {Y})";
}
