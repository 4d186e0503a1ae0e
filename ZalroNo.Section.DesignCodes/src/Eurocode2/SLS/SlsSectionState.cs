namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// Linear-elastic SLS state estimator output for one element.
/// </summary>
/// <remarks>
/// <c>IsCracked</c> indicates whether the section is cracked under the
/// estimated stresses.
/// </remarks>
public sealed record SlsSectionState
{
    public required bool IsCracked { get; init; }
    public required bool TensionAtBottom { get; init; }
    public required double X_mm { get; init; }
    public required double D_mm { get; init; }
    /// <summary>
    /// All stresses here are in MPa, matching the mm lengths used by EstimatedBar and
    /// SlsEstimateInputs.
    /// </summary>
    public required double SigmaC_MPa { get; init; }
    public required double MaxTensileFibre_MPa { get; init; }
    public required double MaxTensileSteel_MPa { get; init; }
    /// <summary>
    /// Holds a magnitude, so it is non-negative whatever the sign of the steel stress.
    /// </summary>
    public required double MaxAbsSteel_MPa { get; init; }
}
