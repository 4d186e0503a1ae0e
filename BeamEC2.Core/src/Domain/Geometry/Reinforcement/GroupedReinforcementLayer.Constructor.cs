using BeamEC2.Core.Reporting;
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Core.Domain.Geometry.Reinforcement;

public readonly partial struct GroupedReinforcementLayer
{
    /// <summary>
    /// Joins the layers that share one distance to the edge into a row. In a beam the bars are
    /// spread evenly between the side covers and stirrups, so the centre spacing is
    /// (b − 2·(c_side + φ_w) − φ_max) / (n − 1); a row of one bar has no neighbour and gets the whole
    /// free width. In a slab strip the bars are spread over the width, so the spacing is b / n.
    /// </summary>
    public GroupedReinforcementLayer(IGrouping<Length, ReinforcementLayer> layers, CrossSectionReinforcement reinforcement)
    {
        DistanceToEdge = layers.Key;
        ReinforcementLayers = layers.ToArray();
        NumberOfBars = ReinforcementLayers.Sum(layer => layer.NumberOfBars);
        _numberOfAnchoredBars = ReinforcementLayers.Sum(layer => layer.NumberOfBars * layer.BondFactor.Result);
        MaxDiameter = ReinforcementLayers.Max(layer => layer.Diameter);

        var width = reinforcement.Width(DistanceToEdge);
        if (reinforcement.IsSlab)
        {
            ActualBarSpacing = Calculation<Length>.Success(width / NumberOfBars,
                $"s{"bar,center".Sub()}",
                @"\frac{ b }{ n }",
                $@"\frac{{ {width.ToUnitValue().ToLaTeX()} }}{{ {NumberOfBars.RoundToDisplayStringLatex(0, 2)} }}",
                x => x.ToUnitValue());
        }
        else
        {
            var sides = reinforcement.SideCover + reinforcement.ShearDiameter;
            ActualBarSpacing = Calculation<Length>.Success((width - 2 * sides - MaxDiameter) / Math.Max(NumberOfBars - 1, 1),
                $"s{"bar,center".Sub()}",
                $@"\frac{{ b - 2 \cdot \left( c{"side".Sub()} + \phi{"w".Sub()} \right) - \phi{"max".Sub()} }}{{ n - 1 }}",
                $@"\frac{{ {width.ToUnitValue().ToLaTeX()} - 2 \cdot \left( {reinforcement.SideCover.ToUnitValue().ToLaTeX()} + {reinforcement.ShearDiameter.ToUnitValue().ToLaTeX()} \right) - {MaxDiameter.ToUnitValue().ToLaTeX()} }}{{ {NumberOfBars.RoundToDisplayStringLatex(0, 2)} - 1 }}",
                x => x.ToUnitValue());
        }

        VisualizationBarSpacing = ActualBarSpacing.Result;
    }
}
