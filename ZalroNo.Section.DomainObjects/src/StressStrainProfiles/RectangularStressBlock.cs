using ZalroNo.Section.NumericExtensions;

using System;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;


namespace ZalroNo.Section.DomainObjects.StressStrainProfiles;

/// <summary>
/// The simplified rectangular stress block of a compression side: zero stress below the
/// threshold strain and a constant stress from there up to the ultimate strain.
/// </summary>
/// <remarks>
/// A design envelope rather than a constitutive law, so it has no tangent modulus.
/// </remarks>
public class RectangularStressBlock : StressStrainProfile
{
    // The stress factor of the block and the factor that sets the block's depth.
    private readonly double _alpha;
    /// <summary>
    /// Depth factor of the block. The plateau starts at the ultimate strain times (1 - this). For
    /// example, an ultimate strain of 0.0035 with a factor of 0.8 gives a threshold of 0.0007.
    /// </summary>
    private readonly double _gamma;

    // The ultimate compressive strain the block ends at.
    private readonly double _ultimateStrain;

    // The strength the block's stress is folded from.
    private readonly Pressure _compressiveStrength;

    public const string NoLawShortOfUltimate = "This stress block has no parabola-rectangle for a compression face short of ε_cu3, which bars with a strain limit leave it at. Use the horizontal top branch for the bars, or the parabola-rectangle for the concrete.";

    /// <summary>The centroid depth ratio up to which the block keeps its full width.</summary>
    public const double ConstantWidthCentroidDepthRatio = 0.51;

    /// <summary>The centroid depth ratio of a triangular compression zone, where the narrowing ends.</summary>
    public const double ApexTriangleCentroidDepthRatio = 2.0 / 3.0;

    /// <summary>
    /// The strain at which the block's constant stress begins: the ultimate strain less the
    /// depth factor's share of it.
    /// </summary>
    public double ThresholdStrain => _ultimateStrain * (1 - _gamma);


    /// <inheritdoc/>
    public override double? PlateauStrain => ThresholdStrain;


    /// <summary>
    /// The constant compressive stress of the block: the stress factor times the strength.
    /// </summary>
    public Pressure PlateauStress => _alpha * _compressiveStrength;


    /// <summary>
    /// The compressive strength the block's stress was folded from.
    /// </summary>
    public Pressure CompressiveStrength => _compressiveStrength;


    /// <summary>
    /// The ultimate compressive strain the block ends at.
    /// </summary>
    public double UltimateStrain => _ultimateStrain;


    /// <summary>
    /// The Eurocode 2 inputs behind a block folded from the code's design diagram, or null for a
    /// block of any other make.
    /// </summary>
    public RectangularStressBlockEurocode2Params? Eurocode2 { get; }


    /// <summary>
    /// The reduction of the plateau factor over the narrowing zone; 0 leaves the block at its
    /// full plateau.
    /// </summary>
    public double NarrowingZoneReduction { get; }


    /// <summary>
    /// The factor on the plateau stress for a compression zone of the given centroid depth ratio:
    /// 1 without a narrowing zone reduction, otherwise reduced by the taper past the constant-width
    /// zone, scaled by the section depth over the block depth up to 1.
    /// </summary>
    public double PlateauFactor(double centroidDepthRatio, double sectionDepthOverBlockDepth)
    {
        // The comparison is exact, so any nonzero reduction, however small, takes the tapered
        // path.
        if (NarrowingZoneReduction == 0)
            return 1;

        // The taper is clamped so that ratios up to 0.51 give 0 and ratios from 2/3 give 1. For
        // example, a ratio of 0.59 gives (0.59 - 0.51) / 0.1567 ≈ 0.51.
        double taper = Math.Clamp(TaperPastConstantWidth(centroidDepthRatio), 0, 1);

        // Section depth over block depth is capped at 1, so a section deeper than the block takes
        // the whole reduction. For example, a reduction of 0.1, a taper of 0.5 and a depth ratio
        // of 2 give 1 - 0.1·0.5·1 = 0.95.
        return 1 - NarrowingZoneReduction * taper * Math.Min(1, sectionDepthOverBlockDepth);
    }


    /// <summary>
    /// How far a centroid depth ratio lies past the constant-width zone, as a share of the span
    /// from it to the triangular compression zone.
    /// </summary>
    public static double TaperPastConstantWidth(double centroidDepthRatio)
        => (centroidDepthRatio - ConstantWidthCentroidDepthRatio) / (ApexTriangleCentroidDepthRatio - ConstantWidthCentroidDepthRatio);


    /// <summary>
    /// Built over the points of the curve: the origin, the threshold strain at zero and at the
    /// plateau stress, and the ultimate strain at the plateau stress.
    /// </summary>
    private RectangularStressBlock(List<double> strains, List<Pressure> stresses, double alpha, double gamma, double ultimateStrain, Pressure compressiveStrength,
        double narrowingZoneReduction,
        Pressure? elasticModulus = null, RectangularStressBlockEurocode2Params? eurocode2 = null) : base(strains, stresses, elasticModulus)
    {
        NarrowingZoneReduction = narrowingZoneReduction;
        _alpha = alpha;
        _gamma = gamma;
        _ultimateStrain = ultimateStrain;
        _compressiveStrength = compressiveStrength;
        Eurocode2 = eurocode2;
    }


    /// <summary>
    /// A block of any other make from its stress factor, depth factor, ultimate strain, strength
    /// and elastic modulus, without a narrowing zone reduction.
    /// </summary>
    public static RectangularStressBlock Create(double alpha, double gamma, double ultimateStrain, Pressure compressiveStrength, Pressure elasticModulus)
    {
        // Same formula as ThresholdStrain and GetStress; all three must stay in step.
        double thresholdStrain = ultimateStrain * (1 - gamma);

        // The threshold strain is listed twice so that the curve steps straight from zero up to
        // the plateau at that strain.
        List<double> strains = [0.0, thresholdStrain, thresholdStrain, ultimateStrain];

        List<Pressure> stresses =
            [Pressure.Zero, Pressure.Zero, alpha * compressiveStrength, alpha * compressiveStrength];

        return new RectangularStressBlock(strains, stresses, alpha, gamma, ultimateStrain, compressiveStrength, 0, elasticModulus);
    }


    /// <summary>
    /// A block folded from the code's design diagram: the stress factor is η times the strength
    /// reduction over the partial factor, applied to the characteristic strength, and λ sets
    /// the block's depth.
    /// </summary>
    /// <param name="f_cd">
    /// The concrete's design strength, with its characteristic strength, reduction and partial factor.
    /// </param>
    /// <param name="eta">
    /// The strength coefficient of Eurocode 2 Clause 3.1.7(3).
    /// </param>
    /// <param name="lambda">
    /// The depth coefficient of Eurocode 2 Clause 3.1.7(3).
    /// </param>
    /// <param name="narrowingZoneReduction">
    /// The reduction of the plateau factor over the narrowing zone, or 0 for none.
    /// </param>
    /// <param name="ultimateStrain">The ultimate compressive strain.</param>
    /// <param name="elasticModulus">The elastic modulus of the concrete.</param>
    /// <param name="shortOfUltimate">
    /// The parabola-rectangle for a compression face short of the ultimate strain, if any.
    /// </param>
    public static RectangularStressBlock CreateEurocode2(Materials.DesignCompressiveStrength f_cd, double eta, double lambda,
        double narrowingZoneReduction, double ultimateStrain, Pressure elasticModulus, ParabolicRectangularProfile? shortOfUltimate)
    {
        Pressure f_ck = f_cd.F_ck;
        // This coefficient becomes the block's stress factor and is applied to f_ck, not f_cd. For
        // example, η = 1, a reduction of 0.85 and γ_C = 1.5 give 0.567·f_ck.
        double coefficient = eta * f_cd.Reduction / f_cd.GammaC;

        var eurocode2 = new RectangularStressBlockEurocode2Params(f_cd, eta, lambda, shortOfUltimate);

        // λ plays the role of the depth factor γ in Create, so ThresholdStrain reads as
        // ultimate·(1 - λ).
        double thresholdStrain = ultimateStrain * (1 - lambda);

        List<double> strains = [0.0, thresholdStrain, thresholdStrain, ultimateStrain];

        List<Pressure> stresses =
            [Pressure.Zero, Pressure.Zero, coefficient * f_ck, coefficient * f_ck];

        // The strength stored here is the characteristic f_ck, so CompressiveStrength returns f_ck
        // and PlateauStress returns coefficient·f_ck.
        return new RectangularStressBlock(strains, stresses, coefficient, lambda, ultimateStrain, f_ck, narrowingZoneReduction, elasticModulus, eurocode2);
    }


    /// <summary>
    /// Callers that need a tangent for this profile get NotSupportedException and must handle the
    /// block separately.
    /// </summary>
    public override Pressure TangentModulus(double strain)
        => throw new NotSupportedException("The rectangular stress block has no tangent modulus: it is not a constitutive law.");


    /// <summary>
    /// The plateau stress at and above the threshold strain (within a small tolerance), zero below it.
    /// </summary>
    public override Pressure GetStress(double strain)
    {
        double thresholdStrain = _ultimateStrain * (1 - _gamma);

        // The 1e-8 tolerance lets a strain that misses the threshold only by rounding reach the
        // plateau. There is no upper bound, so strains past the ultimate strain also return the
        // plateau stress, and strains below the threshold, negative ones included, return zero.
        if (strain >= thresholdStrain - 1e-8)
            return _alpha * _compressiveStrength;

        return Pressure.Zero;
    }
}
