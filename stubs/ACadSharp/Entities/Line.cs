// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
using CSMath;

namespace ACadSharp.Entities;

/// <summary>A LINE.</summary>
public class Line : Entity
{
    internal Line()
    {
    }

    public Line(XYZ startPoint, XYZ endPoint)
    {
        StartPoint = startPoint;
        EndPoint = endPoint;
    }

    public override string ObjectName => "LINE";

    public XYZ StartPoint { get; internal set; }

    public XYZ EndPoint { get; internal set; }

    public override void ApplyTransform(Transform transform)
    {
        StartPoint = PlaneMap.Point(transform, StartPoint);
        EndPoint = PlaneMap.Point(transform, EndPoint);
    }
}
