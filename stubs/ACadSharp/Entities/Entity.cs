// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
using ACadSharp.Tables;
using CSMath;

namespace ACadSharp.Entities;

/// <summary>A drawn entity: its DXF name, handle, layer and line type.</summary>
public abstract class Entity
{
    /// <summary>The entity's DXF type name, such as LINE or LWPOLYLINE.</summary>
    public abstract string ObjectName { get; }

    /// <summary>The handle the drawing gives the entity; zero for an entity made after reading.</summary>
    public ulong Handle { get; internal set; }

    public Layer Layer { get; internal set; } = Layer.Default;

    /// <summary>The entity's own line type, which may be ByLayer or ByBlock.</summary>
    public LineType LineType { get; internal set; } = LineType.ByLayer;

    /// <summary>Takes the layer and line type of <paramref name="entity"/>.</summary>
    public void MatchProperties(Entity entity)
    {
        ArgumentNullException.ThrowIfNull(entity);
        Layer = entity.Layer;
        LineType = entity.LineType;
    }

    /// <summary>Moves the entity's geometry by <paramref name="transform"/>.</summary>
    public abstract void ApplyTransform(Transform transform);

    /// <summary>A copy that shares nothing the copy's <see cref="ApplyTransform"/> changes.</summary>
    internal virtual Entity Clone() => (Entity)MemberwiseClone();
}
