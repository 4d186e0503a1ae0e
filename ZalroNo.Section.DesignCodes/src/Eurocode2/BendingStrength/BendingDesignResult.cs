using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>
/// Carrier of a resultant bending design: demand (N_Ed, Mx_Ed, My_Ed), capacity (N_Rd, Mx_Rd, My_Rd),
/// ultimate strain state, failure mode, the exact utilization expression, regime, and check status.
/// </summary>
/// <param name="M_cr">
/// Cracking moment, or <see langword="null"/> when none applies.
/// </param>
/// <param name="EccentricityFloor">
/// The applied minimum-eccentricity resolution, or <see langword="null"/> when the floor is inactive.
/// </param>
/// <param name="MinimumEccentricityNote">
/// The report note for the applied minimum eccentricity, or <see langword="null"/> when the floor
/// is inactive.
/// </param>
/// <param name="CompressionBlockStress">
/// The concrete stress of the compression block, or <see langword="null"/> when the section carries
/// no concrete strain state.
/// </param>
/// <param name="TensileShift">
/// The tensile-force shift applied to the reinforcement for this section, or <see langword="null"/>
/// when none is applied.
/// </param>
/// <param name="CrackingProximity">
/// The cracking-proximity expression and its peak reinforcement tension, or <see langword="null"/>
/// when there is no proximity to measure.
/// </param>
/// <param name="CrackingArm">
/// The lever arm at the designed cracking proximity, or <see langword="null"/> when the proximity
/// is absent.
/// </param>
public sealed record BendingDesignResult(
    Force N_Ed,
    Torque Mx_Ed,
    Torque My_Ed,
    CalcValue<Force> N_Rd,
    CalcValue<Torque> Mx_Rd,
    CalcValue<Torque> My_Rd,
    CalcValue<Torque>? M_cr,
    UltimateStrainState UltimateStrain,
    BendingFailureMode FailureMode,
    Expr UtilizationExpr,
    BendingRegime Regime,
    DesignCheckStatus Status,
    string? CalculationNotes,
    bool IsValid,
    PopupVerification? Verification = null,
    string? NumericalCapacityReason = null,
    UlsFailureState? FailureState = null,
    string? AxialResistanceNote = null,
    MinimumEccentricityApplication? EccentricityFloor = null,
    string? MinimumEccentricityNote = null,
    StepExpr? CompressionBlockStress = null,
    TensileForceShift? TensileShift = null,
    CrackingProximity? CrackingProximity = null,
    StepExpr? CrackingArm = null) : IPopupDesignResult
{
    /// <summary>
    /// True when the utilization expression reaches the cracking proximity's
    /// <see cref="CrackingProximity.Eta"/> and η evaluates at or above the utilization ratio.
    /// </summary>
    public bool CrackingProximityGoverns
        => CrackingProximity is { Eta: var eta } && UtilizationExpr.Reaches(eta) && eta.Evaluate() >= UtilizationRatio;

    /// <summary>The utilization evaluated once, the chosen governing family's measure.</summary>
    public double UtilizationRatio => UtilizationExpr.Evaluate();

    /// <summary>
    /// Whether this design's utilization is measured against the axial resistance: true on a
    /// <see cref="BendingRegime.AxialOnly"/> section or when the failure state's basis is the axial force.
    /// </summary>
    public bool IsMeasuredAgainstAxialResistance
        => Regime == BendingRegime.AxialOnly
        || FailureState is { Basis: UlsUtilizationBasis.AxialForce };
}
