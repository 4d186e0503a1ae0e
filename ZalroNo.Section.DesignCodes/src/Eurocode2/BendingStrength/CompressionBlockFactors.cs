using ZalroNo.Section.Analysis;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

// The factors of the concrete compression block and its ultimate strain: either the rectangular stress block
// or the parabola-rectangle stress-strain curve.
public abstract record CompressionBlockFactors
{
    /// <summary>
    /// The private constructor makes the two nested records the only possible cases.
    /// </summary>
    private CompressionBlockFactors()
    {
    }

    public sealed record Rectangular(double Eta, double Lambda, double EpsilonCu3) : CompressionBlockFactors;

    public sealed record ParabolaRectangle(double Alpha, double Beta, double EpsilonCu2) : CompressionBlockFactors;
}
