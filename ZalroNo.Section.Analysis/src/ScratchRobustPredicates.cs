using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using TriangleNet.Geometry;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Orientation tests for the mesher: a floating-point determinant where its error bound settles the sign, otherwise
/// the exact double-double test. The coordinates handed to the exact test are scratch reused per call, so an
/// instance must stay on one thread.
/// </summary>
internal sealed class ScratchRobustPredicates : IPredicates
{
    /// <summary>Relative error bound of the floating-point orientation determinant, (3 + 16ε)ε.</summary>
    private const double CounterClockwiseErrorBound = 3.3306690738754716e-16;

    private readonly Coordinate _a = new();
    private readonly Coordinate _b = new();
    private readonly Coordinate _c = new();

    public double CounterClockwise(Vertex a, Vertex b, Vertex c)
    {
        var left = (a.X - c.X) * (b.Y - c.Y);
        var right = (a.Y - c.Y) * (b.X - c.X);
        var det = left - right;
        var bound = CounterClockwiseErrorBound * (Math.Abs(left) + Math.Abs(right));
        if (det > bound || -det > bound)
            return det;

        (_a.X, _a.Y) = (a.X, a.Y);
        (_b.X, _b.Y) = (b.X, b.Y);
        (_c.X, _c.Y) = (c.X, c.Y);
        return Orientation.Index(_a, _b, _c) switch
        {
            OrientationIndex.CounterClockwise => 1d,
            OrientationIndex.Clockwise => -1d,
            _ => 0d,
        };
    }
}
