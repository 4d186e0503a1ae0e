namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// Factors applied during prestress-stress verification. EN 1992-1-1:2004 uses
/// K-names for other quantities too, so the transfer coefficients take distinct names.
/// </summary>
public sealed record PrestressStressLimitFactors
{
    /// <summary>
    /// Each factor is required and init-only, so all must be set when building. A with-expression
    /// on Recommended changes one factor and keeps the rest. No value is range-checked.
    /// </summary>
    public required double K1 { get; init; }
    public required double K2 { get; init; }
    public required double K7 { get; init; }
    public required double K8 { get; init; }
    public required double TransferConcreteCompressionCoefficient { get; init; }
    public required double TransferConcretePretensionedCoefficient { get; init; }

    /// <summary>
    /// The recommended values: K1 0.8, K2 0.9, K7 0.75, K8 0.85 and the transfer
    /// coefficients 0.6 and 0.7.
    /// </summary>
    public static PrestressStressLimitFactors Recommended { get; } = new()
    {
        K1 = 0.80,
        K2 = 0.90,
        K7 = 0.75,
        K8 = 0.85,
        TransferConcreteCompressionCoefficient = 0.60,
        TransferConcretePretensionedCoefficient = 0.70
    };
}
