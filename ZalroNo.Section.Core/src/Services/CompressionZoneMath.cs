using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.DomainObjects.Geometry;
using NetTopologySuite.Geometries;
using NetTopologySuite.LinearReferencing;
using UnitsNet;
using Point = ZalroNo.Section.DomainObjects.Geometry.Point;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Static math utilities for compression zone visualization.
/// Handles polygon calculations, centroid computation, and NA splitting.
/// </summary>
public static class CompressionZoneMath
{
    /// <summary>
    /// Calculates the compression zone polygons at given neutral axis depth
    /// </summary>
    /// <param name="sectionGeometry">The section geometry (CPGeom with Polygon, etc.)</param>
    /// <param name="neutralAxisDepth">Distance to neutral axis</param>
    /// <param name="neutralAxisAngle">Angle of neutral axis from horizontal</param>
    /// <returns>Compression zone polygons, or empty list if calculation fails</returns>
    public static List<CPGeom> GetCompressionZonePolygons(
        CPGeom sectionGeometry,
        Length neutralAxisDepth,
        Angle neutralAxisAngle)
    {
        // A zero or negative depth means nothing is in compression, so no split is attempted and
        // an empty list comes back.
        if (neutralAxisDepth.Meters <= 0)
            return new List<CPGeom>();

        // Any exception from splitting or selection also gives an empty list, so callers cannot
        // tell a failed split from a zero depth.
        try
        {
            // Calculate a point on the neutral axis
            var pointNA = CalculateNeutralAxisPoint(sectionGeometry, neutralAxisDepth, neutralAxisAngle);

            // Split the section using SplitSection to get the polygons on either side
            var (polysAbove, polysBelow) = sectionGeometry.SplitSection(pointNA, neutralAxisAngle);

            // Select the compression zone
            return SelectCompressionPolygons(polysAbove, polysBelow, pointNA, neutralAxisAngle, sectionGeometry);
        }
        catch
        {
            return new List<CPGeom>();
        }
    }

    /// <summary>
    /// Finds intersection of neutral axis with section polygon
    /// </summary>
    /// <param name="sectionGeometry">The section geometry</param>
    /// <param name="neutralAxisDepth">Distance to neutral axis</param>
    /// <param name="neutralAxisAngle">Angle of neutral axis from horizontal</param>
    /// <returns>List of intersection points, sorted along the axis</returns>
    public static List<Coordinate> FindNaPolygonIntersections(
        CPGeom sectionGeometry,
        Length neutralAxisDepth,
        Angle neutralAxisAngle)
    {
        var pointNA = CalculateNeutralAxisPoint(sectionGeometry, neutralAxisDepth, neutralAxisAngle);
        return FindAxisIntersections(sectionGeometry, pointNA, neutralAxisAngle);
    }

    /// <summary>
    /// Intersections of any axis through a point with the section boundary —
    /// the general form of <see cref="FindNaPolygonIntersections"/>.
    /// </summary>
    public static List<Coordinate> FindAxisIntersections(CPGeom sectionGeometry, Point through, Angle axisAngle)
    {
        double cosTheta = Math.Cos(axisAngle.Radians);
        double sinTheta = Math.Sin(axisAngle.Radians);

        LineString axis = AxisAcross(sectionGeometry, through, axisAngle);

        Geometry boundary = sectionGeometry.Polygon.Boundary;
        // The axis can meet the boundary as single points, or as a line where it runs along an
        // edge, or as a mix of both. The branches below collect the coordinates of each kind.
        var intersection = axis.Intersection(boundary);

        var intersectionPoints = new List<Coordinate>();
        if (intersection is MultiPoint multiPoint)
            intersectionPoints.AddRange(multiPoint.Coordinates);
        else if (intersection is NetTopologySuite.Geometries.Point singlePoint)
            intersectionPoints.Add(singlePoint.Coordinate);
        else if (intersection is LineString lineIntersection)
            intersectionPoints.AddRange(lineIntersection.Coordinates);
        else if (intersection is GeometryCollection collection)
        {
            foreach (var geom in collection.Geometries)
            {
                if (geom is NetTopologySuite.Geometries.Point point)
                    intersectionPoints.Add(point.Coordinate);
                else if (geom is MultiPoint multi)
                    intersectionPoints.AddRange(multi.Coordinates);
            }
        }

        // Remove duplicates
        var uniquePoints = new List<Coordinate>();
        foreach (var coord in intersectionPoints)
        {
            // Two points within 1e-9 in both X and Y count as one, so each crossing appears once.
            if (!uniquePoints.Any(u => Math.Abs(u.X - coord.X) < 1e-9 && Math.Abs(u.Y - coord.Y) < 1e-9))
                uniquePoints.Add(coord);
        }

        // Sort by distance along axis (parallel to axisAngle)
        uniquePoints.Sort((a, b) =>
        {
            // Sort key is the projection onto the axis direction. At 0° this sorts by X; at 90° it
            // sorts by Y.
            double distA = a.X * cosTheta + a.Y * sinTheta;
            double distB = b.X * cosTheta + b.Y * sinTheta;
            return distA.CompareTo(distB);
        });

        return uniquePoints;
    }

    /// <summary>
    /// Clips an axis line to just the portions lying inside the section,
    /// returning each run of chord as its two end points, sorted along the axis.
    /// </summary>
    public static List<(Coordinate Start, Coordinate End)> ClipAxisToSection(
        CPGeom sectionGeometry, Point through, Angle axisAngle)
    {
        LineString axis = AxisAcross(sectionGeometry, through, axisAngle);
        // Intersecting with the polygon rather than its boundary keeps only the parts of the axis
        // inside. A re-entrant section or one with holes gives several separate runs.
        Geometry clipped = axis.Intersection(sectionGeometry.Polygon);

        var segments = new List<(Coordinate Start, Coordinate End)>();
        foreach (Geometry geometry in Flatten(clipped))
        {
            // Point results, where the axis only touches a corner, and degenerate lines are
            // skipped.
            if (geometry is not LineString line || line.Coordinates == null || line.Coordinates.Length < 2)
                continue;
            // Only the two ends of each run are kept; any interior vertices along the run are
            // dropped.
            segments.Add((line.Coordinates[0], line.Coordinates[line.Coordinates.Length - 1]));
        }

        double cosTheta = Math.Cos(axisAngle.Radians);
        double sinTheta = Math.Sin(axisAngle.Radians);
        segments.Sort((a, b) =>
        {
            double distA = a.Start.X * cosTheta + a.Start.Y * sinTheta;
            double distB = b.Start.X * cosTheta + b.Start.Y * sinTheta;
            return distA.CompareTo(distB);
        });
        return segments;
    }

    private static IEnumerable<Geometry> Flatten(Geometry geometry)
    {
        // Recursing means nested collections still yield only leaf geometries.
        if (geometry is GeometryCollection collection)
            return collection.Geometries.SelectMany(Flatten);
        return new[] { geometry };
    }

    /// <summary>
    /// A line of the given direction, through a point, long enough to span
    /// the whole section however it is rotated.
    /// </summary>
    private static LineString AxisAcross(CPGeom sectionGeometry, Point through, Angle axisAngle)
    {
        var envelope = sectionGeometry.Polygon.EnvelopeInternal;
        // From a point inside the envelope, every other envelope point is at most about 1.41 times
        // the larger side away. Reaching 2 times that side in each direction therefore clears the
        // section at any angle. For a 0.3 × 0.6 m section the line runs 1.2 m each way.
        double span = Math.Max(envelope.Width, envelope.Height) * 2;

        double cosTheta = Math.Cos(axisAngle.Radians);
        double sinTheta = Math.Sin(axisAngle.Radians);
        return sectionGeometry.Polygon.Factory.CreateLineString(new[]
        {
            new Coordinate(through.X.Meters - cosTheta * span, through.Y.Meters - sinTheta * span),
            new Coordinate(through.X.Meters + cosTheta * span, through.Y.Meters + sinTheta * span)
        });
    }

    /// <summary>
    /// Calculates compression zone dimension line data (in mm)
    /// Draws a dimension line measuring the neutral axis depth, placed outside the section,
    /// with extension lines matching the pattern of section dimensions
    /// </summary>
    public static DimensionLineData? CalculateDimensionLine(
        CPGeom sectionGeometry,
        Length neutralAxisDepth,
        Angle neutralAxisAngle,
        double boundsX,
        double boundsY,
        double zoomLevel = 1.0,
        string labelSymbol = "x",
        string labelSubscript = "")
    {
        if (neutralAxisDepth.Meters <= 0)
            return null;

        try
        {
            var bounds = sectionGeometry.Polygon.EnvelopeInternal;
            // Section geometry is in metres, while the drawing works in millimetres relative to
            // (boundsX, boundsY).
            var boundsMaxDim = Math.Max(bounds.Width, bounds.Height) * 1000; // convert to mm

            // Uses DimensionLineConstants for consistent grid placement logic
            var offsetDistance = DimensionLineConstants.ClearInsideLabel(
                DimensionLineConstants.CalculateBaseOffset(boundsMaxDim),
                zoomLevel);

            // How far the dimension line extends beyond its end points
            var overhangAmount = DimensionLineConstants.CalculateOverhang(offsetDistance, zoomLevel);
            var extensionGap = DimensionLineConstants.ExtensionGapFraction * offsetDistance;
            var arrowTailLength =
                DimensionLineConstants.CalculateOverhang(offsetDistance, zoomLevel); // how far extension lines extend past the dimension line

            // Endpoint tick mark size
            var endpointTickSize = 6.0 / zoomLevel;

            // Start from the section's outward corner and step the depth along the perpendicular
            var (arrowDirX, arrowDirY, pointNA) = GetCorrectedPerpendicular(
                sectionGeometry: sectionGeometry,
                neutralAxisAngle: neutralAxisAngle);
            var naMeterX = pointNA.X;
            var naMeterY = pointNA.Y;
            // This is the same point CalculateNeutralAxisPoint returns: the corner plus depth
            // times the unit perpendicular.
            var arrowTipXMeters = pointNA.X + neutralAxisDepth.Meters * arrowDirX;
            var arrowTipYMeters = pointNA.Y + neutralAxisDepth.Meters * arrowDirY;

            // Convert to relative mm
            var x1Rel = naMeterX * 1000 - boundsX;
            var y1Rel = naMeterY * 1000 - boundsY;
            var x2Rel = arrowTipXMeters * 1000 - boundsX;
            var y2Rel = arrowTipYMeters * 1000 - boundsY;

            // Direction vector along the measurement
            var dx = x2Rel - x1Rel;
            var dy = y2Rel - y1Rel;
            var lineLen = Math.Sqrt(dx * dx + dy * dy);

            // A positive depth can still round to a zero-length measurement. Normalising below
            // would then divide by nearly zero.
            if (lineLen < 1e-6)
                return null;

            // Normalize direction vector
            var dirX = dx / lineLen;
            var dirY = dy / lineLen;

            // Offset direction: the direction the extension lines extend, away from the polygon
            var perpDirX = -dirY;
            // Rotating the measurement direction by +90° makes it parallel to the neutral axis,
            // because the measurement runs perpendicular to that axis.
            var perpDirY = dirX;

            // Orient the offset direction consistently with the neutral axis angle direction.
            var naRefX = Math.Cos(neutralAxisAngle.Radians);
            var naRefY = Math.Sin(neutralAxisAngle.Radians);
            // The sign is flipped so the offset points along +(cos, sin) of the axis angle. At 0°
            // the dimension line therefore always sits on the +X side.
            if (perpDirX * naRefX + perpDirY * naRefY < 0)
            {
                perpDirX = -perpDirX;
                perpDirY = -perpDirY;
            }

            // Project polygon vertices along perpDir to find the max projection.
            // The dimension line is placed beyond that extreme.
            var polyCoords = sectionGeometry.Polygon.Coordinates;
            // Starting at MinValue lets the first vertex set the maximum.
            var maxProj = double.MinValue;
            foreach (var coord in polyCoords)
            {
                var vertX = coord.X * 1000 - boundsX;
                var vertY = coord.Y * 1000 - boundsY;
                var proj = vertX * perpDirX + vertY * perpDirY;
                maxProj = Math.Max(maxProj, proj);
            }

            // Distance of the dimension line along the offset direction
            var dimOffset = maxProj + offsetDistance;

            // Direction along the dimension line
            var perpT = -perpDirY;
            var perpU = perpDirX;

            // Position of each measure point along the dimension line
            var along1 = x1Rel * perpT + y1Rel * perpU;
            // The offset direction and perpT are orthonormal. The measure points therefore project
            // onto the dimension line without stretching, and the distance from dim1 to dim2
            // equals lineLen.
            var along2 = x2Rel * perpT + y2Rel * perpU;

            // Dimension line end points
            var dim1X = dimOffset * perpDirX + along1 * perpT;
            var dim1Y = dimOffset * perpDirY + along1 * perpU;
            var dim2X = dimOffset * perpDirX + along2 * perpT;
            var dim2Y = dimOffset * perpDirY + along2 * perpU;

            // Arrow points: the dimension line overhangs both end points along the measurement direction
            var arrow1X = dim1X - dirX * overhangAmount;
            var arrow1Y = dim1Y - dirY * overhangAmount;
            var arrow2X = dim2X + dirX * overhangAmount;
            var arrow2Y = dim2Y + dirY * overhangAmount;

            // Extension line 1: starts just outside the section, ends past the dimension line
            var clippedStart1 = ClipExtensionLineStart(
                dimAnchorX: dim1X, dimAnchorY: dim1Y,
                measurePointX: x1Rel, measurePointY: y1Rel,
                section: sectionGeometry, boundsX: boundsX, boundsY: boundsY,
                offsetDirX: perpDirX, offsetDirY: perpDirY,
                extensionGap: extensionGap);
            var ext1EndX = dim1X + perpDirX * arrowTailLength;
            // Extension lines continue past the dimension line, outward, by the tail length.
            var ext1EndY = dim1Y + perpDirY * arrowTailLength;

            // Extension line 2
            var clippedStart2 = ClipExtensionLineStart(
                dimAnchorX: dim2X, dimAnchorY: dim2Y,
                measurePointX: x2Rel, measurePointY: y2Rel,
                section: sectionGeometry, boundsX: boundsX, boundsY: boundsY,
                offsetDirX: perpDirX, offsetDirY: perpDirY,
                extensionGap: extensionGap);
            var ext2EndX = dim2X + perpDirX * arrowTailLength;
            var ext2EndY = dim2Y + perpDirY * arrowTailLength;

            // Endpoint tick marks run diagonally between the measurement and offset directions
            var tickDirX = (dirX + perpDirX) * 0.707;
            // 0.707 is about 1/√2, so the tick direction is a unit vector at 45° between the two
            // directions.
            var tickDirY = (dirY + perpDirY) * 0.707;

            // Centered label between the dimension points
            var centerX = (dim1X + dim2X) / 2.0;
            var centerY = (dim1Y + dim2Y) / 2.0;
            var labelOffset = DimensionLineConstants.CalculateLabelOffset(zoomLevel);
            var labelXOffset = centerX - perpDirX * labelOffset;
            // The label is moved back toward the section side of the dimension line.
            var labelYOffset = centerY - perpDirY * labelOffset;

            // Text angle along the measurement line, kept readable
            var labelAngle = DimensionLineConstants.ReadableLabelAngle(
                Math.Atan2(-dirY, dirX) * 180.0 / Math.PI);

            // The text shows the requested depth to one decimal, not the drawn length. A depth of
            // 123.46 mm reads " = 123.5 mm".
            var naText = $" = {neutralAxisDepth.Millimeters:F1} mm";

            return new DimensionLineData(
                new Point2D(clippedStart1.X, clippedStart1.Y),
                new Point2D(ext1EndX, ext1EndY),
                new Point2D(clippedStart2.X, clippedStart2.Y),
                new Point2D(ext2EndX, ext2EndY),
                new Point2D(arrow1X, arrow1Y),
                new Point2D(arrow2X, arrow2Y),
                new Point2D(labelXOffset, labelYOffset),
                labelSymbol + naText,
                labelAngle,
                new Point2D(dim1X - tickDirX * endpointTickSize, dim1Y - tickDirY * endpointTickSize),
                new Point2D(dim1X + tickDirX * endpointTickSize, dim1Y + tickDirY * endpointTickSize),
                new Point2D(dim2X - tickDirX * endpointTickSize, dim2Y - tickDirY * endpointTickSize),
                new Point2D(dim2X + tickDirX * endpointTickSize, dim2Y + tickDirY * endpointTickSize),
                new Point2D(dim1X, dim1Y),
                new Point2D(dim2X, dim2Y))
            {
                AlwaysShowLabel = true,
                LabelSymbol = labelSymbol,
                LabelSubscript = labelSubscript,
                LabelValueText = naText
            };
        }
        catch
        {
            // A failure anywhere gives null, the same result as having nothing to draw.
            return null;
        }
    }

    /// <summary>
    /// Clips an extension line's start to where it exits the section, so it
    /// begins just outside the boundary.
    ///
    /// Walks from the dimension point toward the measure point, finds the first
    /// boundary crossing and steps back from it by the extension gap.
    /// </summary>
    private static (double X, double Y) ClipExtensionLineStart(
        double dimAnchorX, double dimAnchorY,      // dimension point in display mm
        double measurePointX, double measurePointY, // measure point in display mm (defines direction only)
        CPGeom section, double boundsX, double boundsY,
        double offsetDirX, double offsetDirY,
        double extensionGap)
    {
        // Direction along the extension line: from dimension point toward the measure point
        var dirX = measurePointX - dimAnchorX;
        // This direction points from the dimension line back toward the section, opposite to the
        // offset direction.
        var dirY = measurePointY - dimAnchorY;
        var len = Math.Sqrt(dirX * dirX + dirY * dirY);
        // With no direction to walk, the start is placed one gap outward from the measure point.
        if (len < 1e-6)
        {
            // Degenerate (dimension point coincides with the measure point): fall back to the offset direction
            return (measurePointX + offsetDirX * extensionGap,
                    measurePointY + offsetDirY * extensionGap);
        }

        dirX /= len;
        dirY /= len;

        // Walk the line from the dimension point toward the measure point,
        // find where it first crosses the polygon boundary, then step back
        // along it by extensionGap to sit just outside the section.
        var boundaryHit = FindSectionBoundaryIntersection(
            dimAnchorX, dimAnchorY, dirX, dirY,
            section.Polygon, boundsX, boundsY);

        if (boundaryHit.HasValue)
        {
            // Stepping back toward the dimension point leaves a visible gap between the section
            // edge and the extension line.
            var bx = boundaryHit.Value.X - dirX * extensionGap;
            var by = boundaryHit.Value.Y - dirY * extensionGap;
            return (bx, by);
        }

        // When no crossing is found, the start falls back to one gap outward from the measure
        // point.
        return (measurePointX + offsetDirX * extensionGap,
                measurePointY + offsetDirY * extensionGap);
    }

    // Finds where the ray starting at (pointX, pointY) along (directionX, directionY)
    // first meets the section boundary (returned in display mm). Direction must be a
    // unit vector.
    private static (double X, double Y)? FindSectionBoundaryIntersection(
        double pointX, double pointY,
        double directionX, double directionY,
        Geometry polygon,
        double boundsOffsetX, double boundsOffsetY)
    {
        // The dimension point is converted back to section metres, which is the frame the polygon
        // uses.
        var pointXMeters = (pointX + boundsOffsetX) / 1000;
        var pointYMeters = (pointY + boundsOffsetY) / 1000;

        // Length of the search ray.
        const double SearchDistance = 10.0; // metres

        // The ray is a fixed 10 m long. A boundary further than that from the dimension point is
        // not found, and null is returned.
        var farPoint = new Coordinate(
            pointXMeters + directionX * SearchDistance,
            pointYMeters + directionY * SearchDistance);
        var startPoint = new Coordinate(pointXMeters, pointYMeters);

        var searchLine = polygon.Factory.CreateLineString(new[] { startPoint, farPoint });
        var boundary = polygon.Boundary;
        var intersection = boundary.Intersection(searchLine);

        if (intersection.IsEmpty)
            return null;

        // Closest boundary crossing along the ray.
        Coordinate? closest = null;
        var minDist = double.MaxValue;
        // The intersection may contain several crossings, or the vertices of an overlapping edge.
        // The one nearest the start point is the first one met along the ray.
        foreach (var coord in intersection.Coordinates)
        {
            var dist = Math.Sqrt(
                Math.Pow(coord.X - pointXMeters, 2) +
                Math.Pow(coord.Y - pointYMeters, 2));
            if (dist < minDist)
            {
                minDist = dist;
                closest = coord;
            }
        }

        if (closest == null)
            return null;

        // The result is returned in display millimetres, the same frame as the inputs.
        return (closest.X * 1000 - boundsOffsetX, closest.Y * 1000 - boundsOffsetY);
    }

    /// <summary>
    /// Finds the shortest angular difference between two axis angles (treating them as bidirectional lines)
    /// Result is always in range (-90°, 90°]
    /// </summary>
    public static Angle SmallestAngleBetweenAxes(Angle a, Angle b)
    {
        // First, compute the base difference (allowing wrap)
        var raw = (a.Degrees - b.Degrees) % 180.0;

        // Reduce to (-90°, 90°] (treating axis as ± line, not arrow)
        if (raw > +90.0) raw -= 180.0;
        if (raw <= -90.0)
            raw += 180.0; // keep within (-90, +90]

        // C# % keeps the sign of the dividend, so raw starts in (-180, 180) before the folding
        // above. For example, 170° against 10° gives 160, which folds to -20°. A result of -90
        // folds to +90.
        return Angle.FromDegrees(raw);
    }

    /// <summary>
    /// Calculates a point on the neutral axis line.
    /// The point lies at the given depth from the section's outward corner,
    /// along the perpendicular to the neutral axis.
    /// </summary>
    public static Point CalculateNeutralAxisPoint(
        CPGeom sectionGeometry,
        Length neutralAxisDepth,
        Angle theta)
    {
        var (perpX, perpY, minCorner) = GetCorrectedPerpendicular(sectionGeometry, theta);

        // A depth of 0 gives the corner itself. Increasing depth moves the point toward the
        // centroid side.
        var naX = minCorner.X + neutralAxisDepth.Meters * perpX;
        var naY = minCorner.Y + neutralAxisDepth.Meters * perpY;

        return new Point(Length.FromMeters(naX), Length.FromMeters(naY));
    }

    /// <summary>
    /// Returns the unit vector perpendicular to the neutral axis, oriented from the
    /// section's outward corner toward the polygon centroid, plus that corner itself.
    /// The corner is the polygon vertex with the smallest projection on the normal;
    /// ties are broken by the smallest projection along the neutral axis direction.
    /// </summary>
    public static (double X, double Y, Coordinate MinCorner) GetCorrectedPerpendicular(CPGeom sectionGeometry,
        Angle neutralAxisAngle)
    {
        var cosT = Math.Cos(neutralAxisAngle.Radians);
        var sinT = Math.Sin(neutralAxisAngle.Radians);
        // The normal (sin, -cos) is the axis direction turned by -90°. At 0° it is (0, -1), so the
        // smallest projection picks the highest vertex. Ties then go to the lowest X, which means
        // the top-left corner.
        var normX = sinT;
        var normY = -cosT;

        var coords = sectionGeometry.Polygon.Coordinates;
        var minCorner = coords[0];
        // Despite its name, this holds the running minimum. Starting at MaxValue lets the first
        // vertex win.
        var maxDot = double.MaxValue;

        // Primary: outermost corner along the normal, compared with an absolute tolerance.
        foreach (var c in coords)
        {
            double dot = c.X * normX + c.Y * normY;
            // A vertex replaces the corner only if it is lower by more than 1e-9. Anything within
            // 1e-9 is treated as a tie.
            if (dot < maxDot - 1e-9)
            {
                maxDot = dot;
                minCorner = c;
            }
            else if (Math.Abs(dot - maxDot) < 1e-9)
            {
                // Tie: pick the corner furthest back along the neutral axis direction.
                double dotNew = c.X * cosT + c.Y * sinT;
                double dotOld = minCorner.X * cosT + minCorner.Y * sinT;
                if (dotNew < dotOld - 1e-9)
                {
                    minCorner = c;
                }
            }
        }

        // Centroid offsets — using polygon centroid
        Coordinate centroid = sectionGeometry.Polygon.Centroid.Coordinate;
        var offsetX = centroid.X - minCorner.X;
        var offsetY = centroid.Y - minCorner.Y;

        var perpDotOffset = normX * offsetX + normY * offsetY;
        // The normal is flipped to point from the corner toward the centroid. At 0° the
        // perpendicular becomes (0, -1), so depth is measured downward from the top. A zero
        // projection keeps the normal as it is.
        var perpX = perpDotOffset >= 0 ? normX : -normX;
        var perpY = perpDotOffset >= 0 ? normY : -normY;

        return (perpX, perpY, minCorner);
    }

    // Splitting section into polygons

    internal static List<CPGeom> SelectCompressionPolygons(
        List<CPGeom> polysA,
        List<CPGeom> polysB,
        Point pointNA,
        Angle neutralAxisAngle,
        CPGeom sectionGeometry)
    {
        // If either side is empty, the axis misses the section, so the other side is the whole
        // result. When both are empty, the result is empty.
        if (polysA.Count == 0) return polysB;
        if (polysB.Count == 0) return polysA;

        var (perpX, perpY, _) = GetCorrectedPerpendicular(sectionGeometry, neutralAxisAngle);
        Coordinate centroidA = CalculatePolygonListCentroid(polysA);
        Coordinate centroidB = CalculatePolygonListCentroid(polysB);

        var dotMinA = (centroidA.X - pointNA.X.Meters) * perpX + (centroidA.Y - pointNA.Y.Meters) * perpY;
        var dotMaxB = (centroidB.X - pointNA.X.Meters) * perpX + (centroidB.Y - pointNA.Y.Meters) * perpY;

        // The chosen side has the smaller signed distance along the perpendicular, which is the
        // side containing the corner that depth is measured from.
        return (dotMinA < dotMaxB) ? polysA : polysB;
    }

    // Centroid helpers

    internal static Coordinate CalculatePolygonListCentroid(List<CPGeom> polygons)
    {
        // Callers here never pass an empty list, because the two early returns in
        // SelectCompressionPolygons come first.
        if (polygons.Count == 0) return new Coordinate(0, 0);
        if (polygons.Count == 1) return polygons[0].Polygon.Centroid.Coordinate;

        double totalArea = 0, sumX = 0, sumY = 0;
        foreach (var geom in polygons)
        {
            // Area-weighted centroid, using the absolute area
            var area = Math.Abs(geom.Polygon.Area);
            var centroid = geom.Polygon.Centroid.Coordinate;
            totalArea += area;
            sumX += centroid.X * area;
            sumY += centroid.Y * area;
        }

        // If every piece has zero area, the weights are useless, so the first piece's centroid is
        // used instead.
        return totalArea > 0
            ? new Coordinate(sumX / totalArea, sumY / totalArea)
            : polygons[0].Polygon.Centroid.Coordinate;
    }
}
