// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
using CSMath;

namespace ACadSharp.Entities;

/// <summary>A two-dimensional POLYLINE, with its VERTEX entities.</summary>
public class Polyline2D : Entity
{
    public override string ObjectName => "POLYLINE";

    public bool IsClosed { get; internal set; }

    public IReadOnlyList<Vertex2D> Vertices => VertexList;

    internal List<Vertex2D> VertexList { get; private set; } = [];

    public override void ApplyTransform(Transform transform)
    {
        var mirrors = PlaneMap.Determinant(transform) < 0;
        foreach (var vertex in VertexList)
        {
            vertex.Location = PlaneMap.Point(transform, vertex.Location);
            if (mirrors)
                vertex.Bulge = -vertex.Bulge;
        }
    }

    internal override Entity Clone()
    {
        var copy = (Polyline2D)base.Clone();
        copy.VertexList = [.. VertexList.Select(v => new Vertex2D { Location = v.Location, Bulge = v.Bulge, Handle = v.Handle })];
        return copy;
    }
}

/// <summary>A VERTEX of a two-dimensional polyline.</summary>
public class Vertex2D
{
    public XYZ Location { get; internal set; }

    public double Bulge { get; internal set; }

    internal ulong Handle { get; set; }
}
