using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Material.Concrete.ConcreteQuality;
using BeamEC2.Core.Material.Concrete.CreepShrinkage;
using BeamEC2.Core.Material.Concrete.ExposureClass;
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using BeamEC2.Model;
using BeamEC2.Model.CO2;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Helpers;
using Material = BeamEC2.Core.Material;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Unit = System.Reactive.Unit;
using UnitsNet;
using UnitsNet.Units;
using System.Windows;
using System.Windows.Controls;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Utilities.Extensions;

namespace BeamEC2.WPF.ViewModels.Material;

/// <summary>
/// ViewModel for concrete and reinforcement material configuration.
/// Manages concrete quality selection, reinforcement steel grades, and anchorage lengths for rebar
/// according to EN 1992-1-1 (Eurocode 2).
/// </summary>
public partial class MaterialViewModel : ValidatableViewModelBase
{
    /// <summary>
    /// Pushes the given yield strength in megapascal as the shear reinforcement yield strength
    /// of the current <see cref="ConcreteMaterial"/> to the <see cref="ModelService"/>.
    /// </summary>
    private void UpdateModelService(double value)
    {
        // Casts the shear reinforcement quality to ReinforcementCustom, so this only holds while a
        // custom steel is selected; any other quality type throws InvalidCastException here. The
        // value is read as megapascal, so 500 becomes a yield strength of 500 MPa.
        ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial.UpdateWith(shearReinforcementQuality: ((ReinforcementCustom)ModelService.BeamModel.ConcreteMaterial.ShearReinforcementQuality).UpdateWith(fyk: Pressure.From(value, PressureUnit.Megapascal))));

    }

    /// <summary>
    /// Keeps the given cache of diameters in sync with the unique diameters found in the
    /// concrete material, the longitudinal reinforcement option and the shear reinforcement option.
    /// </summary>
    private IDisposable ProduceDiameterAnchorage(ISourceCache<Length, double> cache)
    {
        // CombineLatest emits nothing until each of the three properties has produced a value,
        // then recomputes the full diameter set whenever any one of them changes.
        return Observable.CombineLatest(
                ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial),
                ModelService.WhenAnyValue(x => x.BeamModel.LongitudinalReinforcementOption),
                ModelService.WhenAnyValue(x => x.BeamModel.ShearReinforcementOption),
                (material, longReinf, shearReinf) =>
                {
                    return GetUniqueDiameters(material, longReinf, shearReinf);
                })
            .Subscribe(diameters =>
            {
                // EditDiff compares the new set with the cached items and only adds or removes the
                // differences, so view models bound to unchanged diameters survive a model
                // refresh. With a cache holding 12 and 16 mm and a new set of 12 and 20 mm, only
                // 16 is removed and 20 added.
                cache.EditDiff(diameters, EqualityComparer<Length>.Default);
            });
    }

    /// <summary>
    /// Creates a new <see cref="DiameterAnchorageViewModel"/> from a <see cref="Length"/>.
    /// </summary>
    /// <param name="diameter">The <see cref="Length"/> representing the diameter.</param>
    private DiameterAnchorageViewModel CreateAnchorage(Length diameter) =>
        new(diameter, this);

    /// <summary>
    /// Looks up the global warming potential of the given <see cref="IConcreteQuality"/> from the
    /// <see cref="CO2Service"/>, using the Norwegian low carbon class or the Swedish climate database
    /// depending on the national annex, and pushes it to the <see cref="ModelService"/> when found.
    /// </summary>
    private Unit UpdateCO2(IConcreteQuality quality, Lavkarbonklasse lavkarbonklasse, BoverketsKlimatdatabas boverketsKlimatdatabas)
    {
        // Any national annex other than NorwegianNationalAnnex2018 falls through to the Swedish
        // database, so the Swedish lookup is the default branch.
        var value = ModelService.BeamModel.ConcreteMaterial.NationalAnnex is NorwegianNationalAnnex2018
            ? CO2Service.GetGWP_Norwegian(quality, lavkarbonklasse)
            : CO2Service.GetGWP_Swedish(quality, boverketsKlimatdatabas);

        // A null result from the lookup leaves the existing global warming potential unchanged
        // instead of overwriting it.
        if (value != null)
            ModelService.RefreshModel(concrete: ModelService.BeamModel.ConcreteMaterial.UpdateWith(concreteCO2Factor: value.Value));

        // Returns Unit so the method can be used as a projection in a reactive pipeline.
        return Unit.Default;
    }

    /// <summary>
    /// Searches for an index using binary search to find to correct place to insert the 
    /// <see cref="ConcreteViewModel"/> in the <see cref="ConcreteQualities"/> rather than add and then sort.
    /// <example>
    /// For example:
    /// <code>
    /// ConcreteQualities.Insert(FindIndex(item), item);
    /// </code>
    /// </example>
    /// </summary>
    /// <param name="item">The <see cref="ConcreteViewModel"/> item that will replace the correct place in the <see cref="ConcreteQualities"/>.
    /// In this method is the <see cref="ConcreteViewModel.Name"/> used to look for the correct place.</param>
    private int FindIndex(ConcreteViewModel item)
    {
        var min = 0;
        // max starts at Count, not Count - 1, so a name sorting after every item yields Count and
        // the item is appended.
        var max = ConcreteQualities.Count;
        while (min < max)
        {
            // min and max stay within the list size, so the midpoint sum cannot overflow.
            var mid = (min + max) / 2;

            // Ordinal comparison orders by character code, so "C8/10" sorts after "C50/60". The
            // list must already be ordered with this same comparison for the search to hold.
            if (string.Compare(ConcreteQualities[mid].Name, item.Name, StringComparison.Ordinal) < 0)
                min = mid + 1;
            else
                max = mid;
        }

        // On equal names this is the first matching position, so a duplicate is inserted before
        // the existing entries.
        return min;
    }

    /// <summary>
    /// Used to filter the <see cref="ConcreteViewModel"/>,
    /// if it is your current <see cref="ConcreteQuality"/> don't include it, yourself, in the list.
    /// Or else, throws exception when trying to remove yourself from the <see cref="ConcreteQualities"/>,
    /// because you are the <see cref="ConcreteQuality"/>.
    /// </summary>
    private bool Filter(ConcreteViewModel x) => ConcreteQuality != x;
}
