// Stand-in for HelixToolkit.Geometry's mesh builder: collects triangles, open cylinders, cones and
// spheres into one mesh, with a normal per vertex when asked for. Texture coordinates and tangents
// are not built by this stand-in.
using System.Numerics;

namespace HelixToolkit.Geometry;

/// <summary>The triangles a <see cref="MeshBuilder"/> has collected.</summary>
public sealed class MeshGeometry
{
    public List<Vector3> Positions { get; } = [];

    public List<int> TriangleIndices { get; } = [];

    public List<Vector3>? Normals { get; init; }
}

public class MeshBuilder
{
    private readonly List<Vector3> _positions = [];
    private readonly List<int> _indices = [];
    private readonly List<Vector3>? _normals;

    public MeshBuilder(bool generateNormals, bool generateTexCoords, bool tangentSpace)
    {
        if (generateTexCoords || tangentSpace)
            throw new NotSupportedException("This stand-in builds positions and normals only.");
        _normals = generateNormals ? [] : null;
    }

    public void AddTriangle(Vector3 p0, Vector3 p1, Vector3 p2)
    {
        Vector3 normal = Vector3.Cross(p1 - p0, p2 - p0);
        normal = normal == Vector3.Zero ? normal : Vector3.Normalize(normal);
        int start = _positions.Count;
        Add(p0, normal);
        Add(p1, normal);
        Add(p2, normal);
        _indices.AddRange([start, start + 1, start + 2]);
    }

    /// <summary>An open tube of the given diameter from <paramref name="p1"/> to <paramref name="p2"/>.</summary>
    public void AddCylinder(Vector3 p1, Vector3 p2, float diameter, int thetaDiv) =>
        AddFrustum(p1, p2, diameter / 2, diameter / 2, thetaDiv);

    /// <summary>An open cone with its base at <paramref name="origin"/> and its apex at <paramref name="apex"/>.</summary>
    public void AddCone(Vector3 origin, Vector3 apex, float baseRadius, int thetaDiv) =>
        AddFrustum(origin, apex, baseRadius, 0, thetaDiv);

    public void AddSphere(Vector3 center, float radius, int thetaDiv, int phiDiv)
    {
        int start = _positions.Count;
        for (int i = 0; i <= phiDiv; i++)
        {
            double phi = Math.PI * i / phiDiv;
            for (int j = 0; j <= thetaDiv; j++)
            {
                double theta = 2 * Math.PI * j / thetaDiv;
                var direction = new Vector3(
                    (float)(Math.Sin(phi) * Math.Cos(theta)),
                    (float)(Math.Sin(phi) * Math.Sin(theta)),
                    (float)Math.Cos(phi));
                Add(center + direction * radius, direction);
            }
        }

        int row = thetaDiv + 1;
        for (int i = 0; i < phiDiv; i++)
        {
            for (int j = 0; j < thetaDiv; j++)
            {
                int a = start + i * row + j;
                int b = a + row;
                _indices.AddRange([a, b, a + 1, a + 1, b, b + 1]);
            }
        }
    }

    public MeshGeometry ToMesh()
    {
        var mesh = new MeshGeometry { Normals = _normals is null ? null : [.. _normals] };
        mesh.Positions.AddRange(_positions);
        mesh.TriangleIndices.AddRange(_indices);
        return mesh;
    }

    private void AddFrustum(Vector3 p1, Vector3 p2, float radius1, float radius2, int thetaDiv)
    {
        Vector3 axis = p2 - p1;
        if (axis == Vector3.Zero || thetaDiv < 3)
            return;
        axis = Vector3.Normalize(axis);

        // Two unit vectors square to the axis span each ring.
        Vector3 helper = Math.Abs(axis.X) < 0.9f ? Vector3.UnitX : Vector3.UnitY;
        Vector3 u = Vector3.Normalize(Vector3.Cross(axis, helper));
        Vector3 v = Vector3.Cross(axis, u);

        int start = _positions.Count;
        for (int j = 0; j <= thetaDiv; j++)
        {
            double theta = 2 * Math.PI * j / thetaDiv;
            Vector3 radial = u * (float)Math.Cos(theta) + v * (float)Math.Sin(theta);
            Add(p1 + radial * radius1, radial);
            Add(p2 + radial * radius2, radial);
        }

        for (int j = 0; j < thetaDiv; j++)
        {
            int a = start + 2 * j;
            _indices.AddRange([a, a + 2, a + 1, a + 1, a + 2, a + 3]);
        }
    }

    private void Add(Vector3 position, Vector3 normal)
    {
        _positions.Add(position);
        _normals?.Add(normal);
    }
}
