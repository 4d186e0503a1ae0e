/*
 * Builds a symmetric five-point steel curve from yield strength, elastic modulus, fracture strain
 * and breaking strength, and overrides the stress and tangent lookups so that strains beyond the
 * curve's ultimate strains keep the end stress with zero stiffness.
 */
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.StressStrainProfiles;

/// <summary>
/// Linear-elastic up to <c>fy</c>, then linear hardening to <c>fu</c> at the breaking
/// strain. Past the breaking strain the stress clamps to <c>±fu</c> and the tangent
/// modulus is zero.
/// </summary>
public sealed class BilinearHardeningProfile : SteelStressStrainProfile
{
    private BilinearHardeningProfile(
        List<double> strains,
        List<Pressure> stresses,
        Pressure yieldStrength,
        Pressure breakingStrength)
        : base(strains, stresses, yieldStrength, HasYieldPlateau: false, StrainLimit: null)
    {
        BreakingStrength = breakingStrength;
    }

    public Pressure BreakingStrength { get; }

    /// <summary>
    /// Clamping the strain first means the base interpolation never reads past the outermost
    /// points.
    /// </summary>
    public override Pressure GetStress(double strain)
        => base.GetStress(Math.Clamp(strain, this.UltimateTensileStrain, this.UltimateCompressiveStrain));

    public override Pressure TangentModulus(double strain)
    {
        // The upper bound is excluded, so a strain exactly at UltimateCompressiveStrain already
        // reports zero stiffness.
        if (strain < this.UltimateTensileStrain || strain >= this.UltimateCompressiveStrain)
            return Pressure.Zero;
        return base.TangentModulus(strain);
    }

    public static BilinearHardeningProfile Create(
        Pressure yieldStrength,
        Pressure elasticModulus,
        double fractureStrain,
        Pressure breakingStrength)
    {
        // This is the elastic strain at yield, e.g. 500 MPa / 200 GPa = 0.0025, and the strains
        // only ascend if fractureStrain exceeds it.
        double elasticLimit = yieldStrength / elasticModulus;
        List<double> strains =
        [
            - fractureStrain,
            - elasticLimit,
            0.0,
            elasticLimit,
            fractureStrain
        ];
        List<Pressure> stresses =
        [
            - breakingStrength,
            - yieldStrength,
            Pressure.Zero,
            yieldStrength,
            breakingStrength
        ];
        return new BilinearHardeningProfile(strains, stresses, yieldStrength, breakingStrength);
    }
}
