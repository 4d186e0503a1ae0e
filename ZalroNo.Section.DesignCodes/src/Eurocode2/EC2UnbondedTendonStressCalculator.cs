using ZalroNo.Section.Analysis;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2;

/// <summary>
/// Unbonded tendon stress calculator using EN 1992-1-1 § 5.10.8(2)
/// Simplified formula for unbonded tendons based on strain theory.
/// 
/// Reference: EN 1992-1-1 § 5.10.8(2)
/// </summary>
public class EC2UnbondedTendonStressCalculator : IUnbondedTendonStressCalculator
{
    private readonly IEurocode2NationalAnnex _nationalAnnex;

    /// <summary>
    /// Initialize calculator with Eurocode 2 national annex
    /// </summary>
    public EC2UnbondedTendonStressCalculator(IEurocode2NationalAnnex nationalAnnex)
    {
        // A null annex is rejected here, so the calculation methods use it without further checks.
        _nationalAnnex = nationalAnnex ?? throw new ArgumentNullException(nameof(nationalAnnex));
    }

    /// <summary>
    /// Code reference name
    /// </summary>
    public string MethodName => $"EN 1992-1-1 5.10.8(2) ({_nationalAnnex.CountryCode})";

    /// <summary>
    /// Full EC2 code reference
    /// </summary>
    public string CodeReference =>
        "EN 1992-1-1:2004 Section 5.10.8(2) - Simplified formula for unbonded tendons";

    /// <summary>
    /// Calculate ultimate stress for unbonded tendon with symbolic expression tracking.
    /// 
    /// The ultimate stress is calculated as the minimum of:
    /// 1. Effective prestress + stress increase at ULS
    /// 2. Design strength of the tendon
    /// 
    /// For a <see cref="BilinearHardeningProfile"/> the design strength is <c>f_pk / γ_s</c>;
    /// for any other law it is the law-evaluated stress <c>f_pd</c> at the law's ultimate
    /// tensile strain.
    ///
    /// Reference: EN 1992-1-1 § 5.10.8(2):
    /// σ_pud = min(σ_pm,t + Δσ_p,ULS, f_pd)
    /// </summary>
    public UnbondedTendonStressResult CalculateUltimateStressWithExpr(
        Pressure initialPrestress,
        CPGeom unbondedStrand,
        PrestressedSection section)
    {
        // Get prestressing steel material properties
        if (unbondedStrand.Material is not SteelStrand penaltySteel)
        {
            // Non-strand materials are rejected before any expression is built.
            throw new ArgumentException("Material must be SteelStrand", nameof(unbondedStrand));
        }

        // Create variables
        var initialPrestressVar = Expr.Var("σ_pm,t", initialPrestress, PressureUnit.Megapascal) with { Label = "effective prestress" };

        // Get Δσ_p from the national annex
        var deltaStressVar = Expr.Var(
            "Δσ_p,ULS",
            _nationalAnnex.GetUnbondedTendonStressIncrease(),
            PressureUnit.Megapascal)
        with
        {
            Label = "stress increase at ULS"
        };

        // Assigned in both branches, so it is always set before the min below.
        Expr fpdExpr;
        // Both branches give the f_pd in σ_pud = min(σ_pm,t + Δσ_p,ULS, f_pd): the bilinear
        // branch as f_pk / γ_s, the other branch as the law-evaluated strand design strength.
        if (penaltySteel.StressStrainProfile is BilinearHardeningProfile bilin)
        {
            var fpkExpr = Expr.Var("f_pk", bilin.BreakingStrength, PressureUnit.Megapascal) with { Label = "tendon tensile strength" };
            // This γ_s comes from the national annex, not from the factor the strand's curve was
            // built with, so the two can differ.
            var gammaSExpr = Expr.Var("γ_s", _nationalAnnex.GetPrestressingSteelSafetyFactor(), null) with
            {
                Label = "partial factor for prestressing steel"
            };

            fpdExpr = fpkExpr / gammaSExpr;
        }
        else
        {
            // Any profile other than the bilinear one goes through this branch, including the EC2
            // design curve and the anchorage-capped profile.
            var steelProfile = penaltySteel.StressStrainProfile;
            // The tensile strain limit is the signed-offset tip at the bottom of the design
            // curve; the negated stress at that tip is the tensile design strength f_pd.
            var epsilon = steelProfile.UltimateTensileStrain;
            // Negated so that f_pd comes out positive, as a tensile magnitude.
            var fpdValue = -steelProfile.GetStress(epsilon);
            fpdExpr = Expr.Var("f_pd", fpdValue, PressureUnit.Megapascal) with
            {
                Label = "tendon design strength"
            };
        }

        // f_pd governs only when the effective prestress plus the increase exceeds it. For
        // example, 1100 + 100 = 1200 MPa is below 1593 MPa, so the result is 1200 MPa.
        var ultimateExpr = Expr.Min(
            initialPrestressVar + deltaStressVar,
            fpdExpr);

        // The value shown in the text is rounded to one decimal. The returned expression keeps
        // full precision.
        var explanation = $"EN 1992-1-1 § 5.10.8(2): σ_pud = min(σ_pm,t + Δσ_p,ULS, f_pd) = {ultimateExpr.Evaluate():F1} MPa";

        return new UnbondedTendonStressResult(ultimateExpr, explanation);
    }

    /// <summary>
    /// Calculate ultimate stress for unbonded tendon (convenience method).
    /// </summary>
    public Pressure CalculateUltimateStress(
        Pressure initialPrestress,
        CPGeom unbondedStrand,
        PrestressedSection section) =>
        CalculateUltimateStressWithExpr(initialPrestress, unbondedStrand, section).GetStress();
}
