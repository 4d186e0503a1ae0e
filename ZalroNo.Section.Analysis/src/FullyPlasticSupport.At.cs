namespace ZalroNo.Section.Analysis;

public sealed partial class FullyPlasticSupport
{
    /// <summary>
    /// The support function of the fully plastic state in the direction (a, b, c), in N: the largest
    /// <c>a·N + b·Mx/R + c·My/R</c> it can carry. Each fibre takes its largest compression where the
    /// linear field <c>a − b·ζ − c·ξ</c> is positive and its largest tension where it is negative; each bar
    /// takes its largest stress of either sign.
    /// </summary>
    public double At(double a, double b, double c)
    {
        var capacity = 2 * _longestRing + 4;
        Span<double> scratch = capacity * 6 <= 4096 ? stackalloc double[capacity * 6] : new double[capacity * 6];

        var total = 0d;
        foreach (var outline in _concrete)
        {
            total += outline.Compression * outline.Lever(a, b, c, scratch, capacity);
            total += outline.Tension * outline.Lever(-a, -b, -c, scratch, capacity);
        }

        for (var i = 0; i < _barForce_N.Length; i++)
        {
            total += _barForce_N[i] * Math.Abs(a - (b * _barZeta[i]) - (c * _barXi[i]));
        }

        return total;
    }
}
