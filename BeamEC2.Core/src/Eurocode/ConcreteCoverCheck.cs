/*
 * Checks the concrete cover of a beam cross-section's reinforcement against Eurocode cover
 * requirements and expresses each check as a utilization, the required cover divided by the
 * provided cover. A private helper builds, for each grouped layer, a cover calculation sized by
 * that layer's largest bar, together with the provided cover to the bar surface. GoverningReading
 * and ForEdge both start from those layers. They take the layer with the highest longitudinal
 * utilization and, when a shear bar diameter is present, also check stirrup cover and keep the
 * larger ratio. RequiredPosition works the other way, giving the edge distance one bar needs, and
 * ForEdge also builds LaTeX report lines.
 */
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Material.Concrete.ExposureClass;
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities.Extensions;
using UnitsNet;
using UnitsNet.Units;

namespace BeamEC2.Core.Eurocode;

/// <summary>
/// Pairs a provided cover with its required cover; IsStirrup marks whether the stirrup surface or
/// the longitudinal bar surface was measured.
/// </summary>
public readonly record struct CoverReading(bool IsStirrup, Length Cover, Length RequiredCover)
{
    /// <summary>
    /// A value above 1 means cover is short: 35 mm required over 30 mm provided gives about 1.17.
    /// Provided cover of zero or less gives positive infinity, so that reading always wins a MaxBy.
    /// </summary>
    public double Utilization => Cover > Length.Zero ? RequiredCover / Cover : double.PositiveInfinity;
}

public static class ConcreteCoverCheck
{
    /// <summary>
    /// Lengths are converted to millimetres before any subtraction, because the LaTeX strings print
    /// bare numbers without units.
    /// </summary>
    private const LengthUnit Unit = LengthUnit.Millimeter;

    public static CoverReading? GoverningReading(
        INationalAnnex nationalAnnex,
        CrossSectionReinforcement reinforcement,
        Length nominalAggregateSize,
        ConcreteExposureClass exposureClass,
        ExposureClassInputParameters exposureClassParameters)
    {
        // With no layers there is nothing to measure, and the MaxBy and MinBy calls below would
        // return null.
        if (reinforcement.GroupedLayers.Count == 0)
            return null;

        var phi_w = reinforcement.ShearDiameter.ToUnit(Unit);
        var layers = Layers(nationalAnnex, reinforcement, nominalAggregateSize, exposureClass, exposureClassParameters);
        var worstSideLongitudinal = layers
            .Select(x => new CoverReading(false, x.Cnom_l.Result, x.Calculation.c_nom_l.Result))
            .MaxBy(x => x.Utilization)!;
        // With no shear bars, only the longitudinal reading is reported.
        if (phi_w.AboutEqual(Length.Zero))
            return worstSideLongitudinal;

        // The stirrup is checked on the layer with the smallest surface cover, and its own cover
        // is that cover minus its diameter: 45 mm bar cover with a 10 mm stirrup gives 35 mm.
        var worst = layers.MinBy(x => x.Cnom_l.Result)!;
        var crossBarCover = new CoverReading(
            true,
            worst.Cnom_l.Result - phi_w,
            worst.Calculation.c_nom_w!.Result);

        // On equal utilization the stirrup reading is returned.
        return crossBarCover.Utilization >= worstSideLongitudinal.Utilization
            ? crossBarCover
            : worstSideLongitudinal;
    }

    public static BarCoverRequirement RequiredPosition(
        INationalAnnex nationalAnnex,
        Length barDiameter,
        Length shearDiameter,
        Length nominalAggregateSize,
        ConcreteExposureClass exposureClass,
        ExposureClassInputParameters exposureClassParameters)
    {
        var calc = new EurocodeConcreteCoverCalculation(
            nationalAnnex,
            longitudinalDiameter: barDiameter,
            shearDiameter: shearDiameter,
            nominalAggregateSize: nominalAggregateSize,
            exposureClass: exposureClass,
            exposureClassParameters: exposureClassParameters);

        // The stirrup governs when its required cover plus its diameter reaches the longitudinal
        // requirement. For example, 25 + 10 = 35 ≥ 30 mm means the stirrup sets the bar position.
        var useStirrup = calc.c_nom_w is not null &&
                         calc.c_nom_w.Result + shearDiameter >= calc.c_nom_l.Result;

        return new BarCoverRequirement(
            RequiredDistanceToEdge: calc.RequiredBarCover + 0.5 * barDiameter,
            RequiredCover: useStirrup ? calc.c_nom_w!.Result : calc.c_nom_l.Result,
            StirrupDiameter: shearDiameter,
            StirrupGoverns: useStirrup);
    }

    public static Calculation<double>? ForEdge(
        INationalAnnex nationalAnnex,
        CrossSectionReinforcement reinforcement,
        Length nominalAggregateSize,
        ConcreteExposureClass exposureClass,
        ExposureClassInputParameters exposureClassParameters,
        string edgeName)
    {
        if (reinforcement.GroupedLayers.Count == 0)
            return null;

        var phi_w = reinforcement.ShearDiameter.ToUnit(Unit);
        var layers = Layers(nationalAnnex, reinforcement, nominalAggregateSize, exposureClass, exposureClassParameters);

        // The worst layer is chosen by the same ratio as CoverReading, computed through the
        // Utilization helper.
        var worst = layers.MaxBy(x => Utilization(x.Calculation.c_nom_l.Result, x.Cnom_l.Result))!;
        var longitudinal = Calculation<double>.Success(
            Utilization(worst.Calculation.c_nom_l.Result, worst.Cnom_l.Result),
            $@"\eta{"l".Sub()}",
            $@"\frac{{ {worst.Calculation.c_nom_l.Symbol} }}{{ {worst.Cnom_l.Symbol} }}",
            $@"\frac{{ {worst.Calculation.c_nom_l.ResStr} }}{{ {worst.Cnom_l.ResStr} }}",
            s => (s * 100).ToUnitValue("\\%", optionalDecimals: 0),
            [
                [LatexEquationLine.Text("Longitudinal bars, measured to the bar surface:")],
                worst.Calculation.c_nom_l.LatexEquationLines,
                worst.Cnom_l.LatexEquationLines
            ]);

        // The worst layer's durability lines, headed by the edge name, open the report in both
        // result branches below.
        var relevantDurability = new List<LatexEquationLine>
            {
                LatexEquationLine.Custom("", default, $"Concrete Cover in {edgeName}")
            }
            .Concat(worst.Calculation.DurabilityLines)
            .ToList();

        // With no shear bars, the longitudinal ratio is re-wrapped under the plain η symbol so
        // that the durability lines come first.
        if (phi_w.AboutEqual(Length.Zero))
            return Calculation<double>.Success(
                longitudinal.Result,
                $"\\eta",
                $@"\frac{{ {worst.Calculation.c_nom_l.Symbol} }}{{ {worst.Cnom_l.Symbol} }}",
                $@"\frac{{ {worst.Calculation.c_nom_l.ResStr} }}{{ {worst.Cnom_l.ResStr} }}",
                s => (s * 100).ToUnitValue("\\%", optionalDecimals: 0),
                [
                    relevantDurability,
                    [LatexEquationLine.Text("Longitudinal bars, measured to the bar surface:")],
                    worst.Calculation.c_nom_l.LatexEquationLines,
                    worst.Cnom_l.LatexEquationLines
                ]);

        var govern = layers.MinBy(x => x.Cnom_l.Result)!;
        var c_nom_w = govern.Calculation.c_nom_w!;
        // Provided stirrup cover uses the layer closest to the edge. Its formula line expands the
        // bar cover back into z − φ/2 and subtracts the stirrup diameter.
        var c_wPro = Calculation<Length>.Success(
            govern.Cnom_l.Result - phi_w,
            $@"c{"w".Sub()}",
            $@"z - \frac{{\phi}}{{2}} - \phi{"w".Sub()}",
            $@"{govern.DistanceToEdge.ToUnitValue().ToLaTeX(includeUnit: false)} - \frac{{ {govern.BarDiameter.ToUnitValue().ToLaTeX(includeUnit: false)} }}{{2}} - {phi_w.ToUnitValue().ToLaTeX(includeUnit: false)}",
            x => x.ToUnitValue());
        var crossBar = Calculation<double>.Success(
            Utilization(c_nom_w.Result, c_wPro.Result),
            $@"\eta{"w".Sub()}",
            $@"\frac{{ {c_nom_w.Symbol} }}{{ {c_wPro.Symbol} }}",
            $@"\frac{{ {c_nom_w.ResStr} }}{{ {c_wPro.ResStr} }}",
            s => (s * 100).ToUnitValue("\\%", optionalDecimals: 0),
            [
                [LatexEquationLine.Text("Stirrup, wrapping the outermost bars and measured to its own surface:")],
                c_nom_w.LatexEquationLines,
                c_wPro.LatexEquationLines
            ]);

        // The overall η is the larger of the stirrup and longitudinal ratios, so either check
        // alone can fail the edge.
        return Calculation<double>.Success(
            Math.Max(crossBar.Result, longitudinal.Result),
            "\\eta",
            $@"\max \left\{{ {crossBar.Symbol} ; {longitudinal.Symbol} \right\}}",
            $@"\max \left\{{ {crossBar.ResStr} ; {longitudinal.ResStr} \right\}}",
            s => (s * 100).ToUnitValue("\\%", optionalDecimals: 0),
            [
                relevantDurability,
                crossBar.LatexEquationLines,
                longitudinal.LatexEquationLines
            ]);
    }

    /// <summary>
    /// Returns one tuple per grouped layer, in the same order, carrying the centre distance, the
    /// largest bar diameter, that bar's cover calculation and the provided surface cover.
    /// </summary>
    private static List<(Length DistanceToEdge, Length BarDiameter, EurocodeConcreteCoverCalculation Calculation, Calculation<Length> Cnom_l)> Layers(
        INationalAnnex nationalAnnex,
        CrossSectionReinforcement reinforcement,
        Length nominalAggregateSize,
        ConcreteExposureClass exposureClass,
        ExposureClassInputParameters exposureClassParameters)
    {
        var phi_w = reinforcement.ShearDiameter.ToUnit(Unit);

        return reinforcement.GroupedLayers
            .Select(layer => {
                var s_l = layer.DistanceToEdge.ToUnit(Unit);
                var bar = layer.MaxDiameter.ToUnit(Unit);
                var calc = new EurocodeConcreteCoverCalculation(
                    nationalAnnex,
                    longitudinalDiameter: bar,
                    shearDiameter: phi_w,
                    nominalAggregateSize: nominalAggregateSize,
                    exposureClass: exposureClass,
                    exposureClassParameters: exposureClassParameters);
                
                var cSource =
                    Calculation<Length>.Success(s_l - 0.5 * bar,
                        $@"c{"l".Sub()}",
                        $@"z - \frac{{\phi}}{{2}}",
                        $"{s_l.ToUnitValue().ToLaTeX(includeUnit: false)} - \\frac{{ {bar.ToUnitValue().ToLaTeX(includeUnit: false)} }}{{2}}",
                        x => x.ToUnitValue());
                
                return (s_l, bar, calc, cSource);
            })
            .ToList();
    }

    /// <summary>
    /// Applies the same rule as CoverReading.Utilization: provided cover of zero or less yields
    /// infinity, so that layer is picked as worst.
    /// </summary>
    private static double Utilization(Length required, Length provided) =>
        provided > Length.Zero ? required / provided : double.PositiveInfinity;
}
