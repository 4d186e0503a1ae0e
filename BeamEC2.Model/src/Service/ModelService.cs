using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using BeamEC2.Utilities.Helpers;
using FluentResults;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using DesignCheckResult = BeamEC2.Model.Model.Results.BeamCalculationResult;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Material.Concrete.ExposureClass;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using BeamEC2.Model.Model.Results;
using Splat;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Model.CodeCheck;

namespace BeamEC2.Model.Service;

/// <summary>
/// Central reactive service that manages the current <see cref="BeamModel"/> and
/// exposes reactive views over validation results and computed designs.
/// </summary>
/// <remarks>
/// The service:
/// <list type="bullet">
/// <item>
/// <description>
/// Holds the current mutable geometry/materials/settings.
/// </description>
/// </item>
/// <item>
/// <description>
/// Validates the model on changes to <see cref="BeamModel"/>.
/// </description>
/// </item>
/// <item>
/// <description>
/// Computes design results whenever the model is valid.
/// </description>
/// </item>
/// </list>
/// All properties that are marked with <see cref="ObservableAsPropertyAttribute"/> are derived from the internal
/// pipeline that flows from <see cref="BeamModel"/> → <see cref="BeamCalculationResult"/> → derived observables.
/// </remarks>
public class ModelService : ReactiveObject
{
    /// <summary>
    /// Service that validates a <see cref="BeamModel"/> instance.
    /// </summary>
    private readonly ValidationService _validationService;

    /// <summary>
    /// Service that signals explicit validation requests.
    /// </summary>
    private readonly ValidationTriggerService _validationTriggerService;

    /// <summary>
    /// Initializes a new instance of the <see cref="ModelService"/> class.
    /// </summary>
    /// <param name="validationService">Service used for validating the beam model.</param>
    /// <param name="validationTriggerService">
    /// Optional service that controls validation triggers.
    /// </param>
    /// <remarks>
    /// The constructor sets up the reactive pipeline:
    /// - Starts with a default <see cref="BeamModel"/>.
    /// - Observes <see cref="BeamModel"/> changes and <see cref="ValidationTriggerService.ValidationRequested"/>.
    /// - Validates the latest model and runs the design calculation on a task-pool scheduler;
    ///   an invalid model yields an error calculation.
    /// - Shares a single calculation between all derived properties.
    /// </remarks>
    /// <exception cref="ArgumentNullException">
    /// Thrown when <paramref name="validationService"/> is <see langword="null"/>.
    /// </exception>
    public ModelService(ValidationService validationService, ValidationTriggerService? validationTriggerService = null)
    {
        // Because this throws on null, the service-locator fallback on the next line is never
        // reached for validationService.
        ArgumentNullException.ThrowIfNull(validationService);
        _validationService = validationService ?? Locator.Current.GetService<ValidationService>()!; // Falls back to the service locator
        // The result of the locator lookup is not checked for null. If no ValidationTriggerService
        // is registered, the Merge below fails when the pipeline is built.
        _validationTriggerService = validationTriggerService ?? Locator.Current.GetService<ValidationTriggerService>()!; // Falls back to the service locator
        BeamModel = new(
            [],                             // Empty span
            RectangularSection.Default,     // Default cross-section
            ConcreteMaterial.Default,       // Default concrete class
            [],                             // Empty load cases
            [],                             // Empty load combinations
            [],                             // Empty envelope combinations
            longitudinalReinforcementOption: null,
            shearReinforcementOption: null,
            calculationSettings: new(),     // Default calculation settings
            baselineEdge: BaselineEdge.BottomFlat); // Default baseline edge is bottom of beam

        // Both the model change and the manual trigger end up as a Unit signal, so WithLatestFrom
        // can attach the current BeamModel to either. WhenAnyValue emits the initial model at
        // subscription, so a first calculation runs without any edit. A trigger that arrives
        // before the model stream has emitted anything is dropped by WithLatestFrom.
        var designCheckResult = this.WhenAnyValue(x => x.BeamModel) // From BeamModel
            .Select(_ => Unit.Default)
            .Merge(_validationTriggerService.ValidationRequested) // Observe any changes to the model or manual trigger request
            .WithLatestFrom(this.WhenAnyValue(x => x.BeamModel), // Ignore the trigger and retrieve the latest BeamModel value
                (_, model) => model)
            .ObserveOn(RxSchedulers.TaskpoolScheduler) // Move work off the dispatcher thread
            .Select(beam => // Calculate the design result
            {
                // Every path returns a result with Beam set, so a failed validation or a thrown
                // calculation still replaces the previous result instead of leaving stale output
                // bound.
                try
                {
                    var validation = _validationService.Validate(beam);
                    if (!validation.IsValid)
                        return new DesignCheckResult()
                        {
                            Beam = beam,
                            BeamCalculation = BeamCalculation.Error(validation),
                            Validation = validation
                        };
                    var beamCalculation = new BeamCalculation(beam);
                    return new DesignCheckResult()
                    {
                        Beam = beam,
                        BeamCalculation = beamCalculation,
                        Validation = validation
                    };
                }
                catch (Exception)
                {
                    // Validation is left at its default here, so a default Validation together with
                    // an error calculation means an exception was thrown, not that validation failed.
                    return new DesignCheckResult()
                    {
                        Beam = beam,
                        BeamCalculation = BeamCalculation.Error(new(IsValid: false, $"There was an error during calculation.", []))
                    };
                }
            })
            .Publish() // Avoids recalculation for multiple observers to the calculation
            .RefCount(); // Only subscribe the pipeline when there are active subscribers

        // The three properties subscribe to the same published stream. Because of RefCount, the
        // calculation runs once per model for all of them rather than three times.
        designCheckResult.Select(x => x.BeamCalculation.DesignSections).ToPropertyEx(this, x => x.DesignSections);
        designCheckResult.Select(x => x.Validation).ToPropertyEx(this, x => x.Validation);
        // Calculation is filled on every emission, including invalid and failed models, so
        // consumers must check the calculation's error state and not only whether the value is
        // null.
        designCheckResult.Select(x => x).ToPropertyEx(this, x => x.Calculation);
    }

    /// <summary>
    /// Sets or gets the current <see cref="BeamModel"/>.
    /// </summary>
    /// <remarks>
    /// This is the single source of truth for the geometry/materials/settings edited by the UI.
    /// Whenever it changes, it triggers validation and recalculation if the model is valid.
    /// </remarks>
    [Reactive]
    public BeamModel BeamModel { get; set; }

    /// <summary>
    /// Represents the output of <see cref="ValidationService.Validate"/>.
    /// </summary>
    /// <remarks>
    /// Exposed as a read-only observable property for binding in XAML/MVVM layers.
    /// </remarks>
    [ObservableAsProperty]
    public ValidationResult Validation { get; }

    /// <summary>
    /// Represents the most recent <see cref="BeamCalculationResult"/>.
    /// </summary>
    /// <remarks>
    /// A value is produced for every model; when validation fails, its calculation holds the error.
    /// Consumers should be prepared for <see langword="null"/> values before the first calculation.
    /// </remarks>
    [ObservableAsProperty]
    public BeamCalculationResult? Calculation { get; }

    /// <summary>
    /// Represents the design sections of the most recent calculation.
    /// </summary>
    /// <remarks>
    /// This property is safe for binding.
    /// </remarks>
    [ObservableAsProperty]
    public IReadOnlyList<ConcreteDesignSection?> DesignSections { get; }

    /// <summary>
    /// Updates the cross-section on the current <see cref="BeamModel"/>.
    /// </summary>
    /// <param name="newConcreteSection">The updated concrete section model.</param>
    /// <remarks>
    /// This method is safe for binding.
    /// </remarks>
    public void UpdateCrossSection(IConcreteSection newConcreteSection)
    {
        // The self-weight load depends on the section, so it is rebuilt from the current spans and
        // the new section. ReplaceByGuid swaps it into the load case list by id.
        var newSelfWeightLoadCase = LoadService.UpdateSelfWeightLoadCase(BeamModel.Spans, newConcreteSection);
        var newLoadCases = BeamModel.LoadCases
            .ReplaceByGuid(newSelfWeightLoadCase)
            .ToList();
        
        // The drying exposure follows the section type. Switching to a slab strip turns FourSided
        // into TwoSided, and switching away from a slab strip turns it back to FourSided. In every
        // other case the current setting is kept.
        var creepShrinkageParameters = BeamModel.ConcreteMaterial.CreepShrinkageParameters;
        if (newConcreteSection is SlabStripSection && creepShrinkageParameters.DryingExposed == DryingExposed.FourSided)
        {
            creepShrinkageParameters = creepShrinkageParameters with { DryingExposed = DryingExposed.TwoSided};
        }
        else if (newConcreteSection is not SlabStripSection && BeamModel.CrossSection is SlabStripSection && creepShrinkageParameters.DryingExposed != DryingExposed.FourSided)
        {
            creepShrinkageParameters = creepShrinkageParameters with { DryingExposed = DryingExposed.FourSided};
        }
        
        // The section, the concrete and the load cases are passed in one call, so only one new
        // BeamModel is built and only one recalculation is triggered.
        RefreshModel(
            section: new Optional<IConcreteSection>(newConcreteSection),
            concrete: BeamModel.ConcreteMaterial.UpdateWith(creepShrinkageParameters: creepShrinkageParameters),
            loadCases: newLoadCases);
    }
    
    /// <summary>
    /// Updates an existing <see cref="BeamModel"/> with optional, partially specified values.
    /// </summary>
    /// <remarks>
    /// This method:
    /// <list type="number">
    /// <item>
    /// <description>
    /// Uses the current values of any property not explicitly provided.
    /// </description>
    /// </item>
    /// <item>
    /// <description>
    /// Creates a new immutable <see cref="BeamModel"/> instance.
    /// </description>
    /// </item>
    /// </list>
    /// </remarks>
    public void RefreshModel(
        Optional<IReadOnlyCollection<Span>> spans = default,
        Optional<IConcreteSection> section = default,
        Optional<ConcreteMaterial> concrete = default,
        Optional<IReadOnlyCollection<LoadCase>> loadCases = default,
        Optional<IReadOnlyCollection<LoadComb>> loadCombinations = default,
        Optional<IReadOnlyCollection<EnvelopeCombination>> envelopeCombinations = default,
        Optional<LongitudinalReinforcementOption> longitudinalReinforcementOption = default,
        Optional<ShearReinforcementOption> shearReinforcementOption = default,
        Optional<CalculationSettings> calculationSettings = default,
        Optional<BaselineEdge> baselineEdge = default)
    {
        // Keep the self-weight load case in sync with a load case of the same id
        foreach (var loadCase in loadCases.GetValue(BeamModel.LoadCases))
        {
            // LoadService.SelfWeightLoadCase is updated from the incoming load cases before the
            // model is replaced, so later self-weight updates start from the user's edited
            // version. When loadCases is not supplied, this re-reads the current model's cases and
            // changes nothing.
            if (loadCase.Id == LoadService.SelfWeightLoadCase.Id)
            {
                LoadService.SelfWeightLoadCase = loadCase;
            }
        }
            
        // Each parameter that is not supplied takes the value from the current model. Assigning
        // the new instance raises the BeamModel change that starts validation and calculation. The
        // section is taken from InputCrossSection, not from CrossSection.
        BeamModel = new BeamModel(
            spans: spans.GetValue(BeamModel.Spans),
            section: section.GetValue(BeamModel.InputCrossSection),
            concrete: concrete.GetValue(BeamModel.ConcreteMaterial),
            loadCases: loadCases.GetValue(BeamModel.LoadCases),
            loadCombinations: loadCombinations.GetValue(BeamModel.LoadCombinations),
            envelopeCombinations: envelopeCombinations.GetValue(BeamModel.EnvelopeCombinations),
            longitudinalReinforcementOption: longitudinalReinforcementOption.GetValue(BeamModel.LongitudinalReinforcementOption),
            shearReinforcementOption: shearReinforcementOption.GetValue(BeamModel.ShearReinforcementOption),
            calculationSettings: calculationSettings.GetValue(BeamModel.CalculationSettings),
            baselineEdge: baselineEdge.GetValue(BeamModel.BaselineEdge)
        );
    }
}
