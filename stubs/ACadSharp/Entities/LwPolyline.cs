// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
using CSMath;

namespace ACadSharp.Entities;

/// <summary>An LWPOLYLINE: vertices in the plane, each with the bulge of the segment leaving it.</summary>
public class LwPolyline : Entity
{
    public override string ObjectName => "LWPOLYLINE";

    public bool IsClosed { get; internal set; }

    public IReadOnlyList<Vertex> Vertices => VertexList;

    internal List<Vertex> VertexList { get; private set; } = [];

    public override void ApplyTransform(Transform transform)
    {
        var mirrors = PlaneMap.Determinant(transform) < 0;
        foreach (var vertex in VertexList)
        {
            var moved = PlaneMap.Point(transform, new XYZ(vertex.Location.X, vertex.Location.Y, 0));
            vertex.Location = new XY(moved.X, moved.Y);
            // A mirrored arc turns the other way.
            if (mirrors)
                vertex.Bulge = -vertex.Bulge;
        }
    }

    internal override Entity Clone()
    {
        var copy = (LwPolyline)base.Clone();
        copy.VertexList = [.. VertexList.Select(v => new Vertex { Location = v.Location, Bulge = v.Bulge })];
        return copy;
    }

    /// <summary>A vertex; the bulge is the tangent of a quarter of the arc's sweep to the next vertex.</summary>
    public class Vertex
    {
        public XY Location { get; internal set; }

        public double Bulge { get; internal set; }
    }
}
