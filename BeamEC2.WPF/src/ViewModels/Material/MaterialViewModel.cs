/*
 * Holds material selections: a concrete quality, two steel qualities, an anchorage collection,
 * low-carbon class and climate database choices, three fixed flags and three observable-driven
 * states.
 */
using System.Collections.ObjectModel;
using BeamEC2.Model.CO2;
using BeamEC2.Model.Service;
using DynamicData;
using ReactiveUI;

namespace BeamEC2.WPF.ViewModels.Material;

public partial class MaterialViewModel : ValidatableViewModelBase
{
    private readonly SettingsService _settingsService;

    private ConcreteViewModel _concreteQuality;
    private SteelViewModel _longitudinalReinforcementQuality;
    private SteelViewModel _shearReinforcementQuality;
    /// <summary>
    /// Consumers can observe this collection's changes but cannot add or remove items through it.
    /// </summary>
    private readonly ReadOnlyObservableCollection<DiameterAnchorageViewModel> _diameterAnchorages;
    private readonly bool _firstFlag;
    private readonly bool _secondFlag;
    private readonly bool _thirdFlag;
    private Lavkarbonklasse _lowCarbonClass;
    private BoverketsKlimatdatabas _climateDatabase;
    /// <summary>
    /// Each helper surfaces the latest bool its source observable emitted.
    /// </summary>
    private ObservableAsPropertyHelper<bool> _firstStateHelper;
    private ObservableAsPropertyHelper<bool> _secondStateHelper;
    private ObservableAsPropertyHelper<bool> _thirdStateHelper;
}
