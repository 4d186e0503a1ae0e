namespace ZalroNo.Section.DesignCodes.Eurocode2.CombinationFactors;

/// <summary>
/// Factor applied to the permanent action when a variable action dominates.
/// </summary>
public abstract record VariableDominantPermanentFactor
{
    /// <summary>Reduction ξ multiplied by the supplied γG,sup.</summary>
    public sealed record Reduction(
        double Xi) : VariableDominantPermanentFactor;

    /// <summary>Fixed printed factor used as it stands.</summary>
    public sealed record Printed(
        double Factor) : VariableDominantPermanentFactor;

    /// <summary>Fixed reduction factor paired with its own γG,sup.</summary>
    public sealed record PrintedProduct(
        double ReductionFactor,
        double GammaGSup) : VariableDominantPermanentFactor;

    /// <summary>
    /// Private so only the nested records can derive, which keeps the switch in Applied complete.
    /// </summary>
    private VariableDominantPermanentFactor()
    {
    }

    /// <summary>
    /// Only Reduction uses the argument: Xi 0.85 with γG,sup 1.35 gives 1.1475. PrintedProduct
    /// ignores the argument and uses its own γG,sup.
    /// </summary>
    public double Applied(double gammaGSup) => this switch
    {
        Reduction { Xi: double xi } => xi * gammaGSup,
        Printed { Factor: double factor } => factor,
        PrintedProduct { ReductionFactor: double xi, GammaGSup: double g } => xi * g,
    };
}
