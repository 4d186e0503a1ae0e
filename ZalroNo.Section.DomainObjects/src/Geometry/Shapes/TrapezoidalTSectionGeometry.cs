/*
 * Builds a T-section with a sloped flange. The web rises from y = 0, and the flange runs from its
 * base width at the top of the web to its top width over the flange thickness. Every x is placed
 * about a centre line at half the larger flange width, so the wider flange edge starts at x = 0.
 */
using ZalroNo.Section.DomainObjects.Materials;
using NetTopologySuite.Geometries;
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Geometry.Shapes;

public class TrapezoidalTSectionGeometry : CPGeom
{
    private TrapezoidalTSectionGeometry(Polygon polygon, Material material) : base(polygon, material)
    {
    }

    public static TrapezoidalTSectionGeometry Create(Length webWidth, Length webHeight, Length flangeTopWidth, Length flangeBaseWidth, Length flangeThickness, Material material)
    {
        var web = webWidth.Meters;
        var height = webHeight.Meters;
        var flangeTop = flangeTopWidth.Meters;
        var flangeBase = flangeBaseWidth.Meters;
        var flangeThick = flangeThickness.Meters;

        var topY = height + flangeThick;
        // For example, a 0.8 m flange top and 0.6 m base give a centre at 0.4, base edges at 0.1
        // and 0.7, and top edges at 0 and 0.8.
        var centerX = Math.Max(flangeTop, flangeBase) / 2;

        // topLeft and topRight are the web's side edges; topSlopeLeft and topSlopeRight are the
        // flange's top corners.
        var topLeft = centerX - web / 2;
        var topRight = centerX + web / 2;
        var basLeft = centerX - flangeBase / 2;
        var basRight = centerX + flangeBase / 2;
        var topSlopeLeft = centerX - flangeTop / 2;
        var topSlopeRight = centerX + flangeTop / 2;

        return new(
            new(new LinearRing([
                new(topLeft, 0),
                new(topRight, 0),
                new(topRight, height),
                new(basRight, height),
                new(topSlopeRight, topY),
                new(topSlopeLeft, topY),
                new(basLeft, height),
                new(topLeft, height),
                new(topLeft, 0)
            ])),
            material);
    }
}
