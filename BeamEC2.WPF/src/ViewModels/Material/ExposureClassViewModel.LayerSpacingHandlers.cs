/*
 * Handles edits to the manual free layer spacing at the upper and lower edges. Each handler turns
 * the raw number into a Length in the unit from the settings service and keeps it in a field of
 * the partial class. It then builds a new concrete material with UpdateWith, supplying only that
 * spacing and leaving every other argument at default. Finally it hands the material to
 * ModelService.RefreshModel.
 */
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Helpers;
using BeamEC2.Utilities.ObservableExceptions;
using BeamEC2.WPF.Views.Material;
using Splat;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using UnitsNet;
using static BeamEC2.WPF.ViewModels.Material.MaterialChoosingViewModel;

// ReSharper disable once CheckNamespace
namespace BeamEC2.WPF.ViewModels.Material;

public partial class ExposureClassViewModel : ViewModelBase
{
    private void OnManualFreeLayerSpacingUpperEdgeChanged(double value)
    {
        // The unit is read at the moment of the edit, so 25 with a millimetre setting is stored as
        // 25 mm.
        latestManualFreeLayerSpacingUpperEdge = Length.From(value, _settingsService.LengthUnit);
        ModelService modelService = ModelService;
        Optional<Length> spacing = latestManualFreeLayerSpacingUpperEdge;
        // The spacing is the eleventh argument, which is the upper-edge slot; the lower-edge
        // handler fills the twelfth instead.
        Optional<ConcreteMaterial> material = ModelService.BeamModel.ConcreteMaterial.UpdateWith(
            default, default, default, default,
            default, default, default, default, default, default,
            spacing, default, default,
            default, default,
            default, default, default, default,
            default, default,
            default, default, default, default,
            default, default,
            default, default,
            default);
        // The material goes in RefreshModel's third slot, and the other nine arguments are
        // default.
        modelService.RefreshModel(default, default, material, default, default, default, default, default, default, default);
    }

    private void OnManualFreeLayerSpacingLowerEdgeChanged(double value)
    {
        latestManualFreeLayerSpacingLowerEdge = Length.From(value, _settingsService.LengthUnit);
        ModelService modelService = ModelService;
        Optional<Length> spacing = latestManualFreeLayerSpacingLowerEdge;
        Optional<ConcreteMaterial> material = ModelService.BeamModel.ConcreteMaterial.UpdateWith(
            default, default, default, default,
            default, default, default, default, default, default,
            default, spacing, default,
            default, default,
            default, default, default, default,
            default, default,
            default, default, default, default,
            default, default,
            default, default,
            default);
        modelService.RefreshModel(default, default, material, default, default, default, default, default, default, default);
    }
}
