namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>
/// Where an inclined branch of the steel stress-strain curve ends: the stress there as a ratio to the
/// design yield strength, rather than as a stress, because beyond the yield point the ultimate strength
/// is not given as a number at all - it is a f_t,k to f_y,k ratio, and 9.2.3(P1)(d) notes that even the
/// cracked-branch constant is "related to the yield strain using the design yield strength". StrainLimit
/// is ε_ud, "for use in design": the design-side strain, not the characteristic ε_uk.
/// </summary>
public sealed record InclinedBranchEnd
{
    /// <summary>
    /// Both checks use the negated form so that NaN is rejected as well.
    /// </summary>
    public InclinedBranchEnd(double strainLimit, double stressRatio)
    {
        // Zero is rejected along with negative strains: the branch must end beyond the origin.
        if (!(strainLimit > 0))
            throw new ArgumentOutOfRangeException(nameof(strainLimit), strainLimit, "ε_ud must be positive.");

        // A ratio of exactly 1 means a flat branch, where the stress at ε_ud equals f_yd. Below 1
        // would make the branch fall.
        if (!(stressRatio >= 1))
            throw new ArgumentOutOfRangeException(nameof(stressRatio), stressRatio, "The stress at ε_ud lies on a rising branch, so it is at least f_yd.");

        StrainLimit = strainLimit;
        StressRatio = stressRatio;
    }

    /// <summary>
    /// A design strain, ε_ud, not the characteristic ε_uk.
    /// </summary>
    public double StrainLimit { get; }

    /// <summary>
    /// Dimensionless, as a multiple of f_yd. Example: 1.08 means 1.08 × f_yd at ε_ud.
    /// </summary>
    public double StressRatio { get; }
}

/// <summary>
/// A factor by member height: Lo up to LoBreakMm, Hi from HiBreakMm, and linear in between.
/// </summary>
public readonly record struct KFactorCurve(double LoBreakMm, double HiBreakMm, double Lo, double Hi)
{
    /// <summary>
    /// Evaluate assumes LoBreakMm &lt; HiBreakMm. If the two breaks are equal, the first two tests
    /// still return before any division.
    /// </summary>
    public double Evaluate(UnitsNet.Length height)
    {
        double mm = height.Millimeters;
        // At or below the lower break, Lo holds flat, so very small or zero heights get Lo.
        if (mm <= LoBreakMm) return Lo;
        // At or above the upper break, Hi holds flat, so there is no extrapolation.
        if (mm >= HiBreakMm) return Hi;
        // Straight-line interpolation between the breaks. Example: Lo = 1.0 at 200 mm and Hi = 0.8
        // at 800 mm give 1.0 − 0.2 × 300/600 = 0.9 at 500 mm.
        return Lo - (Lo - Hi) * (mm - LoBreakMm) / (HiBreakMm - LoBreakMm);
    }
}
