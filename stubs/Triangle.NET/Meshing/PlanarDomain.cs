// Stand-in for the Triangle.NET package, which is not served here. Written from its callers only;
// the Delaunay triangulations themselves are NetTopologySuite's.
using NetTopologySuite.Algorithm;
using NetTopologySuite.Algorithm.Locate;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate;
using NetTopologySuite.Triangulate.Polygon;
using NetTopologySuite.Triangulate.QuadEdge;
using QuadEdgeVertex = NetTopologySuite.Triangulate.QuadEdge.Vertex;

namespace TriangleNet.Meshing;

/// <summary>
/// The points, segments and contours of one input, and the triangulations made of them. Points
/// are addressed by index: the input's distinct vertices first, then every Steiner point added.
/// </summary>
internal sealed class PlanarDomain
{
    private static readonly GeometryFactory Factory = new();

    private const int MaximumRounds = 1000;

    public readonly List<double> X = [];
    public readonly List<double> Y = [];

    private readonly Dictionary<(double, double), int> _pointAt = [];

    // The input segments (contour edges), and per point the input segments it lies on.
    private readonly List<(int A, int B)> _inputSegments = [];
    private readonly List<List<int>> _onSegments = [];

    // The pieces the input segments are split into, keyed by their ordered end points, with the
    // input segment each belongs to.
    private readonly Dictionary<(int, int), int> _subsegments = [];

    private readonly List<(Coordinate[] Ring, bool Hole)> _rings = [];
    private List<(IndexedPointInAreaLocator Locator, bool Hole)>? _locators;
    private int _inputCount;
    private int _contourPointCount;
    private double _shortest;
    private readonly Random _random;

    private PlanarDomain(Random random) => _random = random;

    public static PlanarDomain Of(TriangleNet.Geometry.Polygon input, Random random)
    {
        var domain = new PlanarDomain(random);
        foreach (var (contour, hole) in input.Contours)
        {
            var ids = new List<int>();
            foreach (var vertex in contour.Points)
            {
                var id = domain.PointAt(vertex.X, vertex.Y);
                if (ids.Count == 0 || ids[^1] != id)
                    ids.Add(id);
            }
            // A contour is closed whether or not its last vertex repeats its first.
            while (ids.Count > 1 && ids[0] == ids[^1])
                ids.RemoveAt(ids.Count - 1);
            if (ids.Count < 2)
                continue;

            var edges = ids.Count == 2 ? 1 : ids.Count;
            for (var i = 0; i < edges; i++)
                domain.AddInputSegment(ids[i], ids[(i + 1) % ids.Count]);
            if (ids.Count >= 3)
                domain._rings.Add(([.. ids.Append(ids[0]).Select(domain.CoordinateOf)], hole));
        }
        domain._contourPointCount = domain.X.Count;

        foreach (var vertex in input.Points)
            domain.PointAt(vertex.X, vertex.Y);
        domain._inputCount = domain.X.Count;

        var diagonal = domain._inputCount == 0
            ? 0
            : Math.Sqrt(Math.Pow(domain.X.Max() - domain.X.Min(), 2) + Math.Pow(domain.Y.Max() - domain.Y.Min(), 2));
        // Nothing is split or added closer than this to what is already there.
        domain._shortest = Math.Max(diagonal * 1e-9, double.Epsilon);
        return domain;
    }

    /// <summary>
    /// The constrained Delaunay triangulation of the contours, or the Delaunay triangulation of
    /// the points when there are no contours. Contours that do not make valid polygons, and loose
    /// points among contours, are meshed conforming instead.
    /// </summary>
    public List<(int A, int B, int C)> Constrained()
    {
        if (_rings.Count == 0)
            return Delaunay().Where(t => !IsFlat(t)).ToList();

        if (_inputCount == _contourPointCount && ConstrainedByPolygons() is { } constrained)
            return constrained;

        return Refined(0, 0);
    }

    /// <summary>
    /// A conforming Delaunay mesh of the region the contours enclose, less the holes. Steiner
    /// points go on the segments where a segment is missing from the triangulation or encroached,
    /// and at circumcentres of triangles larger than <paramref name="maximumArea"/> or with an
    /// angle under <paramref name="minimumAngleDegrees"/>.
    /// </summary>
    public List<(int A, int B, int C)> Refined(double maximumArea, double minimumAngleDegrees)
    {
        var improveAngles = minimumAngleDegrees > 0;
        var refine = improveAngles || maximumArea > 0;
        var sinMinimum = Math.Sin(Math.Min(minimumAngleDegrees, 60) * Math.PI / 180);

        // A bound on the points that can be needed; angles are no longer improved past it, and
        // nothing is added past three times it.
        var budget = 20 * _inputCount + 2000
            + (maximumArea > 0 ? 8 * RegionArea() / maximumArea : 0);

        List<(int A, int B, int C)> inside = [];
        for (var round = 0; round < MaximumRounds; round++)
        {
            var triangles = Delaunay();
            var edges = new HashSet<(int, int)>();
            foreach (var (a, b, c) in triangles)
            {
                edges.Add(Key(a, b));
                edges.Add(Key(b, c));
                edges.Add(Key(c, a));
            }

            inside = triangles.Where(t => !IsFlat(t) && Inside(Centroid(t))).ToList();

            // A segment the triangulation lacks is split until it conforms; when refining, so is
            // one that a triangle of the region encroaches upon.
            var toSplit = _subsegments.Keys.Where(s => !edges.Contains(s)).ToHashSet();
            if (refine)
                foreach (var (a, b, c) in inside)
                {
                    AddIfEncroached(a, b, c, toSplit);
                    AddIfEncroached(b, c, a, toSplit);
                    AddIfEncroached(c, a, b, toSplit);
                }

            if (X.Count > 3 * budget)
                return inside;
            if (X.Count > budget)
                improveAngles = false;

            if (SplitAll(toSplit))
                continue;
            if (!refine)
                return inside;

            var changed = false;
            var bad = inside
                .Select(t => (Triangle: t, Radius: Circumcircle(t).Radius, Area: Area(t)))
                .Where(t => (maximumArea > 0 && t.Area > maximumArea)
                    || (improveAngles && SinSmallestAngle(t.Triangle) < sinMinimum && !AtAnAcuteInputAngle(t.Triangle)))
                .OrderByDescending(t => t.Radius)
                .ToList();
            if (bad.Count == 0)
                return inside;

            var segmentsNear = SegmentGrid(out var cell);
            var accepted = new Dictionary<(long, long), List<(double X, double Y)>>();
            var encroached = new HashSet<(int, int)>();
            var candidates = new List<(double X, double Y)>();
            foreach (var (triangle, radius, _) in bad)
            {
                var (cx, cy, _) = Circumcircle(triangle);
                if (!double.IsFinite(cx) || !double.IsFinite(cy) || radius < _shortest)
                    continue;

                // A circumcentre that encroaches upon a segment splits the segment instead.
                var hits = Encroached(cx, cy, segmentsNear, cell);
                if (hits.Count > 0)
                {
                    encroached.UnionWith(hits);
                    continue;
                }
                if (!Inside(new Coordinate(cx, cy)))
                    (cx, cy) = Centroid(triangle) is var c ? (c.X, c.Y) : default;

                // Circumcentres of neighbouring triangles lie close together: one of them is
                // enough for this round.
                var key = ((long)Math.Floor(cx / cell), (long)Math.Floor(cy / cell));
                if (Near(accepted, key, cx, cy, 0.5 * radius))
                    continue;
                if (!accepted.TryGetValue(key, out var list))
                    accepted[key] = list = [];
                list.Add((cx, cy));
                candidates.Add((cx, cy));
            }

            if (SplitAll(encroached))
                continue;
            foreach (var (cx, cy) in candidates)
            {
                if (!_pointAt.ContainsKey((cx, cy)))
                {
                    PointAt(cx, cy);
                    changed = true;
                }
            }
            if (!changed)
                return inside;
        }
        return inside;
    }

    private List<(int A, int B, int C)>? ConstrainedByPolygons()
    {
        try
        {
            var shells = _rings.Where(r => !r.Hole).Select(r => Factory.CreateLinearRing(r.Ring)).ToList();
            var holes = _rings.Where(r => r.Hole).Select(r => Factory.CreateLinearRing(r.Ring)).ToList();
            if (shells.Count == 0)
                return null;

            // Each hole goes into the smallest exterior contour around it.
            var outlines = shells.Select(s => Factory.CreatePolygon(s)).ToList();
            var holesOf = shells.Select(_ => new List<LinearRing>()).ToList();
            foreach (var hole in holes)
            {
                var point = Factory.CreatePolygon(hole).InteriorPoint;
                var around = Enumerable.Range(0, outlines.Count)
                    .Where(i => outlines[i].Contains(point))
                    .OrderBy(i => outlines[i].Area)
                    .Cast<int?>()
                    .FirstOrDefault();
                if (around is null)
                    return null;
                holesOf[around.Value].Add(hole);
            }

            var polygons = shells.Select((s, i) => Factory.CreatePolygon(s, [.. holesOf[i]])).ToArray();
            NetTopologySuite.Geometries.Geometry region = polygons.Length == 1 ? polygons[0] : Factory.CreateMultiPolygon(polygons);
            if (!region.IsValid)
                return null;

            var result = ConstrainedDelaunayTriangulator.Triangulate(region);
            var triangles = new List<(int, int, int)>(result.NumGeometries);
            for (var i = 0; i < result.NumGeometries; i++)
            {
                var corners = result.GetGeometryN(i).Coordinates;
                if (corners.Length < 3)
                    return null;
                if (!_pointAt.TryGetValue((corners[0].X, corners[0].Y), out var a)
                    || !_pointAt.TryGetValue((corners[1].X, corners[1].Y), out var b)
                    || !_pointAt.TryGetValue((corners[2].X, corners[2].Y), out var c))
                    return null;
                if (!IsFlat((a, b, c)))
                    triangles.Add((a, b, c));
            }

            // The triangles must cover the region, or they are not its triangulation.
            var covered = triangles.Sum(Area);
            return Math.Abs(covered - region.Area) <= 1e-9 * Math.Max(region.Area, double.Epsilon)
                ? triangles
                : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// The Delaunay triangulation of every point, by NetTopologySuite. Points are inserted in
    /// coordinate order; should NetTopologySuite's point location fail to converge among nearly
    /// collinear points, the triangulation is made again in an order drawn from the mesher's
    /// random source.
    /// </summary>
    private List<(int A, int B, int C)> Delaunay()
    {
        if (X.Count < 3)
            return [];

        var order = Enumerable.Range(0, X.Count).OrderBy(i => X[i]).ThenBy(i => Y[i]).ToArray();
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                return DelaunayInOrder(order);
            }
            catch (LocateFailureException) when (attempt < 8)
            {
                _random.Shuffle(order);
            }
        }
    }

    private List<(int A, int B, int C)> DelaunayInOrder(int[] order)
    {
        var envelope = new Envelope();
        foreach (var i in order)
            envelope.ExpandToInclude(X[i], Y[i]);
        // A point within this of an edge splits the edge, as a point put on a segment must.
        var subdivision = new QuadEdgeSubdivision(envelope, _shortest / 1000);
        // Forcing a convex hull makes point location fail among collinear points on the hull.
        var triangulator = new IncrementalDelaunayTriangulator(subdivision) { ForceConvex = false };
        foreach (var i in order)
            triangulator.InsertSite(new QuadEdgeVertex(X[i], Y[i]));

        var triangles = new List<(int, int, int)>();
        foreach (var corners in subdivision.GetTriangleCoordinates(false))
            triangles.Add((_pointAt[(corners[0].X, corners[0].Y)],
                _pointAt[(corners[1].X, corners[1].Y)],
                _pointAt[(corners[2].X, corners[2].Y)]));
        return triangles;
    }

    private int PointAt(double x, double y)
    {
        if (_pointAt.TryGetValue((x, y), out var id))
            return id;
        id = X.Count;
        X.Add(x);
        Y.Add(y);
        _onSegments.Add([]);
        _pointAt[(x, y)] = id;
        return id;
    }

    private Coordinate CoordinateOf(int point) => new(X[point], Y[point]);

    private void AddInputSegment(int a, int b)
    {
        if (a == b || _subsegments.ContainsKey(Key(a, b)))
            return;
        var id = _inputSegments.Count;
        _inputSegments.Add((a, b));
        _onSegments[a].Add(id);
        _onSegments[b].Add(id);
        _subsegments[Key(a, b)] = id;
    }

    private static (int, int) Key(int a, int b) => a < b ? (a, b) : (b, a);

    /// <summary>
    /// Inside the region: inside more exterior contours than holes, or, with no exterior contour,
    /// inside no hole.
    /// </summary>
    private bool Inside(Coordinate point)
    {
        _locators ??= _rings.Select(r => (new IndexedPointInAreaLocator(Factory.CreatePolygon(r.Ring)), r.Hole)).ToList();
        if (_locators.Count == 0)
            return true;
        int exteriors = 0, holes = 0;
        foreach (var (locator, hole) in _locators)
            if (locator.Locate(point) == Location.Interior)
                _ = hole ? holes++ : exteriors++;
        return _locators.Any(l => !l.Hole) ? exteriors > holes : holes == 0;
    }

    private double RegionArea()
    {
        var area = 0.0;
        foreach (var (ring, hole) in _rings)
            area += (hole ? -1 : 1) * Math.Abs(Area(ring));
        return Math.Max(area, 0);

        static double Area(Coordinate[] ring)
        {
            var twice = 0.0;
            for (var i = 0; i + 1 < ring.Length; i++)
                twice += ring[i].X * ring[i + 1].Y - ring[i + 1].X * ring[i].Y;
            return twice / 2;
        }
    }

    /// <summary>
    /// Collinear corners, or three corners on one input segment: points put on a segment lie on
    /// it only to rounding, and the sliver they make is no part of the region.
    /// </summary>
    private bool IsFlat((int A, int B, int C) t)
        => Orientation.Index(CoordinateOf(t.A), CoordinateOf(t.B), CoordinateOf(t.C)) == OrientationIndex.Collinear
            || _onSegments[t.A].Any(s => _onSegments[t.B].Contains(s) && _onSegments[t.C].Contains(s));

    private Coordinate Centroid((int A, int B, int C) t)
        => new((X[t.A] + X[t.B] + X[t.C]) / 3, (Y[t.A] + Y[t.B] + Y[t.C]) / 3);

    private double Area((int A, int B, int C) t)
        => Math.Abs((X[t.B] - X[t.A]) * (Y[t.C] - Y[t.A]) - (X[t.C] - X[t.A]) * (Y[t.B] - Y[t.A])) / 2;

    private double Length(int a, int b) => Math.Sqrt(Math.Pow(X[b] - X[a], 2) + Math.Pow(Y[b] - Y[a], 2));

    private (double X, double Y, double Radius) Circumcircle((int A, int B, int C) t)
    {
        double bx = X[t.B] - X[t.A], by = Y[t.B] - Y[t.A];
        double cx = X[t.C] - X[t.A], cy = Y[t.C] - Y[t.A];
        var d = 2 * (bx * cy - by * cx);
        var b2 = bx * bx + by * by;
        var c2 = cx * cx + cy * cy;
        var ux = (cy * b2 - by * c2) / d;
        var uy = (bx * c2 - cx * b2) / d;
        return (X[t.A] + ux, Y[t.A] + uy, Math.Sqrt(ux * ux + uy * uy));
    }

    /// <summary>The sine of the smallest angle, which faces the shortest side.</summary>
    private double SinSmallestAngle((int A, int B, int C) t)
    {
        var sides = new[] { Length(t.A, t.B), Length(t.B, t.C), Length(t.C, t.A) };
        Array.Sort(sides);
        return sides[1] * sides[2] == 0 ? 0 : 2 * Area(t) / (sides[1] * sides[2]);
    }

    /// <summary>
    /// A small angle that the input forces: the shortest side joins two input segments that meet
    /// at an angle under 60 degrees, so no point added can make the triangles there better.
    /// </summary>
    private bool AtAnAcuteInputAngle((int A, int B, int C) t)
    {
        var (p, q) = new[] { (t.A, t.B), (t.B, t.C), (t.C, t.A) }.MinBy(e => Length(e.Item1, e.Item2));
        foreach (var s1 in _onSegments[p])
            foreach (var s2 in _onSegments[q])
            {
                if (s1 == s2)
                    continue;
                var (a1, b1) = _inputSegments[s1];
                var (a2, b2) = _inputSegments[s2];
                var apex = a1 == a2 || a1 == b2 ? a1 : b1 == a2 || b1 == b2 ? b1 : -1;
                if (apex < 0)
                    continue;
                var far1 = apex == a1 ? b1 : a1;
                var far2 = apex == a2 ? b2 : a2;
                var dot = (X[far1] - X[apex]) * (X[far2] - X[apex]) + (Y[far1] - Y[apex]) * (Y[far2] - Y[apex]);
                if (dot > 0.5 * Length(apex, far1) * Length(apex, far2))
                    return true;
            }
        return false;
    }

    /// <summary>The side a-b, if it is a segment, is encroached when the angle at c is obtuse.</summary>
    private void AddIfEncroached(int a, int b, int c, HashSet<(int, int)> toSplit)
    {
        var key = Key(a, b);
        if (!_subsegments.ContainsKey(key))
            return;
        var dot = (X[a] - X[c]) * (X[b] - X[c]) + (Y[a] - Y[c]) * (Y[b] - Y[c]);
        if (dot < -1e-12 * Length(a, c) * Length(b, c))
            toSplit.Add(key);
    }

    /// <summary>Splits each segment long enough to split; true when any was.</summary>
    private bool SplitAll(HashSet<(int, int)> segments)
    {
        var any = false;
        foreach (var segment in segments)
            any |= Split(segment);
        return any;
    }

    /// <summary>
    /// Splits a segment at its middle; one that ends at a corner of the input and nowhere else is
    /// split at a power-of-two distance from that corner, so that splits on the two sides of a
    /// sharp corner keep to the same distances and stop encroaching on each other.
    /// </summary>
    private bool Split((int A, int B) segment)
    {
        if (!_subsegments.TryGetValue(segment, out var input))
            return false;
        var (a, b) = segment;
        var length = Length(a, b);
        if (length < 2 * _shortest)
            return false;

        bool IsCorner(int point) => point < _inputCount && _onSegments[point].Count >= 2;
        var (from, to) = IsCorner(b) && !IsCorner(a) ? (b, a) : (a, b);
        var along = 0.5;
        if (IsCorner(from) != IsCorner(to))
            along = Math.Pow(2, Math.Round(Math.Log2(length / 2))) / length;

        var x = X[from] + (X[to] - X[from]) * along;
        var y = Y[from] + (Y[to] - Y[from]) * along;
        if (_pointAt.ContainsKey((x, y)))
            return false;

        var middle = PointAt(x, y);
        _onSegments[middle].Add(input);
        _subsegments.Remove(segment);
        _subsegments[Key(a, middle)] = input;
        _subsegments[Key(middle, b)] = input;
        return true;
    }

    /// <summary>Segments by the grid cells their diametral circles overlap.</summary>
    private Dictionary<(long, long), List<(int, int)>> SegmentGrid(out double cell)
    {
        var width = X.Max() - X.Min();
        var height = Y.Max() - Y.Min();
        cell = Math.Max(Math.Sqrt(width * width + height * height) / 64, _shortest);
        var grid = new Dictionary<(long, long), List<(int, int)>>();
        foreach (var (a, b) in _subsegments.Keys)
        {
            var mx = (X[a] + X[b]) / 2;
            var my = (Y[a] + Y[b]) / 2;
            var r = Length(a, b) / 2;
            for (var i = (long)Math.Floor((mx - r) / cell); i <= (long)Math.Floor((mx + r) / cell); i++)
                for (var j = (long)Math.Floor((my - r) / cell); j <= (long)Math.Floor((my + r) / cell); j++)
                {
                    if (!grid.TryGetValue((i, j), out var list))
                        grid[(i, j)] = list = [];
                    list.Add((a, b));
                }
        }
        return grid;
    }

    private List<(int, int)> Encroached(double x, double y, Dictionary<(long, long), List<(int, int)>> grid, double cell)
    {
        var hits = new List<(int, int)>();
        if (!grid.TryGetValue(((long)Math.Floor(x / cell), (long)Math.Floor(y / cell)), out var near))
            return hits;
        foreach (var (a, b) in near)
        {
            var mx = (X[a] + X[b]) / 2;
            var my = (Y[a] + Y[b]) / 2;
            var r = Length(a, b) / 2;
            if ((x - mx) * (x - mx) + (y - my) * (y - my) < r * r * (1 - 1e-9))
                hits.Add((a, b));
        }
        return hits;
    }

    private static bool Near(Dictionary<(long, long), List<(double X, double Y)>> accepted, (long, long) key,
        double x, double y, double distance)
    {
        for (var i = key.Item1 - 1; i <= key.Item1 + 1; i++)
            for (var j = key.Item2 - 1; j <= key.Item2 + 1; j++)
                if (accepted.TryGetValue((i, j), out var list)
                    && list.Any(p => (p.X - x) * (p.X - x) + (p.Y - y) * (p.Y - y) < distance * distance))
                    return true;
        return false;
    }
}
