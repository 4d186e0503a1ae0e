/*
 * Rotates points between global axes and a local frame turned by theta. The Point overloads
 * compute the cosine and sine once and pass them to the double overloads. Those apply the rotation
 * and its transpose, so ToGlobal undoes ToLocal.
 */
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DomainObjects.Extensions;

public static class PointExtensions
{
    public static Point ToLocal(this Point pt, Angle theta)
    {
        var cosT = Math.Cos(theta.Radians);
        var sinT = Math.Sin(theta.Radians);

        var (u, v) = ToLocal(pt.X.Meters, pt.Y.Meters, cosT, sinT);

        return new Point(Length.From(u, LengthUnit.Meter), Length.From(v, LengthUnit.Meter));
    }

    public static Point ToGlobal(this Point pt, Angle theta)
    {
        var cosT = Math.Cos(theta.Radians);
        var sinT = Math.Sin(theta.Radians);
        var (u, v) = ToGlobal(pt.X.Meters, pt.Y.Meters, cosT, sinT);
        return new Point(Length.From(u, LengthUnit.Meter), Length.From(v, LengthUnit.Meter));
    }

    public static (double U, double V) ToLocal(double xMeters, double yMeters, double cosTheta, double sinTheta)
    {
        // This projects onto the rotated axes. For example, with theta = 90° the point (1, 0)
        // gives u = 0 and v = -1.
        var u = xMeters * cosTheta + yMeters * sinTheta;
        var v = yMeters * cosTheta - xMeters * sinTheta;

        return (u, v);
    }

    public static (double X, double Y) ToGlobal(double uMeters, double vMeters, double cosTheta, double sinTheta)
    {
        var x = uMeters * cosTheta - vMeters * sinTheta;
        var y = uMeters * sinTheta + vMeters * cosTheta;

        return (x, y);
    }
}
