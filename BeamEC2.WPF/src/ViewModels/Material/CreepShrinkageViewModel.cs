/*
 * Exposes the concrete material's creep and shrinkage inputs as bindable properties that read
 * straight through ModelService.BeamModel on every get. Each setter copies
 * CreepShrinkageParameters with one field changed, builds a new concrete material from it and
 * passes that to ModelService.RefreshModel. The constructor sets up three subscriptions. Two turn
 * the model's Creep and Shrinkage values into calculation view models. The third re-raises change
 * notifications for all eight pass-through properties whenever BeamModel is replaced. The services
 * must be assigned before these subscriptions, because each one observes ModelService.
 */
using System;
using System.Reactive.Linq;
using BeamEC2.Core.Material.Concrete.CreepShrinkage;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Model.Service;
using BeamEC2.WPF.ViewModels.Reinforcement;
using ReactiveUI.Fody.Helpers;
using Serilog;
using BeamEC2.Utilities.Helpers;
using Splat;
using ReactiveUI;

namespace BeamEC2.WPF.ViewModels.Material;

/// <summary>
/// Screen state for creep and shrinkage inputs. Every editable property reads from and writes to
/// ModelService.BeamModel rather than holding its own copy.
/// </summary>
public class CreepShrinkageViewModel : ViewModelBase
{
    /// <summary>
    /// The subscriptions below need a non-null ModelService, whether it is passed in or resolved
    /// from the locator.
    /// </summary>
    public CreepShrinkageViewModel(ModelService modelService = null, SettingsService settingsService = null) : base("Creep & Shrinkage", null)
    {
        // Services come from the Splat locator when not passed in, so tests can inject their own
        // instances.
        ModelService = modelService ?? Locator.Current.GetService<ModelService>();
        SettingsService = settingsService ?? Locator.Current.GetService<SettingsService>();
        // A new calculation view model is built each time the model's Creep value changes, so the
        // displayed calculation always matches the current model.
        ModelService.WhenAnyValue(x => x.BeamModel.Creep)
            .Select(creep => new CalculationViewModel<double>(creep, null, null, null, "Creep Calculation", "", null, null))
            .ToPropertyEx(this, x => x.CreepCalculationViewModel);

        // WhenAnyValue emits the current value when it is subscribed, so both calculation view
        // models exist as soon as construction ends. Each later change builds a fresh instance in
        // place of the previous one.
        ModelService.WhenAnyValue(x => x.BeamModel.Shrinkage)
            .Select(shrinkage => new CalculationViewModel<double>(shrinkage, null, null, null, "Shrinkage Calculation", "", null, null))
            .ToPropertyEx(this, x => x.ShrinkageCalculationViewModel);

        // When the whole BeamModel is replaced, every pass-through property is re-raised so
        // bindings re-read the new model; the setters never raise these themselves.
        this.ModelService.WhenAnyValue(x => x.BeamModel)
            .Do(_ =>
            {
                // WhenAnyValue also fires once on subscription, so these notifications are raised
                // at construction as well. That first round is harmless, because nothing is bound
                // yet.
                this.RaisePropertyChanged(nameof(t));
                this.RaisePropertyChanged(nameof(t0));
                this.RaisePropertyChanged(nameof(RH));
                this.RaisePropertyChanged(nameof(CementClass));
                this.RaisePropertyChanged(nameof(DryingExposed));
                this.RaisePropertyChanged(nameof(CalculateCreepShrinkageAuto));
                this.RaisePropertyChanged(nameof(Creep));
                this.RaisePropertyChanged(nameof(Shrinkage));
            })
            .Subscribe(_ => { }, ex =>
            {
                // Only the exception message is logged. In Rx, an error ends the subscription, so
                // after one, replacing BeamModel no longer re-raises these properties.
                Log.Error(ex.Message);
            });
    }

    public ModelService ModelService { get; }
    public SettingsService SettingsService { get; }

    /// <summary>
    /// Filled by ToPropertyEx in the constructor. The ReactiveUI.Fody weaver supplies the backing
    /// field and the change notification for this getter-only property.
    /// </summary>
    [ObservableAsProperty]
    public CalculationViewModel<double> CreepCalculationViewModel { get; }
    [ObservableAsProperty]
    public CalculationViewModel<double> ShrinkageCalculationViewModel { get; }

    
    public TimeSpan t
    {
        get => ModelService.BeamModel.ConcreteMaterial.CreepShrinkageParameters.t;
        set
        {
            // The parameters are a record and are copied with one field changed; the material is
            // rebuilt and handed to RefreshModel, so nothing is mutated in place.
            var modifiedCreepShrinkage = ModelService.BeamModel.ConcreteMaterial.CreepShrinkageParameters with { t = value };
            // Only the creep and shrinkage parameters are handed to UpdateWith. Every other part
            // of the concrete material is carried over from the current one.
            var modifiedConcreteMaterial = ModelService.BeamModel.ConcreteMaterial.UpdateWith(creepShrinkageParameters: new Optional<CreepShrinkageParameters>(modifiedCreepShrinkage));
            // Nothing is raised here. The view sees the new value only if RefreshModel replaces
            // BeamModel, which triggers the re-raise wired in the constructor.
            ModelService.RefreshModel(concrete: modifiedConcreteMaterial);
        }
    }

    public TimeSpan t0
    {
        get => ModelService.BeamModel.ConcreteMaterial.CreepShrinkageParameters.t0;
        set
        {
            var modifiedCreepShrinkage = ModelService.BeamModel.ConcreteMaterial.CreepShrinkageParameters with { t0 = value };
            var modifiedConcreteMaterial = ModelService.BeamModel.ConcreteMaterial.UpdateWith(creepShrinkageParameters: new Optional<CreepShrinkageParameters>(modifiedCreepShrinkage));
            ModelService.RefreshModel(concrete: modifiedConcreteMaterial);
        }
    }

    public double RH
    {
        get => ModelService.BeamModel.ConcreteMaterial.CreepShrinkageParameters.RH;
        set
        {
            // For example, if the parameters hold RH 50 and the user enters 80, the copy holds 80
            // and keeps t, t0, CementClass and every other field as before.
            var modifiedCreepShrinkage = ModelService.BeamModel.ConcreteMaterial.CreepShrinkageParameters with { RH = value };
            var modifiedConcreteMaterial = ModelService.BeamModel.ConcreteMaterial.UpdateWith(creepShrinkageParameters: new Optional<CreepShrinkageParameters>(modifiedCreepShrinkage));
            ModelService.RefreshModel(concrete: modifiedConcreteMaterial);
        }
    }

    public CementClass CementClass
    {
        get => ModelService.BeamModel.ConcreteMaterial.CreepShrinkageParameters.CementClass;
        set
        {
            var modifiedCreepShrinkage = ModelService.BeamModel.ConcreteMaterial.CreepShrinkageParameters with { CementClass = value };
            var modifiedConcreteMaterial = ModelService.BeamModel.ConcreteMaterial.UpdateWith(creepShrinkageParameters: new Optional<CreepShrinkageParameters>(modifiedCreepShrinkage));
            ModelService.RefreshModel(concrete: modifiedConcreteMaterial);
        }
    }

    public DryingExposed DryingExposed
    {
        get => ModelService.BeamModel.ConcreteMaterial.CreepShrinkageParameters.DryingExposed;
        set
        {
            var modifiedCreepShrinkage = ModelService.BeamModel.ConcreteMaterial.CreepShrinkageParameters with { DryingExposed = value };
            var modifiedConcreteMaterial = ModelService.BeamModel.ConcreteMaterial.UpdateWith(creepShrinkageParameters: new Optional<CreepShrinkageParameters>(modifiedCreepShrinkage));
            ModelService.RefreshModel(concrete: modifiedConcreteMaterial);
        }
    }

    public bool CalculateCreepShrinkageAuto
    {
        get => ModelService.BeamModel.ConcreteMaterial.CreepShrinkageParameters.CalculateCreepShrinkageAuto;
        set
        {
            var modifiedCreepShrinkage = ModelService.BeamModel.ConcreteMaterial.CreepShrinkageParameters with { CalculateCreepShrinkageAuto = value };
            var modifiedConcreteMaterial = ModelService.BeamModel.ConcreteMaterial.UpdateWith(creepShrinkageParameters: new Optional<CreepShrinkageParameters>(modifiedCreepShrinkage));
            ModelService.RefreshModel(concrete: modifiedConcreteMaterial);
        }
    }

    public double Creep
    {
        // Creep is cast to double because the view binds to a plain number; the model exposes
        // another type.
        get => (double)ModelService.BeamModel.Creep;
        set
        {
            // The entry is stored as UserdefinedCreep, while the getter reads BeamModel.Creep. The
            // value read back is therefore whatever the model reports, which need not equal the
            // number just entered.
            var modifiedCreepShrinkage = ModelService.BeamModel.ConcreteMaterial.CreepShrinkageParameters with { UserdefinedCreep = value };
            var modifiedConcreteMaterial = ModelService.BeamModel.ConcreteMaterial.UpdateWith(creepShrinkageParameters: new Optional<CreepShrinkageParameters>(modifiedCreepShrinkage));
            ModelService.RefreshModel(concrete: modifiedConcreteMaterial);
        }
    }
    public double Shrinkage
    {
        get => (double)ModelService.BeamModel.Shrinkage;
        set
        {
            // Same split as Creep: the entry becomes UserdefinedShrinkage, while reads come from
            // BeamModel.Shrinkage.
            var modifiedCreepShrinkage = ModelService.BeamModel.ConcreteMaterial.CreepShrinkageParameters with { UserdefinedShrinkage = value };
            var modifiedConcreteMaterial = ModelService.BeamModel.ConcreteMaterial.UpdateWith(creepShrinkageParameters: new Optional<CreepShrinkageParameters>(modifiedCreepShrinkage));
            ModelService.RefreshModel(concrete: modifiedConcreteMaterial);
        }
    }

}
