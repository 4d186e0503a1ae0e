using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate.Polygon;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// How the concrete cast after stressing is drawn into a stress field: the triangles the cast holds, and the member's
/// triangles trimmed to the parts lying outside the cast.
/// </summary>
internal sealed class CastFieldDrawing
{
    private readonly Geometry _region;

    public CastFieldDrawing(Geometry region, IReadOnlyList<FieldTriangle> held, bool crackedSomewhere)
    {
        _region = region;
        Held = held;
        LeavesCrackedCastUnshaded = crackedSomewhere;
    }

    /// <summary>The cast's own triangles, the parts of it that cracked left out.</summary>
    public IReadOnlyList<FieldTriangle> Held { get; }

    /// <summary>Whether some of the cast cracked and so is left unshaded.</summary>
    public bool LeavesCrackedCastUnshaded { get; }

    /// <summary>
    /// The part of a member triangle outside the cast, in triangles whose values are interpolated linearly over
    /// <paramref name="triangle"/>. A triangle wholly inside the cast gives none.
    /// </summary>
    public IEnumerable<FieldTriangle> MemberOutsideTheCast(FieldTriangle triangle)
    {
        var factory = _region.Factory;
        var shape = factory.CreatePolygon(
        [
            new Coordinate(triangle.A.X, triangle.A.Y), new Coordinate(triangle.B.X, triangle.B.Y),
            new Coordinate(triangle.C.X, triangle.C.Y), new Coordinate(triangle.A.X, triangle.A.Y),
        ]);
        if (_region.IsEmpty || !_region.EnvelopeInternal.Intersects(shape.EnvelopeInternal) || !_region.Intersects(shape))
        {
            yield return triangle;
            yield break;
        }

        var outside = shape.Difference(_region);
        for (int i = 0; i < outside.NumGeometries; i++)
        {
            if (outside.GetGeometryN(i) is not Polygon piece || piece.Area <= 0)
                continue;
            var pieces = ConstrainedDelaunayTriangulator.Triangulate(piece);
            for (int j = 0; j < pieces.NumGeometries; j++)
            {
                var corners = pieces.GetGeometryN(j).Coordinates;
                yield return new FieldTriangle(At(triangle, corners[0]), At(triangle, corners[1]), At(triangle, corners[2]));
            }
        }
    }

    /// <summary>The value at <paramref name="point"/> of the field that is linear over <paramref name="triangle"/>.</summary>
    private static FieldVertex At(FieldTriangle triangle, Coordinate point)
    {
        var (a, b, c) = (triangle.A, triangle.B, triangle.C);
        var twiceArea = (b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y);
        if (twiceArea == 0)
            return new FieldVertex(point.X, point.Y, a.Value);
        var wb = ((point.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (point.Y - a.Y)) / twiceArea;
        var wc = ((b.X - a.X) * (point.Y - a.Y) - (point.X - a.X) * (b.Y - a.Y)) / twiceArea;
        return new FieldVertex(point.X, point.Y, (1 - wb - wc) * a.Value + wb * b.Value + wc * c.Value);
    }
}
