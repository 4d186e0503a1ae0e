/*
 * Turns numbers entered in the user's pressure unit into Pressure values for a custom concrete
 * quality. Each setter reads the current material, builds a new quality with UpdateWith, wraps it
 * in an updated material and passes that to RefreshModel.
 */
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Material.Concrete.ConcreteQuality;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Helpers;
using UnitsNet;

namespace BeamEC2.WPF.ViewModels.Material;

public partial class MaterialViewModel : ValidatableViewModelBase
{
    /// <summary>
    /// Supplies the pressure unit used both to read incoming values and to report them back.
    /// </summary>
    private readonly SettingsService _settingsService;

#region Props Refreshing Model

    private void SetMeanCompressionStrength(double value)
    {
        var material = ModelService.BeamModel.ConcreteMaterial;
        // The cast throws if the selected quality is not ConcreteCustom.
        var concrete = (ConcreteCustom)ModelService.BeamModel.ConcreteMaterial.ConcreteQuality;
        var newConrete = concrete.UpdateWith(
            meanCompressionStrength: Pressure.From(
                value,
                _settingsService.PressureUnit));
        ModelService.RefreshModel(concreteMaterial: material.UpdateWith(concreteQuality: newConrete));
    }

    /// <summary>
    /// Reverses the conversion the setters apply.
    /// </summary>
    private double ToPressureUnit(Pressure x) => x.As(_settingsService.PressureUnit);

    private void SetCompressiveHardeningTailLimit(double value)
    {
        var material = ModelService.BeamModel.ConcreteMaterial;
        var concrete = (ConcreteCustom)ModelService.BeamModel.ConcreteMaterial.ConcreteQuality;
        var newConrete = concrete.UpdateWith(
            compressiveHardeningTailLimit: Pressure.From(
                value,
                _settingsService.PressureUnit));
        ModelService.RefreshModel(concreteMaterial: material.UpdateWith(concreteQuality: newConrete));
    }

#endregion
}
