/*
 * Builds an axis-aligned solid rectangle with the given material, spanning x = 0 to width and y =
 * 0 to height, both converted to metres.
 */
using ZalroNo.Section.DomainObjects.Materials;
using NetTopologySuite.Geometries;
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Geometry.Shapes;

/// <summary>
/// A solid rectangular section, with its corner at the origin.
/// </summary>
public sealed class RectangularGeometry : CPGeom
{
    private RectangularGeometry(Polygon polygon, Material material) : base(polygon, material) { }

    public static RectangularGeometry Create(Length width, Length height, Material material)
    {
        // Corners run counter-clockwise from the origin, and the fifth repeats the first so the
        // ring is closed.
        return new RectangularGeometry(new Polygon(new LinearRing(new[]
        {
            new Coordinate(0, 0),
            new Coordinate(width.Meters, 0),
            new Coordinate(width.Meters, height.Meters),
            new Coordinate(0, height.Meters),
            new Coordinate(0, 0)
        })), material);
    }
}
