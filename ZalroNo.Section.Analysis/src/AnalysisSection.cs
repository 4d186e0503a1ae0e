using ZalroNo.Section.Analysis.Services;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.NumericExtensions;
using TriangleNet.Meshing;
using Point = ZalroNo.Section.DomainObjects.Geometry.Point;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// One meshed geometry of a section: its refined triangular mesh and the linear elements over it, which integrate the
/// geometry's forces under a strain state and evaluate a stress field at the mesh's vertices.
/// </summary>
public class AnalysisSection
{
    private readonly LinearTriangularElement[] _elements;

    public AnalysisSection(CPGeom geometry)
    {
        Geometry = geometry;
        Mesh = TriangulationService.RefinedMeshOf(geometry.Polygon);
        _elements = [.. Mesh.Triangles.Select(triangle => new LinearTriangularElement(triangle, geometry.Material))];
        Triangles = TriangleCoordinates.Of(Mesh);
    }

    public CPGeom Geometry { get; }

    public IMesh Mesh { get; }

    public IReadOnlyList<LinearTriangularElement> Elements => _elements;

    /// <summary>The triangles' corners, three consecutive entries per triangle.</summary>
    internal TriangleCoordinates Triangles { get; }

    public int TriangleCount => Mesh.Triangles.Count;

    public int VertexCount => Mesh.Vertices.Count;

    /// <summary>Each triangle's three corners in metres.</summary>
    public IEnumerable<((double X, double Y), (double X, double Y), (double X, double Y))> TriangleVertices =>
        _elements.Select(e => ((e.X0, e.Y0), (e.X1, e.Y1), (e.X2, e.Y2)));

    /// <summary>The forces the geometry carries under the ultimate strain plane of <paramref name="ctx"/>.</summary>
    public SectionForces UltimateAnalysis(UltimateAnalysisContext ctx)
    {
        var forces = SectionForces.Zero;
        foreach (var element in _elements)
            forces += element.CalculateUltimateActions(ctx);
        return forces;
    }

    /// <summary>The forces and the tangent of the geometry at one moment–curvature plane.</summary>
    public (SectionForces Forces, MomentCurvatureTangent Tangent) MomentCurvatureAnalysis(MomentCurvatureContext ctx)
    {
        var forces = SectionForces.Zero;
        var tangent = MomentCurvatureTangent.Zero;
        foreach (var element in _elements)
        {
            var (elementForces, elementTangent) = element.CalculateMomentCurvatureActionsAndTangent(ctx);
            forces += elementForces;
            tangent += elementTangent;
        }
        return (forces, tangent);
    }

    /// <summary>The stress <paramref name="rule"/> gives at each vertex of the mesh, in the mesh's vertex order.</summary>
    public MeshStressData EvaluateVertices(StressFieldRule rule)
    {
        var pascals = new double[Mesh.Vertices.Count];
        var index = 0;
        foreach (var vertex in Mesh.Vertices)
            pascals[index++] = rule(new Point(vertex.X.Meters(), vertex.Y.Meters()), Geometry.Material).Pascals;
        return MeshStressData.OverMeshVertices(Mesh, pascals);
    }
}
