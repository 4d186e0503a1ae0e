using ZalroNo.Section.DomainObjects.Materials;
using NetTopologySuite.Geometries;
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Geometry.Shapes;

/// <summary>
/// A solid round bar, discretized to a regular polygon with
/// <paramref name="numberOfDiscretizationPoints"/> vertices.
/// </summary>
/// <remarks>
/// <see cref="Create"/> discretizes the diameter its area implies
/// (<see cref="SectionFactory.CalculateBarDiameter"/>); <see cref="Disc"/> is the raw
/// ring.
/// </remarks>
public sealed class CircularGeometry : CPGeom
{
    private CircularGeometry(Polygon polygon, Material material) : base(polygon, material) { }

    public static CircularGeometry Create(Length diameter, Material material, int numberOfDiscretizationPoints = 32)
    {
        // Coordinates are in meters, whatever unit the Length was given in.
        return new CircularGeometry(Disc(diameter, numberOfDiscretizationPoints), material);
    }

    /// <summary>
    /// The ring of a disc of <paramref name="diameter"/>, centered on the origin;
    /// <paramref name="numberOfDiscretizationPoints"/> vertices.
    /// </summary>
    public static Polygon Disc(Length diameter, int numberOfDiscretizationPoints)
    {
        return new Polygon(new LinearRing(
            RegularPolygonRing.Closed(0, 0,
                0.5 * diameter.Meters,
                numberOfDiscretizationPoints)
                .Select(c => new Coordinate(c.Item1, c.Item2))
                .ToArray()));
    }

    public static CircularGeometry Create(Area area, Material material, int numberOfDiscretizationPoints = 32)
    {
        // The same vertex count goes to the diameter calculation and to the ring, so both work on
        // the same polygon.
        return Create(
            SectionFactory.CalculateBarDiameter(area, numberOfDiscretizationPoints),
            material,
            numberOfDiscretizationPoints);
    }
}
