// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
using CSMath;

namespace ACadSharp.Entities;

/// <summary>
/// An entity of a type whose geometry is not read (a hatch, a dimension, a point, an attribute
/// definition ...): it keeps its name, handle, layer and line type.
/// </summary>
internal sealed class UnreadEntity : Entity
{
    private readonly string _objectName;

    public UnreadEntity(string objectName) => _objectName = objectName;

    public override string ObjectName => _objectName;

    public override void ApplyTransform(Transform transform)
    {
    }
}
