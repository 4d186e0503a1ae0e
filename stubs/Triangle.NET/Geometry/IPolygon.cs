// Stand-in for the Triangle.NET package, which is not served here. Written from its callers only.
namespace TriangleNet.Geometry;

/// <summary>The input of a mesher: contours, holes and loose vertices.</summary>
public interface IPolygon
{
    /// <summary>The bounding box of every vertex of the input.</summary>
    Rectangle Bounds();
}
