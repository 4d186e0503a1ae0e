using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.NumericExtensions;

using System;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;


namespace ZalroNo.Section.DomainObjects.StressStrainProfiles;

/// <summary>
/// A bilinear reinforcing steel with an inclined hardening branch past the yield, up to the
/// strain limit of its branch; strains beyond the limits are clamped to them.
/// </summary>
public sealed class SteelInclinedHardening : SteelStressStrainProfile
{
    /// <summary>
    /// The elastic modulus comes from the Eurocode 2 inputs, and the strain limit comes from the
    /// branch.
    /// </summary>
    private SteelInclinedHardening(List<double> strains, List<Pressure> stresses,
        Pressure yieldStrength, InclinedTopBranch branch, SteelEurocode2Params eurocode2)
        : base(strains, stresses, yieldStrength, HasYieldPlateau: false,
              StrainLimit: branch.StrainLimit, Eurocode2: eurocode2, ElasticModulus: eurocode2.E_s)
        => Branch = branch;


    /// <summary>The inclined branch, from the yield strain to the strain limit.</summary>
    public InclinedTopBranch Branch { get; }


    /// <summary>The tensile stress at the strain limit of the branch.</summary>
    public Pressure TensileStressAtStrainLimit => -GetStress(-Branch.StrainLimit);


    public override Pressure GetStress(double strain)
    {
        // Past either limit the stress stays at its value at that limit. Math.Clamp throws if the
        // lower bound exceeds the upper bound.
        return base.GetStress(Math.Clamp(strain, UltimateTensileStrain, UltimateCompressiveStrain));
    }


    /// <inheritdoc/>
    public override Pressure TangentModulus(double strain)
        => strain < UltimateTensileStrain || strain >= UltimateCompressiveStrain ? Pressure.Zero : base.TangentModulus(strain);


    /// <summary>The steel folded from the code's constants: the design yield strength f_yk/γ_S,
    /// with the inclined branch past the yield up to the branch's strain limit, and the design
    /// strength f_sck/γ_S at its own elastic strain on the positive side.</summary>
    /// <exception cref="ArgumentOutOfRangeException">The strain limit does not exceed the design yield strain.</exception>
    public static SteelInclinedHardening CreateEurocode2(Pressure f_yk, double gammaS, Pressure elasticModulus,
        InclinedTopBranch branch, Pressure f_sck)
    {
        // The design yield strength sets the negative side's knee and its hardening.
        Pressure f_yd = f_yk / gammaS;

        double yieldStrain = f_yd / elasticModulus;

        double strainLimit = branch.StrainLimit;

        // This check keeps -strainLimit strictly below -yieldStrain, so the negative side's
        // strains stay in ascending order.
        if (strainLimit <= yieldStrain)
            throw new ArgumentOutOfRangeException(nameof(branch), strainLimit,
                $"The strain limit ε_ud must exceed the design yield strain " +
                $"({yieldStrain:0.#####}); the inclined branch has no extent otherwise.");

        Pressure f_scd = f_sck / gammaS;
        double knee = f_scd / elasticModulus;

        var eurocode2 = new SteelEurocode2Params(f_yk, gammaS, elasticModulus, f_sck);

        // The positive side hardens from its own knee to the same strain limit.
        List<double> strains = [-strainLimit, -yieldStrain, 0.0, knee, strainLimit];

        // Each end stress is the branch's ratio at the limit times that side's own design
        // strength. Tension scales f_yd and uses the yield strain, while the positive side scales
        // f_scd and uses its knee.
        List<Pressure> stresses =
        [
            -(branch.StressRatioAt(strainLimit, yieldStrain) * f_yd),
            -f_yd,
            Pressure.Zero,
            f_scd,
            branch.StressRatioAt(strainLimit, knee) * f_scd
        ];

        // f_yd becomes YieldStrength.
        return new SteelInclinedHardening(strains, stresses, f_yd, branch, eurocode2);
    }
}
