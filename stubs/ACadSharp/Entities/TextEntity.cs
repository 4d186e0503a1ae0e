// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
using CSMath;

namespace ACadSharp.Entities;

/// <summary>A single-line TEXT.</summary>
public class TextEntity : Entity
{
    public override string ObjectName => "TEXT";

    /// <summary>The first alignment point.</summary>
    public XYZ InsertPoint { get; internal set; }

    public string Value { get; internal set; } = string.Empty;

    public override void ApplyTransform(Transform transform) => InsertPoint = PlaneMap.Point(transform, InsertPoint);
}
