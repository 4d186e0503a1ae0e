using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Helpers;
using UnitsNet;

namespace BeamEC2.WPF.ViewModels.Reinforcement;

public static class ReinforcementServiceExtensions
{
    /// <summary>
    /// Replaces a shear reinforcement group of the beam's shear option by the same group with the
    /// given extent, diameter and spacing, and updates the option's steel weight.
    /// </summary>
    public static void ChangeGroup(this ReinforcementService reinforcementService, ShearReinforcementGroup group,
        Length x0, Length x1, Length diameter, Length spacing)
    {
        var beam = Locator.Current.GetService<ModelService>()!.BeamModel;
        var option = beam.ShearReinforcementOption!.ReplaceReinforcementGroup(
            group.UpdateWith(spacing: spacing, diameter: diameter, x0: x0, x1: x1));
        reinforcementService.UpdateReinforcementOption(option.UpdateWith(steelWeight: beam.GetSteelWeight(option.ReinforcementGroups)));
    }
}
