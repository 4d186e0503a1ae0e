namespace ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// An ellipse given by its centre, its major diameter, how much shorter its minor
/// axis is than that major diameter, which way the minor axis points, and the
/// rotation of the major axis. Points on it are drawn by handing <see cref="At"/>
/// parameters in [-1, 1].
///
/// The area the ellipse encloses is taken here exactly: π · m · n, with no
/// discretisation.
/// </summary>
public sealed class EllipseFrame
{
    /// <summary>
    /// Cosine and sine of the rotation are taken once here, so At does no trigonometry per point.
    /// </summary>
    private readonly double _cos;
    private readonly double _sin;
    // +1 when the minor axis points to the left of the major, -1 when to the right.
    private readonly int _minorSign;

    private EllipseFrame(
        Point center, UnitsNet.Length semiMajor, UnitsNet.Length semiMinor,
        double cos, double sin, int minorSign) =>
        (Center, SemiMajor, SemiMinor, _cos, _sin, _minorSign) =
            (center, semiMajor, semiMinor, cos, sin, minorSign);

    /// <summary>The centre of the ellipse.</summary>
    public Point Center { get; }

    /// <summary>m, along the major axis.</summary>
    public UnitsNet.Length SemiMajor { get; }

    /// <summary>n, along the minor axis: the radius ratio times m.</summary>
    public UnitsNet.Length SemiMinor { get; }

    /// <summary>π · m · n, exact.</summary>
    public UnitsNet.Area EnclosedArea =>
        UnitsNet.Area.FromSquareMillimeters(Math.PI * SemiMajor.Millimeters * SemiMinor.Millimeters);

    /// <summary>
    /// Whether the minor axis points to the left of the major.
    /// </summary>
    public bool MinorAxisToTheLeft => _minorSign > 0;

    /// <summary>
    /// An ellipse from the inputs a design states: its centre, its major diameter,
    /// the dimensionless ratio of minor to major axis, and the rotation of the
    /// major axis.
    /// </summary>
    /// <param name="minorAxisToTheLeft">
    /// The minor axis points to the left of the major when this is true -- the
    /// lean <see cref="MinorAxisToTheLeft"/> reports.
    /// </param>
    public static EllipseFrame Of(Point center, UnitsNet.Length majorDiameter,
        double radiusRatio, UnitsNet.Angle rotation, bool minorAxisToTheLeft = true)
    {
        // A zero or negative diameter is refused, and the ratio must lie in (0, 1], where 1 gives
        // a circle.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(majorDiameter.Millimeters);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(radiusRatio);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(radiusRatio, 1);

        // Example: a 200 mm diameter with ratio 0.5 gives m = 100 mm, n = 50 mm and an enclosed
        // area of about 15708 mm².
        var semiMajor = majorDiameter / 2;
        return new EllipseFrame(
            center, semiMajor, semiMajor * radiusRatio,
            Math.Cos(rotation.Radians), Math.Sin(rotation.Radians), minorAxisToTheLeft ? +1 : -1);
    }

    /// <summary>
    /// The point at parameters (<paramref name="x"/>, <paramref name="y"/>),
    /// each in [-1, 1], as lengths.
    /// </summary>
    /// <remarks>
    /// The displacement is worked in millimetres and converted with
    /// <c>FromMillimeters</c>. The minor axis is negated when the frame was built
    /// with <see cref="MinorAxisToTheLeft"/> false.
    /// </remarks>
    public Point At(double x, double y)
    {
        // Folding the minor sign into b mirrors points across the major axis. With rotation 0,
        // At(0, 1) lands n above the centre when the minor axis is to the left and n below it
        // otherwise, while At(1, 0) lands m along the major axis either way.
        double a = SemiMajor.Millimeters, b = SemiMinor.Millimeters * _minorSign;
        return new Point(
            Center.X + UnitsNet.Length.FromMillimeters(a * x * _cos - b * y * _sin),
            Center.Y + UnitsNet.Length.FromMillimeters(a * x * _sin + b * y * _cos));
    }
}
