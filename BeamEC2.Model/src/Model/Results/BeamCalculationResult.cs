namespace BeamEC2.Model.Model.Results;

/// <summary>
/// Holds a beam model together with its calculation and validation.
///
/// <c>Beam</c> is the beam that the calculation was run against,
/// <c>BeamCalculation</c> is the calculation outcome, <c>Validation</c>
/// is the validation result of the calculation.
/// </summary>
public class BeamCalculationResult {
    public BeamModel Beam { get; init; }
    public BeamCalculation BeamCalculation { get; init; }
    public ValidationResult Validation { get; init; }
}
