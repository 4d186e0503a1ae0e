/*
 * Computes the combined creep, shrinkage and relaxation prestress loss as a traced calculation
 * rather than a bare number. Compute wraps each input as a named, labelled variable in MPa, mm²,
 * mm⁴ or mm. It derives the modular ratio as its own step, then divides a numerator expression by
 * a denominator expression in a final step. The caller's text on how the concrete stress was
 * obtained is attached to that step, and the result is returned as a typed pressure. No state is
 * kept between calls.
 */
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using static ZalroNo.Section.DomainObjects.Expressions.Expr;
using static ZalroNo.Section.DomainObjects.Expressions.UnitConversion;
using Units = UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.PrestressLossCalculators;

/// <summary>
/// EC2 time-dependent prestress loss (creep + shrinkage + relaxation) by the simplified
/// method of EC2 5.10.6 (eq. (5.46)):
/// <code>
/// Δσ_p,c+s+r = [ε_cs·E_p + 0.8·Δσ_pr + (E_p/E_cm)·φ·σ_c,QP]
///              / [1 + (E_p/E_cm)·(A_p/A_c)·(1 + A_c/I_c·z_cp²)·(1 + 0.8·φ)]
/// </code>
/// where σ_c,QP is the quasi-permanent concrete stress at the tendon level and z_cp the
/// tendon eccentricity. All elastic logic lives here; the prestress-loss domain integrates.
/// </summary>
public static class TimeDependentLossCalculator
{
    /// <summary>
    /// concreteStressBasis is not used in the arithmetic and only becomes the explanation on the
    /// result.
    /// </summary>
    public static CalcValue<Pressure> Compute(
        double shrinkageStrain, Pressure Ep, Pressure concreteModulusFinal,
        double creepCoefficient, Pressure relaxationLoss, Pressure concreteStressAtTendonQp,
        Area tendonArea, Area concreteArea, AreaMomentOfInertia concreteSecondMoment,
        Length tendonEccentricity, string concreteStressBasis)
    {
        var eP    = Var("E_p",      Ep,                   Units.PressureUnit.Megapascal) with
                    { Label = "tendon elastic modulus" };
        var eCm   = Var("E_cm",     concreteModulusFinal, Units.PressureUnit.Megapascal) with
                    { Label = "concrete elastic modulus" };
        // The absolute value makes both signs give the same term, so −0.0003 and 0.0003 both
        // contribute 0.0003·E_p to the numerator.
        var epsCs = Var("ε_cs",     Math.Abs(shrinkageStrain)) with { Label = "shrinkage strain" };
        var phi   = Var("φ",        creepCoefficient) with      { Label = "creep coefficient" };
        var dRel  = Var("Δσ_pr",    relaxationLoss,           Units.PressureUnit.Megapascal) with
                    { Label = "relaxation loss" };
        var sPm   = Var("σ_c,QP",   concreteStressAtTendonQp, Units.PressureUnit.Megapascal) with
                    { Label = "quasi-permanent concrete stress at tendon" };
        var aP    = Var("A_p",      tendonArea,         Units.AreaUnit.SquareMillimeter) with
                    { Label = "tendon area" };
        var aC    = Var("A_c",      concreteArea,       Units.AreaUnit.SquareMillimeter) with
                    { Label = "concrete area" };
        var iC    = Var("I_c",      concreteSecondMoment, Units.AreaMomentOfInertiaUnit.MillimeterToTheFourth) with
                    { Label = "second moment of area" };
        var zCp   = Var("z_cp",     tendonEccentricity, Units.LengthUnit.Millimeter) with
                    { Label = "tendon eccentricity" };

        // α is built once as a named step so both the numerator and the denominator reuse it and
        // the trace shows it.
        var alpha    = Step(@"α_ep", eP / eCm, "Modular ratio $E_p/E_{cm}$", Dimensionless) with
                           { EurocodeRef = "EC2 5.10.6" };
        var numerator   = epsCs * eP + 0.8 * dRel + alpha * phi * sPm;
        // For example, α = 6, A_p/A_c = 0.01, an eccentricity bracket of 3 and φ = 2 (bracket 2.6)
        // give 1 + 6·0.01·3·2.6 = 1.468.
        var denominator = 1.0 + alpha * (aP / aC) * (1.0 + (aC / iC) * Pow(zCp, 2)) * (1.0 + 0.8 * phi);

        // The final step is expressed in megapascals before AsCalcValue turns it into a typed
        // Pressure.
        return (Step(@"Δσ_p,c+s+r", numerator / denominator,
                    "Time-dependent loss (creep, shrinkage, relaxation)",
                    UnitConversion.Megapascals) with
        {
            EurocodeRef = "EC2 Eq. 5.46",
            Explanation = concreteStressBasis
        }).AsCalcValue<Pressure>();
    }
}
