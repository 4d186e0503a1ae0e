using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.NumericExtensions;

using System.Collections.Generic;
using System.Linq;
using UnitsNet;


namespace ZalroNo.Section.DomainObjects.StressStrainProfiles;

/// <summary>
/// A bilinear elastic-plastic reinforcing steel: linear up to its yield strain, then a
/// horizontal branch up to the fracture strain in both load directions.
/// </summary>
public sealed class SteelElasticPlastic : SteelStressStrainProfile
{
    /// <summary>
    /// The steel is always built with a yield plateau and without a strain limit.
    /// </summary>
    private SteelElasticPlastic(List<double> strains, List<Pressure> stresses,
        Pressure yieldStrength, SteelEurocode2Params? eurocode2 = null)
        : base(strains, stresses, yieldStrength, HasYieldPlateau: true, StrainLimit: null, Eurocode2: eurocode2) { }


    /// <summary>A perfectly plastic steel of the given fracture strain, modulus and yield strength.</summary>
    public static SteelElasticPlastic Create(double fractureStrain, Pressure elasticModulus, Pressure yieldStrength)
    {
        // The strain at which the elastic line reaches the yield strength. For example, 500 MPa
        // over 200 GPa gives 0.0025.
        double proofStrain = yieldStrength / elasticModulus;

        // Strains run from the most negative to the most positive, with the stresses in matching
        // order.
        List<double> strains = [-fractureStrain, -proofStrain, 0.0, proofStrain, fractureStrain];
        List<Pressure> stresses = [-yieldStrength, -yieldStrength, Pressure.Zero, yieldStrength, yieldStrength];

        return new SteelElasticPlastic(strains, stresses, yieldStrength);
    }


    /// <summary>
    /// The steel folded from the code's constants: the design yield strength f_yk/γ_S on the
    /// negative side and the design strength f_sck/γ_S on the positive side, each held from
    /// its own elastic strain to the fracture strain.
    /// </summary>
    public static SteelElasticPlastic CreateEurocode2(Pressure f_yk, double gammaS, Pressure elasticModulus,
        double fractureStrain, Pressure f_sck)
    {
        Pressure f_yd = f_yk / gammaS;
        Pressure f_scd = f_sck / gammaS;

        var eurocode2 = new SteelEurocode2Params(f_yk, gammaS, elasticModulus, f_sck);

        // Negative side knee. For example, f_yk = 500 MPa and γ_S = 1.15 give f_yd ≈ 434.8 MPa,
        // which at 200 GPa is a strain of about 0.00217.
        double proofStrain = f_yd / elasticModulus;
        // The positive side knee follows f_scd instead, so the two sides are not symmetric when
        // f_sck differs from f_yk.
        double knee = f_scd / elasticModulus;

        // On the positive side the steel climbs to f_scd at the knee and holds it to the fracture strain.
        List<double> strains = [-fractureStrain, -proofStrain, 0, knee, fractureStrain];
        List<Pressure> stresses = [-f_yd, -f_yd, Pressure.Zero, f_scd, f_scd];

        // f_yd becomes YieldStrength, so PlateauStrain reports the negative side's knee.
        return new SteelElasticPlastic(strains, stresses, f_yd, eurocode2);
    }
}
