/*
 * Builds a results summary from reactive pipelines: statistics over the model's design sections,
 * reinforcement-per-volume and cost from the CO2 service totals, and the Eurocode design checks
 * split into ULS, SLS and detailing lists. The constructor wires every pipeline once, so the
 * values refresh by themselves whenever ModelService.DesignSections, the CO2 totals, the concrete
 * material or the checker's DesignChecks source changes. Source checks become DesignCheckViewModel
 * instances in one shared cache, which feeds three filtered, paragraph-sorted bound lists and the
 * highest-utilization lookup. Three tri-state properties both mirror a group's user activation and
 * set it, by writing updated records back into the checker's DesignChecks source.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using BeamEC2.Core.Design;
using BeamEC2.Model.Service;
using BeamEC2.WPF.ViewModels.Reinforcement;
using DynamicData;
using UnitsNet;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using BeamEC2.Model.CodeCheck.Eurocode;
using BeamEC2.Utilities.Extensions;
using BeamEC2.WPF.Helpers;
using BeamEC2.WPF.Views.Tables;
using BeamEC2.Model.CO2;

namespace BeamEC2.WPF.ViewModels.Results;

public class CalculationSummaryViewModel : ViewModelBase
{
    /// <summary>
    /// Assigned only through Bind(out ...) in the constructor, so these bound lists exist once
    /// construction has finished and are kept in sync by DynamicData, never edited here.
    /// </summary>
    private readonly ReadOnlyObservableCollection<DesignCheckViewModel> _ULSChecks;
    private readonly ReadOnlyObservableCollection<DesignCheckViewModel> _SLSChecks;
    private readonly ReadOnlyObservableCollection<DesignCheckViewModel> _DetailingChecks;
    #region Backing Fields

    /// <summary>
    /// Tri-state for each group: true means every check in the group is user activated, false means
    /// none is, and null means a mix. Each starts as true until the preset subscriptions report the
    /// real state.
    /// </summary>
    private bool? _isAllULSActive = true;
    private bool? _isAllSLSActive = true;
    private bool? _isAllDetailingActive = true;
    #endregion

    /// <summary>
    /// Any argument left null is resolved from Splat's service locator, so the view model can be
    /// built with no arguments when those services are registered. Every pipeline below
    /// dereferences these services, so they must resolve to non-null instances.
    /// </summary>
    public CalculationSummaryViewModel(
        ModelService modelService = null,
        ResultService resultService = null,
        EurocodeCodeChecker eurocodeCodeChecker = null,
        CrossSectionsViewModel crossSectionsViewModel = null,
        ConcreteDesignService concreteDesignService = null,
        CalculationSettingsViewModel calculationSettingsViewModel = null,
        CO2Service co2Service = null)
        : base("Calculation Summary")
    {
        ResultService = resultService ?? Splat.Locator.Current.GetService<ResultService>();
        ModelService = modelService ?? Splat.Locator.Current.GetService<ModelService>();
        EurocodeCodeChecker = eurocodeCodeChecker ?? Splat.Locator.Current.GetService<EurocodeCodeChecker>();
        CrossSectionsViewModel = crossSectionsViewModel ?? Splat.Locator.Current.GetService<CrossSectionsViewModel>();
        ConcreteDesignService = concreteDesignService ?? Splat.Locator.Current.GetService<ConcreteDesignService>();
        CalculationSettingsViewModel = calculationSettingsViewModel ?? Splat.Locator.Current.GetService<CalculationSettingsViewModel>();
        CO2Service = co2Service ?? Splat.Locator.Current.GetService<CO2Service>();

        // Each command opens one table window through WindowManager.ShowSingleWindow and has no
        // result. The name passed with nameof is handed to CreateObservableCommand along with the
        // action.
        OpenSectionalForcesTableCommand = CreateObservableCommand(() => {
            WindowManager.ShowSingleWindow<SectionalForcesWindow>();
        }, nameof(OpenSectionalForcesTableCommand));

        OpenReinforcementTableCommand = CreateObservableCommand(() => {
            WindowManager.ShowSingleWindow<ReinforcementWindow>();
        }, nameof(OpenReinforcementTableCommand));

        OpenUtilizationRatiosTableCommand = CreateObservableCommand(() => {
            WindowManager.ShowSingleWindow<UtilizationWindow>();
        }, nameof(OpenUtilizationRatiosTableCommand));

        OpenULSResultsTableCommand = CreateObservableCommand(() => {
            WindowManager.ShowSingleWindow<ULSResultsTableWindow>();
        }, nameof(OpenULSResultsTableCommand));
        OpenSLSResultsTableCommand = CreateObservableCommand(() => {
            WindowManager.ShowSingleWindow<SLSResultsTableWindow>();

        }, nameof(OpenSLSResultsTableCommand));

        // DefaultIfEmpty turns an empty list into one null entry that maps to NaN, so an empty
        // model yields NaN. LINQ's Max over doubles skips NaN unless every value is NaN, so a null
        // section does not hide real percentages.
        this.WhenAnyValue(x => x.ModelService.DesignSections)
         .Select(sections => sections == null ? double.NaN : sections.DefaultIfEmpty().Max(ds => ds?.ReinforcementPercentage ?? double.NaN))
         .ToPropertyEx(this, x => x.HighestReinforcementPercentage, double.NaN);

        // Unlike Max, Average lets NaN spread, so a single null section makes the whole average
        // NaN. An empty list also gives NaN through the DefaultIfEmpty entry.
        this.WhenAnyValue(x => x.ModelService.DesignSections)
            .Select(sections => sections == null ? double.NaN : sections.DefaultIfEmpty().Average(ds => ds?.ReinforcementPercentage ?? double.NaN))
            .ToPropertyEx(this, x => x.AverageReinforcementPercentage, double.NaN);

        // Takes the larger ULS compression zone height of the two edges in each section, then the
        // largest over all sections. For example, an upper edge of 85 mm and a lower edge of 120
        // mm give 120 mm for that section. Null sections count as 0 mm, so an empty list yields
        // zero.
        this.WhenAnyValue(x => x.ModelService.DesignSections)
            .Select(sections =>
            {
                if (sections == null)
                    return Length.Zero;

                return sections.DefaultIfEmpty()
                    .Max(ds => ds != null
                        ? UnitMath.Max(ds.UpperEdgeCalcs.x_ULS.Result, ds.LowerEdgeCalcs.x_ULS.Result).Millimeters
                        : 0d)
                    .Millimeters();
            })
            .ToPropertyEx(this, x => x.HighestCompressionZoneHeight, Length.Zero);

        // Ratio of compression zone height x_ULS to effective depth d per edge; the larger of the
        // two edges counts, then the largest over all sections. For example, x = 120 mm and d =
        // 400 mm give 0.30. A zero d makes the division infinite or NaN.
        this.WhenAnyValue(x => x.ModelService.DesignSections)
            .Select(sections =>
            {
                if (sections == null)
                    return double.NaN;

                return sections.DefaultIfEmpty()
                    .Max(ds => ds != null
                        ? Math.Max(ds.UpperEdgeCalcs.x_ULS.Result / ds.UpperEdgeCalcs.d.Result,
                                   ds.LowerEdgeCalcs.x_ULS.Result / ds.LowerEdgeCalcs.d.Result)
                        : double.NaN);
            })
            .ToPropertyEx(this, x => x.HighestRelativeCompressionZoneHeight, double.NaN);

        // Kilograms of reinforcement per cubic metre of concrete, for example 1200 kg over 10 m³
        // gives 120. A zero volume gives infinity or NaN, since this is plain double division.
        this.WhenAnyValue(x => x.CO2Service.TotalReinforcementWeight, x => x.CO2Service.TotalConcreteVolume, (reinf, conc) => reinf.Kilograms / conc.CubicMeters)
            .ToPropertyEx(this, x => x.ReinforcementPerConcreteVolume);

        // Cost is reinforcement kilograms times the material's reinforcement factor plus concrete
        // cubic metres times its concrete factor. For example, 1200 × 1.5 + 10 × 100 = 2800.
        // WhenAnyValue watches the ConcreteMaterial reference, so changing a factor inside the
        // same material object does not recompute this value.
        this.WhenAnyValue(
                x => x.CO2Service.TotalReinforcementWeight,
                x => x.CO2Service.TotalConcreteVolume,
                x => x.ModelService.BeamModel.ConcreteMaterial, (reinfWeight, concVolume, mtrl) => reinfWeight.Kilograms * mtrl.ReinforcementCostFactor +
                                              concVolume.CubicMeters * mtrl.ConcreteCostFactor)
            .ToPropertyEx(this, x => x.Cost);


        // Cache to allow for efficient updates on-the-go
        var designChecks = EurocodeCodeChecker.DesignChecks
            .Connect()
            .TransformWithInlineUpdate(
                x => new DesignCheckViewModel(x, () => CrossSectionsViewModel.SelectedCrossSection, EurocodeCodeChecker, CalculationSettingsViewModel),
                (vm, x) => vm.DesignCheck = x)
            .AsObservableCache();

        // We need to present a connection to our design checks
        // We want to filter only for design checks of each type

        designChecks.Connect()
            .Filter(x => x.DesignCheck.DesignCheckType == DesignCheckType.ULS)
            .SortBy(x => x.DesignCheck.Paragraph)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _ULSChecks)
            .DisposeMany()
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));

        // Same pipeline as the ULS list: filter by type, sort by paragraph, marshal to the main
        // thread before Bind because WPF reads the bound list, and dispose each view model as it
        // leaves. Errors are only logged.
        designChecks.Connect()
            .Filter(x => x.DesignCheck.DesignCheckType == DesignCheckType.SLS)
            .SortBy(x => x.DesignCheck.Paragraph)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _SLSChecks)
            .DisposeMany()
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));


        // Detailing counterpart of the two lists above, bound to _DetailingChecks with the same
        // ordering and disposal.
        designChecks.Connect()
            .Filter(x => x.DesignCheck.DesignCheckType == DesignCheckType.Detailing)
            .SortBy(x => x.DesignCheck.Paragraph)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _DetailingChecks)
            .DisposeMany()
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));

        // Now we want to perist a connectino to our highest utilization. We need to update the selectedItem based on the ulsChecks ordering.
        EurocodeCodeChecker.WhenAnyValue(x => x.HighestUtilizationRatio)
            .CombineLatest(designChecks.Connect().ToCollection(), (highestRatio, _) =>
            {
                // No highest ratio yet means no highlighted check.
                if (highestRatio == null)
                    return null;

                // The ratio's Paragraph is used as the cache key. Combining with the cache's
                // collection stream reruns this lookup when view models are added later, so a
                // ratio that arrives before its view model still resolves once the view model
                // exists.
                var lookup = designChecks.Lookup(highestRatio.Paragraph);

                // A paragraph with no matching view model gives null instead of throwing.
                return lookup.HasValue ? lookup.Value : null;
            })
            .ToPropertyEx(this, x => x.HighestUtilizationViewModel);

        // User Activation logic for ULS, SLS and Detailing Checks
        #region Activation Type Presetting

        // ULS
        EurocodeCodeChecker.DesignChecks.Connect()
            .Filter(x => x.DesignCheckType == DesignCheckType.ULS)
            .ToCollection()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Do(checks =>
            {
                // All() is true for an empty group, so a group with no checks reports true. The
                // backing field is set directly and only a change notification is raised, because
                // the public setter writes records back into DesignChecks and would start another
                // round of updates.
                if (checks.All(x => x.UserActivated))
                {
                    _isAllULSActive = true;
                }
                else if (checks.All(x => !x.UserActivated))
                {
                    _isAllULSActive = false;
                }
                else
                {
                    _isAllULSActive = null; // Indeterminate
                }
                this.RaisePropertyChanged(nameof(IsAllULSActive));
            })
            .Subscribe(_ => { }, ex => Log.Error(ex, ex.Message));

        // SLS
        EurocodeCodeChecker.DesignChecks.Connect()
            .Filter(x => x.DesignCheckType == DesignCheckType.SLS)
            .ToCollection()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Do(checks =>
            {
                // SLS version of the same tri-state derivation, read from the source records
                // rather than the view models.
                if (checks.All(x => x.UserActivated))
                {
                    _isAllSLSActive = true;
                }
                else if (checks.All(x => !x.UserActivated))
                {
                    _isAllSLSActive = false;
                }
                else
                {
                    _isAllSLSActive = null; // Indeterminate
                }
                this.RaisePropertyChanged(nameof(IsAllSLSActive));
            })
            .Subscribe(_ => { }, ex => Log.Error(ex, ex.Message));

        // Detailing
        EurocodeCodeChecker.DesignChecks.Connect()
            .Filter(x => x.DesignCheckType == DesignCheckType.Detailing)
            .ToCollection()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Do(checks =>
            {
                // Detailing version of the same tri-state derivation.
                if (checks.All(x => x.UserActivated))
                {
                    _isAllDetailingActive = true;
                }
                else if (checks.All(x => !x.UserActivated))
                {
                    _isAllDetailingActive = false;
                }
                else
                {
                    _isAllDetailingActive = null; // Indeterminate
                }
                this.RaisePropertyChanged(nameof(IsAllDetailingActive));
            })
            .Subscribe(_ => { }, ex => Log.Error(ex, ex.Message));

        #endregion

    }

    #region Properties
    // These will always be non null
    public ReactiveCommand<Unit, Unit> OpenUtilizationRatiosTableCommand
    {
        get;
    }

    public ReactiveCommand<Unit, Unit> OpenULSResultsTableCommand
    {
        get;
    }

    public ReactiveCommand<Unit, Unit> OpenSLSResultsTableCommand
    {
        get;
    }


    public ReactiveCommand<Unit, Unit> OpenReinforcementTableCommand
    {
        get;
    }

    public ReactiveCommand<Unit, Unit> OpenSectionalForcesTableCommand
    {
        get;
    }

    public ModelService ModelService { get; }
    public EurocodeCodeChecker EurocodeCodeChecker { get; }
    public ResultService ResultService { get; }

    public CrossSectionsViewModel CrossSectionsViewModel { get; }
    public ConcreteDesignService ConcreteDesignService { get; }

    public CalculationSettingsViewModel CalculationSettingsViewModel { get; }

    public CO2Service CO2Service { get; }

    // This calcualtion is all done on the DesignChecks ReadOnly collection
    // We need to define calculations here that references the collection
    // Then the Getters can delegate to the collection's getters

    /// <summary>
    /// Collection binding for ULS design checks in the UI.
    /// </summary>
    public ReadOnlyObservableCollection<DesignCheckViewModel> ULSDesignChecks => _ULSChecks;

    /// <summary>
    /// Collection binding for SLS design checks in the UI.
    /// </summary>
    public ReadOnlyObservableCollection<DesignCheckViewModel> SLSDesignChecks => _SLSChecks;

    /// <summary>
    /// Collection binding for Detailing design checks in the UI.
    /// </summary>
    public ReadOnlyObservableCollection<DesignCheckViewModel> DetailingDesignChecks => _DetailingChecks;
    /// <summary>
    /// Gets the highest reinforcement percentage among the concrete sections.
    /// </summary>
    [ObservableAsProperty]
    public double HighestReinforcementPercentage { get; }


    /// <summary>
    /// Gets the average reinforcement percentage across all concrete sections.
    /// </summary>
    [ObservableAsProperty]
    public double AverageReinforcementPercentage { get; }

    /// <summary>
    /// Gets the maximum compression zone height among all concrete sections.
    /// </summary>
    [ObservableAsProperty]
    public Length HighestCompressionZoneHeight { get; }

    /// <summary>
    /// Largest x/d ratio across sections and edges, NaN until sections exist.
    /// </summary>
    [ObservableAsProperty]
    public double HighestRelativeCompressionZoneHeight
    {
        get;
    }

    /// <summary>
    /// Reinforcement kilograms per cubic metre of concrete, taken from the CO2 service totals.
    /// </summary>
    [ObservableAsProperty]
    public double ReinforcementPerConcreteVolume
    {
        get;
    }

    /// <summary>
    /// Weighted sum of reinforcement weight and concrete volume using the current concrete
    /// material's cost factors.
    /// </summary>
    [ObservableAsProperty]
    public double Cost
    {
        get;
    }

    /// <summary>
    /// Gets the design check with the highest utilization ratio.
    /// </summary>
    [ObservableAsProperty]
    public DesignCheckViewModel HighestUtilizationViewModel
    {
        get;
    }
    /// <summary>
    /// True to also show the design checks that are inactivated
    /// </summary>
    [Reactive]
    public bool IsInactivatedChecksVisible
    { get; set; } = true;

    /// <summary>
    /// A null (indeterminate) value is ignored, so only an explicit true or false changes the
    /// checks.
    /// </summary>
    public bool? IsAllULSActive
    {
        get => _isAllULSActive;
        set
        {
            if (value is not bool b)
                return;

            foreach (var vm in ULSDesignChecks)
            {
                // Each record is replaced by a copy with the new user choice. IsActivated also
                // needs IsApplicable, so a check that is not applicable stays inactive even when b
                // is true. The preset subscription then recomputes the tri-state from the updated
                // source.
                EurocodeCodeChecker.DesignChecks.AddOrUpdate(vm.DesignCheck with {
                    UserActivated = b,
                    IsActivated = vm.DesignCheck.IsApplicable & b
                });
            }

            // Stores the chosen value right away so the binding shows it before the recomputed
            // state arrives on the main thread.
            this.RaiseAndSetIfChanged(ref _isAllULSActive, value);
        }
    }

    /// <summary>
    /// Same behaviour as IsAllULSActive, applied to every bound SLS check.
    /// </summary>
    public bool? IsAllSLSActive
    {
        get => _isAllSLSActive;
        set
        {
            if (value is not bool b)
                return;

            foreach (var vm in SLSDesignChecks)
            {
                EurocodeCodeChecker.DesignChecks.AddOrUpdate(vm.DesignCheck with {
                    UserActivated = b,
                    IsActivated = vm.DesignCheck.IsApplicable & b,
                });
            }

            this.RaiseAndSetIfChanged(ref _isAllSLSActive, value);
        }
    }

    /// <summary>
    /// Same behaviour as IsAllULSActive, applied to every bound detailing check.
    /// </summary>
    public bool? IsAllDetailingActive
    {
        get => _isAllDetailingActive;
        set
        {
            if (value is not bool b)
                return;

            foreach (var vm in DetailingDesignChecks)
            {
                EurocodeCodeChecker.DesignChecks.AddOrUpdate(vm.DesignCheck with {
                    UserActivated = b,
                    IsActivated = vm.DesignCheck.IsApplicable & b
                });
            }

            this.RaiseAndSetIfChanged(ref _isAllDetailingActive, value);
        }
    }
    #endregion

    #region Calculation of GridView Properties
    /// <summary>
    /// The cross-section is passed as a lambda, so the view model reads the current selection each
    /// time it evaluates rather than the selection at creation time.
    /// </summary>
    private DesignCheckViewModel CreateDesignCheckViewModel(DesignCheck x)
    {
        return new DesignCheckViewModel(x, () => CrossSectionsViewModel.SelectedCrossSection, EurocodeCodeChecker, CalculationSettingsViewModel);
    }

    /// <summary>
    /// Sets the ULS tri-state from a set of records: true if all are user activated, including an
    /// empty set, false if none are, and null otherwise. It writes the field and raises a
    /// notification without going through the setter.
    /// </summary>
    private void CheckAllULSActive(IReadOnlyCollection<DesignCheck> checks)
    {
        if (checks.All(x => x.UserActivated))
        {
            _isAllULSActive = true;
        }
        else if (checks.All(x => !x.UserActivated))
        {
            _isAllULSActive = false;
        }
        else
        {
            _isAllULSActive = null; // Indeterminate
        }
        this.RaisePropertyChanged(nameof(IsAllULSActive));
    }

    /// <summary>
    /// SLS counterpart: derives the tri-state from the records' UserActivated flags and raises the
    /// change for IsAllSLSActive.
    /// </summary>
    private void CheckAllSLSActive(IReadOnlyCollection<DesignCheck> checks)
    {
        if (checks.All(x => x.UserActivated))
        {
            _isAllSLSActive = true;
        }
        else if (checks.All(x => !x.UserActivated))
        {
            _isAllSLSActive = false;
        }
        else
        {
            _isAllSLSActive = null; // Indeterminate
        }
        this.RaisePropertyChanged(nameof(IsAllSLSActive));
    }

    /// <summary>
    /// Detailing counterpart: derives the tri-state from the records' UserActivated flags and
    /// raises the change for IsAllDetailingActive.
    /// </summary>
    private void CheckAllDetailingActive(IReadOnlyCollection<DesignCheck> checks)
    {
        if (checks.All(x => x.UserActivated))
        {
            _isAllDetailingActive = true;
        }
        else if (checks.All(x => !x.UserActivated))
        {
            _isAllDetailingActive = false;
        }
        else
        {
            _isAllDetailingActive = null; // Indeterminate
        }
        this.RaisePropertyChanged(nameof(IsAllDetailingActive));
    }

    #endregion

}
