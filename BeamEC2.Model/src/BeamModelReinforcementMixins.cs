using System.Collections.Generic;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Utilities;
using UnitsNet;

namespace BeamEC2.Model;

/// <summary>
/// Builds the reinforcement of one edge of the beam at a position from the model's longitudinal
/// option, and the layer depths the designer starts from.
/// </summary>
public static class BeamModelReinforcementMixins
{
    public static CrossSectionReinforcement CreateLowerEdgeReinforcement(this BeamModel beam, XKey xKey) =>
        CreateEdgeReinforcement(beam, xKey, isUpperEdge: false);

    public static CrossSectionReinforcement CreateUpperEdgeReinforcement(this BeamModel beam, XKey xKey) =>
        CreateEdgeReinforcement(beam, xKey, isUpperEdge: true);

    public static CrossSectionReinforcement CreateLowerEdgeReinforcement(this BeamModel beam, Length x) =>
        beam.CreateLowerEdgeReinforcement(XKey.Center(x));

    /// <summary>
    /// Stirrups of the material's shear diameter are assumed when designing with shear
    /// reinforcement, none otherwise.
    /// </summary>
    public static Length GetDesignShearDiameter(this BeamModel beam, bool designWithShearReinforcement) =>
        designWithShearReinforcement ? beam.ConcreteMaterial.Shear_Diameter : Length.Zero;

    /// <summary>
    /// Centre of the first layer from the edge: the bar cover (including the stirrup) plus half the
    /// edge's bar diameter.
    /// </summary>
    public static Length GetFirstLayerDistanceToEdge(this BeamModel beam, bool upper, Length designShearDiameter)
    {
        var layout = upper
            ? beam.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters
            : beam.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters;

        return beam.ConcreteMaterial.GetRequiredBarCover(upper, layout.ReinforcementDiameter, designShearDiameter)
               + 0.5 * layout.ReinforcementDiameter;
    }

    private static CrossSectionReinforcement CreateEdgeReinforcement(BeamModel beam, XKey xKey, bool isUpperEdge)
    {
        var section = beam.GetSectionAtX(xKey);
        var calculations = isUpperEdge ? section.UpperEdgeTensionCalculations : section.LowerEdgeTensionCalculations;
        var option = beam.LongitudinalReinforcementOption;
        IReadOnlyCollection<LongitudinalReinforcementGroup> upperGroups = option?.UpperEdgeReinforcementGroups ?? [];
        IReadOnlyCollection<LongitudinalReinforcementGroup> lowerGroups = option?.LowerEdgeReinforcementGroups ?? [];
        var layout = isUpperEdge
            ? beam.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters
            : beam.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters;
        var shearDiameter = beam.ShearReinforcementOption?.GetReinforcementGroup(xKey)?.Diameter ?? Length.Zero;

        return LongitudinalReinforcementOption.GetReinforcement(
            xKey.X,
            section.Height,
            z => calculations.ReinforcementWidth(z).Result,
            shearDiameter,
            isUpperEdge ? upperGroups : lowerGroups,
            isUpperEdge ? lowerGroups : upperGroups,
            beam.ConcreteMaterial,
            layout.ActualCover,
            isUpperEdge,
            section is SlabStripSection);
    }
}
