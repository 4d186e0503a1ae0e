/*
 * Drives the application's page navigation. Fifteen collaborators come from the constructor or,
 * when an argument is omitted, from the Splat locator. The thirteen page view models are grouped
 * into five section lists and one flat list. SelectedViewModel holds the current page. Each design
 * result switches it to the calculation summary, and each later change of selection may move the
 * visualization tab and records a page view.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Threading.Tasks;
using BeamEC2.Model.Service;
using BeamEC2.WPF.Services;
using BeamEC2.WPF.ViewModels.Material;
using BeamEC2.WPF.ViewModels.Reinforcement;
using BeamEC2.WPF.ViewModels.Results;
using ReactiveUI;
using Serilog;
using Splat;

namespace BeamEC2.WPF.ViewModels;

public class NavigationViewModel : ViewModelBase
{
    private readonly SpansViewModel _spansViewModel;
    private readonly CrossSectionsViewModel _crossSectionsVm;
    private readonly MaterialViewModel _materialVm;
    private readonly CreepShrinkageViewModel _creepShrinkageVm;
    private readonly ExposureClassViewModel _exposureClassViewModel;
    private readonly LoadManagerViewModel _loadManagerVm;
    private readonly LoadCaseManagerViewModel _loadCaseManagerVm;
    private readonly LoadCombinationManagerViewModel _loadCombinationManagerVm;
    private readonly LongitudinalReinforcementViewModel _longitudinalReinforcementVm;
    private readonly ShearReinforcementViewModel _shearReinforcementVm;
    private readonly DesignReinforcementViewModel _designReinforcementVm;
    private readonly CalculationSettingsViewModel _calculationSettingsViewModel;
    private readonly CalculationSummaryViewModel _calculationSummaryVm;
    private readonly VisualizationService _visualizationService;
    private readonly ConcreteDesignService _concreteDesignService;

    /// <summary>
    /// All parameters are optional so tests can inject fakes. In the app, every omitted one is
    /// resolved from Locator.Current.
    /// </summary>
    public NavigationViewModel(
        SpansViewModel? spansVM = null,
        CrossSectionsViewModel? crossSectionsVM = null,
        MaterialViewModel? materialVM = null,
        CreepShrinkageViewModel? creepShrinkageVM = null,
        ExposureClassViewModel? exposureClassViewModel = null,
        LoadManagerViewModel? loadManagerVM = null,
        LoadCaseManagerViewModel? loadCaseManagerVM = null,
        LoadCombinationManagerViewModel? loadCombinationManagerVm = null,
        LongitudinalReinforcementViewModel? longitudinalReinforcementVM = null,
        ShearReinforcementViewModel? shearReinforcementVM = null,
        DesignReinforcementViewModel? designReinforcementVM = null,
        CalculationSettingsViewModel? calculationSettingsViewModel = null,
        CalculationSummaryViewModel? calculationSummaryVm = null,
        VisualizationService? visualizationService = null,
        ConcreteDesignService? concreteDesignService = null) : base("", null)
    {
        // The null-forgiving operator only silences the compiler, so these lines assume each type
        // is registered with the locator before construction.
        _spansViewModel = spansVM ?? Locator.Current.GetService<SpansViewModel>()!;
        _crossSectionsVm = crossSectionsVM ?? Locator.Current.GetService<CrossSectionsViewModel>()!;
        _materialVm = materialVM ?? Locator.Current.GetService<MaterialViewModel>()!;
        _creepShrinkageVm = creepShrinkageVM ?? Locator.Current.GetService<CreepShrinkageViewModel>()!;
        _exposureClassViewModel = exposureClassViewModel ?? Locator.Current.GetService<ExposureClassViewModel>()!;
        _loadManagerVm = loadManagerVM ?? Locator.Current.GetService<LoadManagerViewModel>()!;
        _loadCaseManagerVm = loadCaseManagerVM ?? Locator.Current.GetService<LoadCaseManagerViewModel>()!;
        _loadCombinationManagerVm = loadCombinationManagerVm ?? Locator.Current.GetService<LoadCombinationManagerViewModel>()!;
        _longitudinalReinforcementVm = longitudinalReinforcementVM ?? Locator.Current.GetService<LongitudinalReinforcementViewModel>()!;
        _shearReinforcementVm = shearReinforcementVM ?? Locator.Current.GetService<ShearReinforcementViewModel>()!;
        _designReinforcementVm = designReinforcementVM ?? Locator.Current.GetService<DesignReinforcementViewModel>()!;
        _calculationSettingsViewModel = calculationSettingsViewModel ?? Locator.Current.GetService<CalculationSettingsViewModel>()!;
        _calculationSummaryVm = calculationSummaryVm ?? Locator.Current.GetService<CalculationSummaryViewModel>()!;
        _visualizationService = visualizationService ?? Locator.Current.GetService<VisualizationService>()!;
        _concreteDesignService = concreteDesignService ?? Locator.Current.GetService<ConcreteDesignService>()!;

        // The start page is set before the selection pipeline is subscribed, and Skip(1) below
        // drops exactly this value. Opening on spans therefore neither changes the tab nor records
        // a page view.
        SelectedViewModel = _spansViewModel;

        GeometryViewModels = new ObservableCollection<ViewModelBase>
            { _spansViewModel, _crossSectionsVm };
        MaterialViewModels = new ObservableCollection<ViewModelBase>
            { _materialVm, _creepShrinkageVm, _exposureClassViewModel };
        LoadViewModels = new ObservableCollection<ViewModelBase>
            { _loadManagerVm, _loadCaseManagerVm, _loadCombinationManagerVm };
        ReinforcementViewModels = new ObservableCollection<ViewModelBase>
            { _longitudinalReinforcementVm, _shearReinforcementVm, _designReinforcementVm };
        CalculationViewModels = new ObservableCollection<ViewModelBase>
            { _calculationSettingsViewModel, _calculationSummaryVm };

        // Flattens the five groups in section order (geometry, material, load, reinforcement,
        // calculation), giving 2+3+3+3+2 = 13 entries.
        ViewModels =
        [
            ..GeometryViewModels, ..MaterialViewModels, ..LoadViewModels,
            ..ReinforcementViewModels, ..CalculationViewModels
        ];

        // Every emission of a design result jumps to the summary page. The assignment goes through
        // the setter, so it also feeds the selection pipeline below. Errors end the subscription
        // and only their message is logged.
        _concreteDesignService.DesignResult.Do(_ => SelectedViewModel = _calculationSummaryVm).Subscribe(_ => { },
            ex => Log.Error(ex.Message));

        // WhenAnyValue emits the current value on subscribe, hence the Skip(1). Since
        // RaiseAndSetIfChanged raises only on a real change, selecting the already selected page
        // emits nothing.
        this.WhenAnyValue(x => x.SelectedViewModel)
            .Skip(1)
            .Do(vm =>
            {
                // The three load pages force tab 0 and longitudinal reinforcement forces tab 1.
                // Any other page assigns the current index back, so the tab stays where it was.
                _visualizationService.SelectedVisualizationTabIndex = vm switch
                {
                    LoadManagerViewModel => 0,
                    LoadCaseManagerViewModel => 0,
                    LoadCombinationManagerViewModel => 0,
                    LongitudinalReinforcementViewModel => 1,
                    _ => _visualizationService.SelectedVisualizationTabIndex
                };

                // Telemetry runs on the thread pool without being awaited, so a slow call does not
                // delay navigation. The page is identified by its view model's type name, e.g.
                // "SpansViewModel".
                Task.Run(() => Telemetry.TrackPageView(vm.GetType().Name));
            })
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));
    }

    /// <summary>
    /// The five group lists share the same instances as ViewModels, so a page appears once in its
    /// group and once in the flat list.
    /// </summary>
    public IList<ViewModelBase> GeometryViewModels { get; }
    public IList<ViewModelBase> MaterialViewModels { get; }
    public IList<ViewModelBase> LoadViewModels { get; }
    public IList<ViewModelBase> ReinforcementViewModels { get; }
    public IList<ViewModelBase> CalculationViewModels { get; }

    public List<ViewModelBase> ViewModels { get; }

    /// <summary>
    /// Bound to the current page. The setter notifies only when the value differs.
    /// </summary>
    public ViewModelBase SelectedViewModel
    {
        get => _selectedViewModel;
        set => this.RaiseAndSetIfChanged(ref _selectedViewModel, value);
    }

    private ViewModelBase _selectedViewModel;
}
