/*
 * Gives the visualization view its load cases, active validation warnings and per-combination
 * result items as read-only collections bound on the main thread, along with drawing toggles and
 * three commands. The constructor takes each dependency from its argument or, when that is null,
 * from the Splat locator, and then builds DynamicData pipelines. Load cases are kept ordered by
 * SortIndex. Model warnings and two code-checker warnings are merged into one cache, which feeds
 * both the visible warning list and the HasAnyDismissedWarnings flag. Load case combinations are
 * mirrored into result view models keyed by Id.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI.Fody.Helpers;
using Serilog;
using Splat;
using BeamEC2.Core.Domain;
using BeamEC2.Model;
using BeamEC2.WPF.Controls;
using BeamEC2.WPF.ViewModels.Charts;
using BeamEC2.WPF.ViewModels.Reinforcement;
using BeamEC2.Model.CodeCheck.Eurocode;
using BeamEC2.Model.Service;
using BeamEC2.WPF.Services;
using ReactiveUI;

namespace BeamEC2.WPF.ViewModels.Visualization;

public class VisualizationViewModel : ViewModelBase
{
    /// <summary>
    /// Backing fields are needed because Bind assigns its collection through an out parameter. Each
    /// is set once, in the constructor.
    /// </summary>
    private readonly ReadOnlyObservableCollection<LoadCaseViewModel> _loadCaseViewModels;
    private readonly ReadOnlyObservableCollection<ValidationWarningViewModel> _validationWarningViewModels;
    private readonly ReadOnlyObservableCollection<LoadCaseResultViewModel> _availableResults;
    [Reactive] public bool DrawCrossSectionHeight { get; set; } = true;
    [Reactive] public bool DrawLongitudinalReinforcement { get; set; } = true;
    [Reactive] public bool DrawShearReinforcement { get; set; } = true;
    [Reactive] public bool ShowUtilizationMetrics { get; set; } = true;
    public ReadOnlyObservableCollection<LoadCaseViewModel> LoadCaseViewModels => _loadCaseViewModels;
    public ReadOnlyObservableCollection<ValidationWarningViewModel> ValidationWarningViewModels =>
        _validationWarningViewModels;
    public ReadOnlyObservableCollection<LoadCaseResultViewModel> AvailableResults => _availableResults;
    public VisualizationService VisualizationService { get; }
    public SpanService SpanService { get; }
    public ModelService ModelService { get; }
    public LongitudinalReinforcementViewModel LongitudinalReinforcementViewModel { get; }
    public ShearReinforcementViewModel ShearReinforcementViewModel { get; }
    public EurocodeCodeChecker EurocodeCodeChecker { get; }
    public SettingsService SettingsService { get; }
    public LoadCaseManagerViewModel LoadCaseManagerViewModel { get; }
    public BeamViewModel BeamViewModel { get; }
    public ResultService ResultService { get; }

    public ReactiveCommand<BeamSkiaView, Unit> CopyToClipboardCommand { get; }
    public ReactiveCommand<ValidationWarningViewModel, Unit> DismissCommand { get; }
    public ReactiveCommand<Unit, Unit> ResetWarningsCommand { get; }

    /// <summary>
    /// The value comes from the ToPropertyEx pipeline in the constructor.
    /// </summary>
    [ObservableAsProperty] public bool HasAnyDismissedWarnings { get; }

    public VisualizationViewModel(VisualizationService visualizationService =  null, SpanService spanService = null, ModelService modelService = null, LongitudinalReinforcementViewModel longitudinalReinforcementViewModel = null, ShearReinforcementViewModel shearReinforcementViewModel = null, SettingsService settingsService = null, EurocodeCodeChecker eurocodeCodeChecker = null, LoadCaseManagerViewModel loadCaseManagerViewModel = null, BeamViewModel beamViewModel = null, ResultService resultService = null) : base("", null)
    {
        // A null argument falls back to the instance registered with the Splat locator.
        VisualizationService = visualizationService ?? Locator.Current.GetService<VisualizationService>()!;
        SpanService = spanService ?? Locator.Current.GetService<SpanService>()!;
        ModelService = modelService ?? Locator.Current.GetService<ModelService>()!;
        LongitudinalReinforcementViewModel = longitudinalReinforcementViewModel ?? Locator.Current.GetService<LongitudinalReinforcementViewModel>()!;
        ShearReinforcementViewModel = shearReinforcementViewModel ?? Locator.Current.GetService<ShearReinforcementViewModel>()!;
        EurocodeCodeChecker = eurocodeCodeChecker ?? Locator.Current.GetService<EurocodeCodeChecker>()!;
        SettingsService = settingsService ?? Locator.Current.GetService<SettingsService>()!;
        LoadCaseManagerViewModel = loadCaseManagerViewModel ?? Locator.Current.GetService<LoadCaseManagerViewModel>()!;
        BeamViewModel = beamViewModel ?? Locator.Current.GetService<BeamViewModel>()!;
        ResultService = resultService ?? Locator.Current.GetService<ResultService>()!;

        // AutoRefresh re-emits an item when its SortIndex changes, so SortBy moves it to its new
        // position. The collection is filled on the main thread because the UI binds to it. Errors
        // are only logged.
        LoadCaseManagerViewModel.LoadCaseViewModelsCache.Connect()
            .AutoRefresh(x => x.SortIndex)
            .SortBy(x => x.SortIndex)
            .TreatMovesAsRemoveAdd()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _loadCaseViewModels)
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));

        // The cache is keyed by warning text, so two warnings with the same text become one entry.
        // EditDiff compares the new list with the cache and applies only the differences: going
        // from [A, B] to [B, C] removes A and adds C. CombineLatest emits nothing until all three
        // sources have produced a value, and null warning lists are dropped.
        var warningViewModels = ObservableChangeSet.Create<ValidationWarning, string>(cache =>
            Observable.CombineLatest(ModelService.WhenAnyValue(x => x.Validation.Warnings).Where(x => x != null),
                EurocodeCodeChecker.WhenAnyValue(x => x.AnchoredReinforcementWarning),
                EurocodeCodeChecker.WhenAnyValue(x => x.CrackedUnreinforcedWarning),
                (warnings, anchoredReinfWarning, crackedUnreinfWarning) =>
                {
                    // Adding to a copy leaves the model's warning list unchanged.
                    var result = warnings.ToList();
                    
                    // A null or empty string means that check has no warning.
                    if (!string.IsNullOrEmpty(anchoredReinfWarning))
                        result.Add(new ValidationWarning(anchoredReinfWarning));
                    if (!string.IsNullOrEmpty(crackedUnreinfWarning))
                        result.Add(new ValidationWarning(crackedUnreinfWarning));

                    return result;
                })
                .Subscribe(warnings => cache.EditDiff(warnings, EqualityComparer<ValidationWarning>.Default)), x => x.Warning)
            .Transform(x => new ValidationWarningViewModel(x))
            .AsObservableCache();

        // AutoRefresh re-runs the filter when IsDismissed changes, so a dismissed warning leaves
        // the bound list. DisposeMany disposes view models as they are removed.
        warningViewModels.Connect()
            .AutoRefresh(x => x.IsDismissed)
            .Filter(x => !x.IsDismissed)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _validationWarningViewModels)
            .DisposeMany()
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));
        
        // This subscription sees the whole cache, dismissed items included. For example, three
        // warnings with one dismissed give true, and resetting them gives false.
        warningViewModels.Connect()
            .AutoRefresh(x => x.IsDismissed)
            .ToCollection()
            .Select(warnings => warnings.Any(x => x.IsDismissed))
            .ToPropertyEx(this, x => x.HasAnyDismissedWarnings);

        // When a combination with an existing Id is updated, its view model is kept and only its
        // Source is replaced, instead of a new view model being created.
        ObservableChangeSet.Create<ILoadCaseCombination, Guid>(cache =>
            ModelService.WhenAnyValue(x => x.BeamModel.LoadCaseCombinations)
                .Subscribe(loadCases => cache.EditDiff(loadCases, EqualityComparer<ILoadCaseCombination>.Default)), x => x.Id)
            .TransformWithInlineUpdate(
                lc => new LoadCaseResultViewModel(lc),
                (vm, lc) => { vm.Source = lc; })
            .AsObservableCache()
            .Connect()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _availableResults)
            .DisposeMany()
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));

        // Dismissing only sets the flag, and the filtered list reacts through AutoRefresh.
        DismissCommand = CreateObservableCommand<ValidationWarningViewModel>(vm => vm.IsDismissed = true, nameof(DismissCommand));
        ResetWarningsCommand = CreateObservableCommand(() =>
        {
            // Works through every cached warning, including the ones the visible list has filtered
            // out.
            foreach (var warning in warningViewModels.Items)
                warning.IsDismissed = false;
        }, nameof(ResetWarningsCommand));
        // The command parameter is the view that gets copied. The toast is shown after the copy
        // call returns.
        CopyToClipboardCommand = CreateObservableCommand<BeamSkiaView>(canvas =>
        {
            ClipboardService.CopyElementToClipboard(canvas);
            MainViewModel.ShowInformationToast("Copied to clipboard.");
        }, nameof(CopyToClipboardCommand));
    }
}
