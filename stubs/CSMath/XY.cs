// Stand-in for the CSMath package, which is not served here. Written from its callers only.
namespace CSMath;

/// <summary>A point or vector of the plane.</summary>
public readonly struct XY
{
    public XY(double x, double y)
    {
        X = x;
        Y = y;
    }

    public double X { get; }

    public double Y { get; }

    public override string ToString() => FormattableString.Invariant($"{X},{Y}");
}
