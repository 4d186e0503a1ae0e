/*
 * Computes the effective depth d of a concrete section from its height and the position of its
 * tension reinforcement. Each result is a Calculation that carries the value together with its
 * symbol, LaTeX formula and substituted values for reporting. The first overload picks the bar
 * diameter, cover and spacings from a reinforcement description. The second lays the required
 * steel area out as rows of equal bars. The third takes d as the height minus the area-weighted
 * centroid of those layers. Inputs that cannot be laid out return an Error with a message.
 */
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Reporting;
using UnitsNet;
using UnitsNetMixins = BeamEC2.Utilities.Extensions.UnitsNetMixins;
using StringMixins = BeamEC2.Utilities.Extensions.StringMixins;
using DoubleMixins = BeamEC2.Utilities.Extensions.DoubleMixins;
using BeamEC2.Core.Material.Concrete;
using MathNet.Numerics;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;

namespace BeamEC2.Core.Calculators;

public static class EffectiveHeightCalculator
{
    /// <summary>
    /// Values from the cross-section reinforcement are used first. A null diameter or edge cover,
    /// or an unsuccessful spacing calculation, falls back to the layout parameters. Side cover has
    /// no fallback.
    /// </summary>
    public static Calculation<Length> GetEffectiveHeight(Length width,
                                                         Length height,
                                                         Area As,
                                                         CrossSectionReinforcement crossSectionReinforcement,
                                                         ReinforcementLayoutParameters reinforcementLayoutParameters,
                                                         bool isSlabStripSection)
    {
        return GetEffectiveHeight(width,
                                  height,
                                  As,
                                  crossSectionReinforcement.MaxDiameter ?? reinforcementLayoutParameters.ReinforcementDiameter,
                                  crossSectionReinforcement.MinimumEdgeCover ?? reinforcementLayoutParameters.ActualCover,
                                  crossSectionReinforcement.SideCover,
                                  crossSectionReinforcement.MinimumBarCenterSpacing.WasSuccessful ? crossSectionReinforcement.MinimumBarCenterSpacing.Result : reinforcementLayoutParameters.ActualBarCenterSpacing,
                                  crossSectionReinforcement.MinimumLayerCenterSpacing.WasSuccessful ? crossSectionReinforcement.MinimumLayerCenterSpacing.Result : reinforcementLayoutParameters.ActualLayerCenterSpacing,
                                  isSlabStripSection);
    }

    public static Calculation<Length> GetEffectiveHeight(Length width, Length height, Area As, Length phi_l, Length edgeCover, Length sideCover, Length sx, Length sy, bool isSlabStripSection)
    {
        // The height must hold at least the edge cover plus one bar diameter, otherwise an error
        // is returned.
        if (height < edgeCover + phi_l)
            return Calculation<Length>.Error(default, "Could not calculate the effective height d. The cross-sectional height is not sufficient for the amount of required reinforcement layers.");

        // A zero, negative or near-zero area (within 0.1 mm²) skips the layout and puts a single
        // bar centre at c + 0.5·φ from the edge. This test runs before the diameter check, so it
        // succeeds even when φ is not positive.
        if (As <= Area.Zero || Precision.AlmostEqual(As.SquareMillimeters, 0, maximumAbsoluteError: 0.1))
        {
            var d = height - edgeCover - 0.5 * phi_l;
            return Calculation<Length>.Success(d,
                                               @$"d",
                                               $@"h - c - \phi{"w".Sub()} - 0.5 \cdot \phi",
                                               $@"{height.ToUnitValue().ToLaTeX()} - {edgeCover.ToUnitValue().ToLaTeX()} - 0.5 \cdot {phi_l.ToUnitValue().ToLaTeX()}",
                                               x => x.ToUnitValue()
            );
        }

        if (phi_l <= Length.Zero)
        {
            return Calculation<Length>.Error(default, "Could not calculate the effective height d. Reinforcement diameter must be positive.");
        }

        // hRequired is the horizontal distance between the centres of the outer bars. For example,
        // width 300 mm, side cover 40 mm and φ 20 mm give 300 − 80 − 20 = 200 mm. If this is
        // smaller than one diameter, no row fits.
        var hRequired = width - 2 * sideCover - phi_l;
        if (hRequired < phi_l)
            return Calculation<Length>.Error(default, "Could not calculate the effective height d. Too high concrete cover to fit any reinforcement, increase cross-sectional width or decrease concrete cover.");

        // make layers
        Area IndividualBarArea = Math.PI * phi_l * phi_l / 4.0;
        // Beams count whole bars. With 200 mm between the outer centres and sx = 50 mm, a row
        // holds 5 bars, and 2000 mm² of φ20 bars (314 mm² each) needs ceil(6.37) = 7 bars. Slab
        // strips keep fractional counts, for example 1000/200 = 5.0 bars per row.
        var barsPerRow = isSlabStripSection ? width / sx : (int)(hRequired / sx) + 1;
        var barCount = isSlabStripSection ? As / IndividualBarArea : (int)Math.Ceiling(As / IndividualBarArea);
        // Every layer except the last is full. For example, 7 bars at 5 per row give ceil(1.4) − 1
        // = 1 full layer, and 10 bars also give 1 full layer, leaving a last layer of 5.
        var filledLayersCount = (int)Math.Ceiling(barCount / barsPerRow) - 1;
        List<ReinforcementLayer> layers = [];
        for (int i = 0; i < filledLayersCount; i++)
        {
            layers.Add(new ReinforcementLayer(barsPerRow, phi_l, edgeCover + 0.5 * phi_l + i * sy, 1));
        }

        // add filling layer
        var fillingBars = barCount - filledLayersCount * barsPerRow;
        // The remaining bars sit one spacing sy further in than the last full layer. With no full
        // layers they sit at c + 0.5·φ.
        layers.Add(new ReinforcementLayer(fillingBars, phi_l, edgeCover + 0.5 * phi_l + filledLayersCount * sy, 1));

        return GetEffectiveHeight(height, layers);
    }

    public static Calculation<Length> GetEffectiveHeight(
        Length height,
        IReadOnlyCollection<ReinforcementLayer> reinforcementLayers)
    {
        // With a single layer, d is the height minus that layer's distance from the edge.
        if (reinforcementLayers.Count == 1)
        {
            var layer = reinforcementLayers.Single();
            var d = height - layer.DistanceToEdge;
            return Calculation<Length>.Success(d,
                                               @$"d",
                                               "h - z",
                                               height.ToUnitValue().ToLaTeX() + " - " + layer.DistanceToEdge.ToUnitValue().ToLaTeX(),
                                               x => x.ToUnitValue()
            );
        }

        // With several layers, the distances are averaged with each layer's Area in mm² as the
        // weight. The resulting centroid z is subtracted from the height.
        double sum_A_z = reinforcementLayers.Sum(x => x.Area.SquareMillimeters * x.DistanceToEdge.Millimeters);
        double sum_A = reinforcementLayers.Sum(x => x.Area.SquareMillimeters);
        var d2 = height - (sum_A_z / sum_A).Millimeters();
        return Calculation<Length>.Success(d2,
                                           @$"d",
                                           $@"h - \frac{{ \sum \left( A{"s,i".Sub()} \cdot z{"i".Sub()} \right) }}{{ \sum A{"s".Sub()} }}",
                                           $@"{height.ToUnitValue().ToLaTeX()} - \frac{{ {sum_A_z.RoundToDisplayStringLatex()} }}{{ {sum_A.RoundToDisplayStringLatex()} }}",
                                           x => x.ToUnitValue()
        );
    }
}
