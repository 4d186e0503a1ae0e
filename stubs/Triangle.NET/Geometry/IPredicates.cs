// Stand-in for the Triangle.NET package, which is not served here. Written from its callers only.
namespace TriangleNet.Geometry;

/// <summary>The geometric tests a mesher makes.</summary>
public interface IPredicates
{
    /// <summary>
    /// Positive when <paramref name="a"/>, <paramref name="b"/>, <paramref name="c"/> turn
    /// counter-clockwise, negative when clockwise, zero when they are collinear (twice the signed
    /// area of the triangle, or a number of the same sign).
    /// </summary>
    double CounterClockwise(Vertex a, Vertex b, Vertex c);
}
