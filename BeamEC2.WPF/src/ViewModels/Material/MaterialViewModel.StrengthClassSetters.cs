/*
 * Pushes edited material values into the beam model: each setter builds an updated concrete
 * material with UpdateWith and passes it to ModelService.RefreshModel, converting pressures with
 * the unit chosen in settings.
 */
using System.Reactive;
using System.Reactive.Linq;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Helpers;
using ReactiveUI;
using Splat;
using UnitsNet;
using UnitsNet.Units;

namespace BeamEC2.WPF.ViewModels.Material;

public partial class MaterialViewModel : ValidatableViewModelBase
{
    private readonly SettingsService _settingsService;

    private void SetConcreteMeanStrength(double value)
    {
        ModelService.RefreshModel(concreteMaterial: ModelService.BeamModel.ConcreteMaterial.UpdateWith(strengthClass: value));
    }

    private void SetConcreteAgingCoefficient(double value)
    {
        ModelService.RefreshModel(concreteMaterial: ModelService.BeamModel.ConcreteMaterial.UpdateWith(acceleratedHardeningCoefficient: value));
    }

    /// <summary>
    /// Reads a Pressure as a plain number in the settings unit, the same unit Pressure.From uses
    /// below, so values round-trip.
    /// </summary>
    private double GetValueFromPressure(Pressure x) => x.As(_settingsService.PressureUnit);

    private void UpdateModelWithShearReinforcement(double value)
    {
        // Needs the current shear reinforcement quality to be ReinforcementCustom; otherwise the
        // as-cast yields null and the UpdateWith call throws.
        ModelService.RefreshModel(concreteMaterial: ModelService.BeamModel.ConcreteMaterial
            .UpdateWith(shearReinforcementQuality: (ModelService.BeamModel.ConcreteMaterial.ShearReinforcementQuality as ReinforcementCustom)!
                .UpdateWith(strength: Pressure.From(value, _settingsService.PressureUnit))));
    }
}
