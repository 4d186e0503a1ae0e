// Stand-in for the CSMath package, which is not served here. Written from its callers only.
namespace CSMath;

/// <summary>A point or vector of space.</summary>
public readonly struct XYZ
{
    public XYZ(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public double X { get; }

    public double Y { get; }

    public double Z { get; }

    public override string ToString() => FormattableString.Invariant($"{X},{Y},{Z}");
}
