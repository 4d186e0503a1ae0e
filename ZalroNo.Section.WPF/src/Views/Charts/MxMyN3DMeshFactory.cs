/*
 * Turns a precomputed interaction surface and three slice point lists into frozen WPF mesh
 * geometry for the MxMyN 3D chart. BuildSurfaceAndWireframe walks a theta-by-point grid: it covers
 * each cell between neighbouring curves with two triangles and lays thin cylinders along every
 * fourth grid line. BuildSliceTubes places each slice list in 3D and threads a cylinder tube
 * through its points. Both methods collect geometry in HelixToolkit MeshBuilders, then convert the
 * result to WPF meshes and freeze it. Segments no longer than DegenerateSegmentLength get no
 * cylinder.
 */
using System.Windows.Media.Media3D;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.WPF.Helpers;
using HelixToolkit.Geometry;
using HelixToolkit.Wpf;

namespace ZalroNo.Section.WPF.Views.Charts;

/// <summary>
/// 3D mesh construction for the MxMyN 3D view. Design-code agnostic:
/// takes the generic <see cref="Interaction3DSurface"/> / slice points
/// produced by whichever factory the consumer plugged in.
/// </summary>
internal static class MxMyN3DMeshFactory
{
    private const double SliceTubeRadius = 3.5;
    private const int SliceTubeSides = 8;
    /// <summary>
    /// Segments at or below this length are skipped, both in the wireframe and in the slice tubes.
    /// </summary>
    private const double DegenerateSegmentLength = 0.01;

    internal sealed record SurfaceMeshes(MeshGeometry3D Surface, MeshGeometry3D Wireframe);

    internal sealed record SliceMeshes(
        MeshGeometry3D? ConstantN,
        MeshGeometry3D? ConstantMx,
        MeshGeometry3D? ConstantMy);

    /// <summary>
    /// Builds the main surface + wireframe geometry from a mesh-ready
    /// interaction surface. Topology read straight off the surface.
    /// Invariants: <c>SurfacePoints.Length == ThetaCount</c>,
    /// <c>SurfacePoints[theta].Length == PointsPerCurve</c>.
    /// </summary>
    public static SurfaceMeshes BuildSurfaceAndWireframe(
        Interaction3DSurface surface,
        double zScale)
    {
        // Only the surface builder is created with normal generation on, so only the surface is
        // shaded smoothly.
        var surfaceBuilder = new MeshBuilder(true, false, false);
        var wireBuilder = new MeshBuilder(false, false, false);

        var grid = surface.SurfacePoints;
        int thetaCount = surface.ThetaCount;
        int pointsPerCurve = surface.PointsPerCurve;

        // A grid with fewer than two curves or points has no cell to fill, so empty frozen meshes
        // are returned instead.
        if (thetaCount < 2 || pointsPerCurve < 2) return Freeze(surfaceBuilder, wireBuilder);
        // A ragged grid also returns empty meshes, so the later i + 1 and nextTheta indexing never
        // goes out of range.
        for (int t = 0; t < thetaCount; t++)
            if (grid[t].Length != pointsPerCurve) return Freeze(surfaceBuilder, wireBuilder);

        for (int t = 0; t < thetaCount; t++)
        {
            // The modulo wraps the last curve back to the first, which closes the surface. With 36
            // curves, curve 35 pairs with curve 0.
            int nextTheta = (t + 1) % thetaCount;
            for (int i = 0; i < pointsPerCurve - 1; i++)
            {
                var p0 = grid[t][i].ToPoint3D(zScale);
                var p1 = grid[nextTheta][i].ToPoint3D(zScale);
                var p2 = grid[t][i + 1].ToPoint3D(zScale);
                var p3 = grid[nextTheta][i + 1].ToPoint3D(zScale);

                // These two triangles split the cell along the p0 to p3 diagonal. Both keep the
                // same winding, so all faces point the same way.
                surfaceBuilder.AddTriangle(
                    p0.ToVector3(), p1.ToVector3(), p3.ToVector3());
                surfaceBuilder.AddTriangle(
                    p0.ToVector3(), p3.ToVector3(), p2.ToVector3());

                // Ring segments between neighbouring curves are drawn at i = 0, 4, 8 and so on.
                // Because i stops at pointsPerCurve - 2, the last point never gets a ring.
                if (i % 4 == 0 && (p1 - p0).Length > DegenerateSegmentLength)
                    wireBuilder.AddCylinder(p0.ToVector3(), p1.ToVector3(), 1.5f, 6);
            }
        }

        // Lines along the curves are drawn only on every fourth curve. With 36 curves, that is t =
        // 0, 4, …, 32.
        for (int t = 0; t < thetaCount; t += 4)
        {
            for (int i = 0; i < pointsPerCurve - 1; i++)
            {
                var p0 = grid[t][i].ToPoint3D(zScale);
                var p1 = grid[t][i + 1].ToPoint3D(zScale);
                if ((p1 - p0).Length > DegenerateSegmentLength)
                    wireBuilder.AddCylinder(p0.ToVector3(), p1.ToVector3(), 1.5f, 6);
            }
        }

        return Freeze(surfaceBuilder, wireBuilder);
    }

    public static SliceMeshes BuildSliceTubes(
        IReadOnlyList<BiaxialPoint> constantNPoints,
        IReadOnlyList<InteractionPoint> constantMxPoints,
        IReadOnlyList<InteractionPoint> constantMyPoints,
        double n_kN, double mx_kNm, double my_kNm,
        double zScale)
    {
        // In the constant-N slice, every point sits at the height of n_kN. The other two slices
        // take their height from each point's own N.
        var tubeN = BuildTube(
            constantNPoints.Count,
            i =>
            {
                double z = MxMyN3DRenderer.NToZ(n_kN, zScale);
                return new Point3D(
                    constantNPoints[i].Mx_kNm, constantNPoints[i].My_kNm, z);
            });

        // The constant-My slice puts M on X and fixes Y at my_kNm. The constant-Mx slice below
        // fixes X and puts M on Y.
        var tubeMy = BuildTube(
            constantMyPoints.Count,
            i => new Point3D(
                constantMyPoints[i].M_kNm,
                my_kNm,
                MxMyN3DRenderer.NToZ(constantMyPoints[i].N_kN, zScale)));

        var tubeMx = BuildTube(
            constantMxPoints.Count,
            i => new Point3D(
                mx_kNm,
                constantMxPoints[i].M_kNm,
                MxMyN3DRenderer.NToZ(constantMxPoints[i].N_kN, zScale)));

        return new SliceMeshes(tubeN, tubeMx, tubeMy);
    }

    private static MeshGeometry3D? BuildTube(
        int count, Func<int, Point3D> pointAt)
    {
        // With fewer than two points there is no segment, and null is returned rather than an
        // empty mesh.
        if (count < 2) return null;
        var builder = new MeshBuilder(false, false, false);
        for (int i = 0; i < count - 1; i++)
        {
            var a = pointAt(i);
            var b = pointAt(i + 1);
            if ((b - a).Length > DegenerateSegmentLength)
                builder.AddCylinder(a.ToVector3(), b.ToVector3(), (float)SliceTubeRadius, SliceTubeSides);
        }

        var geom = builder.ToMesh().ToWndMeshGeometry3D();
        // Freezing makes the mesh read-only, which lets WPF share it across threads.
        geom.Freeze();
        return geom;
    }

    /// <summary>
    /// Converts both builders and freezes their meshes. The early exits above use it too, so even
    /// their empty results come back frozen.
    /// </summary>
    private static SurfaceMeshes Freeze(
        MeshBuilder surface, MeshBuilder wireframe)
    {
        var surfaceGeom = surface.ToMesh().ToWndMeshGeometry3D();
        var wireGeom = wireframe.ToMesh().ToWndMeshGeometry3D();
        surfaceGeom.Freeze();
        wireGeom.Freeze();
        return new SurfaceMeshes(surfaceGeom, wireGeom);
    }
}
