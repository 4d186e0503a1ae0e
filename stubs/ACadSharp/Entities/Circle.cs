// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
using CSMath;

namespace ACadSharp.Entities;

/// <summary>A CIRCLE.</summary>
public class Circle : Entity
{
    public override string ObjectName => "CIRCLE";

    public XYZ Center { get; set; }

    public double Radius { get; set; }

    /// <summary>The extrusion direction; +Z for a circle drawn in the plane.</summary>
    public XYZ Normal { get; set; } = new(0, 0, 1);

    public override void ApplyTransform(Transform transform)
    {
        Center = PlaneMap.Point(transform, Center);
        Radius *= PlaneMap.Scale(transform);
    }
}
