using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using ZalroNo.Section.NumericExtensions;
using Serilog;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Recommended value calculator for unbonded tendon stress in ULS
/// Based on EC2-1-1:2004 Section 5.10.8(2) - using recommended values
/// </summary>
public sealed class RecommendedUnbondedTendonStress : IUnbondedTendonStressCalculator
{
    /// <summary>
    /// Name of the calculation method
    /// </summary>
    public string MethodName => "EN 1992-1-1 5.10.8(2) (recommended values)";

    /// <summary>
    /// Code reference for this calculation method
    /// </summary>
    public string CodeReference => "EN 1992-1-1:2004 Section 5.10.8(2) - Simplified formula for unbonded tendons";

    /// <inheritdoc />
    public Pressure CalculateUltimateStress(Pressure initialPrestress, CPGeom unbondedStrand, PrestressedSection section)
    {
        if (unbondedStrand.Material is not SteelStrand steelMaterial)
            throw new ArgumentException("Material must be SteelStrand", nameof(unbondedStrand));

        // EN 1992-1-1 §5.10.8(2) unbonded tendon stress
        // fp,ud = min(fp,ic + 100 MPa, breaking stress)
        // fp,ic = initial prestress
        // breaking stress of a bilinear hardening profile is divided by gamma_s = 1.15

        var fpic = initialPrestress;
        // For example, an initial prestress of 1000 MPa gives a candidate of 1100 MPa.
        var candidateStress = fpic + 100.Megapascals();

        var steel = (Steel)steelMaterial;
        var profile = steel.StressStrainProfile;

        // The 1.15 partial factor applies only to bilinear hardening profiles. Any other profile
        // uses its stress at the ultimate tensile strain with no factor, negated, since tension
        // is negative on the profile.
        var breakingStress = profile switch
        {
            BilinearHardeningProfile bilinear => bilinear.BreakingStrength / 1.15,
            _ => -profile.GetStress(profile.UltimateTensileStrain)
        };

        // For example, 1100 MPa against a breaking strength of 1860/1.15 ≈ 1617 MPa returns 1100
        // MPa.
        var ultimateStress = Math.Min(candidateStress.Pascals, breakingStress.Pascals);

        return ultimateStress.Pascals();
    }
}
