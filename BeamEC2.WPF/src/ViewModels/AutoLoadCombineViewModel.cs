/*
 * Exposes the settings for automatic load combination as bindable state: which class selectors to
 * show, the psi-factor image path, the ULS combination names and the resulting class factor. Each
 * value follows the national annex on the current beam model's concrete material, or the selected
 * classes on the combine service, and updates when either changes. A separate list holds the load
 * cases that can take part, sorted for display. All of this is wired once in the constructor and
 * is read-only afterwards.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using DynamicData;
using MahApps.Metro.Controls;
using ReactiveUI;
using Serilog;
using Splat;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Model.Service;
using BeamEC2.Core.Domain.Enums;
using BeamEC2.Core.Design;
using System.Reactive.Linq;

namespace BeamEC2.WPF.ViewModels;

public class AutoLoadCombineViewModel : ViewModelBase
{
    private readonly ObservableAsPropertyHelper<bool> _isSecurityClassVisible;
    private readonly ObservableAsPropertyHelper<bool> _isReliabilityClassVisible;
    private readonly ObservableAsPropertyHelper<string> _psiFactorsImagePath;
    private readonly ReadOnlyObservableCollection<LoadCaseViewModel> _loadCaseViewModels;
    private readonly ObservableAsPropertyHelper<UlsCombinationNames> _ulsCombinationNames;
    private readonly ObservableAsPropertyHelper<double> _securityClassFactor;

    /// <summary>
    /// Each dependency falls back to the Splat locator when the caller passes null, so the view
    /// model can also be built without arguments.
    /// </summary>
    public AutoLoadCombineViewModel(AutoLoadCombineService autoLoadCombineService = null!, LoadCaseManagerViewModel loadCaseManagerViewModel = null!, ModelService modelService = null!)
        : base("")
    {
        AutoLoadCombineService = autoLoadCombineService ?? Locator.Current.GetService<AutoLoadCombineService>()!;
        LoadCaseManagerViewModel = loadCaseManagerViewModel ?? Locator.Current.GetService<LoadCaseManagerViewModel>()!;
        ModelService = modelService ?? Locator.Current.GetService<ModelService>()!;

        // WhenAnyValue follows the whole property path, so these values refresh when the beam
        // model, its material or its national annex object is replaced, not only when the flag
        // changes.
        _isSecurityClassVisible = ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.NationalAnnex.IsSecurityClassUsed)
            .ToProperty(this, nameof(IsSecurityClassVisible));

        _isReliabilityClassVisible = ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.NationalAnnex.IsReliabilityClassUsed)
            .ToProperty(this, nameof(IsReliabilityClassVisible));

        _psiFactorsImagePath = ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.NationalAnnex.PsiFactorsImagePath)
            .ToProperty(this, nameof(PsiFactorsImagePath));

        _ulsCombinationNames = ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.NationalAnnex.UlsCombinationNames)
            .ToProperty(this, nameof(UlsCombinationNames));

        // CombineLatest emits only after all three sources have produced a value, then
        // recalculates the factor whenever the annex, security class or reliability class changes.
        _securityClassFactor = Observable.CombineLatest(
            ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.NationalAnnex),
            AutoLoadCombineService.WhenAnyValue(x => x.SecurityClass),
            AutoLoadCombineService.WhenAnyValue(x => x.ReliabilityClass),
            AutoLoadCombineService.GetSecurityClassFactor)
            .ToProperty(this, nameof(SecurityClassFactor));

        // Only load cases with Duration above zero and a Type other than Custom are listed;
        // AutoRefresh re-sorts when a SortIndex changes, and Bind resets the collection instead of
        // replaying changes once a batch exceeds 25.
        this.LoadCaseManagerViewModel.LoadCaseViewModelsCache
            .Connect()
            .Filter(x => x.Duration > 0 && x.Type != LoadCaseType.Custom)
            .AutoRefresh(x => x.SortIndex)
            .SortBy(x => x.SortIndex)
            .TreatMovesAsRemoveAdd()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Bind(out _loadCaseViewModels, 25)
            .Subscribe(
                _ => { }, ex => Log.Error(ex.Message));
    }

    public AutoLoadCombineService AutoLoadCombineService { get; }

    public LoadCaseManagerViewModel LoadCaseManagerViewModel { get; }

    public ModelService ModelService { get; }

    public ReadOnlyObservableCollection<LoadCaseViewModel> LoadCaseViewModels => _loadCaseViewModels;

    public bool IsSecurityClassVisible => _isSecurityClassVisible.Value;

    public bool IsReliabilityClassVisible => _isReliabilityClassVisible.Value;

    public string PsiFactorsImagePath => _psiFactorsImagePath.Value;

    public UlsCombinationNames UlsCombinationNames => _ulsCombinationNames.Value;

    public double SecurityClassFactor => _securityClassFactor.Value;
}
