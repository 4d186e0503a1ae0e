/*
 * Turns NetTopologySuite geometry back into domain points and cuts prepared polygons along a line.
 * The ToPoint overloads read X and Y as metres and round first when a digit count is given. Split
 * nodes the region's boundary with the line and polygonizes the result.
 */
using ZalroNo.Section.NumericExtensions;

namespace ZalroNo.Section.DomainObjects.Extensions;

using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Prepared;
using NetTopologySuite.Operation.Polygonize;
using System.Collections.Generic;
using System.Linq;
using Point = ZalroNo.Section.DomainObjects.Geometry.Point;

public static class NetTopologySuiteExtensions
{
    public static Point ToPoint(this Coordinate @this, int? digits = null)
    {
        // A null digit count skips rounding, and the raw coordinates are converted directly.
        if (digits is not int d)
        {
            return new Point(
                @this.X.Meters(),
                @this.Y.Meters()
            );
        }

        return new Point(
            @this.X.Round(d).Meters(),
            @this.Y.Round(d).Meters()
        );
    }

    public static Point ToPoint(this NetTopologySuite.Geometries.Point @this, int? digits = null)
    {
        if (digits is not int d)
        {
            return new Point(
                @this.X.Meters(),
                @this.Y.Meters()
            );
        }

        return new Point(
            @this.X.Round(d).Meters(),
            @this.Y.Round(d).Meters()
        );
    }

    public static IEnumerable<Polygon> Split(this IPreparedGeometry @this, LineString line)
    {
        // Unioning the boundary with the line nodes them where they cross, so the polygonizer can
        // close faces on both sides of the cut.
        var boundaries = @this.Geometry.Boundary.Union(line);
        var polygonizer = new Polygonizer();
        polygonizer.Add(boundaries);
        // The polygonizer also returns faces that fill any holes, or that the line encloses
        // outside the region. Testing an interior point of each face against the region drops
        // those faces.
        return polygonizer.GetPolygons().Cast<Polygon>()
            .Where(pg => @this.Contains(pg.PointOnSurface));
    }
}
