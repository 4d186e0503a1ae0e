namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// What the transfer stress check allows the concrete compressive stress to be: the
/// 0.6 fck(t) of EC2 §5.10.2.1, or — for a pretensioned member whose compression was raised,
/// EC2 §5.10.2.2(4) — a higher limit the designer asserts.
/// </summary>
public abstract record TransferCompressionAllowance
{
    /// <summary>
    /// The private constructor lets only the two nested records derive, so a match on the allowance
    /// has just these two cases.
    /// </summary>
    private TransferCompressionAllowance() { }

    /// <summary>The 0.6 fck(t) limit of EC2 §5.10.2.1.</summary>
    public sealed record Standard : TransferCompressionAllowance;

    /// <summary>
    /// The compressive limit EC2 §5.10.2.2(4) permits where the experience of the structure warrants
    /// it and the compressive stress at the serviceability limit due to the frequent load combination
    /// does not exceed 0.45 fck(t).
    /// </summary>
    public sealed record PretensionedIncreaseAsserted : TransferCompressionAllowance;
}
