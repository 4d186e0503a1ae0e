/*
 * Builds the chart data for the reinforcing steel's design stress-strain law from the grade, the
 * partial factor and the chosen law. The method derives the design yield stress, the yield strain
 * and the strain limit, with strains in per mille and stresses in MPa. It then picks the curve
 * shape from the law type and assembles the main polyline, the dashed reference lines and the
 * labelled ticks on both axes.
 */
using ZalroNo.Section.Core.Charts;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using ZalroNo.Section.NumericExtensions;
using System.Collections.Immutable;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.Core.Projections;

/// <summary>Builds the chart of the reinforcing steel's design stress-strain law: elastic-plastic, or with an inclined top branch up to the strain limit.</summary>
public static class SteelStressStrainChart
{
    /// <summary>Fraction of the stress axis maximum below which the <c>fyd</c> and <c>σud</c> labels would overlap, so the <c>fyd</c> label and line are left off.</summary>
    private const double OneLabelHeightOfTheStressAxis = 0.05;

    public static ChartSpec For(
        ReinforcementGrade grade,
        double gammaS,
        StressStrainProfile law)
    {
        CalcValue<Pressure> fydResult = MaterialExprs.Fyd(grade.Fyk_MPa.Megapascals(), gammaS);
        double fyd = fydResult.Value.Megapascals;
        // Dividing by Es in MPa gives the strain, and the factor of 1000 turns it into per mille;
        // for example, 434.8 MPa over 200 GPa gives 434.8 / 200000 × 1000 = 2.17 ‰.
        double esy = fyd / (grade.Es_GPa.Value * 1000.0) * 1000.0;
        // A percent value times 10 is per mille, so 5 % becomes 50 ‰.
        double euk = grade.EpsilonUk_Percent.Value * 10.0;

        // Any other law type throws, with its type name as the reported value.
        SteelInclinedHardening? inclined = law switch
        {
            SteelInclinedHardening hardening => hardening,
            SteelElasticPlastic => null,
            _ => throw new ArgumentOutOfRangeException(
                nameof(law),
                law.GetType().Name,
                "Not a reinforcement design law."),
        };
        InclinedTopBranch? top = inclined?.Branch;
        bool hasTop = inclined is not null;
        // With an inclined branch, the limit comes from evaluating the branch's strain-limit
        // expression; without one, the characteristic strain itself is the limit.
        double strainLimit = hasTop
            ? MaterialExprs.StrainLimitPermille(
                    inclined!.Branch,
                    line => Expr.Strain("ε_uk", line.UltimateStrain) with { Label = "characteristic strain at maximum load" },
                    "ε_ud")
                .Evaluate()
            : euk;
        // The elastic-plastic top is flat, so the stress at the limit equals fyd.
        double sigmaUd = inclined is null ? fyd : inclined.TensileStressAtStrainLimit.Megapascals;

        // The last point drops back to zero stress at the strain limit, which ends the curve with
        // a vertical line.
        var fullPoints = ImmutableArray.Create(
            new CurvePoint(0, 0),
            new CurvePoint(esy, fyd),
            new CurvePoint(strainLimit, sigmaUd),
            new CurvePoint(strainLimit, 0));
        // Leaves 15 % headroom above the highest stress on the stress axis.
        var fullMax = sigmaUd * 1.15;
        // Example: fyd 434.8 and σud 466.3 give fullMax 536.2, and 5 % of that is 26.8; the gap of
        // 31.5 is larger, so the fyd label stays.
        bool collideLowStress = hasTop && (sigmaUd - fyd) < OneLabelHeightOfTheStressAxis * fullMax;

        var builder = ImmutableArray.CreateBuilder<CurveSeriesData>();
        builder.Add(new CurveSeriesData("bilinear", fullPoints, CurveRole.Primary, CurveStyle.Solid));
        if (!collideLowStress)
        {
            builder.Add(new CurveSeriesData("fyd-line",
                ImmutableArray.Create(new CurvePoint(0, fyd), new CurvePoint(esy, fyd)),
                CurveRole.Reference, CurveStyle.Dashed));
        }

        builder.Add(new CurveSeriesData("εy-line",
            ImmutableArray.Create(new CurvePoint(esy, 0), new CurvePoint(esy, fyd)),
            CurveRole.Reference, CurveStyle.Dashed));
        if (hasTop)
        {
            builder.Add(new CurveSeriesData("σud-line",
                ImmutableArray.Create(new CurvePoint(0, sigmaUd), new CurvePoint(strainLimit, sigmaUd)),
                CurveRole.Reference, CurveStyle.Dashed));
        }

        var fylab = new AxisTick(esy, FormattableString.Invariant($"$\\varepsilon_{{yd}}$ = {esy:F2} ‰"));
        var strainTicks = hasTop
            ? ImmutableArray.Create(fylab, new AxisTick(strainLimit, FormattableString.Invariant($"$\\varepsilon_{{ud}}$ = {strainLimit:0.#} ‰")))
            : ImmutableArray.Create(fylab, new AxisTick(euk, FormattableString.Invariant($"$\\varepsilon_{{uk}}$ = {euk:F0} ‰")));
        // Shows "≥" only for an OnTheKLine branch whose hardening ratio is a bound.
        string comparison = top is InclinedTopBranch.OnTheKLine && grade.HardeningRatio.IsABound
            ? "≥"
            : "=";
        var limitTab = new AxisTick(sigmaUd,
            FormattableString.Invariant($"$\\sigma_{{ud}}$ {comparison} {sigmaUd:F1}"));
        // On a collision the fyd tick is dropped, and the elastic-plastic case carries the MPa
        // unit on its only labelled tick.
        var stressTicks = collideLowStress
            ? ImmutableArray.Create(new AxisTick(0, "0"), limitTab)
            : hasTop
                ? ImmutableArray.Create(new AxisTick(0, "0"), new AxisTick(fyd, FormattableString.Invariant($"$f_{{yd}}$ = {fyd:F1}")), limitTab)
                : ImmutableArray.Create(new AxisTick(0, "0"), new AxisTick(fyd, FormattableString.Invariant($"$f_{{yd}}$ = {fyd:F1} MPa")));

        // The strain axis extends 10 % past the strain limit.
        return new ChartSpec(
            new AxisSpec("", "‰", 0, strainLimit * 1.1, false, strainTicks, false, false),
            new AxisSpec("", "MPa", 0, fullMax, false, stressTicks, false, false),
            builder.ToImmutable());
    }
}
