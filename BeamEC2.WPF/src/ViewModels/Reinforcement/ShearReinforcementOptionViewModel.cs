/*
 * Describes one shear reinforcement option in a list, showing how much embodied carbon would
 * change if it replaced the currently selected option. A shared stream computes that difference
 * from the steel weights and the concrete material's reinforcement CO2 factor. From that stream,
 * derived properties give a signed text, a colour, a font weight, and a name with the text
 * appended. Toggling IsLocked pushes an updated copy of the option to the reinforcement service.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Model.CO2;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using UnitsNet;

namespace BeamEC2.WPF.ViewModels.Reinforcement;

public class ShearReinforcementOptionViewModel : ViewModelBase
{
    private readonly ReinforcementService _reinforcementService;
    private readonly ModelService _modelService;
    private readonly CO2Service _co2Service;
    private bool _isLocked;

    public ShearReinforcementOptionViewModel(ShearReinforcementOption option, ReinforcementService? reinforcementService,
        ModelService? modelService, CO2Service? co2Service)
        : base("", null)
    {
        ShearReinforcementOption = option;
        _reinforcementService = reinforcementService ?? Locator.Current.GetService<ReinforcementService>()!;
        _modelService = modelService ?? Locator.Current.GetService<ModelService>()!;
        _co2Service = co2Service!;
        _isLocked = option.IsLocked;
        this.RaisePropertyChanged(nameof(IsLocked));
        
        // The difference is this option's steel weight minus the selected option's, times the
        // factor; with no selection the whole weight counts. Example: 120 kg against 100 kg with a
        // factor of 1.5 gives +30 kg.
        var co2DiffObservable =
            this.WhenAnyValue(x => x._modelService.BeamModel.ConcreteMaterial.ReinforcementCO2Factor)
                .CombineLatest(this.WhenAnyValue(x => x._modelService.BeamModel.ShearReinforcementOption),
                    (reinfCO2Factor, selectedOption) => (option.SteelWeight -
                                                         (selectedOption?.SteelWeight ?? Mass.Zero)) * reinfCO2Factor)
                .Publish();
        
        _ = co2DiffObservable
            .CombineLatest(this.WhenAnyValue(x => x._co2Service.EmbodiedCarbon),
                (co2Diff, totalCO2) => co2Diff.AboutEqual(Mass.Zero)
                    ? "Baseline"
                    : $"{co2Diff.Kilograms:+0;-0} kg CO₂eq ({co2Diff / totalCO2:+0.0%;-0.0%})")
            .ToPropertyEx(this, x => x.CO2Diff);
        
        // Options that add carbon are shown in red, options that save carbon in green, and an
        // exact zero in black.
        _ = co2DiffObservable
            .Select(diff => diff > Mass.Zero ? "#FF0000" : (diff < Mass.Zero ? "#00CC00" : "Black"))
            .ToPropertyEx(this, x => x.CO2DiffColor);

        _ = co2DiffObservable
            .Select(diff => diff < Mass.Zero ? "DemiBold" : (diff > Mass.Zero ? "DemiBold" : "Normal"))
            .ToPropertyEx(this, x => x.CO2DiffFontWeight);

        _ = this.WhenAnyValue(x => x.CO2Diff)
            .Select(gwp => option.Name + (CO2Diff == "Baseline" || string.IsNullOrEmpty(CO2Diff)
                ? ""
                : " (" + CO2Diff + ")"))
            .ToPropertyEx(this, x => x.ExtendedName);
        
        // Publish with a late Connect makes the three subscribers share one computation, and each
        // of them receives its first value.
        co2DiffObservable.Connect();
    }

    public bool IsLocked
    {
        get => _isLocked;
        set
        {
            _isLocked = value;
            _reinforcementService.UpdateReinforcementOption(ShearReinforcementOption.UpdateWith(isLocked: value));
        }
    }

    public ShearReinforcementOption ShearReinforcementOption { get; }
    [ObservableAsProperty] public string? CO2Diff { get; }
    [ObservableAsProperty] public string? CO2DiffColor { get; }
    [ObservableAsProperty] public string? CO2DiffFontWeight { get; }
    [ObservableAsProperty] public string? ExtendedName { get; }
}
