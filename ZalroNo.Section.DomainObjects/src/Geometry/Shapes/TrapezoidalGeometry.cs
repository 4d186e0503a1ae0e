/*
 * Builds trapezoidal sections, either centred on x = 0 from top width, bottom width and height, or
 * from a given vertex list.
 */
using ZalroNo.Section.DomainObjects.Materials;
using NetTopologySuite.Geometries;
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Geometry.Shapes;

public class TrapezoidalGeometry : CPGeom
{
    private TrapezoidalGeometry(Polygon polygon, Material material) : base(polygon, material)
    {
    }

    public static TrapezoidalGeometry Create(Length topWidth, Length bottomWidth, Length height, Material material)
    {
        // Half-widths are used because the shape is centred on x = 0. For example, a 0.4 m top
        // width gives top corners at ±0.2 m.
        var tw = topWidth.Meters / 2;
        var bw = bottomWidth.Meters / 2;
        return new(
            new(new LinearRing([
                new (-bw, 0),
                new (+bw, 0),
                new (+tw, height.Meters),
                new (-tw, height.Meters),
                new (-bw, 0)
            ])),
            material);
    }

    public static TrapezoidalGeometry CreateFromPoints(Coordinate[] points, Material material)
    {
        // Closure is tested by reference. A closing point is appended unless the last slot holds
        // the very same Coordinate object as the first.
        if (!ReferenceEquals(points[0], points[^1]))
            points = [.. points, points[0]];

        return new(new Polygon(new LinearRing(points)), material);
    }
}
