/*
 * Designs longitudinal and shear reinforcement for a beam model and publishes the chosen options
 * to the reinforcement and model services. Design validates the input and asks
 * ReinforcementDesigner for longitudinal options. When asked, it re-runs that design at lower
 * target utilization ratios until the SLS deflection checks pass. It then derives shear
 * reinforcement groups from the final beam calculation and builds a set of shear options with
 * fewer and fewer groups. The design switches are copied from each loaded project, and
 * DesignResult signals subscribers once the shared services have been updated or the longitudinal
 * design has failed.
 */
using BeamEC2.Core.Design;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Reporting;
using BeamEC2.Core.Serialization;
using BeamEC2.Model.CodeCheck;
using BeamEC2.Model.CodeCheck.Eurocode;
using BeamEC2.Model.Design;
using BeamEC2.Model.Model.Results;
using BeamEC2.Model.Serialization;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Helpers;
using DynamicData;
using DynamicData.Kernel;
using FluentResults;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using UnitsNet;
using BeamEC2.Utilities.Extensions;
using System.Threading;
using BeamEC2.Model.Calculators;
using BeamEC2.Model.Calculators.SLS;

namespace BeamEC2.Model.Service;

/// <summary>
/// Coordinates one design run across the injected services; the only state it keeps between runs is
/// the two design switches.
/// </summary>
public class ConcreteDesignService : ReactiveObject, IEnableLogger
{
    private readonly ReinforcementService _reinforcementService;
    private readonly ModelService _modelService;
    private readonly ReinforcementDesigner _reinforcementDesigner;
    private readonly EurocodeCodeChecker _codeChecker;

    public IObservable<Unit> DesignResult { get; }
    /// <summary>
    /// Backing subject for DesignResult. It fires after a successful design and after a failed
    /// longitudinal design, but not on the early validation, no-combination or deflection-failure
    /// returns.
    /// </summary>
    private readonly Subject<Unit> _designResult = new();
    /// <summary>
    /// Besides switching shear design on or off, this flag is also passed to the longitudinal
    /// designer.
    /// </summary>
    [Reactive]
    public bool IsDesignShearReinforcementEnabled { get; set; } = true;
    /// <summary>
    /// Only affects shear zones whose cross section is not a SlabStripSection; for slab strips,
    /// minimum shear reinforcement is never considered.
    /// </summary>
    [Reactive]
    public bool IsMinimumShearReinforcementEnabled { get; set; } = true;

    /// <summary>
    /// Initializes a new instance of the ConcreteDesignService class.
    /// </summary>
    /// <param name="reinforcementOptionService">The ReinforcementService instance used to manage and retrieve reinforcement options.</param>
    /// <param name="modelService">The ModelService instance used to obtain information about the model.</param>
    /// <exception cref="ArgumentNullException">Thrown when reinforcementOptionService or modelService is null.</exception>
    public ConcreteDesignService(ReinforcementService reinforcementOptionService, ModelService modelService, ReinforcementDesigner reinforcementDesigner, ProjectLoadedBus projectLoadedBus, EurocodeCodeChecker codeChecker)
    {
        ArgumentNullException.ThrowIfNull(reinforcementOptionService);
        ArgumentNullException.ThrowIfNull(modelService);
        ArgumentNullException.ThrowIfNull(reinforcementDesigner);
        ArgumentNullException.ThrowIfNull(projectLoadedBus);
        ArgumentNullException.ThrowIfNull(codeChecker);
        _reinforcementService = reinforcementOptionService;
        _modelService = modelService;
        _reinforcementDesigner = reinforcementDesigner;
        _codeChecker = codeChecker;
        DesignResult = _designResult;

        // Each loaded project overwrites both design switches, so values set through the UI last
        // only until the next project load.
        projectLoadedBus.ProjectLoaded
            .Do(proj =>
            {
                IsDesignShearReinforcementEnabled = proj.DraveVanSettings.IsDesignShearReinforcementEnabled;
                IsMinimumShearReinforcementEnabled = proj.DraveVanSettings.IsMinimunShearReinforcementEnabled;
            })
            .Subscribe();
    }

    /// <summary>
    /// Returns failures without touching any service when validation fails, no combinations exist,
    /// or deflection cannot be met. Otherwise it replaces the service's option lists, refreshes the
    /// model with the first longitudinal and shear options, and fires DesignResult. Cancellation is
    /// checked only inside the deflection loop and surfaces as OperationCanceledException.
    /// </summary>
    public ReinforcementDesignResult Design(BeamModel model, ValidationResult validationResult, IReadOnlyCollection<ConcreteDesignSection> designSections, double desiredUtilizationRatio, bool designULS, bool designSLS, bool designForDeflection = false, bool addMinimumReinforcementWithoutTension = false, CancellationToken cancellationToken = default)
    {
        if (!validationResult.IsValid)
        {
            return new ReinforcementDesignResult(
                longitudinalReinforcementCalculation: Result.Fail<List<LongitudinalReinforcementOption>>(validationResult.ValidationMessage),
                shearReinforcementOCalculation: Result.Fail<List<ShearReinforcementOption>>(validationResult.ValidationMessage),
                null);
        }

        // The run is rejected only when ULS, SLS crack-width and SLS deflection combination lists
        // are all empty; any single non-empty list is enough to continue.
        if (model.UlsCombinations.Count == 0 && model.SlsCombinationsCrackWidth.Count == 0 && model.SlsCombinationsDeflection.Count == 0)
        {
            return new ReinforcementDesignResult(
                longitudinalReinforcementCalculation: Result.Fail<List<LongitudinalReinforcementOption>>("No Load Combinations defined for calculation!"),
                shearReinforcementOCalculation: Result.Fail<List<ShearReinforcementOption>>(validationResult.ValidationMessage),
                null);
        }

        // Locked options are captured before designing so they survive UpdateReinforcementOptions,
        // which replaces the lists with newly designed options plus these.
        var lockedLongitudinalOptions = _reinforcementService
            .LongitudinalOptions
            .Items
            .Where(option => option.IsLocked).ToList();

        var lockedShearOptions = _reinforcementService
            .ShearOptions
            .Items
            .Where(option => option.IsLocked).ToList();

        // Stays null unless the deflection loop has to give up on improving the design; it is then
        // passed to the result as a warning, not a failure.
        string? warningMsg = null;

        // Calculate design of longitudinal reinforcement
        var designLongResult = _reinforcementDesigner.DesignLongitudinalOptions(
            model, designSections, desiredUtilizationRatio,
            designULS, designSLS, addMinimumReinforcementWithoutTension,
            IsDesignShearReinforcementEnabled);

        if (!designLongResult.IsSuccess)
        {
            _designResult.OnNext(Unit.Default);
            // Single() requires the failed result to carry exactly one error; with none or several
            // it throws instead of returning.
            return new ReinforcementDesignResult(
                    longitudinalReinforcementCalculation: designLongResult,
                    shearReinforcementOCalculation: Result.Fail<List<ShearReinforcementOption>>(designLongResult.Errors.Single().Message),
                    null);
        }

        // sort the options with highest steel weight first, then append locked options
        var displayedLongOptions = designLongResult.Value
            .OrderByDescending(x => x.SteelWeight)
            .Concat(lockedLongitudinalOptions)
            .ToList();

        // use first option (is default) for further calculation
        var designLongOption = displayedLongOptions.FirstOrDefault();
        
        // The first displayed option is the heaviest designed one. If the designer returned no
        // options, a locked option ends up first instead.
        var updatedBeam = model.UpdateWith(designLongOption!);
        var beamCalculation = new BeamCalculation(updatedBeam);

        // deflection control && SLS design loop
        if (designForDeflection && model.SlsCombinationsDeflection.Count > 0)
        {
            // Each pass checks the current design and, if a limit is exceeded, redesigns for a
            // lower utilization ratio, which normally means more steel and a stiffer section. At
            // most eight redesigns happen.
            for (int attempt = 0; attempt < 8; attempt++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var tensionStiffening = model.CalculationSettings.IsTensionStiffeningEnabled;
                var deflectionData = DeflectionCalculator.GetDeflection(updatedBeam, beamCalculation, tensionStiffening, calculateWithNonlinearCracking: true);

                // Post-construction: create temporary load case containing all instant combination factor pairs
                var loadCasesDict = updatedBeam.LoadCases.ToDictionary(x => x.Id, x => x);
                // The temporary combination applies each instant deflection load case with both
                // factors 1.0. Every id in SlsCombinationsDeflectionInstant must exist in
                // LoadCases, or the dictionary lookup throws.
                var instantLoadCase = new LoadComb(
                    id: Guid.NewGuid(),
                    name: "Instant",
                    calculateULS: false,
                    calculateACC: false,
                    calculateSLSCrackWidth: false,
                    calculateSLSDeflection: true,
                    loadFactorPairs: updatedBeam.SlsCombinationsDeflectionInstant
                        .Select(x => new LoadFactorPair(loadCasesDict[x], 1.0, 1.0))
                        .ToList());
                // Deflection under the instant combination only; CheckDeflectionExceeded subtracts
                // it from the total deflection to get the post-construction part.
                var deflectionInstant = DeflectionCalculator.GetDeflection(updatedBeam, beamCalculation, tensionStiffening, true, false, [instantLoadCase]);

                bool deflectionExceeded = CheckDeflectionExceeded(updatedBeam, beamCalculation, deflectionData, deflectionInstant);

                if (!deflectionExceeded)
                {
                    break;
                }

                // Reduce utilization ratio by 0.1 per attempt, stop if would go below 0.2
                var reducedRatio = desiredUtilizationRatio - (0.1 * (attempt + 1));
                // With a desired ratio of 1.0 the targets run about 0.9, 0.8, 0.7 and so on. Once
                // a target would fall below 0.2, the method gives up with failures for both
                // results and leaves the services and model unchanged.
                if (reducedRatio < 0.2)
                {
                    return new ReinforcementDesignResult(
                        longitudinalReinforcementCalculation: Result.Fail<List<LongitudinalReinforcementOption>>(
                            $"SLS deflection limits (L/{model.CalculationSettings.DeflectionLimit} total, " +
                            $"L/{model.CalculationSettings.DeflectionLimitMinusDeadload} post-construction) " +
                            $"could not be met. Try a larger cross section or reduce the span."),
                        shearReinforcementOCalculation: Result.Fail<List<ShearReinforcementOption>>("Deflection check failed."),
                        null);
                }
                
                // The designer is asked for a ratio 0.008 below the reduced target, the same
                // margin later used for shear design.
                var reiterated = _reinforcementDesigner.DesignLongitudinalOptions(
                    model, designSections, reducedRatio-0.008,
                    designULS, designSLS, addMinimumReinforcementWithoutTension,
                    IsDesignShearReinforcementEnabled);

                // On failure, the previous longitudinal result, option and beam stay in place and
                // are used for shear design.
                if (!reiterated.IsSuccess)
                {
                    warningMsg = "Deflection limits exceeded but could not increase reinforcement further.";
                    break;
                }

                displayedLongOptions = reiterated.Value
                    .OrderByDescending(x => x.SteelWeight)
                    .Concat(lockedLongitudinalOptions)
                    .ToList();

                designLongResult = reiterated;
                designLongOption = displayedLongOptions.FirstOrDefault();

                // The beam and its calculation are rebuilt so the next pass, or the shear design
                // below, sees the new reinforcement.
                updatedBeam = model.UpdateWith(designLongOption!);
                beamCalculation = new BeamCalculation(updatedBeam);
                
                // After last attempt: replace warning if deflection still exceeded
                if (attempt == 7)
                {
                    // No further pass would check the last redesign, so it is checked here once
                    // more to decide whether the warning is needed.
                    var checkData_ = DeflectionCalculator.GetDeflection(updatedBeam, beamCalculation, tensionStiffening, calculateWithNonlinearCracking: true);
                    var checkInstant_ = DeflectionCalculator.GetDeflection(updatedBeam, beamCalculation, tensionStiffening, true, false, [instantLoadCase]);
                    if (CheckDeflectionExceeded(updatedBeam, beamCalculation, checkData_, checkInstant_))
                    {
                        warningMsg = $"Deflection limits (L/{model.CalculationSettings.DeflectionLimit} total, " +
                                     $"L/{model.CalculationSettings.DeflectionLimitMinusDeadload} post-construction) " +
                                     $"could not be fully met after iterating. Consider a larger cross section.";
                    }
                }
            }
        }


        // calculate shear reinforcement
        var designSectionsList = beamCalculation.ResultCoordinates.DesignSectionCoordinates
            .Select(xKey => beamCalculation.GetDesignSection(xKey))
            .ToList();
        // Shear design uses design sections taken from the final beam calculation, not the
        // designSections argument, so shear follows the longitudinal reinforcement actually
        // chosen. When shear design is off, only locked shear options remain.
        var shearReinMaybe = IsDesignShearReinforcementEnabled
            ? DesignShearOptions(updatedBeam, beamCalculation, designSectionsList, desiredUtilizationRatio-0.008).Concat(lockedShearOptions).ToList()
            : lockedShearOptions;
        // The default shear option is the first entry, which is the one with the fewest groups; it
        // is null when the list is empty.
        ShearReinforcementOption? designShearOption = shearReinMaybe.Count == 0
            ? null
            : shearReinMaybe[0] ?? shearReinMaybe.FirstOrDefault()!;

        // The shear part is always reported as success here, even when the list is empty.
        var calculationResult = new ReinforcementDesignResult(designLongResult, Result.Ok(shearReinMaybe), warningMsg);

        // update reinforcement options
        _reinforcementService.UpdateReinforcementOptions(displayedLongOptions, shearReinMaybe);

        // Update model with updated reinforcement
        _modelService.RefreshModel(
            longitudinalReinforcementOption: designLongOption,
            shearReinforcementOption: designShearOption);

        // Fires only after the options and the model have been updated, so subscribers read the
        // new state.
        _designResult.OnNext(Unit.Default);
        return calculationResult;
    }

    /// <summary>
    /// Check whether deflection limits are exceeded in any design section.
    /// </summary>
    private bool CheckDeflectionExceeded(BeamModel beam, BeamCalculation calculation,
        DeflectionData deflectionData, DeflectionData deflectionInstant)
    {
        // Returns true if any span exceeds either limit. All spans are evaluated without stopping
        // early.
        var deflections = deflectionData.DeflectionResults;
        var sections = calculation.ResultCoordinates.DesignSectionCoordinates;
        bool exceeded = false;

        // A check is skipped only when it is registered and deactivated; an unregistered key
        // counts as active.
        var check714_4 = _codeChecker.DesignChecks.Lookup("7.4.1(4)");
        if (!check714_4.HasValue || check714_4.Value.IsActivated)
        {
            int deflLimit = beam.CalculationSettings.DeflectionLimit;  
            foreach (var grp in sections.GroupBy(x => beam.GetSpan(x)))
            {
                // Per span, takes the largest magnitude among upward (ymax) and downward (-ymin)
                // results at coordinates that have results and lie within the span bounds. A span
                // with no such results counts as zero deflection.
                UnitsNet.Length deflMax = grp.Where(x => x.IsWithin(grp.Key.X0, grp.Key.X1)).Where(x => deflections.ContainsKey(x)).Select(xKey => UnitsNet.UnitMath.Max(deflections[xKey].ymax, -deflections[xKey].ymin)).DefaultIfEmpty(UnitsNet.Length.Zero).Max();
                // Equivalent to deflMax > span/limit. Example: span 6 m and limit 250 allow 24 mm;
                // 30 mm gives 30/6000·250 = 1.25, which exceeds the limit.
                if (deflMax / grp.Key.Length * deflLimit > 1.0)
                {
                    exceeded = true;
                }
            }
        }
        
        // Post-construction check: the same span grouping, but only coordinates present in both
        // the total and instant results count.
        var check714_5 = _codeChecker.DesignChecks.Lookup("7.4.1(5)");
        if (!check714_5.HasValue || check714_5.Value.IsActivated)
        {
            int deflLimitPost = beam.CalculationSettings.DeflectionLimitMinusDeadload;
            var instantDeflections = deflectionInstant.DeflectionResults;
            foreach (var grp in sections.GroupBy(x => beam.GetSpan(x)))
            {
                // Subtracts the instant deflection from the total on each side (ymax and ymin
                // separately) and keeps the larger magnitude as the post-construction deflection.
                UnitsNet.Length deflMax = grp.Where(x => x.IsWithin(grp.Key.X0, grp.Key.X1)).Where(x => deflections.ContainsKey(x) && instantDeflections.ContainsKey(x)).Select(xKey => UnitsNet.UnitMath.Max(deflections[xKey].ymax - instantDeflections[xKey].ymax, -deflections[xKey].ymin + instantDeflections[xKey].ymin)).DefaultIfEmpty(UnitsNet.Length.Zero).Max();
                // Zero or negative post-construction deflection never counts as exceeding.
                if (deflMax > UnitsNet.Length.Zero && deflMax / grp.Key.Length * deflLimitPost > 1.0)
                {
                    exceeded = true;
                }
            }
        }

        return exceeded;
    }

    /// <summary>
    /// For each shear zone, the governing calculation from its two end sections under ULS and
    /// accidental shear decides whether a group with that spacing and diameter is needed. Groups
    /// are then merged step by step into richer neighbours to produce options from most groups to
    /// one. The returned list starts with the fewest groups, and options that save too little steel
    /// are dropped.
    /// </summary>
    private List<ShearReinforcementOption> DesignShearOptions(BeamModel beam, BeamCalculation beamCalculation, IReadOnlyCollection<ConcreteDesignSection> sections, double desiredUtilizationRatio)
    {
        // ToDictionary throws on a duplicate XKey, and each zone's end keys must be present in it
        // or the lookups below throw.
        var sectionDict = sections.ToDictionary(x => x.XKey, x => x);
        SortedList<Length, ShearReinforcementGroup> groups = new SortedList<Length, ShearReinforcementGroup>();

        foreach (var zone in beamCalculation.ShearReinforcementZones)
        {
            // The zone is evaluated just right of its start and just left of its end.
            var concreteSection0 = sectionDict[XKey.Right(zone.X0)];
            var concreteSection1 = sectionDict[XKey.Left(zone.X1)];

            var shearCalc0 = GetShearReinforcementCalculation(
                concreteSection0.VmaxAbsULS_Red_Design,
                beam.CrossSection,
                beam.ConcreteMaterial,
                concreteSection0.ReinforcementUpperEdge,
                concreteSection0.ReinforcementLowerEdge,
                beam.ConcreteMaterial.Shear_Diameter,
                considerMinimumReinforcement: IsMinimumShearReinforcementEnabled && beam.CrossSection is not SlabStripSection,
                desiredUtilizationRatio,
                gamma_c: beam.ConcreteMaterial.NationalAnnex.gamma_c,
                fireResistanceClass: beam.CalculationSettings.FireResistanceClass922);

            var shearCalc1 = GetShearReinforcementCalculation(
                concreteSection1.VmaxAbsULS_Red_Design,
                beam.CrossSection,
                beam.ConcreteMaterial,
                concreteSection1.ReinforcementUpperEdge,
                concreteSection1.ReinforcementLowerEdge,
                beam.ConcreteMaterial.Shear_Diameter,
                considerMinimumReinforcement: IsMinimumShearReinforcementEnabled && beam.CrossSection is not SlabStripSection,
                desiredUtilizationRatio,
                gamma_c: beam.ConcreteMaterial.NationalAnnex.gamma_c,
                fireResistanceClass: beam.CalculationSettings.FireResistanceClass922);
            
            
            // Accidental cases use the accidental shear force and the accidental concrete partial
            // factor gamma_c_ACC.
            var shearCalcAccidental0 = GetShearReinforcementCalculation(
                concreteSection0.VmaxAbsACC_Red_Design,
                beam.CrossSection,
                beam.ConcreteMaterial,
                concreteSection0.ReinforcementUpperEdge,
                concreteSection0.ReinforcementLowerEdge,
                beam.ConcreteMaterial.Shear_Diameter,
                considerMinimumReinforcement: IsMinimumShearReinforcementEnabled && beam.CrossSection is not SlabStripSection,
                desiredUtilizationRatio,
                gamma_c: beam.ConcreteMaterial.NationalAnnex.gamma_c_ACC,
                fireResistanceClass: beam.CalculationSettings.FireResistanceClass922);

            var shearCalcAccidental1 = GetShearReinforcementCalculation(
                concreteSection1.VmaxAbsACC_Red_Design,
                beam.CrossSection,
                beam.ConcreteMaterial,
                concreteSection1.ReinforcementUpperEdge,
                concreteSection1.ReinforcementLowerEdge,
                beam.ConcreteMaterial.Shear_Diameter,
                considerMinimumReinforcement: IsMinimumShearReinforcementEnabled && beam.CrossSection is not SlabStripSection,
                desiredUtilizationRatio,
                gamma_c: beam.ConcreteMaterial.NationalAnnex.gamma_c_ACC,
                fireResistanceClass: beam.CalculationSettings.FireResistanceClass922);

            var shearCalc = GetDesignCalc(shearCalc0, shearCalc1);
            var shearCalcAccidential = GetDesignCalc(shearCalcAccidental0, shearCalcAccidental1);
            // Choosing between ULS and accidental results the same way as between the two ends
            // yields a single governing calculation for the zone.
            var shearCalcDesign = GetDesignCalc(shearCalc, shearCalcAccidential);

            if (shearCalcDesign.IsShearReinforcementRequired)
            {
                // Groups are keyed by zone start; SortedList.Add throws if two zones share the
                // same X0.
                groups
                    .Add(zone.X0, new ShearReinforcementGroup(id: Guid.NewGuid(), spacing: shearCalcDesign.Spacing, diameter: shearCalcDesign.Diameter, 
                        x0: zone.X0, x1: zone.X1, reinforcementQuality: _modelService.BeamModel.ConcreteMaterial.ShearReinforcementQuality));
            }
        }

        // Merges neighbours with equal diameter, spacing and X1 into one group keyed by the first
        // group's X0. After a merge, i-- makes the loop test the same index again against its new
        // neighbour.
        for (int i = 0; i < groups.Count - 1; i++)
        {
            var group = groups.Values[i];
            var groupNext = groups.Values[i+1];
            if (group.Diameter.AboutEqual(groupNext.Diameter) &&
                group.Spacing.AboutEqual(groupNext.Spacing) &&
                group.X1.AboutEqual(groupNext.X1))
            {
                groups.Remove(group.X0);
                groups.Remove(groupNext.X0);
                groups.Add(group.X0, new ShearReinforcementGroup(id: Guid.NewGuid(), spacing: group.Spacing, diameter: group.Diameter, x0: group.X0, x1: groupNext.X1, reinforcementQuality: _modelService.BeamModel.ConcreteMaterial.ShearReinforcementQuality));
                i--;
            }
        }
        
        var groupsList = groups.Values.ToList();
        
        
        var shearReinforcementOptions = new List<ShearReinforcementOption>();
        // The first option holds every group; its name counts the groups.
        if (groupsList.Any())
        {
            // all shear reinforcement groups first shear reinforcement option
            var option = new ShearReinforcementOption(id: Guid.NewGuid(), reinforcementGroups: groupsList, name: $"Option {groupsList.Count}", isLocked: false, steelWeight: beam.GetSteelWeight(groupsList));
            shearReinforcementOptions.Add(option);
        }

        // Each pass removes one group by extending a neighbour over it, adding one option per pass
        // until one group is left.
        while (groupsList.Count > 1)
        {
            // merge groups
            var indexMaxShearReinforcement = Enumerable.Range(0, groupsList.Count)
                .Select(i =>
                {
                    var group = groupsList[i];
                    // Extra steel area needed if group i is covered by its left neighbour: the
                    // difference in area per length times group i's length. A missing neighbour
                    // gets -1 m², which marks that direction as unusable.
                    var grossShearAreaDifferenceLeft = i == 0 ? UnitsNet.Area.FromSquareMeters(-1) : (groupsList[i- 1].ShearAreaPerLength - group.ShearAreaPerLength) * group.Length;
                    var grossShearAreaDifferenceRight = i == groupsList.Count -1 ?  UnitsNet.Area.FromSquareMeters(-1) : (groupsList[i + 1].ShearAreaPerLength - group.ShearAreaPerLength) * group.Length;
                    return (i, grossShearAreaDifferenceLeft, grossShearAreaDifferenceRight);
                })
                .Where(x => x.grossShearAreaDifferenceLeft >= UnitsNet.Area.Zero || x.grossShearAreaDifferenceRight >= UnitsNet.Area.Zero)
                .MinBy(tpl => tpl.grossShearAreaDifferenceLeft < UnitsNet.Area.Zero ? tpl.grossShearAreaDifferenceRight : tpl.grossShearAreaDifferenceRight < UnitsNet.Area.Zero ? tpl.grossShearAreaDifferenceLeft : tpl.grossShearAreaDifferenceLeft < tpl.grossShearAreaDifferenceRight ? tpl.grossShearAreaDifferenceLeft : tpl.grossShearAreaDifferenceRight)!;

            // Only a group with a neighbour at least as reinforced passes the filter. The group
            // with the smallest ShearAreaPerLength always qualifies, and MinBy then picks the
            // candidate with the cheapest usable merge.
            var (i, grossShearAreaDifferenceLeft, grossShearAreaDifferenceRight) = indexMaxShearReinforcement;
            // With both directions usable, the group merges into the cheaper neighbour; on a tie
            // it merges to the right.
            if (grossShearAreaDifferenceLeft >= UnitsNet.Area.Zero && grossShearAreaDifferenceRight >= UnitsNet.Area.Zero)
            {
                if (grossShearAreaDifferenceLeft < grossShearAreaDifferenceRight)
                {
                    groupsList[i-1] = groupsList[i-1].UpdateWith(x1: groupsList[i].X1);
                    groupsList.RemoveAt(i);
                }
                else
                {
                    groupsList[i + 1] = groupsList[i + 1].UpdateWith(x0: groupsList[i].X0);
                    
                    groupsList.RemoveAt(i);
                }
            }
            else if (grossShearAreaDifferenceLeft >= UnitsNet.Area.Zero)
            {
                groupsList[i - 1] = groupsList[i -1].UpdateWith(x1: groupsList[i].X1);
                groupsList.RemoveAt(i);
            }
            else if (grossShearAreaDifferenceRight >= UnitsNet.Area.Zero)
            {
                groupsList[i + 1] = groupsList[i + 1].UpdateWith(x0: groupsList[i].X0);
                groupsList.RemoveAt(i);
            }
            else
            {
                // The filter guarantees that at least one difference is non-negative, so this
                // branch is not reached.
                throw new Exception();
            }

            var opt = new ShearReinforcementOption(id: Guid.NewGuid(), reinforcementGroups: groupsList, name: $"Option {groupsList.Count}", isLocked: false, steelWeight: beam.GetSteelWeight(groupsList));
            shearReinforcementOptions.Add(opt);
        }

        var shearReinforcementOptionsList = shearReinforcementOptions.ToList();
        // After reversing, options run from the fewest groups (often heaviest) to the most.
        shearReinforcementOptionsList.Reverse();
        
        var filteredList = new List<ShearReinforcementOption>();
        foreach (var option in shearReinforcementOptionsList)
        {
            if (filteredList.Any())
            {
                // An option is kept only if it weighs under 95% of the last kept one. Example:
                // weights 100, 97, 90, 88 keep 100 and 90.
                if (option.SteelWeight < filteredList.Last().SteelWeight * 0.95)
                {
                    filteredList.Add(option);
                }
            }
            else
            {
                filteredList.Add(option);
            }
        }

        return filteredList;
    }

    /// <summary>
    /// If both calculations agree on whether reinforcement is required, the one with the larger
    /// required Asw/s wins, with ties going to shearCalc1. Otherwise the one that requires
    /// reinforcement wins. Example: required 0.3 against 0.5 mm²/mm selects the 0.5 one.
    /// </summary>
    private static ShearReinforcementCalculation GetDesignCalc(ShearReinforcementCalculation shearCalc0, ShearReinforcementCalculation shearCalc1)
    {
        ShearReinforcementCalculation shearCalcDesign;
        if (shearCalc0.IsShearReinforcementRequired == shearCalc1.IsShearReinforcementRequired)
        {
            shearCalcDesign = shearCalc0.Asw_s_Rqd.Result > shearCalc1.Asw_s_Rqd.Result ? shearCalc0 : shearCalc1;
        }
        else
        {
            shearCalcDesign = shearCalc0.IsShearReinforcementRequired ? shearCalc0 : shearCalc1;
        }

        return shearCalcDesign;
    }

    /// <summary>
    /// Computes VRd_c with the upper-edge reinforcement and effective height and again with the
    /// lower-edge ones, then builds the calculation from whichever gives the smaller resistance.
    /// The lever arm z is taken as 0.9 times that effective height.
    /// </summary>
    private ShearReinforcementCalculation GetShearReinforcementCalculation(Force VEd, IConcreteSection concreteSection, ConcreteMaterial concrete, CrossSectionReinforcement reinforcement_ue, CrossSectionReinforcement reinforcement_le, Length phi_w, bool considerMinimumReinforcement, double desiredUtilizationRatio, double gamma_c, FireResistanceClass fireResistanceClass = FireResistanceClass.R90)
    {
        Calculation<Length> hl_ue = reinforcement_ue.EffectiveHeight;
        Calculation<Length> hl_le = reinforcement_le.EffectiveHeight;

        var VRd_lower = ShearStrengthCalculator.Get_VRd_c(concreteSection, concrete, reinforcement_ue.Area, hl_ue, gamma_c);
        var VRd_upper = ShearStrengthCalculator.Get_VRd_c(concreteSection, concrete, reinforcement_le.Area, hl_le, gamma_c);

        // On equal resistances, the lower-edge effective height is used.
        if (VRd_lower.Result >= VRd_upper.Result)
        {
            return new ShearReinforcementCalculation(VEd, concreteSection, concrete, hl_le, z: 0.9 * hl_le, VRd_upper, phi_w, considerMinimumReinforcement, desiredUtilizationRatio, fireResistanceClass);
        }

        return new ShearReinforcementCalculation(VEd, concreteSection, concrete, d: hl_ue, z: 0.9 * hl_ue, V_Rdc: VRd_lower, phi_w, considerMinimumReinforcement, desiredUtilizationRatio, fireResistanceClass);
    }

    private void UpdateWithOldGuid(BeamEC2.Core.Serialization.ContinuousBeamProject proj)
    {
          IsDesignShearReinforcementEnabled = proj.DraveVanSettings.IsDesignShearReinforcementEnabled;
                IsMinimumShearReinforcementEnabled = proj.DraveVanSettings.IsMinimunShearReinforcementEnabled;
    }
}
