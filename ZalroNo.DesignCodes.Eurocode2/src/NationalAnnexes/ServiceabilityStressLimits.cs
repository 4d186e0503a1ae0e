namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>The serviceability stress-limit factors.
/// <para>
/// The recommended values are k1 = <c>0.6</c>, k2 = <c>0.45</c>, k3 = <c>0.8</c> and
/// k5 = <c>0.75</c>.
/// </para>
/// </summary>
public sealed record ServiceabilityStressLimits(
    double K1Characteristic,
    double K2QuasiPermanent,
    SteelStressLimitFactor K3Steel,
    double K5Prestressing)
{
    /// <summary>The recommended limits. k3 is the <see cref="SteelStressLimitFactor.Recommended"/>
    /// value, 0.8.</summary>
    public static ServiceabilityStressLimits Recommended { get; } = new(0.6, 0.45, new SteelStressLimitFactor.Recommended(), 0.75);
}

/// <summary>The k3 stress-limit factor for reinforcing steel, which a national annex may replace.
/// </summary>
public abstract record SteelStressLimitFactor
{
    /// <summary>
    /// The private constructor limits k3 to the recommended value or an annex's own choice.
    /// </summary>
    private SteelStressLimitFactor() { }

    /// <summary>The k3 coefficient.</summary>
    public abstract double Value { get; }

    /// <summary>The recommended k3 coefficient, 0.8.</summary>
    public sealed record Recommended : SteelStressLimitFactor
    {
        /// <summary>
        /// Fixed so that every Recommended instance is equal and gives 0.8, the same k3 that
        /// ServiceabilityStressLimits.Recommended uses.
        /// </summary>
        public override double Value => 0.8;
    }

    /// <summary>A national annex's own k3 coefficient, with its citation.
    /// </summary>
    public sealed record AnnexChoice(double Value, string Citation) : SteelStressLimitFactor
    {
        /// <summary>
        /// Re-declared so the positional Value satisfies the abstract property; the value is not
        /// checked for range.
        /// </summary>
        public override double Value { get; } = Value;
    }
}
