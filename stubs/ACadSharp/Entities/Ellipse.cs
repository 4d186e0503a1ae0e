// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
using CSMath;

namespace ACadSharp.Entities;

/// <summary>
/// An ELLIPSE: the point at parameter t is Center + cos t · MajorAxisEndPoint + sin t · minor,
/// where minor is Normal × MajorAxisEndPoint scaled by RadiusRatio.
/// </summary>
public class Ellipse : Entity
{
    public override string ObjectName => "ELLIPSE";

    public XYZ Center { get; set; }

    /// <summary>The end of the major axis, relative to the centre.</summary>
    public XYZ MajorAxisEndPoint { get; set; }

    /// <summary>The minor axis over the major axis.</summary>
    public double RadiusRatio { get; set; } = 1;

    public XYZ Normal { get; set; } = new(0, 0, 1);

    public double StartParameter { get; set; }

    public double EndParameter { get; set; } = 2 * Math.PI;

    /// <summary>Whether the parameters sweep a whole turn.</summary>
    public bool IsFullEllipse => Math.Abs(Math.Abs(EndParameter - StartParameter) - 2 * Math.PI) <= 1e-10;

    /// <summary>The length of the whole major axis.</summary>
    public double MajorAxis => 2 * Math.Sqrt(
        MajorAxisEndPoint.X * MajorAxisEndPoint.X
        + MajorAxisEndPoint.Y * MajorAxisEndPoint.Y
        + MajorAxisEndPoint.Z * MajorAxisEndPoint.Z);

    public override void ApplyTransform(Transform transform)
    {
        // The images of the major and minor semi-axes are conjugate semi-diameters of the new
        // ellipse; its own axes lie where the distance from the centre is largest and smallest.
        var sense = Normal.Z < 0 ? -1 : 1;
        var major = PlaneMap.Direction(transform, MajorAxisEndPoint.X, MajorAxisEndPoint.Y);
        var minor = PlaneMap.Direction(transform,
            -sense * RadiusRatio * MajorAxisEndPoint.Y, sense * RadiusRatio * MajorAxisEndPoint.X);

        var dot = major.X * minor.X + major.Y * minor.Y;
        var shift = 0.5 * Math.Atan2(2 * dot,
            major.X * major.X + major.Y * major.Y - minor.X * minor.X - minor.Y * minor.Y);
        var (cos, sin) = (Math.Cos(shift), Math.Sin(shift));
        var newMajor = new XYZ(major.X * cos + minor.X * sin, major.Y * cos + minor.Y * sin, 0);
        var newMinor = new XYZ(-major.X * sin + minor.X * cos, -major.Y * sin + minor.Y * cos, 0);

        var majorLength = Math.Sqrt(newMajor.X * newMajor.X + newMajor.Y * newMajor.Y);
        var minorLength = Math.Sqrt(newMinor.X * newMinor.X + newMinor.Y * newMinor.Y);
        var counterClockwise = newMajor.X * newMinor.Y - newMajor.Y * newMinor.X >= 0;

        Center = PlaneMap.Point(transform, Center);
        MajorAxisEndPoint = newMajor;
        RadiusRatio = majorLength > 0 ? minorLength / majorLength : 0;
        Normal = new XYZ(0, 0, counterClockwise ? 1 : -1);
        if (!IsFullEllipse)
        {
            StartParameter = PlaneMap.Normalized(StartParameter - shift);
            EndParameter = PlaneMap.Normalized(EndParameter - shift);
        }
    }
}
