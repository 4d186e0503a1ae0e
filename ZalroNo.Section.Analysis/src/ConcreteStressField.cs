using ZalroNo.Section.Analysis.Services;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.NumericExtensions;
using TriangleNet.Meshing;
using UnitsNet;
using TriangleNet.Geometry;
using TriangleNet.Topology;
using Point = ZalroNo.Section.DomainObjects.Geometry.Point;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Represents a stress field over a concrete section mesh. The per-vertex data lives in
/// <see cref="Patches"/>, one record per member mesh; the flat, index-keyed queries address the
/// patches' stresses back to back.
///
/// Stress is carried in base units (pascals) as plain <see cref="double"/> arrays, and the
/// <see cref="Pressure"/> values the queries report are built only when returned.
/// </summary>
public class ConcreteStressField
{
    // The content is either built eagerly or deferred until first queried.
    private readonly FieldContent? _content;
    private readonly Lazy<FieldContent>? _deferred;

    /// <summary>
    /// Exactly one of _content and _deferred is set by each constructor, and the copy constructor
    /// carries both. Reading Content on a deferred field resolves the patches once.
    /// </summary>
    private FieldContent Content => _content ?? _deferred!.Value;

    private double[] Pascals => Content.Pascals;

    private IReadOnlyList<MeshStressData> Patches => Content.Patches;

    private IMesh FieldMesh => Content.Mesh;

    /// <summary>
    /// The mesh the field's stresses belong to.
    /// </summary>
    public IMesh Mesh => Content.Mesh;

    /// <summary>
    /// True when the concrete is cracked: either by default, or because a vertex stress exceeds
    /// the concrete's mean tensile strength.
    /// </summary>
    public bool IsCracked => _isCracked;

    public ConcreteStressField(
        IMesh mesh,
        IEnumerable<(Point Point, Pressure Stress)> stressPoints,
        IEnumerable<CPGeom> concreteGeometries,
        bool isCrackedByDefault = false)
        : this(
            [PricedAt(
                mesh,
                stressPoints.ToList())],
            concreteGeometries,
            isCrackedByDefault)
    {
    }

    /// <summary>
    /// One patch at the mesh's coordinates: the points' coordinates in metres, their stresses
    /// in pascals.
    /// </summary>
    private static MeshStressData PricedAt(IMesh mesh,
        List<(Point Point, Pressure Stress)> stressPoints)
    {
        // Coordinates are stored in metres and stresses in pascals, the units every query reads.
        var (xs, ys) = (new double[stressPoints.Count], new double[stressPoints.Count]);
        var pascals = new double[xs.Length];
        for (var i = 0; i < xs.Length; i++)
            (xs[i], ys[i], pascals[i]) = (stressPoints[i].Point.X.Meters, stressPoints[i].Point.Y.Meters,
                stressPoints[i].Stress.Pascals);
        return new MeshStressData(MeshVertexCoordinates.Of(xs, ys), pascals, mesh);
    }

    /// <summary>
    /// Builds a field from stresses already stored against a mesh's vertices. Stresses pair with
    /// the mesh's vertices by position; a short patch leaves the remaining vertices without stress.
    /// </summary>
    public ConcreteStressField(
        IReadOnlyList<MeshStressData> patches,
        IEnumerable<CPGeom> concreteGeometries,
        bool isCrackedByDefault = false)
    {
        // At least one patch is required, since ContentOf reads patches[0].
        _content = ContentOf(patches);

        var tensileStrength = concreteGeometries.FirstOrDefault()?.Material is Concrete concrete
            ? concrete.MeanTensileStrength
            : (Pressure?)null;
        // Only the first patch is checked, against the first mesh's vertex count, and the tensile
        // strength comes from the first geometry only. With no geometry, or a non-concrete one,
        // the field is cracked only by default. A positive stress is tension.
        _isCracked = isCrackedByDefault
            || (tensileStrength.HasValue && AnyPairedVertexExceeds(patches[0],
                _content.Mesh.Vertices.Count, tensileStrength.Value));
    }

    /// <summary>
    /// A cracked field whose content is built when first queried.
    /// </summary>
    private ConcreteStressField(
        Func<IReadOnlyList<MeshStressData>> patches,
        (bool HasStresses, double MinStressPascals)? fastSummary = null)
    {
        _deferred = new Lazy<FieldContent>(() =>
        {
            var resolved = patches();

            // When no patch holds any stress, the content is the empty field's.
            return resolved.Any(patch => patch.Count > 0)
                ? ContentOf(resolved)
                : Empty(isCrackedByDefault: true).Content;
        }, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
        _isCracked = true;
        // The summary lets HasStresses and MinStress answer without resolving the deferred
        // patches.
        if (fastSummary is (var hasStressesValue, var minStress))
        {
            _hasCrackedFastSummary = true;
            _fastHasStresses = hasStressesValue;
            _fastMinStressPascals = minStress;
        }
    }

    private readonly bool _isCracked;
    private readonly bool _hasCrackedFastSummary;
    private readonly bool _fastHasStresses;
    private readonly double _fastMinStressPascals;

    /// <summary>
    /// The cast drawing, built on first use, that trims the member's triangles and adds the
    /// triangles it holds when the field is drawn.
    /// </summary>
    private readonly Lazy<CastFieldDrawing>? _cast;

    /// <summary>
    /// The copy keeps this field's content and cracking state and adds only the cast.
    /// </summary>
    private ConcreteStressField(ConcreteStressField member, Func<CastFieldDrawing> cast)
    {
        _content = member._content;
        // Sharing the Lazy means the copy and the original resolve the deferred content only once
        // between them.
        _deferred = member._deferred;
        _isCracked = member._isCracked;
        _hasCrackedFastSummary = member._hasCrackedFastSummary;
        _fastHasStresses = member._fastHasStresses;
        _fastMinStressPascals = member._fastMinStressPascals;
        _cast = new Lazy<CastFieldDrawing>(cast, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
    }

    /// <summary>
    /// A copy of this field that is drawn with the given cast; the cast is not built until the
    /// triangles are first enumerated.
    /// </summary>
    internal ConcreteStressField WithTheCastDrawn(Func<CastFieldDrawing> cast) => new(this, cast);

    /// <summary>
    /// Whether the cast drawing leaves cracked cast unshaded; false when there is no cast.
    /// </summary>
    public bool LeavesCrackedGroutUnshaded => _cast?.Value.LeavesCrackedCastUnshaded ?? false;

    /// <summary>
    /// The whole field as a content record: a single patch's stresses are shared, several
    /// patches' stresses are concatenated.
    /// </summary>
    private static FieldContent ContentOf(IReadOnlyList<MeshStressData> patches)
        => new(patches, patches[0].Mesh,
            patches.Count == 1 ? patches[0].PascalsArray : Concatenated(patches));

    /// <summary>
    /// The patches' stresses back to back, in patch order.
    /// </summary>
    private static double[] Concatenated(IReadOnlyList<MeshStressData> patches)
    {
        var total = 0;
        foreach (var patch in patches) total += patch.Count;
        var flat = new double[total];
        var offset = 0;
        foreach (var patch in patches)
        {
            // Each patch starts where the previous one ends, so a flat index is the patch's start
            // plus its local index. LocationAt walks the patches the same way.
            patch.Pascals.CopyTo(flat.AsSpan(offset));
            offset += patch.Count;
        }
        return flat;
    }

    /// <summary>
    /// A cracked field, optionally with a precomputed summary of whether it holds stresses and
    /// its minimum stress in pascals.
    /// </summary>
    /// <param name="patches">Supplies each member's stress at its own vertices.</param>
    internal static ConcreteStressField Cracked(
        Func<IReadOnlyList<MeshStressData>> patches,
        (bool HasStresses, double MinStressPascals)? fastSummary = null)
        => new(patches, fastSummary);

    /// <summary>
    /// Does any vertex both the mesh and the patch hold exceed the tensile strength?
    /// </summary>
    private static bool AnyPairedVertexExceeds(MeshStressData patch, int meshVertexCount, Pressure tensileStrength)
    {
        var span = patch.Pascals;
        // Only positions that both the mesh and the patch hold are compared, so a longer patch's
        // extra stresses are ignored.
        var paired = Math.Min(meshVertexCount, span.Length);
        for (var i = 0; i < paired; i++)
            if (span[i].Pascals() > tensileStrength) return true;
        return false;
    }

    /// <summary>Walks the patches to the one holding the vertex id and reads its coordinates.</summary>
    private Point LocationAt(int index)
    {
        foreach (var patch in Patches)
        {
            // For patches of 10 and 5 vertices, index 12 lands in the second patch at local index
            // 2.
            if (index < patch.Count) return patch.LocationAt(index);
            index -= patch.Count;
        }
        throw new ArgumentOutOfRangeException(nameof(index));
    }

    /// <summary>
    /// A field-array index priced at its vertex: the vertex's own coordinates and its stress.
    /// </summary>
    private (Point, Pressure) AtVertex(int index) => (LocationAt(index), Pascals[index].Pascals());

    /// <summary>
    /// The first vertex attaining the extreme stress: strictly-greater (or strictly-less)
    /// replaces, so ties go to the first in scan order. An empty field has no extremes and throws.
    /// </summary>
    private int IndexOfFirstExtremeStress(bool highest)
    {
        var pascals = Pascals;
        // This matches the LINQ Max/Min message for an empty sequence. GetMaxStress and
        // GetMinStress therefore throw on an empty field.
        if (pascals.Length == 0) throw new InvalidOperationException("Sequence contains no elements");
        var best = 0;
        for (var i = 1; i < pascals.Length; i++)
        {
            var order = pascals[i].CompareTo(pascals[best]);
            if (highest ? order > 0 : order < 0) best = i;
        }
        return best;
    }

    /// <summary>
    /// The first vertex attaining the highest or lowest height, scanning the patches' arrays:
    /// strictly-greater/-less replacement keeps the first in scan order.
    /// </summary>
    private int IndexOfFirstExtremeY(bool highest)
    {
        var best = 0;
        double bestY = 0;
        var index = 0;
        foreach (var patch in Patches)
        {
            var ys = patch.Ys;
            for (var i = 0; i < ys.Length; index++, i++)
            {
                var compared = ys[i].CompareTo(bestY);
                // The index == 0 test seeds the first vertex, so the starting bestY of 0 never
                // wins.
                if (index == 0 || (highest ? compared > 0 : compared < 0))
                {
                    best = index;
                    bestY = ys[i];
                }
            }
        }
        return best;
    }

    /// <summary>
    /// EnsureInitialized may run the factory on several threads at once, but only one lookup is
    /// kept. The lookup covers only FieldMesh and Patches[0], so interpolation never reads the
    /// other patches' stresses. The nearest-vertex fallback, by contrast, scans all patches.
    /// </summary>
    private InterpolationLookup Lookup => Volatile.Read(ref _interpolationLookup) ?? LazyInitializer.EnsureInitialized(ref _interpolationLookup,
            () => new InterpolationLookup(FieldMesh, Patches[0]));

    /// <summary>
    /// The patch's stress at a vertex position, or null where the patch is shorter than the mesh.
    /// </summary>
    private static double? PairedStress(MeshStressData patch, int vertexIndex)
        => vertexIndex < patch.Count ? patch.Pascals[vertexIndex] : null;

    /// <summary>
    /// The triangles to draw: the member's triangles, or, with a cast, the parts of them outside
    /// the cast followed by the triangles the cast holds.
    /// </summary>
    public IEnumerable<FieldTriangle> EnumerateFieldTriangles()
    {
        if (_cast is null)
        {
            foreach (var triangle in EnumerateMemberFieldTriangles())
                yield return triangle;
            yield break;
        }

        // Reading Value builds the cast on first enumeration.
        var cast = _cast.Value;
        foreach (var triangle in EnumerateMemberFieldTriangles())
            foreach (var outside in cast.MemberOutsideTheCast(triangle))
                yield return outside;
        foreach (var held in cast.Held)
            yield return held;
    }

    /// <summary>
    /// Each patch's mesh triangles whose three vertices all carry a stress.
    /// </summary>
    public IEnumerable<FieldTriangle> EnumerateMemberFieldTriangles()
    {
        foreach (var patch in Patches)
        {
            // Keyed by vertex ID because triangles reference vertices, while stresses pair with
            // vertices by enumeration position.
            var stressByVertexId = new Dictionary<int, double>(patch.Mesh.Vertices.Count);
            foreach (var (vertex, i) in patch.Mesh.Vertices.Select((v, i) => (v, i)))
                if (PairedStress(patch, i) is { } stress)
                    stressByVertexId[vertex.ID] = stress;

            foreach (var triangle in patch.Mesh.Triangles)
            {
                var vertex0 = triangle.GetVertex(0);
                var vertex1 = triangle.GetVertex(1);
                var vertex2 = triangle.GetVertex(2);
                // Triangles with any corner lacking a stress are left out of the drawing and of
                // the compression resultant.
                if (stressByVertexId.TryGetValue(vertex0.ID, out var stress0)
                    && stressByVertexId.TryGetValue(vertex1.ID, out var stress1)
                    && stressByVertexId.TryGetValue(vertex2.ID, out var stress2))
                {
                    yield return new FieldTriangle(
                        new FieldVertex(vertex0.X, vertex0.Y, stress0),
                        new FieldVertex(vertex1.X, vertex1.Y, stress1),
                        new FieldVertex(vertex2.X, vertex2.Y, stress2));
                }
            }
        }
    }

    /// <summary>
    /// The resultant of the compressive part of the drawn field and the point it acts at, or
    /// null when there is no compression.
    /// </summary>
    public (Force, Point)? CompressionResultant()
    {
        double force = 0;
        double momentX = 0;
        double momentY = 0;
        // The stack buffers are reused for every triangle, so the loop allocates nothing per
        // triangle.
        Span<double> xs = stackalloc double[4];
        Span<double> ys = stackalloc double[4];
        Span<double> values = stackalloc double[4];
        Span<double> scratchXs = stackalloc double[4];
        Span<double> scratchYs = stackalloc double[4];
        Span<double> scratchValues = stackalloc double[4];
        foreach (var triangle in EnumerateFieldTriangles())
        {
            (xs[0], ys[0], values[0]) = (triangle.A.X, triangle.A.Y, triangle.A.Value);
            (xs[1], ys[1], values[1]) = (triangle.B.X, triangle.B.Y, triangle.B.Value);
            (xs[2], ys[2], values[2]) = (triangle.C.X, triangle.C.Y, triangle.C.Value);

            // The clipped polygon is written back into xs/ys/values, and count is its corner
            // number. A triangle cut by one line has at most four corners, which is why every
            // buffer holds four.
            var count = LinearTriangularElement.ClipPolygon(xs, ys, values, 3, 0d, false,
                scratchXs, scratchYs, scratchValues);

            // Fan the clipped polygon into triangles from its first vertex.
            for (var k = 1; k + 1 < count; k++)
            {
                var area = 0.5 * Math.Abs((xs[k] - xs[0]) * (ys[k + 1] - ys[0]) - (xs[k + 1] - xs[0]) * (ys[k] - ys[0]));
                var valueSum = values[0] + values[k] + values[k + 1];
                // The integral of a linear field over a triangle is its area times the mean corner
                // value. For example, 0.5 m² at −3 MPa on every corner gives −1.5 MN.
                force += area * valueSum / 3;
                // The integral of a linear field times x over a triangle is A/12·(Σv·Σx + Σvᵢxᵢ).
                // For a constant v this reduces to A·v·(Σx/3), the force times the centroid x.
                momentX += area / 12 * (valueSum * (xs[0] + xs[k] + xs[k + 1])
                    + values[0] * xs[0] + values[k] * xs[k] + values[k + 1] * xs[k + 1]);
                momentY += area / 12 * (valueSum * (ys[0] + ys[k] + ys[k + 1])
                    + values[0] * ys[0] + values[k] * ys[k] + values[k + 1] * ys[k + 1]);
            }
        }

        // Compression is negative, so only a net negative force yields a resultant. The negated
        // test also returns null when the sums are NaN. Force is m² × Pa, giving newtons.
        if (!(force < 0)) return null;
        return (force.Newtons(), new Point((momentX / force).Meters(), (momentY / force).Meters()));
    }

    public Pressure GetStressAt(Point queryPoint) => GetStressAt(queryPoint.X, queryPoint.Y);

    /// <summary>
    /// The stress interpolated linearly within the triangle containing the point, or the nearest
    /// vertex's stress when no triangle contains it.
    /// </summary>
    public Pressure GetStressAt(Length x, Length y)
    {
        var queryX = x.Meters;
        var queryY = y.Meters;
        var lookup = Lookup;
        foreach (var triangle in lookup.GetCandidateTriangles(queryX, queryY))
        {
            var vertex0 = triangle.GetVertex(0);
            var vertex1 = triangle.GetVertex(1);
            var vertex2 = triangle.GetVertex(2);
            // Zero weights count as inside, so a point on a shared edge takes the first candidate
            // triangle that contains it. Degenerate triangles give null and are skipped.
            if (CalculateBarycentricCoordinates(queryX, queryY, vertex0.X, vertex0.Y, vertex1.X, vertex1.Y,
                    vertex2.X, vertex2.Y) is (var weight0, var weight1, var weight2)
                && weight0 >= 0 && weight1 >= 0 && weight2 >= 0)
            {
                // Vertices the first patch does not cover read as zero stress here. They are not
                // skipped.
                var stress0 = lookup.StressAtVertex(vertex0.ID);
                var stress1 = lookup.StressAtVertex(vertex1.ID);
                var stress2 = lookup.StressAtVertex(vertex2.ID);
                return (weight0 * stress0 + weight1 * stress1 + weight2 * stress2).Pascals();
            }
        }

        // This fallback throws on an empty field.
        return GetNearestPointStress(x, y);
    }

    public (Point, Pressure) GetMaxStress() => AtVertex(IndexOfFirstExtremeStress(true));

    public (Point, Pressure) GetMinStress() => AtVertex(IndexOfFirstExtremeStress(false));

    /// <summary>
    /// The stress at evenly spaced points from start to end, both included.
    /// </summary>
    public List<(Point, Pressure)> GetStressAlongLine(Point start, Point end, int numPoints)
    {
        var result = new List<(Point, Pressure)>();
        for (var i = 0; i < numPoints; i++)
        {
            // For example, numPoints = 5 gives t = 0, 0.25, 0.5, 0.75, 1. One point gives only the
            // start, and zero or fewer gives an empty list.
            var t = numPoints > 1 ? (double)i / (numPoints - 1) : 0;
            var x = start.X + t * (end.X - start.X);
            var y = start.Y + t * (end.Y - start.Y);
            var point = new Point(x, y);
            var stress = GetStressAt(point);
            result.Add((point, stress));
        }
        return result;
    }

    /// <summary>
    /// An empty field reports zero here rather than throwing.
    /// </summary>
    public Pressure GetStressAtTopFiber()
        => Pascals.Length == 0 ? Pressure.Zero : Pascals[IndexOfFirstExtremeY(true)].Pascals();

    public Pressure GetStressAtBottomFiber()
        => Pascals.Length == 0 ? Pressure.Zero : Pascals[IndexOfFirstExtremeY(false)].Pascals();

    /// <summary>
    /// The stresses at the topmost and lowest vertices in the frame rotated by the angle.
    /// </summary>
    public (Pressure, Pressure) GetStressAtExtremeFibres(Angle theta)
    {
        if (Pascals.Length == 0) return (Pressure.Zero, Pressure.Zero);

        var cos = Math.Cos(theta.Radians);
        var sin = Math.Sin(theta.Radians);
        var topIndex = 0;
        var bottomIndex = 0;
        // Seeding with infinities makes the first vertex set both extremes. Ties keep the first in
        // scan order.
        var topY = double.NegativeInfinity;
        var bottomY = double.PositiveInfinity;
        var index = 0;
        foreach (var patch in Patches)
        {
            var xs = patch.Xs;
            var ys = patch.Ys;
            for (var i = 0; i < ys.Length; i++, index++)
            {
                var localY = PointExtensions.ToLocal(xs[i], ys[i], cos, sin).Item2;
                if (localY > topY)
                {
                    topY = localY;
                    topIndex = index;
                }
                if (localY < bottomY)
                {
                    bottomY = localY;
                    bottomIndex = index;
                }
            }
        }

        return (Pascals[topIndex].Pascals(), Pascals[bottomIndex].Pascals());
    }

    /// <summary>
    /// Only the deferred cracked fields carry a fast summary. All other fields count their
    /// stresses.
    /// </summary>
    public bool HasStresses => _hasCrackedFastSummary ? _fastHasStresses : Pascals.Length != 0;

    public Pressure? MinStress
    {
        get
        {
            if (_hasCrackedFastSummary)
                return _fastHasStresses ? _fastMinStressPascals.Pascals() : null;
            return Pascals.Length == 0 ? null : Pascals[IndexOfFirstExtremeStress(false)].Pascals();
        }
    }

    public List<Pressure> GetAllStresses()
    {
        var stresses = new List<Pressure>(Pascals.Length);
        foreach (var pascals in Pascals)
            stresses.Add(pascals.Pascals());
        return stresses;
    }

    private static (double, double, double)? CalculateBarycentricCoordinates(double px, double py,
        double x0, double y0, double x1, double y1, double x2, double y2)
    {
        var denominator = (y1 - y2) * (x0 - x2) + (x2 - x1) * (y0 - y2);
        // The denominator is twice the signed area, and the 1e-10 threshold is absolute in square
        // metres. For (0,0),(1,0),(0,1) the denominator is 1, and the point (0.25,0.25) gets
        // weights 0.5, 0.25, 0.25.
        if (Math.Abs(denominator) < 1e-10) return null;

        var weight0 = ((y1 - y2) * (px - x2) + (x2 - x1) * (py - y2)) / denominator;
        var weight1 = ((y2 - y0) * (px - x2) + (x0 - x2) * (py - y2)) / denominator;
        var weight2 = 1 - weight0 - weight1;
        return (weight0, weight1, weight2);
    }

    /// <summary>
    /// The stress at the vertex nearest the point; the first in scan order wins a tie.
    /// </summary>
    private Pressure GetNearestPointStress(Length x, Length y)
    {
        if (Pascals.Length == 0) throw new InvalidOperationException("Sequence contains no elements");

        var queryX = x.Meters;
        var queryY = y.Meters;
        var nearest = 0;
        double nearestDistance = 0;
        var index = 0;
        foreach (var patch in Patches)
        {
            var xs = patch.Xs;
            var ys = patch.Ys;
            for (var i = 0; i < xs.Length; i++, index++)
            {
                // Squared distance is enough to compare, so no root is taken.
                var distance = Math.Pow(xs[i] - queryX, 2) + Math.Pow(ys[i] - queryY, 2);
                // Only a strictly smaller distance replaces, so the first vertex in scan order
                // wins a tie.
                if (index == 0 || distance.CompareTo(nearestDistance) < 0)
                {
                    nearest = index;
                    nearestDistance = distance;
                }
            }
        }

        return Pascals[nearest].Pascals();
    }

    private sealed class InterpolationLookup
    {
        private readonly IMesh _mesh;
        private readonly Dictionary<int, double> _vertexStresses;
        private readonly Dictionary<(int, int), List<Triangle>> _spatialIndex;
        private readonly double _minX;
        private readonly double _minY;
        private readonly double _maxX;
        private readonly double _maxY;
        private readonly double _cellSizeX;
        private readonly double _cellSizeY;
        private readonly int _gridWidth;
        private readonly int _gridHeight;

        public InterpolationLookup(IMesh mesh, MeshStressData interpolationPatch)
        {
            _mesh = mesh;
            _vertexStresses = new Dictionary<int, double>(mesh.Vertices.Count);

            // Stresses keyed by vertex id, for the vertices the patch covers.
            foreach (var (vertex, i) in mesh.Vertices.Select((v, i) => (v, i)))
                if (PairedStress(interpolationPatch, i) is { } stress)
                    _vertexStresses[vertex.ID] = stress;

            (_spatialIndex, _minX, _minY, _maxX, _maxY, _cellSizeX, _cellSizeY,
                (_gridWidth, _gridHeight)) = BuildSpatialIndex();
        }

        public double StressAtVertex(int vertexId) => _vertexStresses.GetValueOrDefault(vertexId, 0.0);

        private (Dictionary<(int X, int Y), List<Triangle>> Index, double MinX, double MinY, double MaxX, double MaxY,
            double CellSizeX, double CellSizeY, (int Width, int Height)) BuildSpatialIndex()
        {
            // With no vertices, the bounds are all zero, so any query off the origin falls outside
            // and scans all triangles.
            if (_mesh.Vertices.Count == 0)
                return (new Dictionary<(int, int), List<Triangle>>(), 0, 0, 0, 0, 1, 1, (1, 1));

            var minX = _mesh.Vertices.Min(v => v.X);
            var maxX = _mesh.Vertices.Max(v => v.X);
            var minY = _mesh.Vertices.Min(v => v.Y);
            var maxY = _mesh.Vertices.Max(v => v.Y);

            // Grid size: roughly the square root of a tenth of the triangle count, but at least 1x1
            var numTriangles = _mesh.Triangles.Count;
            int gridWidth;
            // For example, 1000 triangles give ceil(√100) = 10, a 10×10 grid of about ten
            // triangles per cell. Five triangles give ceil(√0.5) = 1.
            var gridHeight = gridWidth = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(numTriangles / 10.0)));

            var cellSizeX = (maxX - minX) / gridWidth;
            var cellSizeY = (maxY - minY) / gridHeight;

            // A zero extent, with all vertices on one vertical or horizontal line, would otherwise
            // divide by zero.
            if (cellSizeX <= 0) cellSizeX = 1;
            if (cellSizeY <= 0) cellSizeY = 1;

            var spatialIndex = new Dictionary<(int, int), List<Triangle>>();

            // Add each triangle to all grid cells its bounding box overlaps
            foreach (var triangle in _mesh.Triangles)
            {
                var vertex0 = triangle.GetVertex(0);
                var vertex1 = triangle.GetVertex(1);
                var vertex2 = triangle.GetVertex(2);

                var minXT = Math.Min(Math.Min(vertex0.X, vertex1.X), vertex2.X);
                var maxXT = Math.Max(Math.Max(vertex0.X, vertex1.X), vertex2.X);
                var minYT = Math.Min(Math.Min(vertex0.Y, vertex1.Y), vertex2.Y);
                var maxYT = Math.Max(Math.Max(vertex0.Y, vertex1.Y), vertex2.Y);

                // Calculate grid cells this triangle overlaps
                var minCellX = Math.Max(0, (int)Math.Floor((minXT - minX) / cellSizeX));
                // A triangle touching maxX would floor to gridWidth, so the upper cell is clamped.
                var maxCellX = Math.Min(gridWidth - 1, (int)Math.Floor((maxXT - minX) / cellSizeX));
                var minCellY = Math.Max(0, (int)Math.Floor((minYT - minY) / cellSizeY));
                var maxCellY = Math.Min(gridHeight - 1, (int)Math.Floor((maxYT - minY) / cellSizeY));

                // Add triangle to all overlapping cells
                for (var cellX = minCellX; cellX <= maxCellX; cellX++)
                {
                    for (var cellY = minCellY; cellY <= maxCellY; cellY++)
                    {
                        var key = (cellX, cellY);
                        if (!spatialIndex.TryGetValue(key, out var triangles))
                        {
                            triangles = [];
                            spatialIndex[key] = triangles;
                        }

                        triangles.Add(triangle);
                    }
                }
            }

            return (spatialIndex, minX, minY, maxX, maxY, cellSizeX, cellSizeY, (gridWidth, gridHeight));
        }

        public IEnumerable<Triangle> GetCandidateTriangles(double queryX, double queryY)
        {
            // Use spatial index if query point is within mesh bounds
            if (queryX < _minX || queryX > _maxX || queryY < _minY || queryY > _maxY)
                return _mesh.Triangles; // Fall back to all triangles if outside bounds

            // Find which grid cell contains the query point
            var queryCellX = Math.Clamp((int)Math.Floor((queryX - _minX) / _cellSizeX), 0, _gridWidth - 1);
            // A query exactly on the max edge would floor to the grid size, so it is clamped to
            // the last cell.
            var queryCellY = Math.Clamp((int)Math.Floor((queryY - _minY) / _cellSizeY), 0, _gridHeight - 1);

            // Try exact cell first
            var exactKey = (queryCellX, queryCellY);
            // A non-empty exact cell is returned even if no triangle in it contains the point. The
            // caller then falls back to the nearest vertex. The 3×3 neighbourhood is searched only
            // when the exact cell holds nothing.
            if (_spatialIndex.TryGetValue(exactKey, out var exactTriangles)) return exactTriangles;

            // If no exact cell, search in neighborhood (3x3 grid around the cell)
            var candidates = new List<Triangle>();
            for (var dx = -1; dx <= 1; dx++)
            {
                for (var dy = -1; dy <= 1; dy++)
                {
                    var cellX = queryCellX + dx;
                    var cellY = queryCellY + dy;

                    if (cellX >= 0 && cellX < _gridWidth && cellY >= 0 && cellY < _gridHeight)
                    {
                        var key = (cellX, cellY);
                        if (_spatialIndex.TryGetValue(key, out var cellTriangles))
                            candidates.AddRange(cellTriangles);
                    }
                }
            }

            // Return candidates if any found, otherwise fall back to all triangles
            return candidates.Count > 0 ? candidates : (IEnumerable<Triangle>)_mesh.Triangles;
        }
    }

    private InterpolationLookup? _interpolationLookup;

    /// <summary>
    /// Built once and shared by every empty field. Its vertices carry no stress.
    /// </summary>
    private static readonly Lazy<IMesh> MinimalEmptyMesh
        = new(() =>
        {
            var polygon = new Polygon();
            polygon.Add(new Vertex(0, 0));
            polygon.Add(new Vertex(1, 0));
            polygon.Add(new Vertex(0, 1));
            return TriangulationService.TriangulateUnrefined(polygon);
        }, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

    /// <summary>
    /// A field with no stresses over a minimal placeholder mesh.
    /// </summary>
    public static ConcreteStressField Empty(bool isCrackedByDefault = false)
        => new(MinimalEmptyMesh.Value, Enumerable.Empty<(Point, Pressure)>(),
            Enumerable.Empty<CPGeom>(), isCrackedByDefault);

    /// <summary>
    /// The field's patches, its mesh and the flat stresses in pascals the index-keyed queries read.
    /// </summary>
    private sealed record FieldContent(
        IReadOnlyList<MeshStressData> Patches,
        IMesh Mesh,
        double[] Pascals);
}
