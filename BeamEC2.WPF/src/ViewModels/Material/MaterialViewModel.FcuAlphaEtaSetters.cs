/*
 * Pushes values edited in the UI into the beam model's concrete material. Each setter builds a new
 * material with UpdateWith and passes it to ModelService.RefreshModel. Pressures are read and
 * shown in the settings pressure unit.
 */
using ZalroNo.Desktop;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Material.Concrete.ConcreteQuality;
using BeamEC2.Core.Material.Concrete.CreepShrinkage;
using BeamEC2.Core.Material.Concrete.ExposureClass;
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Helpers;
using BeamEC2.WPF.Views.Base;
using BeamEC2.WPF.Views.Material;
using UnitsNet;

namespace BeamEC2.WPF.ViewModels.Material
{
    public partial class MaterialViewModel : ValidatableViewModelBase
    {
        /// <summary>
        /// Holds the pressure unit shared by SetFcu and ToPressureUnit; being readonly, it is set
        /// at construction.
        /// </summary>
        private readonly SettingsService _settingsService;

        private void SetFcu(
            double value)
        {
            // The incoming value is read in the user's settings pressure unit, and the
            // cast assumes the current concrete quality is ConcreteCustom; any other quality type
            // throws InvalidCastException.
            ModelService.RefreshModel(concreteMaterial: ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                conreteQuality: ((ConcreteCustom)ModelService.BeamModel.ConcreteMaterial.ConcreteQuality)
                    .UpdateWith(fcu: UnitsNet.Pressure.From(value, _settingsService.PressureUnit))));
        }

        private void SetApplicationFactorAlpha(
          double value)
        {
            // Alpha is passed on as a plain number, with no unit conversion or range check here.
            ModelService.RefreshModel(concreteMaterial: ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                applicationFactorAlpha: value));
        }

        private void SetEta(
            double value)
        {
            // Eta is likewise passed as a plain number with no conversion or check.
            ModelService.RefreshModel(concreteMaterial: ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                eta: value));
        }

        private double ToPressureUnit(
            Pressure x)
        {
            // Reverses SetFcu's Pressure.From: 30 MPa with the setting in MPa gives 30, which
            // SetFcu would read back unchanged.
            return x.As(_settingsService.PressureUnit);
        }
    }
}
