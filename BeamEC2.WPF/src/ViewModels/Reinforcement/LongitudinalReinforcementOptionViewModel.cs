/*
 * Computes and formats how much the embodied carbon of one longitudinal reinforcement option
 * differs from the option currently selected on the beam model, for display in the UI. A single
 * shared difference stream feeds the signed text, its colour, its font weight and the option's
 * extended name. Setting the lock flag stores it locally and pushes an updated copy of the option
 * through the reinforcement service.
 */
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Model.CO2;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System.Reactive.Linq;
using UnitsNet;

namespace BeamEC2.WPF.ViewModels.Reinforcement;

public class LongitudinalReinforcementOptionViewModel : ViewModelBase
{
	private readonly ReinforcementService _reinforcementService;

	private readonly ModelService _modelService;
	private readonly CO2Service _co2Service;
	private bool _isLocked;

	public LongitudinalReinforcementOption LongitudinalReinforcementOption { get; }

	public LongitudinalReinforcementOptionViewModel(LongitudinalReinforcementOption option,
					ReinforcementService reinforcementService, ModelService modelService, CO2Service co2Service)
	{
		LongitudinalReinforcementOption = option;
		_reinforcementService = reinforcementService
									?? Locator.Current.GetService<ReinforcementService>()!;
		_modelService = modelService ?? Locator.Current.GetService<ModelService>()!;
		_co2Service = co2Service;
		_isLocked = option.IsLocked;
		this.RaisePropertyChanged(nameof(IsLocked));
		// The difference is (this option's steel weight minus the selected option's, or zero if
		// none is selected) times the reinforcement CO2 factor; for example, 120 kg against 100 kg
		// at factor 1.5 gives +30 kg.
		var diff = this.WhenAnyValue(x => x._modelService.BeamModel.ConcreteMaterial.ReinforcementCO2Factor,
						x => x._modelService.BeamModel.LongitudinalReinforcementOption,
						(reinfCO2Factor, selectedOption) =>
				(option.SteelWeight - (selectedOption?.SteelWeight ?? Mass.Zero)) * reinfCO2Factor)
						.Publish();
		// With 30 kg and a total of 600 kg this reads "+30 kg CO₂eq (+5.0%)"; a difference about
		// equal to zero reads "Baseline".
		diff.CombineLatest(this.WhenAnyValue(x => x._co2Service.EmbodiedCarbon),
				(co2Diff, totalCO2) => co2Diff.AboutEqual(Mass.Zero) ? "Baseline"
									: $"{co2Diff.Kilograms:+0;-0} kg CO₂eq ({co2Diff / totalCO2:+0.0%;-0.0%})")
						.ToPropertyEx(this, x => x.CO2Diff, deferSubscription: false);
		// Red for more carbon, green for less, black when equal; the font weight below is DemiBold
		// for any nonzero difference.
		diff.Select(diff => diff > Mass.Zero ? "#FF0000"
									: diff < Mass.Zero ? "#00CC00" : "Black")
				.ToPropertyEx(this, x => x.CO2DiffColor, deferSubscription: false);
		diff.Select(diff => diff < Mass.Zero ? "DemiBold"
									  : diff > Mass.Zero ? "DemiBold" : "Normal")
				.ToPropertyEx(this, x => x.CO2DiffFontWeight, deferSubscription: false);
		this.WhenAnyValue(x => x.CO2Diff)
				.Select(gwp => option.Name + (CO2Diff == "Baseline" || string.IsNullOrEmpty(CO2Diff)
						? "" : " (" + CO2Diff + ")"))
				.ToPropertyEx(this, x => x.ExtendedName, deferSubscription: false);
		// Connect runs last so every subscriber above is attached before the shared stream starts
		// producing values.
		diff.Connect();
	}

	public bool IsLocked
	{
		get => _isLocked;
		// The local field changes first, so the getter returns the new value whatever the service
		// does with the update.
		set
		{
			_isLocked = value;
			_reinforcementService.UpdateReinforcementOption(
					LongitudinalReinforcementOption.UpdateWith(isLocked: value));
		}
	}

	[ObservableAsProperty]
	public string? CO2Diff { get; }

	[ObservableAsProperty]
	public string? CO2DiffColor { get; }

	[ObservableAsProperty]
	public string? CO2DiffFontWeight { get; }

	[ObservableAsProperty]
	public string? ExtendedName { get; }
}
