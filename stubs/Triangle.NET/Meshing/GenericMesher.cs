// Stand-in for the Triangle.NET package, which is not served here. Written from its callers only;
// the Delaunay triangulations themselves are NetTopologySuite's.
using NetTopologySuite.Algorithm;
using TriangleNet.Geometry;
using TriangleNet.Topology;

namespace TriangleNet.Meshing;

/// <summary>
/// Meshes a polygon: without quality options, the constrained Delaunay triangulation of its
/// contours (or, with no contours, the Delaunay triangulation of its vertices' convex hull);
/// with them, a conforming Delaunay mesh refined by Steiner points until every triangle meets
/// the maximum area and, where the input's own angles allow, the minimum angle.
/// </summary>
public class GenericMesher
{
    private readonly Configuration _configuration;

    public GenericMesher(Configuration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        _configuration = configuration;
    }

    public IMesh Triangulate(IPolygon polygon) => Build(polygon, null);

    public IMesh Triangulate(IPolygon polygon, QualityOptions quality)
    {
        ArgumentNullException.ThrowIfNull(quality);
        return Build(polygon, quality);
    }

    private IMesh Build(IPolygon polygon, QualityOptions? quality)
    {
        ArgumentNullException.ThrowIfNull(polygon);
        var input = polygon as Polygon
            ?? throw new ArgumentException($"Only a {typeof(Polygon).FullName} can be meshed.", nameof(polygon));

        var domain = PlanarDomain.Of(input, _configuration.RandomSource?.Invoke() ?? new Random(1));
        var triangles = quality is null
            ? domain.Constrained()
            : domain.Refined(quality.MaximumArea, quality.MinimumAngle);
        return Assemble(domain, triangles);
    }

    /// <summary>
    /// The mesh's vertices are the corners of its triangles, input vertices first in the order
    /// given, then the Steiner points in the order they were made; each ID is the position.
    /// </summary>
    private IMesh Assemble(PlanarDomain domain, List<(int A, int B, int C)> triangles)
    {
        var predicates = _configuration.Predicates?.Invoke();
        var pool = _configuration.TrianglePool?.Invoke() ?? new TrianglePool();

        var used = new SortedSet<int>(triangles.SelectMany(t => new[] { t.A, t.B, t.C }));
        var vertices = new List<Vertex>(used.Count);
        var byPoint = new Dictionary<int, Vertex>(used.Count);
        foreach (var point in used)
        {
            var vertex = new Vertex(domain.X[point], domain.Y[point]) { ID = vertices.Count };
            vertices.Add(vertex);
            byPoint[point] = vertex;
        }

        foreach (var (a, b, c) in triangles)
        {
            var (va, vb, vc) = (byPoint[a], byPoint[b], byPoint[c]);
            var turn = predicates?.CounterClockwise(va, vb, vc) ?? (int)Orientation.Index(
                new NetTopologySuite.Geometries.Coordinate(va.X, va.Y), new NetTopologySuite.Geometries.Coordinate(vb.X, vb.Y), new NetTopologySuite.Geometries.Coordinate(vc.X, vc.Y));
            if (turn >= 0)
                pool.Create(va, vb, vc);
            else
                pool.Create(va, vc, vb);
        }

        return new Mesh(vertices, [.. pool.Triangles]);
    }
}
