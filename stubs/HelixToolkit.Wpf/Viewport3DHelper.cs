// Stand-in for HelixToolkit.Wpf's Viewport3DHelper: hit tests under a 2D point (nearest first),
// the world-to-screen transform of a viewport's camera, and a bitmap of a viewport.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf;

public static class Viewport3DHelper
{
    public static IList<HitResult> FindHits(this Viewport3D viewport, Point position)
    {
        var hits = new List<HitResult>();
        VisualTreeHelper.HitTest(viewport, null, result =>
        {
            if (result is RayMeshGeometry3DHitTestResult mesh)
                hits.Add(new HitResult(mesh.VisualHit, mesh.ModelHit, mesh.MeshHit, mesh.PointHit, mesh.DistanceToRayOrigin));
            return HitTestResultBehavior.Continue;
        }, new PointHitTestParameters(position));
        return [.. hits.OrderBy(hit => hit.Distance)];
    }

    /// <summary>
    /// World to screen: a world point (x, y, z, 1) times this matrix, divided by its W, gives the
    /// point in the viewport's own coordinates. W is not positive for points at or behind the camera.
    /// </summary>
    public static Matrix3D GetTotalTransform(Viewport3D viewport)
    {
        if (viewport.Camera is not ProjectionCamera camera || viewport.ActualWidth <= 0 || viewport.ActualHeight <= 0)
            return Matrix3D.Identity;

        double width = viewport.ActualWidth;
        double height = viewport.ActualHeight;
        Matrix3D total = ViewMatrix(camera);
        total.Append(ProjectionMatrix(camera, width / height));
        total.Append(new Matrix3D(
            width / 2, 0, 0, 0,
            0, -height / 2, 0, 0,
            0, 0, 1, 0,
            width / 2, height / 2, 0, 1));
        return total;
    }

    /// <summary>
    /// The m argument is ignored here, so the bitmap is always drawn once at width by height; in
    /// HelixToolkit.Wpf, m is an oversampling multiplier and the view is rendered at m times that
    /// size.
    /// </summary>
    public static BitmapSource RenderBitmap(Viewport3D view, int width, int height, Brush background, int m = 1)
    {
        var area = new Rect(0, 0, width, height);
        var drawing = new DrawingVisual();
        using (DrawingContext context = drawing.RenderOpen())
        {
            context.DrawRectangle(background, null, area);
            context.DrawRectangle(new VisualBrush(view), null, area);
        }

        var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(drawing);
        return bitmap;
    }

    internal static Matrix3D ViewMatrix(ProjectionCamera camera)
    {
        Vector3D z = -camera.LookDirection;
        z.Normalize();
        Vector3D x = Vector3D.CrossProduct(camera.UpDirection, z);
        x.Normalize();
        Vector3D y = Vector3D.CrossProduct(z, x);
        var p = (Vector3D)camera.Position;
        var view = new Matrix3D(
            x.X, y.X, z.X, 0,
            x.Y, y.Y, z.Y, 0,
            x.Z, y.Z, z.Z, 0,
            -Vector3D.DotProduct(x, p), -Vector3D.DotProduct(y, p), -Vector3D.DotProduct(z, p), 1);

        if (camera.Transform is { Value.IsIdentity: false } transform && transform.Value.HasInverse)
        {
            Matrix3D toCamera = transform.Value;
            toCamera.Invert();
            toCamera.Append(view);
            return toCamera;
        }
        return view;
    }

    private static Matrix3D ProjectionMatrix(ProjectionCamera camera, double aspect)
    {
        double near = camera.NearPlaneDistance;
        double far = camera.FarPlaneDistance;
        switch (camera)
        {
            case PerspectiveCamera perspective:
            {
                // WPF's field of view is horizontal.
                double xScale = 1 / Math.Tan(perspective.FieldOfView * Math.PI / 360);
                double m33 = double.IsPositiveInfinity(far) ? -1 : far / (near - far);
                double m43 = double.IsPositiveInfinity(far) ? -near : near * far / (near - far);
                return new Matrix3D(
                    xScale, 0, 0, 0,
                    0, xScale * aspect, 0, 0,
                    0, 0, m33, -1,
                    0, 0, m43, 0);
            }
            case OrthographicCamera orthographic:
            {
                double xScale = 2 / orthographic.Width;
                double m33 = double.IsPositiveInfinity(far) ? 0 : 1 / (near - far);
                double m43 = double.IsPositiveInfinity(far) ? 0 : near / (near - far);
                return new Matrix3D(
                    xScale, 0, 0, 0,
                    0, xScale * aspect, 0, 0,
                    0, 0, m33, 0,
                    0, 0, m43, 1);
            }
            default:
                return Matrix3D.Identity;
        }
    }

    /// <summary>Size in world units of one device-independent pixel at <paramref name="point"/>.</summary>
    internal static double WorldPerPixel(ProjectionCamera camera, double viewportWidth, Point3D point)
    {
        switch (camera)
        {
            case PerspectiveCamera perspective:
            {
                Vector3D look = camera.LookDirection;
                look.Normalize();
                double depth = Math.Max(Vector3D.DotProduct(point - camera.Position, look), camera.NearPlaneDistance);
                return 2 * depth * Math.Tan(perspective.FieldOfView * Math.PI / 360) / viewportWidth;
            }
            case OrthographicCamera orthographic:
                return orthographic.Width / viewportWidth;
            default:
                return 0;
        }
    }

    public sealed class HitResult(Visual3D visual, Model3D model, MeshGeometry3D mesh, Point3D position, double distance)
    {
        public Visual3D Visual { get; } = visual;

        public Model3D Model { get; } = model;

        public MeshGeometry3D Mesh { get; } = mesh;

        /// <summary>The hit point, in the coordinates of the hit visual's model.</summary>
        public Point3D Position { get; } = position;

        public double Distance { get; } = distance;
    }
}
