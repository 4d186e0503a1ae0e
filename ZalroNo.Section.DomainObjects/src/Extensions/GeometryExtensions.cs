/*
 * Converts a NetTopologySuite polygon into a Triangle.NET polygon. The exterior ring becomes a
 * plain contour, and each interior ring becomes a contour flagged as a hole.
 */
using NetTopologySuite.Geometries;
using NetTopologySuite.Utilities;
using System.Linq;
using TriangleNet.Geometry;

namespace ZalroNo.Section.DomainObjects.Extensions;

public static class GeometryExtensions
{
    public static TriangleNet.Geometry.Polygon ToTriangleNetPolygon(
        this NetTopologySuite.Geometries.Polygon @this)
    {
        var polygon = new TriangleNet.Geometry.Polygon();

        // NetTopologySuite rings repeat their first coordinate at the end, and that closing vertex
        // is passed into the contour too.
        var exteriorContour = new Contour([.. @this.ExteriorRing.Coordinates.Select(coord => coord.ToVertex())]);
        polygon.Add(exteriorContour, false);

        // Interior contours (true for holes)
        foreach (var interiorLine in @this.InteriorRings)
        {
            var interiorContour = new Contour([.. interiorLine.Coordinates.Select(coord => coord.ToVertex())]);
            polygon.Add(interiorContour, true);
        }

        return polygon;
    }

    /// <summary>
    /// Z is dropped; only X and Y reach Triangle.NET.
    /// </summary>
    private static Vertex ToVertex(this Coordinate coordinate) => new(coordinate.X, coordinate.Y);
}
