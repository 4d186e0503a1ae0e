/*
 * Keeps the shear reinforcement options and the active option's groups in step with ModelService
 * and exposes both as bound lists. ReinforcementService.ShearOptions is turned once into a shared
 * cache of option view models on the UI thread. The list binding, the selection lookup and the CO2
 * visibility flag all read that cache. The model's active option feeds two caches, group objects
 * and group ids, and the group list is built from these and sorted by X0. The selection can change
 * from either direction: the setter pushes it into the model, and a pipeline reads it back from
 * the model.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Model.CO2;
using BeamEC2.Model.Service;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.WPF.Services;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using Splat;
using UnitsNet;

namespace BeamEC2.WPF.ViewModels.Reinforcement;

public class ShearReinforcementViewModel : ViewModelBase
{
    private readonly ModelService _modelService;
    private readonly CO2Service _co2Service;

    private readonly ReadOnlyObservableCollection<ShearReinforcementOptionViewModel>
        _shearReinforcementOptions;

    private readonly ReadOnlyObservableCollection<ShearReinforcementGroupViewModel> _shearReinforcementGroups;
    /// <summary>
    /// Written both by the setter and by the selection pipeline below; the pipeline writes it
    /// directly so it does not call RefreshModel.
    /// </summary>
    private ShearReinforcementOptionViewModel? _selectedShearOption;
    public ShearReinforcementViewModel(
        ReinforcementService? reinforcementOptionService = null,
        SettingsService? settingsService = null,
        ModelService? modelService = null,
        ConcreteDesignService? concreteDesignService = null,
        CO2Service? co2Service = null)
        : base("Shear Reinforcement")
    {
        ReinforcementOptionService = reinforcementOptionService ?? Locator.Current.GetService<ReinforcementService>()!;
        ConcreteDesignService = concreteDesignService ?? Locator.Current.GetService<ConcreteDesignService>()!;
        SettingsService = settingsService ?? Locator.Current.GetService<SettingsService>()!;
        _modelService = modelService ?? Locator.Current.GetService<ModelService>()!;
        _co2Service = co2Service ?? Locator.Current.GetService<CO2Service>()!;

        // If the removed option was the model's active one, the model switches to the first
        // remaining option, or to null when none is left.
        RemoveShearOptionCommand = this.CreateObservableCommand<ShearReinforcementOption>(
            option =>
            {
                ReinforcementOptionService.ShearOptions.Remove(option);
                if (_modelService.BeamModel.ShearReinforcementOption.Id == option.Id)
                    _modelService.RefreshModel(
                        shearReinforcementOption: ReinforcementOptionService.ShearOptions.Items.FirstOrDefault());
            },
            nameof(RemoveShearOptionCommand),
            scheduler: null);

        // Each option gets one view model, created on the UI thread and shared by every subscriber
        // below, so they all see the same instances.
        var sharedSource = ReinforcementOptionService.ShearOptions
            .Connect()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Transform(option => new ShearReinforcementOptionViewModel(option, ReinforcementOptionService,
                _modelService, _co2Service))
            .AsObservableCache();

        // DisposeMany disposes an option view model when its option leaves the cache; errors are
        // only logged.
        sharedSource
            .Connect()
            .Bind(out _shearReinforcementOptions)
            .DisposeMany()
            .LogDebug("Refreshed ShearOptionViewModels.")
            .Subscribe(_ =>
                {
                },
                ex => Log.Error(ex.Message));
        
        // Group objects are held by Id and the view-model list is keyed only by Id. Each group
        // view model watches its group's value, so an updated group reaches the existing view
        // model instead of replacing it.
        var shearGroups = new SourceCache<ShearReinforcementGroup, Guid>(x=>x.Id);
        var shearGroupIds = new SourceCache<Guid, Guid>(x=>x);

        _modelService.WhenAnyValue(x => x.BeamModel.ShearReinforcementOption)
            .Do(shearOpt =>
            {
                // No active option empties both caches, which empties the group list.
                if (shearOpt is null)
                {
                    shearGroups.Clear();
                    shearGroupIds.Clear();
                    return;
                }
                // Clear and re-add inside one Edit, so the replacement goes out as a single change
                // set.
                shearGroups.Edit(innerList =>
                {
                    innerList.Clear();
                    innerList.AddOrUpdate(shearOpt.ReinforcementGroups);
                });
                // EditDiff compares ids by equality, so only changed ids are added or removed. For
                // example, ids {a, b} becoming {b, c} removes a and adds c, and b keeps its view
                // model.
                shearGroupIds.EditDiff(shearOpt.ReinforcementGroups.Select(x => x.Id), (left, right) => left == right);
            })
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));
        
        // Group view models are ordered by ascending X0 in millimetres and disposed when their id
        // is removed.
        shearGroupIds
            .Connect()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Transform(id => new ShearReinforcementGroupViewModel(
                ObservableCacheEx.WatchValue(shearGroups, id),
                ReinforcementOptionService,
                _modelService))
            .SortBy(vm=>vm.X0.Millimeters, SortDirection.Ascending, SortOptimisations.None,100)
            .Bind(out _shearReinforcementGroups)
            .DisposeMany()
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));

        AddShearOptionCommand = CreateObservableCommand(
            () => ReinforcementOptionService.AddShearReinforcement(null),
            nameof(AddShearOptionCommand),
            scheduler: null);

        // With no option selected (a new project has none) this adds a new option, as passing null does.
        AddShearReinforcementGroupCommand = CreateObservableCommand(
            () => ReinforcementOptionService.AddShearReinforcement(
                _selectedShearOption?.ShearReinforcementOption),
            nameof(AddShearReinforcementGroupCommand),
            scheduler: null);

        RemoveShearReinforcementGroupCommand = this.CreateObservableCommand<ShearReinforcementGroup>(
            rg => ReinforcementOptionService.RemoveShearReinforcement(rg),
            nameof(RemoveShearReinforcementGroupCommand),
            scheduler: null);

        // Recomputes the selection when the model's active option changes, or when any option view
        // model's ShearReinforcementOption changes (AutoRefresh). It raises PropertyChanged by
        // hand so the view updates without going through the setter.
        _modelService.WhenAnyValue(x => x.BeamModel.ShearReinforcementOption)
            .CombineLatest(sharedSource.Connect().AutoRefresh(x => x.ShearReinforcementOption).ToCollection(),
                (shearOpt, viewModels) =>
                {
                    // Matching is by Id. If no view model matches yet, the selection stays null
                    // until the next emission.
                    _selectedShearOption = shearOpt == null
                        ? null
                        : viewModels.FirstOrDefault(x =>
                            x.ShearReinforcementOption.Id == shearOpt.Id);
                    this.RaisePropertyChanged(nameof(SelectedShearOption));
                    return Unit.Default;
                })
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));

        _modelService.WhenAnyValue(x => x.BeamModel.CrossSection)
            .Select(cs => cs is SlabStripSection)
            .ToPropertyEx(this, x => x.IsSlabStripSection);

        // CO2 differences are shown only when there are at least two options: one option gives
        // false, two give true.
        sharedSource
            .Connect()
            .ToCollection()
            .Select(x => x.Count > 1)
            .ToPropertyEx(this, x => x.IsCO2DiffVisible);
    }

    [ObservableAsProperty]
    public bool IsSlabStripSection { get; }

    [ObservableAsProperty]
    public bool IsCO2DiffVisible { get; }

    public ShearReinforcementOptionViewModel? SelectedShearOption
    {
        get => _selectedShearOption;
        set
        {
            // Null values, or values without an option, are ignored, so clearing the selection in
            // the view never sends null to the model. A valid value always calls RefreshModel,
            // even when it equals the current one.
            if (value?.ShearReinforcementOption != null)
            {
                this.RaiseAndSetIfChanged(ref _selectedShearOption, value);
                _modelService.RefreshModel(shearReinforcementOption: value.ShearReinforcementOption);
            }
        }
    }

    public ReadOnlyObservableCollection<ShearReinforcementOptionViewModel> ShearReinforcementOptions =>
        _shearReinforcementOptions;

    public ReadOnlyObservableCollection<ShearReinforcementGroupViewModel> ShearReinforcementGroups =>
        _shearReinforcementGroups;

    public ReinforcementService ReinforcementOptionService { get; }
    public ConcreteDesignService ConcreteDesignService { get; }
    public SettingsService SettingsService { get; }

    public ReactiveCommand<Unit, Unit> AddShearOptionCommand { get; }
    public ReactiveCommand<Unit, Unit> AddShearReinforcementGroupCommand { get; }
    public ReactiveCommand<ShearReinforcementOption, Unit> RemoveShearOptionCommand { get; }
    public ReactiveCommand<ShearReinforcementGroup, Unit> RemoveShearReinforcementGroupCommand { get; }
}
