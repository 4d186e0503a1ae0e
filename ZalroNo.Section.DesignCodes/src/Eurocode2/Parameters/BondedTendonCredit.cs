namespace ZalroNo.Section.DesignCodes.Eurocode2.Parameters;

using ZalroNo.Section.DomainObjects.Expressions;

using UnitsNet;

/// <summary>
/// One bonded-tendon row's crack-width control credit: the row's steel area in the
/// effective tension concrete (ζ₁-weighted), its equivalent bond diameter, and the
/// bond-strength ratio η₁ for the tendon's profile at the cast-region strength.
/// </summary>
public readonly record struct BondedTendonCredit(
    Area Area,
    StepExpr EquivalentDiameter,
    double BondStrengthRatio)
{
    /// <summary>
    /// The row's ζ₁-weighted steel area in the effective tension concrete - UnitsNet
    /// <see cref="Area"/> value, the seam position of every solver-area element.
    /// </summary>
    public Area Area { get; init; } = Area;

    /// <summary>
    /// The equivalent bond diameter φₑ - a solver-parameter site (one scalar per δ).
    /// </summary>
    public StepExpr EquivalentDiameter { get; init; } = EquivalentDiameter;

    /// <summary>
    /// The bond-strength ratio η₁ for the tendon's profile at the cast-region strength -
    /// a dimensionless recorded Eurocode value.
    /// </summary>
    public double BondStrengthRatio { get; init; } = BondStrengthRatio;

    /// <summary>
    /// The steel area in mm² (value path).
    /// </summary>
    public double Area_mm2 => Area.SquareMillimeters;

    /// <summary>
    /// The equivalent diameter φₑ in mm (value path).
    /// </summary>
    public double EquivalentDiameter_mm => EquivalentDiameter.Evaluate();
}
