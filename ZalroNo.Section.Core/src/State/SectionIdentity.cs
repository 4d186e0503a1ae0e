using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Which designed section a geometry is: its shape. The session keeps one geometry and one layout
/// per identity, so switching away and back restores them.
/// </summary>
public readonly record struct SectionIdentity(SectionShape Shape)
{
    public static SectionIdentity Of(GeometryState geometry) => new(geometry.Shape);

    public static SectionIdentity ForShape(SectionShape shape) => new(shape);
}
