// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
using CSMath;

namespace ACadSharp.Entities;

/// <summary>An ARC, running counter-clockwise from <see cref="StartAngle"/> to <see cref="EndAngle"/> (radians).</summary>
public class Arc : Circle
{
    public override string ObjectName => "ARC";

    public double StartAngle { get; internal set; }

    public double EndAngle { get; internal set; }

    public override void ApplyTransform(Transform transform)
    {
        base.ApplyTransform(transform);
        var start = PlaneMap.Angle(transform, StartAngle);
        var end = PlaneMap.Angle(transform, EndAngle);
        // A mirror turns the arc clockwise, so it now runs counter-clockwise from its old end.
        (StartAngle, EndAngle) = PlaneMap.Determinant(transform) < 0 ? (end, start) : (start, end);
    }
}
