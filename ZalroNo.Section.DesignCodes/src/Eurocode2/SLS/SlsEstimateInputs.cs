namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// Inputs for the SLS linear-elastic stress estimator.
/// </summary>
public sealed record SlsEstimateInputs
{
    public required double B_mm { get; init; }
    public required double H_mm { get; init; }
    public required IReadOnlyList<EstimatedBar> Bars { get; init; }
    /// <summary>
    /// The moment is in N·mm, consistent with mm lengths and MPa (N/mm²) moduli.
    /// </summary>
    public required double M_Ed_Nmm { get; init; }
    /// <summary>
    /// Es and Ecm together give the modular ratio, as in alpha_e.
    /// </summary>
    public required double Es_MPa { get; init; }
    public required double Ecm_MPa { get; init; }
}
