using ZalroNo.Section.NumericExtensions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DomainObjects.Geometry;

using Extensions;

/// <summary>
/// Represents a collection of geometries that form a compound geometric shape.
/// </summary>
/// <remarks>
/// The <see cref="CompoundGeometry"/> class provides functionality to manage and manipulate a group of geometries
/// that are logically combined as a single entity. It supports operations such as addition, subtraction,
/// transformation, and querying of extents specific to the compound geometry.
/// </remarks>
public record CompoundGeometry(IReadOnlyCollection<CPGeom> Geometries)
{
    /// <summary>
    /// A bounding box of all geometries in this compound.
    /// </summary>
    public (Length xMin, Length xMax, Length yMin, Length yMax) GetExtents()
    {
        if (Geometries.Count == 0)
            throw new InvalidOperationException("Cannot compute extents for an empty geometry collection.");

        // Seeded with the opposite extremes, so the first point visited sets all four bounds.
        var xMinMeters = double.MaxValue;
        var xMaxMeters = double.MinValue;
        var yMinMeters = double.MaxValue;
        var yMaxMeters = double.MinValue;

        foreach (var geom in Geometries)
        {
            foreach (var pt in geom.Points)
            {
                var x = pt.X.Meters;
                var y = pt.Y.Meters;

                if (x < xMinMeters) xMinMeters = x;
                if (x > xMaxMeters) xMaxMeters = x;
                if (y < yMinMeters) yMinMeters = y;
                if (y > yMaxMeters) yMaxMeters = y;
            }
        }

        // Convert meters to Length
        var xMin = xMinMeters.Meters();
        var xMax = xMaxMeters.Meters();
        var yMin = yMinMeters.Meters();
        var yMax = yMaxMeters.Meters();

        return (xMin, xMax, yMin, yMax);
    }

    /// <summary>
    /// Calculates the local extents of a compound geometry in its original coordinate
    /// system after rotating it by the specified angle.
    /// Note that this does not modify the compound geometry itself.
    /// </summary>
    /// <param name="cx">The x-coordinate of the original local origin.</param>
    /// <param name="cy">The y-coordinate of the original local origin.</param>
    /// <param name="theta">The angle by which to rotate the section.</param>
    public (Length xMax, Length xMin, Length yMax, Length yMin) CalculateLocalExtents(
        Length cx, Length cy, Angle theta)
    {
        // Each point is shifted by (cx, cy) before ToLocal, so the rotation is taken about that
        // origin rather than the global one.
        List<Point> points = [.. Geometries.SelectMany(geom => geom.Points)
            .Select(pt => new Point(pt.X - cx, pt.Y - cy).ToLocal(theta))];
        
        // The tuple runs max before min on each axis, the reverse of GetExtents. With no points at
        // all, Max throws InvalidOperationException, because Length is a value type.
        return (points.Max(pt => pt.X), points.Min(pt => pt.X), points.Max(pt => pt.Y), points.Min(pt => pt.Y));
    }

    public CompoundGeometry Add(IEnumerable<CPGeom> others)
    {
        // Copies into a new list, so this compound stays unchanged; others is enumerated once.
        List<CPGeom> list = [.. Geometries];
        list.AddRange(others);

        return new CompoundGeometry(list);
    }

    public CompoundGeometry Add(CPGeom other) => new([.. Geometries, other]);

    public CompoundGeometry Subtract(CPGeom other)
    {
        // Each member is subtracted from on its own and the pieces are flattened, so one member
        // can contribute any number of geometries to the result.
        return new CompoundGeometry([.. Geometries.SelectMany(geom => geom.Subtract(other).Geometries)]);
    }

    /// <summary>
    /// Rotates all geometries in the compound geometry around a specified center point by a given angle.
    /// </summary>
    /// <param name="theta">The angle by which the geometries should be rotated.</param>
    /// <param name="rotationCenter">The center point around which the rotation occurs. If not specified, the origin is used.</param>
    /// <returns>
    /// A new compound geometry where all individual geometries are rotated by the specified angle around the given center point.
    /// </returns>
    public CompoundGeometry Rotate(Angle theta, Point rotationCenter = default)
    {
        // Every member is given the same angle and centre, and the members stay in their existing
        // order.
        return new CompoundGeometry([.. Geometries.Select(geom => geom.RotateSection(theta, rotationCenter))]);
    }
}
