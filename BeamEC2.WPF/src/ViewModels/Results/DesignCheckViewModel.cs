/*
 * Presents one design check: each non-null DesignCheck assigned rebuilds the calculation view
 * model and raises change notifications for the plain properties that depend on it. Reactive
 * pipelines on the check's paragraph and status, combined with services taken from the Splat
 * locator, drive the clear-cover fix properties and the deflection progress flag. Toggling
 * IsActivated writes a modified copy of the check back into the code checker's DesignChecks cache.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using BeamEC2.Core.Design;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Model.CodeCheck.Eurocode;
using BeamEC2.Model.Design;
using BeamEC2.Model.Service;
using BeamEC2.WPF.Services;
using BeamEC2.WPF.ViewModels.Reinforcement;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using Splat;
using Unit = System.Reactive.Unit;

namespace BeamEC2.WPF.ViewModels.Results;

public class DesignCheckViewModel : ReactiveObject
{
    private readonly EurocodeCodeChecker _eurocodeCodeChecker;
    private readonly DeflectionService _deflectionService;
    private readonly DesignCheckInspectionService _inspectionService;
    private readonly Func<ICrossSectionViewModel<IConcreteSection>> _getCrossSectionViewModel;
    /// <summary>
    /// Backing value for IsActivated; UpdateCalculation sets it directly so loading a check does
    /// not write back to the checker.
    /// </summary>
    private bool _isActivated;
    
    public DesignCheckViewModel(DesignCheck designCheck, Func<ICrossSectionViewModel<IConcreteSection>> getCrossSectionViewModel,
        EurocodeCodeChecker eurocodeCodeChecker, CalculationSettingsViewModel calculationSettingsViewModel, 
        DesignCheckInspectionService? inspectionService = null)
    {
        _eurocodeCodeChecker = eurocodeCodeChecker;
        _deflectionService = Locator.Current.GetService<DeflectionService>()!;
        // An injected inspection service takes precedence; otherwise it comes from the locator.
        _inspectionService = inspectionService ?? Locator.Current.GetService<DesignCheckInspectionService>()!;
        _getCrossSectionViewModel = getCrossSectionViewModel;
        CalculationSettingsViewModel = calculationSettingsViewModel;
        // An error is only logged, and it ends this subscription, so later checks would no longer
        // rebuild the calculation.
        this.WhenAnyValue(x => x.DesignCheck)
            .Where(x => x != null)
            .Do(x => UpdateCalculation(x!))
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));

        // True only for paragraphs 7.4.1(4) and 7.4.1(5) while the deflection service is
        // calculating; every other paragraph yields false.
        this.WhenAnyValue(x => x.DesignCheck!.Paragraph).CombineLatest(_deflectionService.WhenAnyValue(x => x.IsCalculatingDeflections), 
            (paragraph, isCalcDeflections) => paragraph switch
                {
                    "7.4.1(4)" => isCalcDeflections,
                    "7.4.1(5)" => isCalcDeflections,
                    _ => false
                })
            .ToPropertyEx(this, x => x.IsCalculatingRelevantData);
        
        ReinforcementService reinforcementService = Locator.Current.GetService<ReinforcementService>()!;
        ModelService modelService = Locator.Current.GetService<ModelService>()!;
        SettingsService settingsService = Locator.Current.GetService<SettingsService>()!;

        MoveBarsToClearCoverCommand = ReactiveCommand.Create(() => reinforcementService.MoveBarsToClearCover());
        DismissCoverFixCommand = ReactiveCommand.Create(() => reinforcementService.DismissCoverFix());

        // Emits the check itself only for a failed clause 4.4.1 check, and null for anything else.
        var clearCoverFailure = this.WhenAnyValue(x => x.DesignCheck).Select(check =>
            check is { Paragraph: "4.4.1", Status: "FAIL" }
                ? check
                : null);
        clearCoverFailure.Select(check => check is not null).ToPropertyEx(this, x => x.CanMoveBarsToClearCover);

        // The shortfall text is null when there is no cover failure, when the user dismissed the
        // fix, or when no governing cover reading is found for the beam and both edges'
        // reinforcement.
        clearCoverFailure.CombineLatest(
                reinforcementService.WhenAnyValue(x => x.IsCoverFixDismissed),
                (check, dismissed) =>
                {
                    if (check is null || dismissed) return null;
                    var reading = CoverPlacement.GetGoverningCoverReading(modelService.BeamModel, check.UpperEdgeReinforcement,
                        check.LowerEdgeReinforcement);
                    return reading is { } r ? CoverFixText.Shortfall(r) : null;
                })
            .Catch<string?, Exception>(ex =>
            {
                Log.Error(ex, "The concrete cover shortfall could not be described.");
                return Observable.Return<string?>(null);
            })
            .ToPropertyEx(this, x => x.CoverShortfall);

        // Confirmation text exists only on a 4.4.1 check after a cover move has been recorded; the
        // free-cover input mode changes how the move is described.
        var coverFixObservable = this.WhenAnyValue(x => x.DesignCheck!.Paragraph)
            .CombineLatest(
                reinforcementService
                    .WhenAnyValue(x => x.LastCoverMove),
                settingsService.WhenAnyValue(x => x.ReinforcementZInputMode),
                (paragraph, move, inputMode) => paragraph == "4.4.1" &&
                                                move != null
                    ? CoverFixText.Moved(move, inputMode == ReinforcementZInputMode.FreeCover)
                    : null);

        // Both properties subscribe to the same combined stream, so HasCoverFixConfirmation is
        // true exactly when the text is non-null.
        coverFixObservable.ToPropertyEx(this, x => x.CoverFixConfirmation);
        coverFixObservable.Select(text => text is not null)
            .ToPropertyEx(this, x => x.HasCoverFixConfirmation);

        DesignCheck = designCheck;
        if (designCheck != null)
            UpdateCalculation(designCheck);
    }

    public ReactiveCommand<Unit, Unit> MoveBarsToClearCoverCommand { get; }
    public ReactiveCommand<Unit, Unit> DismissCoverFixCommand { get; }

    [ObservableAsProperty] public bool CanMoveBarsToClearCover { get; } = false;
    [ObservableAsProperty] public string? CoverShortfall { get; }
    [ObservableAsProperty] public string? CoverFixConfirmation { get; }
    [ObservableAsProperty] public bool HasCoverFixConfirmation { get; }
    [Reactive] public DesignCheck? DesignCheck { get; set; }
    [Reactive] public bool IsInfoPopupOpen { get; set; }
    public CalculationSettingsViewModel CalculationSettingsViewModel { get; }
    public CalculationViewModel<double>? Calculation { get; private set; }
    /// <summary>
    /// Not reactive; its change is raised by UpdateCalculation.
    /// </summary>
    public bool IsDeflectionRelated => DesignCheck?.Paragraph
        is "7.4.1(4)" or "7.4.1(5)";

    [ObservableAsProperty] public bool IsCalculatingRelevantData { get; } = false;

    /// <summary>
    /// Counts as applicable while no check is set.
    /// </summary>
    public bool IsApplicable => DesignCheck?.IsApplicable ?? true;

    /// <summary>
    /// The setter needs a non-null DesignCheck; it stores the user's choice and marks the check
    /// active only if it is also applicable, so turning on a non-applicable check gives
    /// UserActivated true and IsActivated false.
    /// </summary>
    public bool IsActivated
    {
        get => _isActivated;
        set
        {
            _isActivated = value;
            _eurocodeCodeChecker.DesignChecks.AddOrUpdate(
                DesignCheck! with
                {
                    UserActivated = value, IsActivated = DesignCheck!.IsApplicable & value
                }
            );
        }
    }

    /// <summary>
    /// Builds a new calculation from the check's data, with a fresh cross-section view model from
    /// the factory and the shared inspection service.
    /// </summary>
    private void UpdateCalculation(DesignCheck designCheck)
    {
        _isActivated = designCheck.IsActivated;
        Calculation = new CalculationViewModel<double>(designCheck.Check,
            _getCrossSectionViewModel.Invoke(), designCheck.UpperEdgeReinforcement,
            designCheck.LowerEdgeReinforcement, designCheck.ShortDescription, designCheck.ExtraInfo,
            designCheck.LocationCoordinate, _inspectionService);
        
        // These properties are plain or computed, so bindings learn of the new check only through
        // these explicit notifications.
        this.RaisePropertyChanged(nameof(IsActivated));
        this.RaisePropertyChanged(nameof(IsApplicable));
        this.RaisePropertyChanged(nameof(Calculation));
        this.RaisePropertyChanged(nameof(IsDeflectionRelated));
    }
}
