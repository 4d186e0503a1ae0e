/*
 * Turns a typed-in number into a model change: each setter reads it in the pressure unit chosen in
 * settings, updates the custom reinforcement quality on the current concrete material, and passes
 * the new material to ModelService.RefreshModel.
 */
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using BeamEC2.Model.Service;
using UnitsNet;
using UnitsNet.Units;

namespace BeamEC2.WPF.ViewModels.Material;

public partial class MaterialViewModel : ValidatableViewModelBase
{
    /// <summary>
    /// Supplies the unit for incoming values, so 500 becomes 500 MPa when megapascal is selected.
    /// </summary>
    private readonly SettingsService _settingsService;

    private void ChangeLongitudinalReinforcementQuality(double value)
    {
        // The cast throws InvalidCastException unless the longitudinal quality is a
        // ReinforcementCustom.
        ModelService.RefreshModel(
            concreteMaterial: ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                default,
                ((ReinforcementCustom)ModelService
                        .BeamModel.ConcreteMaterial
                        .LongitudinalReinforcementQuality)
                    .UpdateWith(Pressure.From(value, _settingsService.PressureUnit))));
    }


    /// <summary>
    /// The value is read in the pressure unit currently chosen in settings.
    /// </summary>
    private void ChangeFywk(double value)
    {
        // Same cast rule applies to the shear quality; other material properties are left to
        // UpdateWith's defaults.
        ModelService.RefreshModel(
            concreteMaterial: ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                shearReinforcementQuality: ((ReinforcementCustom)ModelService
                        .BeamModel.ConcreteMaterial
                        .ShearReinforcementQuality)
                    .UpdateWith(Pressure.From(value, _settingsService.PressureUnit))));
    }
}
