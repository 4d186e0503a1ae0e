using System.Diagnostics;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

// EN 1992-1-1:2004 6.2.3(2) limits cot θ for the shear design of members, and a national
// annex may set an explicit limitation for members subject to axial tension.
public abstract record CotThetaUnderAxialTension
{
    private CotThetaUnderAxialTension()
    {
    }

    public T Match<T>(Func<Recommended, T> recommended, Func<CappedAtTensileStrength, T> cappedAtTensileStrength) => this switch
    {
        Recommended free => recommended(free),
        CappedAtTensileStrength capped => cappedAtTensileStrength(capped),
        _ => throw new UnreachableException(),
    };

    /// The EN rule, with no national limitation.
    public sealed record Recommended() : CotThetaUnderAxialTension;

    /// A national cap on cot θ under axial tension, a finite value of at least 1.
    public sealed record CappedAtTensileStrength : CotThetaUnderAxialTension
    {
        public CappedAtTensileStrength(double max)
        {
            // The negated comparison also rejects NaN, since every comparison with NaN is false.
            if (!(max >= 1) || double.IsInfinity(max))
            {
                // For example, 0.8 would stand for a strut steeper than 45° and is refused.
                throw new ArgumentOutOfRangeException(
                    nameof(max),
                    max,
                    "A cap on cot θ under axial tension is a finite strut angle of at most 45°, so cot θ ≥ 1.");
            }

            // Max is set only after validation, so every instance holds a finite cap of at least
            // 1.
            this.Max = max;
        }

        public double Max { get; }
    }
}
