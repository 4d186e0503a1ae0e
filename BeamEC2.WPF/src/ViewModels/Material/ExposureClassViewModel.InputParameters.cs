/*
 * Exposes the exposure-class inputs of the beam's concrete material as bindable properties that
 * keep no state of their own. Each getter reads the current value from ModelService.BeamModel.
 * Each setter copies the input parameters with one field replaced, folds that copy into new
 * concrete parameters through UpdateWith and passes them to ModelService.RefreshModel. Because
 * nothing is cached here, bindings show new values only once OnMaterialChanged re-raises its
 * notifications. Small helpers turn Length values into plain numbers in the unit chosen in the
 * settings service.
 */
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Extensions;
using ReactiveUI;
using UnitsNet;

namespace BeamEC2.WPF.ViewModels.Material;

public partial class ExposureClassViewModel : ViewModelBase
{
    /// <summary>
    /// Supplies the display length unit for every NumberFrom helper below; the unit is read on each
    /// call rather than stored, so later conversions use whatever the service returns at that time.
    /// </summary>
    private readonly SettingsService _settingsService;

    public ConcreteLifeClass LifeClass
    {
        get => ModelService.BeamModel.ConcreteMaterial.ExposureClassInputParameters.LifeClass;
        // The setter does not change the model in place: the with expression copies the inputs
        // with only LifeClass replaced, and the getter returns the new value only after
        // RefreshModel has put the rebuilt material into BeamModel.
        set
        {
            var exposureClassInputParameters =
                ModelService.BeamModel.ConcreteMaterial.ExposureClassInputParameters with { LifeClass = value };
            var concreteParameters = ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                exposureClassInputParameters: exposureClassInputParameters);
            // Only concrete parameters are handed to RefreshModel here; no other part of the beam
            // model is passed from this setter.
            ModelService.RefreshModel(concrete: concreteParameters);
        }
    }

    public PCKlinker PCKlinker
    {
        get => ModelService.BeamModel.ConcreteMaterial.ExposureClassInputParameters.PCKlinker;
        set
        {
            var exposureClassInputParameters =
                ModelService.BeamModel.ConcreteMaterial.ExposureClassInputParameters with { PCKlinker = value };
            var concreteParameters = ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                exposureClassInputParameters: exposureClassInputParameters);
            ModelService.RefreshModel(concrete: concreteParameters);
        }
    }

    public Korrosionskanslig Korrosionskanslig
    {
        get => ModelService.BeamModel.ConcreteMaterial.ExposureClassInputParameters.Korrosionskanslig;
        set
        {
            var exposureClassInputParameters =
                ModelService.BeamModel.ConcreteMaterial.ExposureClassInputParameters with { Korrosionskanslig = value };
            var concreteParameters = ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                exposureClassInputParameters: exposureClassInputParameters);
            ModelService.RefreshModel(concrete: concreteParameters);
        }
    }

    public StructuralClass StructuralClass
    {
        get => ModelService.BeamModel.ConcreteMaterial.ExposureClassInputParameters.StructuralClass;
        // Follows the same copy, rebuild and refresh order as LifeClass, so StructuralClass
        // changes only through the shared model.
        set
        {
            var exposureClassInputParameters =
                ModelService.BeamModel.ConcreteMaterial.ExposureClassInputParameters with
                {
                    StructuralClass = value
                };
            var concreteParameters = ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                exposureClassInputParameters: exposureClassInputParameters);
            ModelService.RefreshModel(concrete: concreteParameters);
        }
    }

    public double MaxVctEkv
    {
        get => ModelService.BeamModel.ConcreteMaterial.ExposureClassInputParameters.MaxVctEkv;
        // No range check is made here, so any double, including NaN or a negative ratio, is
        // forwarded unless UpdateWith or RefreshModel rejects it.
        set
        {
            var exposureClassInputParameters =
                ModelService.BeamModel.ConcreteMaterial.ExposureClassInputParameters with { MaxVctEkv = value };
            var concreteParameters = ModelService.BeamModel.ConcreteMaterial.UpdateWith(
                exposureClassInputParameters: exposureClassInputParameters);
            ModelService.RefreshModel(concrete: concreteParameters);
        }
    }

    /// <summary>
    /// Re-raises change notifications after the shared model is replaced, since every getter reads
    /// straight from ModelService.BeamModel and keeps no local copy. StructuralClass is in this
    /// list, so its bindings also update when the model is replaced.
    /// </summary>
    private void OnMaterialChanged(ConcreteMaterial material)
    {
        this.RaisePropertyChanged(nameof(UseDifferentUpperAndLower));
        this.RaisePropertyChanged(nameof(IsExposureClassEnforced));
        this.RaisePropertyChanged(nameof(ExposureClass_UpperEdge));
        this.RaisePropertyChanged(nameof(ExposureClass_LowerEdge));
        this.RaisePropertyChanged(nameof(PCKlinker));
        this.RaisePropertyChanged(nameof(LifeClass));
        this.RaisePropertyChanged(nameof(Korrosionskanslig));
        this.RaisePropertyChanged(nameof(MaxVctEkv));
        this.RaisePropertyChanged(nameof(StructuralClass));
    }

    /// <summary>
    /// Returns positive infinity when the length is null or IsNumeric reports false, so a missing
    /// value compares larger than any finite number; otherwise converts to the settings unit, for
    /// example 0.03 m with millimetres selected gives 30.
    /// </summary>
    private double NumberFromNullableLength(Length? x)
    {
        if (x is { } value && value.IsNumeric())
        {
            return value.As(_settingsService.LengthUnit);
        }

        return double.PositiveInfinity;
    }

    /// <summary>
    /// Gives the same result as NumberFromNullableLength for every input.
    /// </summary>
    private double NumberFromNullableLength2(Length? x)
    {
        if (x is { } value && value.IsNumeric())
        {
            return value.As(_settingsService.LengthUnit);
        }

        return double.PositiveInfinity;
    }

    /// <summary>
    /// Converts without any IsNumeric check, so whatever the length holds goes straight into the
    /// unit conversion.
    /// </summary>
    private double NumberFromLength(Length x)
    {
        return x.As(_settingsService.LengthUnit);
    }

    private double NumberFromLength2(Length x)
    {
        return x.As(_settingsService.LengthUnit);
    }

    private double NumberFromLength3(Length x)
    {
        return x.As(_settingsService.LengthUnit);
    }

    /// <summary>
    /// Tests null and IsNumeric in separate steps, yet returns the same values as
    /// NumberFromNullableLength: positive infinity on either failure, otherwise the converted
    /// length.
    /// </summary>
    private double NumberFromNullableLength3(Length? x)
    {
        if (x == null)
        {
            return double.PositiveInfinity;
        }

        if (!x.Value.IsNumeric())
        {
            return double.PositiveInfinity;
        }

        return x.Value.As(_settingsService.LengthUnit);
    }

    /// <summary>
    /// Performs the same conversion as NumberFromLength, reading the same settings unit.
    /// </summary>
    private double NumberFromLength4(Length x)
    {
        return x.As(_settingsService.LengthUnit);
    }

    private double NumberFromLength5(Length x)
    {
        return x.As(_settingsService.LengthUnit);
    }
}
