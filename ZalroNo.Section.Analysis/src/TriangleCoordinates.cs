using TriangleNet.Meshing;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// The corners of a mesh's triangles in metres, as parallel arrays: three consecutive entries per triangle.
/// </summary>
internal sealed class TriangleCoordinates
{
    private TriangleCoordinates(double[] xs, double[] ys)
    {
        Xs = xs;
        Ys = ys;
    }

    public double[] Xs { get; }

    public double[] Ys { get; }

    public static TriangleCoordinates Of(IMesh mesh)
    {
        var xs = new double[3 * mesh.Triangles.Count];
        var ys = new double[xs.Length];
        var at = 0;
        foreach (var triangle in mesh.Triangles)
        {
            for (var corner = 0; corner < 3; corner++, at++)
            {
                var vertex = triangle.GetVertex(corner);
                xs[at] = vertex.X;
                ys[at] = vertex.Y;
            }
        }
        return new TriangleCoordinates(xs, ys);
    }
}
