// Stand-in for the CSMath package, which is not served here. Written from its callers only.
namespace CSMath;

/// <summary>
/// An affine map of space: a linear part, given by the images of the three unit axes, followed
/// by a translation.
/// </summary>
public class Transform
{
    private readonly XYZ _xAxis;
    private readonly XYZ _yAxis;
    private readonly XYZ _zAxis;
    private readonly XYZ _translation;

    public Transform(XYZ xAxis, XYZ yAxis, XYZ zAxis, XYZ translation)
    {
        _xAxis = xAxis;
        _yAxis = yAxis;
        _zAxis = zAxis;
        _translation = translation;
    }

    /// <summary>
    /// The image of <paramref name="value"/>: with <paramref name="translate"/> a point, moved by
    /// the translation as well; without it a direction, which only the linear part acts on.
    /// </summary>
    public XYZ ApplyTransform(XYZ value, bool translate)
    {
        var x = value.X * _xAxis.X + value.Y * _yAxis.X + value.Z * _zAxis.X;
        var y = value.X * _xAxis.Y + value.Y * _yAxis.Y + value.Z * _zAxis.Y;
        var z = value.X * _xAxis.Z + value.Y * _yAxis.Z + value.Z * _zAxis.Z;
        return translate
            ? new XYZ(x + _translation.X, y + _translation.Y, z + _translation.Z)
            : new XYZ(x, y, z);
    }
}
