/*
 * Binds a beam model's calculation settings and load-combination selections to a settings view, in
 * both directions. In the constructor, ReactiveUI pipelines watch ModelService.BeamModel and fill
 * read-only lists of combinations that can be picked, and of those already picked, for ULS, SLS
 * crack width and SLS deflection. Commands and property setters never change the model in place:
 * each builds a new settings record, load case or combination and hands it to
 * ModelService.RefreshModel or LoadService.RefreshLoadCase. The replaced BeamModel then flows back
 * through the same pipelines, which reload every backing field and refresh the lists. Another
 * command scans the last calculation's design sections for the lowest optimal steel stress and
 * writes it to ReinforcementStress732.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Enums;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Domain.Loads;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Material.Concrete.CreepShrinkage;
using BeamEC2.Core.Material.Concrete.ExposureClass;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using BeamEC2.Model.Calculators;
using BeamEC2.Model.CodeCheck;
using BeamEC2.Model.Model.Results;
using BeamEC2.Model.Service;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using UnitsNet;
using UnitsNet.Units;

namespace BeamEC2.WPF.ViewModels.Results;

/// <summary>
/// View model for the calculation settings page, built on ValidatableViewModelBase with
/// CalculationSettingsViewModelValidator, so properties that call RaiseValidation are checked by
/// that validator before they reach the model.
/// </summary>
public class CalculationSettingsViewModel : ValidatableViewModelBase
{
    /// <summary>
    /// Backing fields for the settings shown on the page. The BeamModel subscription in the
    /// constructor overwrites all of them, bypassing the setters, so writing to a field alone never
    /// reaches the model.
    /// </summary>
    private bool _is732PureTension;
    private RestraintType732 _restraintType732;
    private Pressure _reinforcementStress732;
    private bool _isShearReduction6218Requested;
    private bool _isShearReduction6226Enabled;
    private bool _isShearReduction6235Enabled;
    private bool _isConcreteStressLimitation313Enabled;
    /// <summary>
    /// These initial values only last until the BeamModel subscription first loads the model's
    /// CalculationSettings into the fields.
    /// </summary>
    private double _restraintFactor732 = 0.5;
    private bool _calculateCrackWidth732 = true;
    private bool _considerShrinkageInStressCalculations;
    private int _deflectionLimit = 250;
    private int _deflectionLimitMinusDeadload = 500;
    private bool _isTensionStiffeningEnabled = true;
    private bool _designWithBBars;
    private FireResistanceClass _fireResistanceClass922 = FireResistanceClass.R120;
    private CompressiveZoneCondition _compressiveZoneCondition;
    private double _cotTheta;

    /// <summary>
    /// Each service argument is optional. When one is null it is resolved from the Splat service
    /// locator, so tests can inject their own instances while the app uses the registered ones.
    /// </summary>
    public CalculationSettingsViewModel(
        ModelService? modelService = null,
        ConcreteDesignService? concreteDesignService = null,
        LoadService? loadService = null)
        : base(new CalculationSettingsViewModelValidator(),"Calculation Settings")
    {
        ModelService = modelService ?? Locator.Current.GetService<ModelService>()!;
        // loadService is not stored as a property. It is captured only by the two
        // instant-deflection commands below.
        loadService ??= Locator.Current.GetService<LoadService>()!;
        ConcreteDesignService = concreteDesignService ?? Locator.Current.GetService<ConcreteDesignService>()!;

        // Lists the combinations not yet flagged for ULS. Load cases are offered only while the
        // model has no LoadComb; once any exists, only non-LoadCase entries are listed. Example:
        // [LC1, LC2] with no flags gives both, while [LC1, Comb1] gives just Comb1.
        ModelService.WhenAnyValue(x => x.BeamModel.LoadCaseCombinations)
            .Select(loadCaseCombs =>
            {
                //if no loadcombination exists
                if (!loadCaseCombs.OfType<LoadComb>().Any())
                {
                    // No LoadComb exists, so plain load cases and any other entries stay
                    // selectable.
                    return loadCaseCombs
                        .Where(x => x.CalculateULS == false)
                        .ToList()
                        .AsReadOnly();
                }

                // At least one LoadComb exists, so individual load cases are dropped and only
                // combinations can be added.
                return loadCaseCombs
                    .Where(x => x is not LoadCase)
                    .Where(x => x.CalculateULS == false)
                    .ToList()
                    .AsReadOnly();
            })
            .ToPropertyEx(this, x => x.AvailableULSLoadCombinations)
            ;

        // The ULS target list mirrors the model's UlsCombinations collection directly, with no
        // filtering here.
        ModelService.WhenAnyValue(x => x.BeamModel.UlsCombinations)
            .ToPropertyEx(this, x => x.TargetULSLoadCombinations)
            ;

        // Same rule as the ULS list, but it filters on the crack-width flag, so an entry can be
        // picked for crack width independently of ULS.
        ModelService.WhenAnyValue(x => x.BeamModel.LoadCaseCombinations)
            .Select(loadCaseCombs =>
            {
                //if no loadcombination exists
                if (!loadCaseCombs.OfType<LoadComb>().Any())
                {
                    return loadCaseCombs
                        .Where(x => x.CalculateSLSCrackWidth == false)
                        .ToList()
                        .AsReadOnly();
                }

                return loadCaseCombs
                    .Where(x => x is not LoadCase)
                    .Where(x => x.CalculateSLSCrackWidth == false)
                    .ToList()
                    .AsReadOnly();
            })
            .ToPropertyEx(this, x => x.AvailableSLSCrackWidthLoadCombinations)
            ;

        // Same rule again, applied to the SLS deflection flag.
        ModelService.WhenAnyValue(x => x.BeamModel.LoadCaseCombinations)
            .Select(loadCaseCombs =>
            {
                //if no loadcombination exists
                if (!loadCaseCombs.OfType<LoadComb>().Any())
                {
                    return loadCaseCombs
                        .Where(x => x.CalculateSLSDeflection == false)
                        .ToList()
                        .AsReadOnly();
                }

                return loadCaseCombs
                    .Where(x => x is not LoadCase)
                    .Where(x => x.CalculateSLSDeflection == false)
                    .ToList()
                    .AsReadOnly();
            })
            .ToPropertyEx(this, x => x.AvailableSLSDeflectionLoadCombinations)
            ;

        // Watches the whole BeamModel, not LoadCases, so this list is rebuilt only when
        // ModelService replaces the model instance.
        ModelService.WhenAnyValue(x => x.BeamModel)
            .Select(x =>
            {
                // Load cases whose Id is not in SlsCombinationsDeflectionInstant. Together with
                // the target list below, this splits LoadCases into two disjoint sets.
                return x.LoadCases.Where(lc => !x.SlsCombinationsDeflectionInstant.Contains(lc.Id)).ToList();
            })
            .ToPropertyEx(this, x => x.AvailableSLSDeflectionInstantLoadCombinations)
            ;

        ModelService.WhenAnyValue(x => x.BeamModel.SlsCombinationsCrackWidth)
            .ToPropertyEx(this, x => x.TargetSLSCrackWidthLoadCombinations)
            ;

        ModelService.WhenAnyValue(x => x.BeamModel.SlsCombinationsDeflection)
            .ToPropertyEx(this, x => x.TargetSLSDeflectionLoadCombinations)
            ;

        // True when the concrete material's national annex is a SwedishNationalAnnexEKS10,
        // including any subclass, which lets the view show annex-specific options.
        ModelService.WhenAnyValue(x => x.BeamModel.ConcreteMaterial.NationalAnnex)
            .Select(na => na is SwedishNationalAnnexEKS10)
            .ToPropertyEx(this, x => x.IsSwedishNationalAnnex)
            ;

        ModelService.WhenAnyValue(x => x.BeamModel)
            .Select(x =>
            {
                // The complement of the available instant list: load cases whose Id does appear in
                // SlsCombinationsDeflectionInstant.
                return x.LoadCases.Where(lc => x.SlsCombinationsDeflectionInstant.Contains(lc.Id)).ToList();
            })
            .ToPropertyEx(this, x => x.TargetSLSDeflectionInstantLoadCombinations)
            ;

        // Depends only on the restraint type, unlike the end-restraint flag below.
        this.WhenAnyValue(x => x.RestraintType732)
            .Select(restraintType => restraintType == RestraintType732.EdgeRestraint)
            .ToPropertyEx(this, x => x.IsEdgeRestraintSelected);

        // True only when end restraint is chosen and CalculateCrackWidth732 is also on. Switching
        // crack-width calculation off hides end-restraint inputs even while EndRestraint stays
        // selected.
        this.WhenAnyValue(x => x.RestraintType732, x => x.CalculateCrackWidth732)
            .Select(x => x.Item1 == RestraintType732.EndRestraint && x.Item2)
            .ToPropertyEx(this, x => x.IsEndRestraintSelected);

        // Add and Remove commands for each limit state differ only in the flag value passed. The
        // other flags are left null, so RefreshCalculationCombinations keeps their current values.
        AddULSLoadCombinationCommand = this.CreateObservableCommand<ILoadCaseCombination>(
            loadCaseComb =>
            {
                RefreshCalculationCombinations(loadCaseComb, calculateULS: true);
            }, nameof(AddULSLoadCombinationCommand));

        RemoveULSLoadCombinationCommand = this.CreateObservableCommand<ILoadCaseCombination>(
            loadCaseComb =>
            {
                RefreshCalculationCombinations(loadCaseComb, calculateULS: false);
            }, nameof(RemoveULSLoadCombinationCommand));

        // Runs on every BeamModel replacement. It writes the backing fields directly rather than
        // through the setters, so loading does not call RefreshModel again and start a feedback
        // loop. When adding a new setting, add both its field assignment and its
        // RaisePropertyChanged here.
        ModelService.WhenAnyValue(x => x.BeamModel)
            .Do(model =>
            {
                _reinforcementStress732 = model.CalculationSettings.ReinforcementStress732;
                _isShearReduction6218Requested = model.CalculationSettings.IsShearReduction6218Requested;
                _isShearReduction6226Enabled = model.CalculationSettings.IsShearReduction6226Enabled;
                _isShearReduction6235Enabled = model.CalculationSettings.IsShearReduction6235Enabled;
                _is732PureTension = model.CalculationSettings.Is732PureTension;
                _restraintType732 = model.CalculationSettings.RestraintType732;
                _restraintFactor732 = model.CalculationSettings.RestraintFactor732;
                _calculateCrackWidth732 = model.CalculationSettings.CalculateCrackWidth732;
                _isConcreteStressLimitation313Enabled = model.CalculationSettings.IsConcreteStressLimitation313Enabled;
                _deflectionLimit = model.CalculationSettings.DeflectionLimit;
                _deflectionLimitMinusDeadload = model.CalculationSettings.DeflectionLimitMinusDeadload;
                _isTensionStiffeningEnabled = model.CalculationSettings.IsTensionStiffeningEnabled;
                _considerShrinkageInStressCalculations = model.CalculationSettings.ConsiderShrinkageInStressCalculations;
                _designWithBBars = model.CalculationSettings.DesignWithBBars;
                _compressiveZoneCondition = model.CalculationSettings.CompressiveZoneCondition;
                _fireResistanceClass922 = model.CalculationSettings.FireResistanceClass922;
                // CotTheta comes from ConcreteMaterial, not CalculationSettings, matching its
                // setter, which writes through the concrete material.
                _cotTheta = model.ConcreteMaterial.CotTheta;
                // Notifications are raised after all fields are set, so bindings and WhenAnyValue
                // pipelines such as IsEndRestraintSelected never see a half-loaded mix of old and
                // new settings.
                this.RaisePropertyChanged(nameof(this.ReinforcementStress732));
                this.RaisePropertyChanged(nameof(this.IsShearReduction6218Requested));
                this.RaisePropertyChanged(nameof(this.IsShearReduction6226Enabled));
                this.RaisePropertyChanged(nameof(this.IsShearReduction6235Enabled));
                this.RaisePropertyChanged(nameof(this.Is732PureTension));
                this.RaisePropertyChanged(nameof(this.RestraintType732));
                this.RaisePropertyChanged(nameof(this.RestraintFactor732));
                this.RaisePropertyChanged(nameof(this.CalculateCrackWidth732));
                this.RaisePropertyChanged(nameof(this.IsConcreteStressLimitation313Enabled));
                this.RaisePropertyChanged(nameof(this.DeflectionLimit));
                this.RaisePropertyChanged(nameof(this.DeflectionLimitMinusDeadload));
                this.RaisePropertyChanged(nameof(this.IsTensionStiffeningEnabled));
                this.RaisePropertyChanged(nameof(this.ConsiderShrinkageInStressCalculations));
                this.RaisePropertyChanged(nameof(this.DesignWithBBars));
                this.RaisePropertyChanged(nameof(this.CompressiveZoneCondition));
                this.RaisePropertyChanged(nameof(this.FireResistanceClass922));
                this.RaisePropertyChanged(nameof(this.CotTheta));
            })
            .Subscribe();

        AddSLSCrackWidthLoadCombinationCommand = this.CreateObservableCommand<ILoadCaseCombination>(
            loadCaseComb =>
            {
                RefreshCalculationCombinations(loadCaseComb, calculateSLSCrackWidth: true);
            }, nameof(AddSLSCrackWidthLoadCombinationCommand));

        RemoveSLSCrackWidthLoadCombinationCommand = this.CreateObservableCommand<ILoadCaseCombination>(
            loadCaseComb =>
            {
                RefreshCalculationCombinations(loadCaseComb, calculateSLSCrackWidth: false);
            }, nameof(RemoveSLSCrackWidthLoadCombinationCommand));

        AddSLSDeflectionLoadCombinationCommand = this.CreateObservableCommand<ILoadCaseCombination>(
            loadCaseComb =>
            {
                RefreshCalculationCombinations(loadCaseComb, calculateSLSDeflection: true);
            }, nameof(AddSLSDeflectionLoadCombinationCommand));

        RemoveSLSDeflectionLoadCombinationCommand = this.CreateObservableCommand<ILoadCaseCombination>(
            loadCaseComb =>
            {
                RefreshCalculationCombinations(loadCaseComb, calculateSLSDeflection: false);
            }, nameof(RemoveSLSDeflectionLoadCombinationCommand));

        // Instant-deflection selection works on LoadCase only and goes through
        // LoadService.RefreshLoadCase instead of RefreshCalculationCombinations.
        AddSLSDeflectionInstantLoadCombinationCommand = this.CreateObservableCommand<LoadCase>(
            loadCase =>
            {
                // Returns a new LoadCase with the instant flag set. The original instance is left
                // as it is and replaced in the model by LoadService.
                var newLoadCase = loadCase.UpdateWith(isInstant: true);
                loadService.RefreshLoadCase(newLoadCase);
            }, nameof(AddSLSDeflectionInstantLoadCombinationCommand));

        RemoveSLSDeflectionInstantLoadCombinationCommand = this.CreateObservableCommand<LoadCase>(
            loadCase =>
            {
                var newLoadCase = loadCase.UpdateWith(isInstant: false);
                loadService.RefreshLoadCase(newLoadCase);
            }, nameof(RemoveSLSDeflectionInstantLoadCombinationCommand));

        // Finds the smallest optimal steel stress over every design section and both edges, then
        // stores it in ReinforcementStress732. If there is nothing to compute from, the setting
        // stays as it was.
        CalculateOptimalSteelStress732Command = this.CreateObservableCommand(() =>
            {
                var calcResults = ModelService.Calculation?.BeamCalculation;
                // There is no calculation yet, or it has no design sections, so there is nothing
                // to scan.
                if (calcResults?.DesignSections == null) return;

                var cm = ModelService.BeamModel.ConcreteMaterial;
                // The crack-width limit comes from the lower-edge exposure class, falling back to
                // the upper edge. One value serves both edges.
                var matchingWk = cm.ExposureClassOutputParameters_LowerEdge.MaximumCrackWidth
                              ?? cm.ExposureClassOutputParameters_UpperEdge.MaximumCrackWidth;
                if (matchingWk == null) return;

                // Null means no candidate yet, so the first non-null result is always taken.
                Pressure? globalMin = null;

                foreach (ConcreteDesignSection section in calcResults.DesignSections)
                {
                    // An edge with no reinforcement is skipped. When it has bars, its tension
                    // calculations are expected to be present, as the null-forgiving operator
                    // shows.
                    if (section.ReinforcementUpperEdge.Any())
                    {
                        // The opposite edge's reinforcement is passed as the last argument.
                        // Is732PureTension is read from the model's settings, not from the view
                        // model field.
                        var uSigmaS = CrackWidthCalculator.CalculateOptimalSteelStress(
                            section.ConcreteSection.UpperEdgeTensionCalculations!,
                            section.ReinforcementUpperEdge,
                            cm.ConcreteQuality.fctm,
                            cm.LongitudinalReinforcementQuality.Es,
                            cm.ConcreteQuality.Ecm,
                            matchingWk.Value,
                            cm.NationalAnnex,
                            ModelService.BeamModel.CalculationSettings.Is732PureTension,
                            section.ReinforcementLowerEdge);

                        // A null result means the calculator gave no stress for this edge, and it
                        // does not lower the minimum. Pressure comparison converts units, so mixed
                        // units still compare correctly.
                        if (uSigmaS != null)
                        {
                            if (globalMin == null || uSigmaS.Value < globalMin.Value)
                            {
                                globalMin = uSigmaS;
                            }
                        }
                    }

                    // Mirrors the upper-edge branch, with the edge roles swapped.
                    if (section.ReinforcementLowerEdge.Any())
                    {
                        var lSigmaS = CrackWidthCalculator.CalculateOptimalSteelStress(
                            section.ConcreteSection.LowerEdgeTensionCalculations!,
                            section.ReinforcementLowerEdge,
                            cm.ConcreteQuality.fctm,
                            cm.LongitudinalReinforcementQuality.Es,
                            cm.ConcreteQuality.Ecm,
                            matchingWk.Value,
                            cm.NationalAnnex,
                            ModelService.BeamModel.CalculationSettings.Is732PureTension,
                            section.ReinforcementUpperEdge);

                        if (lSigmaS != null)
                        {
                            if (globalMin == null || lSigmaS.Value < globalMin.Value)
                            {
                                globalMin = lSigmaS;
                            }
                        }
                    }
                }

                // Example: section results of 250 MPa, null and 210 MPa leave 210 MPa. If every
                // result is null, the setting keeps its previous value.
                if (globalMin != null)
                {
                    // Assigns through the property setter, so the value is validated and only
                    // written to the model if it passes.
                    ReinforcementStress732 = globalMin.Value.ToUnit(PressureUnit.Megapascal);
                }
            }, nameof(CalculateOptimalSteelStress732Command));
    }

    /// <summary>
    /// Shared with the view, which can bind to the model and its calculation results through it.
    /// </summary>
    public ModelService ModelService { get; }
    public ConcreteDesignService ConcreteDesignService { get; }

    /// <summary>
    /// ObservableAsProperty members are filled by the ToPropertyEx pipelines in the constructor and
    /// stay null until their first emission.
    /// </summary>
    [ObservableAsProperty] public ReadOnlyCollection<ILoadCaseCombination>? AvailableULSLoadCombinations { get; }
    [ObservableAsProperty] public IReadOnlyCollection<ILoadCaseCombination>? TargetULSLoadCombinations { get; }

    [ObservableAsProperty] public IReadOnlyCollection<ILoadCaseCombination>? AvailableSLSCrackWidthLoadCombinations { get; }
    [ObservableAsProperty] public IReadOnlyCollection<ILoadCaseCombination>? AvailableSLSDeflectionLoadCombinations { get; }
    [ObservableAsProperty] public IReadOnlyCollection<LoadCase>? AvailableSLSDeflectionInstantLoadCombinations { get; }

    [ObservableAsProperty] public IReadOnlyCollection<ILoadCaseCombination>? TargetSLSCrackWidthLoadCombinations { get; }
    [ObservableAsProperty] public IReadOnlyCollection<ILoadCaseCombination>? TargetSLSDeflectionLoadCombinations { get; }
    [ObservableAsProperty] public IReadOnlyCollection<LoadCase>? TargetSLSDeflectionInstantLoadCombinations { get; }

    [ObservableAsProperty] public bool IsSwedishNationalAnnex { get; }

    [ObservableAsProperty] public bool IsEdgeRestraintSelected { get; }
    [ObservableAsProperty] public bool IsEndRestraintSelected { get; }

    public ReactiveCommand<ILoadCaseCombination, Unit> AddULSLoadCombinationCommand { get; }

    public ReactiveCommand<ILoadCaseCombination, Unit> RemoveULSLoadCombinationCommand { get; }

    public ReactiveCommand<ILoadCaseCombination, Unit> AddSLSCrackWidthLoadCombinationCommand { get; }
    public ReactiveCommand<ILoadCaseCombination, Unit> AddSLSDeflectionLoadCombinationCommand { get; }
    /// <summary>
    /// Instant-deflection commands take a LoadCase, because only load cases carry the instant flag
    /// used here.
    /// </summary>
    public ReactiveCommand<LoadCase, Unit> AddSLSDeflectionInstantLoadCombinationCommand { get; }
    public ReactiveCommand<ILoadCaseCombination, Unit> RemoveSLSCrackWidthLoadCombinationCommand { get; }
    public ReactiveCommand<ILoadCaseCombination, Unit> RemoveSLSDeflectionLoadCombinationCommand { get; }
    public ReactiveCommand<LoadCase, Unit> RemoveSLSDeflectionInstantLoadCombinationCommand { get; }
    /// <summary>
    /// Takes no parameter. It reads the current calculation and concrete material from
    /// ModelService.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CalculateOptimalSteelStress732Command { get; }


    /// <summary>
    /// Like most setters below, it builds the new settings record from the model's current
    /// CalculationSettings with a with-expression, updates the field, then calls RefreshModel.
    /// RefreshModel runs even when the value did not change.
    /// </summary>
    public bool IsShearReduction6218Requested
    {
        get => _isShearReduction6218Requested;
        set
        {
            // The record copy is taken before the field changes, from the model's settings rather
            // than the view model fields, so other settings keep the model's values.
            var newCs = ModelService.BeamModel.CalculationSettings with { IsShearReduction6218Requested = value };
            this.RaiseAndSetIfChanged(ref _isShearReduction6218Requested, value);
            ModelService.RefreshModel(calculationSettings: newCs);
        }
    }

    public bool DesignWithBBars
    {
        get => _designWithBBars;
        set
        {
            var newCs = ModelService.BeamModel.CalculationSettings with { DesignWithBBars = value };
            this.RaiseAndSetIfChanged(ref _designWithBBars, value);
            ModelService.RefreshModel(calculationSettings: newCs);
        }
    }

    public CompressiveZoneCondition CompressiveZoneCondition
    {
        get => _compressiveZoneCondition;
        set
        {
            var newCs = ModelService.BeamModel.CalculationSettings with { CompressiveZoneCondition = value };
            this.RaiseAndSetIfChanged(ref _compressiveZoneCondition, value);
            ModelService.RefreshModel(calculationSettings: newCs);
        }
    }

    /// <summary>
    /// Validated setter: the field always takes the new value, so the view shows what was entered,
    /// but the model is only updated when the validator accepts it.
    /// </summary>
    public Pressure ReinforcementStress732
    {
        get => _reinforcementStress732;
        set
        {
            // Must come before RaiseValidation so the validator reads the new value from this
            // property.
            this.RaiseAndSetIfChanged(ref _reinforcementStress732, value);
            if (RaiseValidation(nameof(ReinforcementStress732)).IsValid)
            {
                // An invalid value never reaches the model, so the model keeps its last valid
                // stress while the view shows the rejected one.
                var newCs = ModelService.BeamModel.CalculationSettings with { ReinforcementStress732 = value };
                ModelService.RefreshModel(calculationSettings: newCs);
            }
        }
    }

    public bool Is732PureTension
    {
        get => _is732PureTension;
        set
        {
            var newCs = ModelService.BeamModel.CalculationSettings with { Is732PureTension = value };
            this.RaiseAndSetIfChanged(ref _is732PureTension, value);
            ModelService.RefreshModel(calculationSettings: newCs);
        }
    }

    public RestraintType732 RestraintType732
    {
        get => _restraintType732;
        set
        {
            var newCs = ModelService.BeamModel.CalculationSettings with { RestraintType732 = value };
            this.RaiseAndSetIfChanged(ref _restraintType732, value);
            ModelService.RefreshModel(calculationSettings: newCs);
        }
    }

    /// <summary>
    /// Same validate-then-commit pattern as ReinforcementStress732. The validator decides the
    /// accepted range, and rejected factors stay only in this view model.
    /// </summary>
    public double RestraintFactor732
    {
        get => _restraintFactor732;
        set
        {
            this.RaiseAndSetIfChanged(ref _restraintFactor732, value);
            if (RaiseValidation(nameof(RestraintFactor732)).IsValid)
            {
                var newCs = ModelService.BeamModel.CalculationSettings with { RestraintFactor732 = value };
                ModelService.RefreshModel(calculationSettings: newCs);
            }
        }
    }

    /// <summary>
    /// Changing this also re-evaluates IsEndRestraintSelected through its WhenAnyValue pipeline.
    /// </summary>
    public bool CalculateCrackWidth732
    {
        get => _calculateCrackWidth732;
        set
        {
            var newCs = ModelService.BeamModel.CalculationSettings with { CalculateCrackWidth732 = value };
            this.RaiseAndSetIfChanged(ref _calculateCrackWidth732, value);
            ModelService.RefreshModel(calculationSettings: newCs);
        }
    }

    public bool IsShearReduction6226Enabled
    {
        get => _isShearReduction6226Enabled;
        set
        {
            var newCs = ModelService.BeamModel.CalculationSettings with { IsShearReduction6226Enabled = value };
            this.RaiseAndSetIfChanged(ref _isShearReduction6226Enabled, value);
            ModelService.RefreshModel(calculationSettings: newCs);
        }
    }

    public bool IsShearReduction6235Enabled
    {
        get => _isShearReduction6235Enabled;
        set
        {
            var newCs = ModelService.BeamModel.CalculationSettings with { IsShearReduction6235Enabled = value };
            this.RaiseAndSetIfChanged(ref _isShearReduction6235Enabled, value);
            ModelService.RefreshModel(calculationSettings: newCs);
        }
    }

    public bool IsConcreteStressLimitation313Enabled
    {
        get => _isConcreteStressLimitation313Enabled;
        set
        {
            var newCs = ModelService.BeamModel.CalculationSettings with { IsConcreteStressLimitation313Enabled = value };
            this.RaiseAndSetIfChanged(ref _isConcreteStressLimitation313Enabled, value);
            ModelService.RefreshModel(calculationSettings: newCs);
        }
    }

    /// <summary>
    /// Stored as a whole number. Any range check for this value is left to the model or the
    /// validator.
    /// </summary>
    public int DeflectionLimit
    {
        get => _deflectionLimit;
        set
        {
            var newCs = ModelService.BeamModel.CalculationSettings with { DeflectionLimit = value };
            this.RaiseAndSetIfChanged(ref _deflectionLimit, value);
            ModelService.RefreshModel(calculationSettings: newCs);
        }
    }

    public int DeflectionLimitMinusDeadload
    {
        get => _deflectionLimitMinusDeadload;
        set
        {
            var newCs = ModelService.BeamModel.CalculationSettings with { DeflectionLimitMinusDeadload = value };
            this.RaiseAndSetIfChanged(ref _deflectionLimitMinusDeadload, value);
            ModelService.RefreshModel(calculationSettings: newCs);
        }
    }

    public bool IsTensionStiffeningEnabled
    {
        get => _isTensionStiffeningEnabled;
        set
        {
            var newCs = ModelService.BeamModel.CalculationSettings with { IsTensionStiffeningEnabled = value };
            this.RaiseAndSetIfChanged(ref _isTensionStiffeningEnabled, value);
            ModelService.RefreshModel(calculationSettings: newCs);
        }
    }

    public bool ConsiderShrinkageInStressCalculations
    {
        get => _considerShrinkageInStressCalculations;
        set
        {
            var newCs = ModelService.BeamModel.CalculationSettings with { ConsiderShrinkageInStressCalculations = value };
            this.RaiseAndSetIfChanged(ref _considerShrinkageInStressCalculations, value);
            ModelService.RefreshModel(calculationSettings: newCs);
        }
    }

    public FireResistanceClass FireResistanceClass922
    {
        get => _fireResistanceClass922;
        set
        {
            var newCs = ModelService.BeamModel.CalculationSettings with { FireResistanceClass922 = value };
            this.RaiseAndSetIfChanged(ref _fireResistanceClass922, value);
            ModelService.RefreshModel(calculationSettings: newCs);
        }
    }

    /// <summary>
    /// Unlike the other settings, this one is written to the concrete material through UpdateWith
    /// and RefreshModel's concrete argument, not to CalculationSettings.
    /// </summary>
    public double CotTheta
    {
        get => _cotTheta;
        set
        {
            // Here the field is set before the new material is built. That order does not matter,
            // because the material is copied from the model.
            this.RaiseAndSetIfChanged(ref _cotTheta, value);
            var newConc = ModelService.BeamModel.ConcreteMaterial.UpdateWith(cotTheta: value);
            ModelService.RefreshModel(concrete: newConc);
        }
    }

    /// <summary>
    ///     Lägg till valt lastfall till antingen ULS, SLS sprickvidd, eller SLS nedböjning.
    /// </summary>
    private void RefreshCalculationCombinations(
        ILoadCaseCombination loadCaseComb,
        bool? calculateULS = null,
        bool? calculateSLSCrackWidth = null,
        bool? calculateSLSDeflection = null
    )
    {
        // Dispatches on the runtime type, because each kind of entry lives in its own model list
        // and is refreshed through its own RefreshModel argument. Any other ILoadCaseCombination
        // type matches no case and is ignored.
        switch (loadCaseComb)
        {
            case LoadCase loadCase:
                // A null flag means keep the current value. Example: the ULS add command passes
                // calculateULS true with both SLS flags null, so only the ULS flag changes.
                var newLoadCase = loadCase.UpdateWith(
                    calculateULS: calculateULS ?? loadCase.CalculateULS,
                    calculateSLSCrackWidth: calculateSLSCrackWidth ?? loadCase.CalculateSLSCrackWidth,
                    calculateSLSDeflection: calculateSLSDeflection ?? loadCase.CalculateSLSDeflection);

                // Rebuilds the list, swapping in the updated load case by Id while keeping order.
                // If no Id matches, the list comes back unchanged but is still refreshed, and
                // every entry that shares the Id is replaced.
                var newLoadCases = ModelService.BeamModel.LoadCases
                    .Select(lc => lc.Id == newLoadCase.Id ? newLoadCase : lc)
                    .ToList();

                ModelService.RefreshModel(loadCases: newLoadCases);
                break;

            // Same update-and-replace steps, applied to the model's LoadCombinations list.
            case LoadComb loadComb:
                var newLoadComb = loadComb.UpdateWith(
                    calculateULS: calculateULS ?? loadComb.CalculateULS,
                    calculateSLSCrackWidth: calculateSLSCrackWidth ?? loadComb.CalculateSLSCrackWidth,
                    calculateSLSDeflection: calculateSLSDeflection ?? loadComb.CalculateSLSDeflection);

                var newLoadCombs = ModelService.BeamModel.LoadCombinations
                    .Select(lc => lc.Id == newLoadComb.Id ? newLoadComb : lc)
                    .ToList();

                ModelService.RefreshModel(loadCombinations: newLoadCombs);
                break;

            // Same steps for envelope combinations, refreshed through the envelopeCombinations
            // argument.
            case EnvelopeCombination envComb:
                var newEnvComb = envComb.UpdateWith(
                    calculateULS: calculateULS ?? envComb.CalculateULS,
                    calculateSLSCrackWidth: calculateSLSCrackWidth ?? envComb.CalculateSLSCrackWidth,
                    calculateSLSDeflection: calculateSLSDeflection ?? envComb.CalculateSLSDeflection);

                var newEnvCombs = ModelService.BeamModel.EnvelopeCombinations
                    .Select(lc => lc.Id == newEnvComb.Id ? newEnvComb : lc)
                    .ToList();

                ModelService.RefreshModel(envelopeCombinations: newEnvCombs);
                break;
        }
    }
}
