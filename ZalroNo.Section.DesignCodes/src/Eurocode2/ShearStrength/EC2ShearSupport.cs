namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using UnitsNet;
using UnitsNet.Units;
using static System.Math;

/// <summary>
/// One evaluated links layout: steel area, spacing, yield strength of the stirrups.
/// </summary>
public sealed record EstimatedLinks(double Asw_mm2, double Spacing_mm, double Fywk_MPa);

/// <summary>
/// One tension-steel set as the estimator sees it: its effective depth and the tension area at it.
/// </summary>
public sealed record EstimatedTensionSet(double D_mm, double Asl_mm2);

/// <summary>
/// Everything the estimator reads from one member's inputs and the section.
/// </summary>
public sealed record ShearEstimateInputs
{
    public required double Bw_mm { get; init; }
    public required double D_mm { get; init; }
    /// <summary>
    /// The section's tension sets in force; the concrete resistance is evaluated at each of them.
    /// </summary>
    public required IReadOnlyList<EstimatedTensionSet> TensionSets { get; init; }
    public required double Ac_mm2 { get; init; }
    /// <summary>Axial force; only values up to zero are estimated.</summary>
    public required double N_Ed_N { get; init; }
    public required double Fck_MPa { get; init; }
    public required double Fcd_MPa { get; init; }
    public required double CotTheta { get; init; }
    public required double CotThetaMax { get; init; }
    public required EstimatedLinks? Links { get; init; }
    public required double GammaC { get; init; }
    public required double GammaS { get; init; }
    public required double CRdc { get; init; }
    public required double CvMin { get; init; }
    public required ShearConcreteStrengthLimit ShearConcreteStrengthLimit { get; init; }
    /// <summary>True when prestressing tendons cross the member; no estimate is given then.</summary>
    public required bool CarriesPrestress { get; init; }
}

/// <summary>
/// Quick estimates of the shear and strut capacities, built on the shared
/// <see cref="EC2Formulas"/> kernel.
/// </summary>
public static class EC2ShearEstimator
{
    /// <summary>
    /// Safety margin applied above an estimated capacity.
    /// </summary>
    public const double PruneMargin = 0.12;

    /// <summary>
    /// Estimates the shear capacity: the links resistance where effective links are present,
    /// otherwise the largest concrete resistance over the tension sets.
    /// </summary>
    /// <returns>
    /// The estimated capacity, or null where the inputs are out of domain: not well formed,
    /// prestress present, or a positive axial force.
    /// </returns>
    public static Force? EstimateShearCapacity(ShearEstimateInputs x)
    {
        // A null result means no estimate is given. It is not a capacity of zero.
        if (!IsInDomain(x)) return null;

        var l = x.Links;
        // Links with any non-positive area, spacing or strength count as absent, so the concrete
        // resistance is used instead.
        if (l is not null &&
            l.Asw_mm2 > 0d && l.Spacing_mm > 0d && l.Fywk_MPa > 0d)
        {
            // CotTheta is not checked by IsWellFormed; it must be nonzero. For example, CotTheta
            // 2.5 gives theta of about 21.8 degrees.
            double thetaDeg = Atan(1.0 / x.CotTheta) * 180.0 / PI;
            return Force.FromNewtons(EC2Formulas.VRds(
                l.Asw_mm2, l.Spacing_mm, 0.9 * TrussDepth_mm(x), thetaDeg,
                x.CotThetaMax, l.Fywk_MPa, 90.0, x.GammaS));
        }

        return Force.FromNewtons(LargestConcreteResistance_N(x));
    }

    /// <summary>Estimates the strut capacity; null where it cannot answer.</summary>
    public static Force? EstimateStrutCapacity(ShearEstimateInputs x)
    {
        if (!IsInDomain(x)) return null;

        // The axial force is at most zero here, so the compressive stress is zero or positive. For
        // example, -500000 N over 100000 mm² gives 5 MPa.
        double sigmaCP = -x.N_Ed_N / x.Ac_mm2;
        // Compression at or above fcd gets no estimate.
        if (sigmaCP >= x.Fcd_MPa) return null;

        double alpha_cw = EC2Formulas.alpha_cw(sigmaCP, x.Fcd_MPa);
        double nu1 = EC2Formulas.v(x.Fck_MPa);
        double z = 0.9 * TrussDepth_mm(x);

        // The divisor is cot + tan. For example, 2.5 + 0.4 = 2.9.
        return Force.FromNewtons(alpha_cw * x.Bw_mm * z * nu1 * x.Fcd_MPa
                               / (x.CotTheta + 1.0 / x.CotTheta));
    }

    /// <summary>
    /// Largest VRdc over the tension sets. With no sets the section's own effective depth is
    /// used with no tension area.
    /// </summary>
    private static double LargestConcreteResistance_N(ShearEstimateInputs x)
    {
        // This returns early for the same reason, because Max would throw on an empty list.
        if (x.TensionSets.Count == 0)
            return ConcreteResistance_N(x, x.D_mm, 0);

        return x.TensionSets.Max(set => ConcreteResistance_N(x, set.D_mm, set.Asl_mm2));
    }

    /// <summary>VRdc when the member is evaluated at flexural level <paramref name="d_mm"/> with tension area <paramref name="asl_mm2"/>.</summary>
    private static double ConcreteResistance_N(ShearEstimateInputs x, double d_mm, double asl_mm2)
    {
        // Only the concrete resistance uses the limited fck; the strut estimate uses Fck_MPa
        // unchanged.
        double fck = x.ShearConcreteStrengthLimit.Apply(Pressure.FromMegapascals(x.Fck_MPa)).Megapascals;
        // The axial force is negated, so compression reaches VRdc as a positive value.
        return EC2Formulas.VRdc(
            fck, d_mm, asl_mm2, x.Bw_mm, -x.N_Ed_N, x.Ac_mm2, x.Fcd_MPa,
            0.15, x.GammaC, x.CRdc, x.CvMin);
    }

    /// <summary>
    /// Where an estimate is given at all: well-formed inputs, no prestress, and no positive axial force.
    /// </summary>
    private static bool IsInDomain(ShearEstimateInputs x) =>
        IsWellFormed(x) && !x.CarriesPrestress && x.N_Ed_N <= 0;

    /// <summary>
    /// The depth the truss is modelled at: the section's depth, or the deepest tension level
    /// divided by 1.008 where that is larger.
    /// </summary>
    private static double TrussDepth_mm(ShearEstimateInputs x)
    {
        // Max throws on an empty sequence, so sections without tension sets return D_mm first.
        if (x.TensionSets.Count == 0)
            return x.D_mm;

        // The deepest set divided by 1.008 replaces D_mm only when it is larger. For example, a
        // 504 mm set gives 500 mm.
        return Max(x.D_mm, x.TensionSets.Max(set => set.D_mm) / 1.0080000000000002);
    }

    /// <summary>Every quantity the formulas need is a positive number.</summary>
    private static bool IsWellFormed(ShearEstimateInputs x) =>
        x.Bw_mm > 0 && x.D_mm > 0 && x.Ac_mm2 > 0 &&
        x.Fck_MPa > 0 && x.Fcd_MPa > 0 &&
        x.GammaC > 0 && x.GammaS > 0 &&
        x.TensionSets.All(set => set is not null && set.D_mm > 0 && set.Asl_mm2 > 0);
}
