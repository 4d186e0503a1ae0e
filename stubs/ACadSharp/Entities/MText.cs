// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
using CSMath;

namespace ACadSharp.Entities;

/// <summary>An MTEXT; <see cref="Value"/> keeps its formatting codes.</summary>
public class MText : Entity
{
    public override string ObjectName => "MTEXT";

    public XYZ InsertPoint { get; internal set; }

    public string Value { get; internal set; } = string.Empty;

    public override void ApplyTransform(Transform transform) => InsertPoint = PlaneMap.Point(transform, InsertPoint);
}
