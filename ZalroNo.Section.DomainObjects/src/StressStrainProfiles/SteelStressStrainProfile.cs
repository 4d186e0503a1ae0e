using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.NumericExtensions;

using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Optimization.ObjectiveFunctions;
using UnitsNet;


namespace ZalroNo.Section.DomainObjects.StressStrainProfiles;

/// <summary>
/// The common shape of a steel's stress–strain relation: its yield strength, whether it has a
/// yield plateau, an optional strain limit and the Eurocode 2 inputs it was folded from.
/// </summary>
public class SteelStressStrainProfile : StressStrainProfile
{
    /// <summary>
    /// The parameter names match the property names, so the assignments below need "this.".
    /// ElasticModulus is passed through to the base and may be left null.
    /// </summary>
    public SteelStressStrainProfile(List<double> Strains, List<Pressure> Stresses, Pressure YieldStrength, bool HasYieldPlateau,
        double? StrainLimit, SteelEurocode2Params? Eurocode2 = null, Pressure? ElasticModulus = null)
        : base(Strains, Stresses, ElasticModulus)
    {
        // Without "this." each of these lines would assign the parameter to itself and leave the
        // property unset.
        this.YieldStrength = YieldStrength;
        this.HasYieldPlateau = HasYieldPlateau;
        // Null means the steel has no strain limit. The inclined steel passes its branch's limit,
        // and the elastic-plastic steel passes null.
        this.StrainLimit = StrainLimit;
        // Left null when the steel was not built from the code's constants.
        this.Eurocode2 = Eurocode2;
    }


    /// <summary>The yield strength of the steel.</summary>
    public Pressure YieldStrength { get; }


    /// <inheritdoc/>
    public override double? PlateauStrain => YieldStrength / ElasticModulus;


    /// <summary>Whether the steel holds its yield strength on a horizontal branch.</summary>
    public bool HasYieldPlateau { get; }


    /// <summary>The strain limit of the steel, or null for none.</summary>
    public double? StrainLimit { get; }


    /// <summary>The Eurocode 2 inputs the steel was folded from, or null.</summary>
    public SteelEurocode2Params? Eurocode2 { get; }


    /// <summary>The strain the tension side is capped at by anchorage, or null for none.</summary>
    public virtual double? TensionAnchorageCapStrain => null;


    /// <summary>The strain the compression side is capped at by anchorage, or null for none.</summary>
    public virtual double? CompressionAnchorageCapStrain => null;
}


/// <summary>
/// The inputs of a prestressing strand's design curve: the characteristic tensile and 0.1 %
/// proof strengths, the partial factor, the design strength with its strain, the design and
/// characteristic ultimate strains, and the stress at the design ultimate strain.
/// </summary>
public sealed record StrandDesignCurveParameters(
    Pressure F_pk,
    Pressure F_p01k,
    double GammaS,
    Pressure F_pd,
    double EpsilonPd,
    double EpsilonUd,
    double EpsilonUk,
    Pressure SigmaUd);


/// <summary>
/// The design stress–strain curve of a prestressing strand or tendon.
/// </summary>
public sealed class StrandDesignCurve : SteelStressStrainProfile
{
    /// <summary>
    /// The design strength f_pd is the yield strength, and the curve stops rising at ε_ud.
    /// </summary>
    public StrandDesignCurve(List<double> strains, List<Pressure> stresses, StrandDesignCurveParameters parameters)
        : base(strains, stresses, parameters.F_pd, HasYieldPlateau: false, StrainLimit: parameters.EpsilonUd)
        => Parameters = parameters;

    /// <summary>
    /// The design inputs the curve was folded from.
    /// </summary>
    public StrandDesignCurveParameters Parameters { get; }
}
