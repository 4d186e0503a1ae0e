// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
using ACadSharp.Entities;

namespace ACadSharp.Extensions;

public static class EntityExtensions
{
    /// <summary>A copy of the entity, of its own type, that can be transformed without touching the original.</summary>
    public static T CloneTyped<T>(this T entity) where T : Entity
    {
        ArgumentNullException.ThrowIfNull(entity);
        return (T)entity.Clone();
    }
}
