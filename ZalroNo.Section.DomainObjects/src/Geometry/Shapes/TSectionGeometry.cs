/*
 * Builds a T-shaped section polygon with the web centred under the flange. The web's bottom is at
 * y = 0, and the flange top is at web height plus flange thickness.
 */
using ZalroNo.Section.DomainObjects.Materials;
using NetTopologySuite.Geometries;
using System;
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Geometry.Shapes;

/// <summary>
/// T-section entity
/// </summary>
public class TSectionGeometry : CPGeom
{
    private TSectionGeometry(Polygon polygon, Material material) : base (polygon, material)
    {
    }

    public static TSectionGeometry Create(Length webWidth, Length webHeight, Length flangeWidth, Length flangeThickness, Material material)
    {
        // Only this width relation is checked. A flange narrower than the web would make the
        // outline cross itself.
        if (flangeWidth < webWidth)
            throw new ArgumentException("Flange width must be >= web width", nameof(flangeWidth));

        return new(
            new(new LinearRing([
                new Coordinate(0, (flangeThickness + webHeight).Meters),
                new Coordinate(0, (webHeight).Meters),
                new Coordinate((flangeWidth - webWidth).Meters / 2, webHeight.Meters),
                new Coordinate((flangeWidth - webWidth).Meters / 2, 0),
                new Coordinate((flangeWidth + webWidth).Meters / 2, 0),
                new Coordinate((flangeWidth + webWidth).Meters / 2, webHeight.Meters),
                new Coordinate(flangeWidth.Meters, webHeight.Meters),
                new Coordinate(flangeWidth.Meters, (flangeThickness + webHeight).Meters),
                new Coordinate(0, (flangeThickness + webHeight).Meters)
            ])),
            material);
    }
}
