// Stand-in for the Triangle.NET package, which is not served here. Written from its callers only.
namespace TriangleNet.Geometry;

/// <summary>An axis-aligned bounding box.</summary>
public class Rectangle
{
    internal Rectangle(double left, double bottom, double right, double top)
    {
        Width = Math.Max(0, right - left);
        Height = Math.Max(0, top - bottom);
    }

    public double Width { get; }

    public double Height { get; }
}
