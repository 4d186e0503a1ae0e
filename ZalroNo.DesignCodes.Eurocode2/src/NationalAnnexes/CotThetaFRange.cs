namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

// The national annex's range for cot θ_f, the strut angle used for shear between web and
// flanges.
public readonly record struct CotThetaFRange(double Min, double Max)
{
    /// <summary>
    /// Math.Clamp throws if Min exceeds Max; for a range of 1 to 2, a value of 2.5 gives 2.
    /// </summary>
    public double Clamp(double cotThetaF) => Math.Clamp(cotThetaF, this.Min, this.Max);

    public bool Contains(double cotThetaF) => cotThetaF >= this.Min && cotThetaF <= this.Max;
}
