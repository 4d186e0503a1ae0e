// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
using CSMath;

namespace ACadSharp.Entities;

/// <summary>A SPLINE. Its control points are not read: nothing takes a boundary from a spline.</summary>
public class Spline : Entity
{
    public override string ObjectName => "SPLINE";

    public override void ApplyTransform(Transform transform)
    {
    }
}
