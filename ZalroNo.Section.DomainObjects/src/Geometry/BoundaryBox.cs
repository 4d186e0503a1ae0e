using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// Bounding box of a set of model-space <see cref="Point"/>s, over the x AND y axes — <see cref="Point"/> carries
/// a third, signed <c>z = E·ε</c> coordinate, but the bounding box IS the PLAN outline: planes are plan
/// geometry, so z never extends it. The fill therefore stretches the face over just the drawn width × depth.
/// </summary>
/// <remarks>
/// The value-object minimum for the CAD exchange: it reports a size and never builds a curve/surface, keeping
/// OpenCASCADE out of the model layer exactly as <see cref="TracedVertex"/> keeps bulges out of the trace tier.
/// Safe as a <c>readonly record struct</c>: four read-only values with nothing to wire back.
/// Exact corner coordinates come from <c>Entity.Polygon.GetCoordinates()</c>;
/// this carries only the extremes.
/// </remarks>
public readonly record struct BoundaryBox : IEquatable<BoundaryBox>
{
    /// <summary>
    /// Private, so every box comes from Of, where each minimum and maximum are folded from the same
    /// points. For finite coordinates no minimum exceeds its maximum, and Width and Height are
    /// never negative.
    /// </summary>
    private BoundaryBox(Length minX, Length minY, Length maxX, Length maxY)
    {
        MinX = minX;
        MinY = minY;
        MaxX = maxX;
        MaxY = maxY;
    }

    /// <summary>Left pad edge (min-x vertex). Unit-typed.</summary>
    public Length MinX { get; }

    /// <summary>Bottom pad edge (min-y vertex).</summary>
    public Length MinY { get; }

    /// <summary>Right pad edge (max-x vertex).</summary>
    public Length MaxX { get; }

    /// <summary>Top pad edge (max-y vertex).</summary>
    public Length MaxY { get; }

    /// <summary>x extent, <c>MaxX − MinX</c> (column width). Unit-typed.</summary>
    public Length Width => MaxX - MinX;

    /// <summary>y extent, <c>MaxY − MinY</c> (column height). Unit-typed.</summary>
    public Length Height => MaxY - MinY;

    /// <summary>Corner-to-corner span, <c>sqrt(Width² + Height²)</c> — the sizing probe's origin-dot interpolation
    /// length, which must reach past both the column and the eccentric load column
    /// out to open air.</summary>
    public Length Diagonal
    {
        get
        {
            // The 2-D corner-to-corner span is computed in millimetres and returned as a unit-typed Length.
            double width = Width.Millimeters;
            double height = Height.Millimeters;
            // For a 300 mm by 400 mm box this gives 500 mm.
            return Length.FromMillimeters(System.Math.Sqrt((width * width) + (height * height)));
        }
    }

    /// <summary>
    /// Min-corner placement: translate by <c>(-MinX, -MinY)</c> so the outline lands flush with the model origin.
    /// Labelled "let it flow" — a convenient, rebasing GENERATION choice, not a coordinate-system rule: the CAD pad
    /// carries no sketch-plane offset, so VALUES are absolute regardless of placement.
    /// </summary>
    public (Length X, Length Y) ShiftToOrigin => (-MinX, -MinY);

    /// <summary>Bounding box of every vertex in <paramref name="points"/> over x and y — the factory replacing the
    /// two read-site joins <c>JoinCoordinate(XCoordinates) / JoinCoordinate(YCoordinates)</c>.</summary>
    /// <remarks>
    /// <b>Pattern: fold-left over the element-type minimum &amp; maximum.</b> Seed with
    /// <see cref="double.PositiveInfinity"/>/<see cref="double.NegativeInfinity"/> and accumulate
    /// <see cref="Math.Min(double,double)"/>/<see cref="Math.Max(double,double)"/> per axis — a single pass over
    /// the enumerable (no re-enumeration), O(n). An empty set has no bounding box and is rejected.
    /// </remarks>
    public static BoundaryBox Of(IEnumerable<Point> points)
    {
        ArgumentNullException.ThrowIfNull(points);

        // The infinite seeds lose to the first point on both sides, so every stored extreme is a
        // real coordinate. A single point yields a zero-size box at that point.
        double minX = double.PositiveInfinity, minY = double.PositiveInfinity;
        double maxX = double.NegativeInfinity, maxY = double.NegativeInfinity;
        // Needed because the seeds survive an empty loop unchanged; without this flag an empty set
        // would yield infinite extremes.
        bool any = false;
        foreach (Point p in points)
        {
            // Points may carry any length unit. Reading millimetres here and rebuilding from
            // millimetres below keeps all four extremes in one unit.
            double x = p.X.Millimeters;
            double y = p.Y.Millimeters;
            // Math.Min and Math.Max return NaN when either argument is NaN, so one NaN coordinate
            // makes that axis's extremes NaN.
            minX = Math.Min(minX, x);
            minY = Math.Min(minY, y);
            maxX = Math.Max(maxX, x);
            maxY = Math.Max(maxY, y);
            any = true;
        }

        if (!any)
        {
            throw new ArgumentException("A bounding box needs at least one point; this set is empty.", nameof(points));
        }

        // Points (10, 20) and (40, −5) mm give MinX 10, MinY −5, MaxX 40 and MaxY 20, so Width is
        // 30 mm and Height is 25 mm.
        return new(Length.FromMillimeters(minX), Length.FromMillimeters(minY),
                   Length.FromMillimeters(maxX), Length.FromMillimeters(maxY));
    }
}
