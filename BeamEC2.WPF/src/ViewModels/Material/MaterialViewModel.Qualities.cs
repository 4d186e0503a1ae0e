/*
 * Exposes the beam's material choices for binding: the concrete and steel quality selections, the
 * stated ductility class, and the upper edge relative anchorage length. Each setter builds a new
 * concrete material from ModelService.BeamModel.ConcreteMaterial through UpdateWith, passing only
 * the changed value wrapped in Optional. It then hands the result to ModelService.RefreshModel.
 * Quality getters return the stored view-model, while the other getters read the current model, so
 * they show whatever the last refresh produced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Material.Concrete.ConcreteQuality;
using BeamEC2.Core.Material.Concrete.CreepShrinkage;
using BeamEC2.Core.Material.Concrete.ExposureClass;
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Helpers;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace BeamEC2.WPF.ViewModels.Material;

public partial class MaterialViewModel : ValidatableViewModelBase
{
    /// <summary>
    /// These fields keep the selected view-model; the model receives only its Concrete or Steel, so
    /// the setters need a non-null value.
    /// </summary>
    private ConcreteViewModel _concreteQuality;
    private SteelViewModel _longitudinalReinforcementQuality;
    private SteelViewModel _shearReinforcementQuality;

    public List<OutputVariable> ConcreteOutputVariables { get; }
    public List<OutputVariable> LongitudinalReinforcementOutputVariables { get; }
    public List<OutputVariable> ShearReinforcementOutputVariables { get; }

    public ObservableCollection<ConcreteViewModel> ConcreteQualities { get; }
    public ObservableCollection<SteelViewModel> ReinforcementQualities { get; }

    public ConcreteViewModel ConcreteQuality
    {
        get => _concreteQuality;
        set
        {
            _concreteQuality = value;
            ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial
                .UpdateWith(concreteQuality: new Optional<IConcreteQuality>(value.Concrete)));
        }
    }
    public SteelViewModel LongitudinalReinforcementQuality
    {
        get => _longitudinalReinforcementQuality;
        set
        {
            _longitudinalReinforcementQuality = value;
            ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial
                .UpdateWith(longitudinalReinforcementQuality: new Optional<IReinforcementQuality>(value.Steel)));
        }
    }

    /// <summary>
    /// "Not stated" carries a null class so the getter's Single finds a match when the model has no
    /// stated ductility class. Each class appears once, which keeps Single from throwing.
    /// </summary>
    public IReadOnlyList<DuctilityClassChoice> DuctilityClassChoices { get; } =
    [
        new("Not stated", null),
        new("A", DuctilityClass.A),
        new("B", DuctilityClass.B),
        new("C", DuctilityClass.C),
    ];

    public DuctilityClassChoice StatedDuctilityClass
    {
        get => DuctilityClassChoices.Single(choice =>
            choice.DuctilityClass == ModelService.BeamModel.ConcreteMaterial.StatedDuctilityClass);
        set
        {
            // A null selection leaves the model unchanged; choosing "Not stated" is how the class
            // is cleared.
            if (value is null)
                return;

            ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial
                .UpdateWith(statedDuctilityClass: new Optional<DuctilityClass?>(value.DuctilityClass)));
        }
    }
    public SteelViewModel ShearReinforcementQuality
    {
        get => _shearReinforcementQuality;
        set
        {
            _shearReinforcementQuality = value;
            ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial
                .UpdateWith(shearReinforcementQuality: new Optional<IReinforcementQuality>(value.Steel)));
        }
    }

    public double Ue_RelativeAnchorageLength
    {
        // Reads the model's computed relative length, so it can differ from what was entered.
        get => ModelService.BeamModel.ConcreteMaterial.Ue_ActualRelativeAnchorageLength.Result;
        set
        {
            // The input is relative to bar diameter: entering 40 with a 16 mm upper edge diameter
            // stores 640 mm as the user-defined length.
            ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial
                .UpdateWith(ue_userdefinedAnchorageLength: new Optional<UnitsNet.Length>(value * ModelService.BeamModel.ConcreteMaterial.UpperEdgeReinforcementLayoutParameters.ReinforcementDiameter)));
        }
    }

    public ModelService ModelService { get; }
}
