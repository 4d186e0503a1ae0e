// Stand-in for HelixToolkit.Wpf's conversions between the numeric mesh types and WPF's 3D types.
using System.Numerics;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Geometry;

namespace HelixToolkit.Wpf;

public static class MeshExtensions
{
    public static Vector3 ToVector3(this Point3D point) => new((float)point.X, (float)point.Y, (float)point.Z);

    public static MeshGeometry3D ToWndMeshGeometry3D(this MeshGeometry mesh, bool freeze = false)
    {
        var geometry = new MeshGeometry3D
        {
            Positions = new Point3DCollection(mesh.Positions.Select(p => new Point3D(p.X, p.Y, p.Z))),
            TriangleIndices = new Int32Collection(mesh.TriangleIndices)
        };
        if (mesh.Normals is { } normals)
            geometry.Normals = new Vector3DCollection(normals.Select(n => new Vector3D(n.X, n.Y, n.Z)));
        if (freeze)
            geometry.Freeze();
        return geometry;
    }
}
