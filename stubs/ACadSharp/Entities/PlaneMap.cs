// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
using CSMath;

namespace ACadSharp.Entities;

/// <summary>What a transform does in the plane of the drawing.</summary>
internal static class PlaneMap
{
    public static XYZ Point(Transform transform, XYZ point) => transform.ApplyTransform(point, true);

    public static XYZ Direction(Transform transform, double x, double y) =>
        transform.ApplyTransform(new XYZ(x, y, 0), false);

    /// <summary>The signed change of area; negative when the transform mirrors.</summary>
    public static double Determinant(Transform transform)
    {
        var x = Direction(transform, 1, 0);
        var y = Direction(transform, 0, 1);
        return x.X * y.Y - x.Y * y.X;
    }

    /// <summary>The change of length, exact for a transform that scales evenly.</summary>
    public static double Scale(Transform transform) => Math.Sqrt(Math.Abs(Determinant(transform)));

    /// <summary>The angle the direction at <paramref name="angle"/> points at after the transform, in [0, 2π).</summary>
    public static double Angle(Transform transform, double angle)
    {
        var d = Direction(transform, Math.Cos(angle), Math.Sin(angle));
        return Normalized(Math.Atan2(d.Y, d.X));
    }

    public static double Normalized(double angle)
    {
        angle %= 2 * Math.PI;
        return angle < 0 ? angle + 2 * Math.PI : angle;
    }
}
