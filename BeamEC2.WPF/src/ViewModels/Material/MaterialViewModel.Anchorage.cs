/*
 * Exposes the beam's concrete anchorage-length settings to the view and keeps them in step with
 * the model: getters read the current ConcreteMaterial from ModelService, and setters build a
 * changed copy with UpdateWith and pass it to RefreshModel. Relative lengths are turned into
 * absolute ones by multiplying by the matching edge's reinforcement diameter. A helper gathers the
 * distinct bar diameters from the material and the optional reinforcement options, sorted
 * ascending. Another helper converts pressures into the unit held by the settings service.
 */
#nullable enable
using System.Collections.ObjectModel;
using System.Reactive;
using System.Windows.Controls;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Material.Concrete.CreepShrinkage;
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using BeamEC2.Core.Reporting;
using BeamEC2.Model.CO2;
using BeamEC2.Model.Service;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using UnitsNet;

namespace BeamEC2.WPF.ViewModels.Material;

public partial class MaterialViewModel : ValidatableViewModelBase
{
    private readonly SettingsService _settingsService;
    private readonly ReadOnlyObservableCollection<DiameterAnchorageViewModel> _diameterAnchorages;

    public Length Ue_AbsoluteAnchorageLength
    {
        // The model's actual absolute length is cast to Length for binding; writing a value stores
        // it as the upper edge's user-defined length.
        get => (Length)ModelService.BeamModel.ConcreteMaterial.Ue_ActualAbsoluteAnchorageLength;
        set => ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial.UpdateWith(ue_userdefinedAnchorageLength: value));
    }

    public double Le_RelativeAnchorageLength
    {
        get => ModelService.BeamModel.ConcreteMaterial.Le_ActualRelativeAnchorageLength.Result;
        // The relative value is scaled by the lower-edge bar diameter, so 40 with a 16 mm bar
        // stores 640 mm.
        set => ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial.UpdateWith(le_userdefinedAnchorageLength: value * ModelService.BeamModel.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters.ReinforcementDiameter));
    }

    public Length Le_AbsoluteAnchorageLength
    {
        get => (Length)ModelService.BeamModel.ConcreteMaterial.Le_ActualAbsoluteAnchorageLength;
        set => ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial.UpdateWith(le_userdefinedAnchorageLength: value));
    }

    /// <summary>
    /// The equation lines come from the relative anchorage result, not the absolute one.
    /// </summary>
    public IReadOnlyCollection<LatexEquationLine> Ue_AnchorageLatexEquations
        => ModelService.BeamModel.ConcreteMaterial.Ue_ActualRelativeAnchorageLength.LatexEquationLines;

    public IReadOnlyCollection<LatexEquationLine> Le_AnchorageLatexEquations
        => ModelService.BeamModel.ConcreteMaterial.Le_ActualRelativeAnchorageLength.LatexEquationLines;

    public bool CalculateAnchorageLengthAuto
    {
        get => ModelService.BeamModel.ConcreteMaterial.CalculateAnchorageLengthAuto;
        set => ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial.UpdateWith(calculateAnchorageLengthAuto: value));
    }

    /// <summary>
    /// The getter reports only the upper edge, but the setter writes both edges, each scaled by its
    /// own diameter: 40 with 12 mm upper and 20 mm lower bars stores 480 mm and 800 mm.
    /// </summary>
    public double RelativeAnchorageLength
    {
        get => ModelService.BeamModel.ConcreteMaterial.Ue_ActualRelativeAnchorageLength.Result;
        set => ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial.UpdateWith(
            ue_userdefinedAnchorageLength: value * ModelService.BeamModel.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters.ReinforcementDiameter,
            le_userdefinedAnchorageLength: value * ModelService.BeamModel.ConcreteMaterial.LowerEdgeReinforcementLayoutParameters.ReinforcementDiameter));
    }

    public ReadOnlyObservableCollection<DiameterAnchorageViewModel> DiameterAnchorages => _diameterAnchorages;
    public ReactiveCommand<StackPanel, Unit> CopyToClipboardCommand { get; }
    [Reactive] public Lavkarbonklasse Lavkarbonklasse { get; set; }
    [Reactive] public BoverketsKlimatdatabas BoverketsKlimatdatabas { get; set; }
    /// <summary>
    /// With ReactiveUI.Fody, these read-only properties take their values from observables, not
    /// from setters.
    /// </summary>
    [ObservableAsProperty] public bool IsStatedDuctilityClassVisible { get; }
    [ObservableAsProperty] public bool IsLavkarbonklasseVisible { get; }
    [ObservableAsProperty] public bool IsBoverketsKlimatdatabasVisible { get; }
    public Dictionary<string, ConcreteViewModel> ConcreteViewModels { get; }

    /// <summary>
    /// Returns each diameter once, ascending by millimetres, so diameters 16, 12, 8 and 12 give 8,
    /// 12, 16. The shear diameter is read only from the upper-edge parameters.
    /// </summary>
    private List<Length> GetUniqueDiameters(ConcreteMaterial material, LongitudinalReinforcementOption? longReinf,
        ShearReinforcementOption? shearReinf)
    {
        var hashSet = new HashSet<Length>
        {
            material.UpperEdgeReinforcementLayoutParameters.ReinforcementDiameter,
            material.LowerEdgeReinforcementLayoutParameters.ReinforcementDiameter,
            material.UpperEdgeReinforcementLayoutParameters.ShearDiameter
        };

        // A null option adds nothing, so the result always holds at least the material's own
        // diameters.
        if (longReinf is not null)
        {
            foreach (LongitudinalReinforcementGroup longReinfReinforcementGroup in longReinf.ReinforcementGroups)
            {
                hashSet.Add(longReinfReinforcementGroup.Diameter);
            }
        }

        if (shearReinf is not null)
        {
            foreach (ShearReinforcementGroup shearReinfReinforcementGroup in shearReinf.ReinforcementGroups)
            {
                hashSet.Add(shearReinfReinforcementGroup.Diameter);
            }
        }

        return hashSet.OrderBy(d => d.Millimeters).ToList();
    }

    /// <summary>
    /// The unit is read at each call, so changing the setting affects later conversions.
    /// </summary>
    private double GetPressureValue(Pressure x) => x.As(_settingsService.PressureUnit);
}
