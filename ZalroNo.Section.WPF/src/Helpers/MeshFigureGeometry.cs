using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DomainObjects.Geometry;
using Point = ZalroNo.Section.DomainObjects.Geometry.Point;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Builds the WPF geometry of a section's analysis mesh and the outlines of its lumped
/// reinforcement, constructed directly from domain points.
/// </summary>
public static class MeshFigureGeometry
{
    /// <summary>
    /// Triangles and the lumped outline as two separate geometries, with the counts of the mesh
    /// they were built from.
    /// </summary>
    public sealed record MeshDrawing(StreamGeometry Triangles, StreamGeometry LumpedOutlines, int TriangleCount, int VertexCount);

    /// <summary>
    /// Every point is drawn relative to the origin of `bounds`.
    /// </summary>
    public static MeshDrawing Build(ConcreteSection section, Rect bounds)
    {
        var triangleCount = 0;
        var vertexCount = 0;

        var triangles = new StreamGeometry();
        using (var ctx = triangles.Open())
        {
            foreach (var geometry in section.MeshedGeometries)
            {
                var mesh = section.GetAnalysisSection(geometry);
                // Each mesh's own counts are summed, so nothing is de-duplicated across meshes.
                triangleCount += mesh.TriangleCount;
                vertexCount += mesh.VertexCount;

                foreach (var ((x0, y0), (x1, y1), (x2, y2)) in mesh.TriangleVertices)
                {
                    // All triangles of all meshes share one geometry. Each is a closed figure, so
                    // the third edge back to the first vertex is implicit.
                    ctx.BeginFigure(ToCanvas(x0, y0, bounds), isFilled: true, isClosed: true);
                    ctx.LineTo(ToCanvas(x1, y1, bounds), isStroked: true, isSmoothJoin: false);
                    ctx.LineTo(ToCanvas(x2, y2, bounds), isStroked: true, isSmoothJoin: false);
                }
            }
        }
        triangles.Freeze();

        // Outlines get a geometry of their own, apart from the triangles, so the two can be drawn
        // with different brushes.
        var lumped = new StreamGeometry();
        using (var ctx = lumped.Open())
        {
            foreach (var bar in section.LumpedReinforcementGeometries)
                AppendRings(ctx, bar.Geom, bounds);
            foreach (var strand in section.BondedStrandGeometries)
                AppendRings(ctx, strand.Geom, bounds);
        }
        lumped.Freeze();

        return new MeshDrawing(triangles, lumped, triangleCount, vertexCount);
    }

    /// <summary>
    /// The figure's own bounds, from the section's points. An empty rectangle for a section
    /// which has none.
    /// </summary>
    public static Rect BoundsOf(ConcreteSection section)
    {
        var points = section.Points;
        // Enumerable.Min and Max throw on an empty sequence, so an empty section must return
        // before it reaches them.
        if (points.Count == 0) return Rect.Empty;

        var minX = points.Min(static p => p.X.Millimeters);
        var maxX = points.Max(static p => p.X.Millimeters);
        var minY = points.Min(static p => p.Y.Millimeters);
        var maxY = points.Max(static p => p.Y.Millimeters);
        // The bounds are in millimetres, the unit ToCanvas produces, so the corner (minX, minY)
        // lands at (0, 0).
        return new Rect(minX, minY, maxX - minX, maxY - minY);
    }

    /// <summary>
    /// The exterior ring and every hole of `geom`, each as a closed, unfilled figure. A
    /// geometry without exterior points adds nothing.
    /// </summary>
    internal static void AppendRings(StreamGeometryContext ctx, CPGeom geom, Rect bounds)
    {
        // AppendRing reads ring[0], so an empty exterior must return first. Its holes are then
        // skipped too.
        if (geom.ExteriorPoints.Count == 0) return;
        AppendRing(ctx, geom.ExteriorPoints, bounds);
        foreach (var hole in geom.Holes)
            AppendRing(ctx, hole, bounds);
    }

    private static void AppendRing(StreamGeometryContext ctx, IReadOnlyList<Point> ring, Rect bounds)
    {
        // The ring is drawn as an outline only. The closing edge back to ring[0] is added because
        // the figure is closed.
        ctx.BeginFigure(ToCanvas(ring[0], bounds), isFilled: false, isClosed: true);
        for (var i = 1; i < ring.Count; i++)
            ctx.LineTo(ToCanvas(ring[i], bounds), isStroked: true, isSmoothJoin: false);
    }

    /// <summary>
    /// Domain points carry their unit and are read in millimetres directly. The overload below
    /// takes raw metres from the mesh.
    /// </summary>
    private static System.Windows.Point ToCanvas(Point point, Rect bounds) =>
        new(point.X.Millimeters - bounds.X, point.Y.Millimeters - bounds.Y);

    private static System.Windows.Point ToCanvas(double x_m, double y_m, Rect bounds) =>
        new((x_m * 1000.0) - bounds.X, (y_m * 1000.0) - bounds.Y);
}

/// <summary>
/// What the mesh tab shows: the mesh figure and its status line.
/// </summary>
/// <param name="Triangles">The cut mesh's triangles, or null when no figure is warranted.</param>
/// <param name="BarOutlines">The lumped bars and bonded strands outlined.</param>
/// <param name="Info">"N triangles, M vertices".</param>
internal sealed record MeshTabCanvas(
    Geometry? Triangles,
    Geometry? BarOutlines,
    string Info)
{
    /// <summary>
    /// `null` for a ghosted state; an empty canvas when the mesh has not been built.
    /// </summary>
    public static MeshTabCanvas? For(MeshSurfaceState state) => state switch
    {
        MeshSurfaceState.Analysed analysed => Of(analysed.Section),
        MeshSurfaceState.NotBuilt => new MeshTabCanvas(null, null, string.Empty),
        MeshSurfaceState.Ghosted => null,
    };

    private static MeshTabCanvas Of(ConcreteSection section)
    {
        // The timer is disposed when the method returns, so it spans both bounds and geometry.
        // LogStep records the build alone, timed from t.
        using var time = PerformanceLogger.Time("SectionVis.UpdateMesh");

        // Bounds come from the section's points rather than the mesh vertices, so triangles and
        // outlines share one origin.
        var bounds = MeshFigureGeometry.BoundsOf(section);

        var t = Stopwatch.GetTimestamp();
        var drawing = MeshFigureGeometry.Build(section, bounds);
        PerformanceLogger.LogStep("SectionVis.UpdateMesh", $"BuildGeometry[tris={drawing.TriangleCount}]", t);

        return new MeshTabCanvas(drawing.Triangles, drawing.LumpedOutlines, Info: $"{drawing.TriangleCount} triangles, {drawing.VertexCount} vertices");
    }
}
