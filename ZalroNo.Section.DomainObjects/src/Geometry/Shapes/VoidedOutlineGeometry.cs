/*
 * Turns a VoidedOutline into a section geometry by pairing its polygon, used as is, with a single
 * material.
 */
using ZalroNo.Section.DomainObjects.Materials;
using NetTopologySuite.Geometries;

namespace ZalroNo.Section.DomainObjects.Geometry.Shapes;

public sealed class VoidedOutlineGeometry : CPGeom
{
    private VoidedOutlineGeometry(Polygon polygon, Material material) : base(polygon, material)
    {
    }

    public static VoidedOutlineGeometry Create(VoidedOutline outline, Material material)
        => new(outline.Polygon, material);
}
