using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Enums;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Domain.Loads;
using BeamEC2.Core.Extensions;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Serialization;
using BeamEC2.Model.Serialization;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using CommunityToolkit.Diagnostics;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace BeamEC2.Model.Service;

/// <summary>
/// Service for managing load cases and load combinations in the beam model.
/// Provides centralized control over load case creation, modification, and combination management.
/// </summary>
public class LoadService : ReactiveObject
{
    private readonly ModelService _modelService;
    private readonly AutoLoadCombineService _autoLoadCombineService;
    private readonly LoadComb _basicComb;
    private bool _basicCombHasBeenManuallyRemoved = false;

    private IReadOnlyCollection<LoadCase> LoadCases => _modelService.BeamModel.LoadCases;

    /// <summary>
    /// The self-weight load case representing the structure's own weight.
    /// </summary>
    public static LoadCase SelfWeightLoadCase = new LoadCase("Self Weight", LoadCaseDuration.Permanent, LoadCaseType.Custom, "#FF0000", null, null, true, false, true, 1.0, 1.0, 1.0); 

    /// <summary>
    /// Gets the dictionary mapping load combination IDs to their LoadComb objects. Only LoadComb instances are included, not EnvelopeCombination instances.
    /// </summary>
    [ObservableAsProperty]
    public Dictionary<Guid, LoadComb> LoadCombinations { get; }
    private bool _isSelfWeightLoadCaseActivated = true;
    /// <summary>
    /// Gets or sets whether the self-weight load case is activated.
    /// When activated, the self-weight load case is added to the load cases collection;
    /// when deactivated, it is removed.
    /// </summary>
    public bool IsSelfWeightLoadCaseActivated
    {
        get => _isSelfWeightLoadCaseActivated;
        set
        {
            // The add or remove below runs even when the value did not change, because
            // RaiseAndSetIfChanged only suppresses the notification. The add is skipped when the
            // self-weight case is already present.
            this.RaiseAndSetIfChanged(ref _isSelfWeightLoadCaseActivated, value);
            if (value)
            {
                if (!LoadCases.Any(x => x.Id == SelfWeightLoadCase.Id))
                {
                    AddLoadCase(SelfWeightLoadCase);
                }
            }
            else
            {
                RemoveLoadCase(SelfWeightLoadCase);
            }
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LoadService"/> class with the specified dependencies.
    /// </summary>
    /// <param name="modelService">The model service for managing the beam model.</param>
    /// <param name="autoLoadCombineService">The service for automatically generating load combinations.</param>
    /// <param name="projectLoadedBus">The message bus for project loading events.</param>
    public LoadService(ModelService modelService, AutoLoadCombineService autoLoadCombineService, ProjectLoadedBus projectLoadedBus)
    {
        ArgumentNullException.ThrowIfNull(modelService, nameof(modelService));
        ArgumentNullException.ThrowIfNull(autoLoadCombineService, nameof(autoLoadCombineService));
        ArgumentNullException.ThrowIfNull(projectLoadedBus, nameof(projectLoadedBus));

        _modelService = modelService;
        _autoLoadCombineService = autoLoadCombineService;

        projectLoadedBus.ProjectLoaded.Do(b => SyncFlagsFromProject(b))
            .Subscribe(b => { }, ex => Log.Error(ex.Message));

        // Built once from the load cases present at construction. Permanent cases get a second
        // factor of 1.0 and all others 0.0; the first factor is 1.0 for all. The same instance,
        // with the same Id, is re-added every time the basic combination is auto-created.
        _basicComb = new LoadComb(Guid.NewGuid(), "Basic Combination", true, true, true, true,
            loadFactorPairs: _modelService.BeamModel.LoadCases.Select(
                lc => new LoadFactorPair(lc, 1.0, lc.Duration == LoadCaseDuration.Permanent ? 1.0 : 0.0)
                ).ToList());

        // Runs on every BeamModel change, including the ones this service causes through
        // RefreshModel. The checks inside must therefore settle after one pass, or the model would
        // keep re-firing.
        _modelService.WhenAnyValue(x => x.BeamModel)
            .Do(b => AutoAddCombinationIfBasicOnly(b))
            .Subscribe(b => { }, ex => Log.Error(ex.Message));

        // Matched by Id, so a loaded model that already holds a self-weight case is not given a
        // second one.
        if (!LoadCases.Any(x => x.Id == SelfWeightLoadCase.Id)) // initialize with self weight load case
        {
            AddLoadCase(SelfWeightLoadCase);
        }

 
        // Duplicate Ids are logged and the first one wins, rather than throwing the way
        // ToDictionary would.
        _modelService.WhenAnyValue(static x => x.BeamModel.LoadCombinations)
            .Select(ByIdTolerantOfDuplicates)
            .ToPropertyEx(this, x => x.LoadCombinations);
        _modelService.WhenAnyValue(x => x.BeamModel.LoadCases)
            .Do(loadCases => UpdateSelfWeightLoadCaseNotificationIfAbsent(loadCases))
            .Subscribe();
    }

    public static Dictionary<Guid, LoadComb> ByIdTolerantOfDuplicates(
        IReadOnlyCollection<LoadComb> combinations)
    {
        var dict = new Dictionary<Guid, LoadComb>(combinations.Count);
        foreach (var c in combinations)
        {
            // TryAdd keeps the first combination with a given Id. Later duplicates are only logged
            // and left out of the result.
            if (!dict.TryAdd(c.Id, c))
            {
                Log.Error("Two load combinations share the id {Id}: {Existing} and {Duplicate}",
                    c.Id, dict[c.Id].Name, c.Name);
            }
        }
        return dict;
    }

    private void SyncFlagsFromProject(ContinuousBeamProject newProject)
    {
        var isSelfWeightLoadCaseActivatedFromExistingFile = newProject.DraveVanSettings?.IsSelfWeightLoadCaseActivated;
        if (isSelfWeightLoadCaseActivatedFromExistingFile is bool b
            && b != IsSelfWeightLoadCaseActivated)
        {
            // Writes the backing field and raises the change by hand so the setter's add or remove
            // of the self-weight case does not run while a project is being loaded.
            _isSelfWeightLoadCaseActivated = b;
            this.RaisePropertyChanged(nameof(IsSelfWeightLoadCaseActivated));
        }
    }

    private void AutoAddCombinationIfBasicOnly(BeamModel model)
    {
        // Auto-add basic combination if there are load cases but no combinations.
        if (model.LoadCases.Count >= 1
            && model.LoadCombinations.Count == 0
            && !_basicCombHasBeenManuallyRemoved) // user can trigger this by deleting the basic comb via UI. If so, respect this.
        {
            AddLoadCombination(_basicComb);
            _autoLoadCombineService.RefreshLoadCombinations(model.LoadCases);
        }
        else if (model.LoadCases.Count < 1
            || model.LoadCombinations.Any(x => x.Id != _basicComb.Id)) // remove basic comb if there are no load cases or other combinations exist
        {
            var basicCombInD = model.LoadCombinations.FirstOrDefault(x => x.Id == _basicComb.Id);
            if (basicCombInD != null)
            {
                // Envelopes are recomputed against the list without the basic combination, so no
                // envelope keeps a reference to a removed Id.
                var combsWithoutBasic = _modelService.BeamModel.LoadCombinations.RemoveByGuid(basicCombInD).ToList();
                var newEnvCombinations = RefreshEnvelopeCombinations(combsWithoutBasic);
                _modelService.RefreshModel(loadCombinations: combsWithoutBasic, envelopeCombinations: newEnvCombinations);
            }
        }
    }

    private void UpdateSelfWeightLoadCaseNotificationIfAbsent(IReadOnlyCollection<LoadCase> loadCases)
    {
        // Matches the static instance by Id. If the list no longer holds it,
        // the flag is cleared without going through the setter, so no removal is triggered a
        // second time.
        if (!loadCases.Any(lc => lc.Id == SelfWeightLoadCase.Id))
        {
            _isSelfWeightLoadCaseActivated = false;
            this.RaisePropertyChanged(nameof(IsSelfWeightLoadCaseActivated));
        }
    }

    #region Methods

    #region LoadCase
    /// <summary>
    /// Adds a load case to the model. The self weight load case is added to the front of the list, while other load cases are added to the end.
    /// </summary>
    /// <param name="loadCase">The load case to add to the model.</param>
    public void AddLoadCase(LoadCase loadCase)
    {
        Guard.IsNotNull(loadCase);
        // The self-weight case always goes first and every other case goes last. Nothing here
        // checks for duplicates, so adding a case that is already present lists it twice.
        var newLoadCases = loadCase == SelfWeightLoadCase ? LoadCases.Prepend(loadCase).ToList() : LoadCases.Append(loadCase).ToList();
        _autoLoadCombineService.RefreshLoadCombinations(newLoadCases);
    }

    /// <summary>
    /// Removes a load case from the model.
    /// </summary>
    /// <param name="loadCase">The load case to remove from the model.</param>
    public void RemoveLoadCase(LoadCase loadCase)
    {
        Guard.IsNotNull(loadCase);
        var newLoadCases = LoadCases.RemoveByGuid(loadCase).ToList();
        _autoLoadCombineService.RefreshLoadCombinations(newLoadCases);
    }
    #endregion LoadCase

    #region LoadCombination
    /// <summary>
    /// Adds a load combination to the model.
    /// </summary>
    /// <param name="loadCombination">The load combination to add to the model.</param>
    public void AddLoadCombination(LoadComb loadCombination)
    {
        Guard.IsNotNull(loadCombination);
        var newLoadCombinations = _modelService.BeamModel.LoadCombinations.Append(loadCombination).ToList();
        _modelService.RefreshModel(loadCombinations: newLoadCombinations);
    }

    /// <summary>
    /// Removes a load combination from the model.
    /// Envelopecombinations that include the removed load combination are also updated accordingly.
    /// </summary>
    /// <param name="loadCombination">The load combination to remove from the model.</param>
    public void RemoveLoadCombination(LoadComb loadCombination)
    {
        Guard.IsNotNull(loadCombination);

        // Records the manual removal before the model refresh. That refresh re-runs
        // AutoAddCombinationIfBasicOnly, which would otherwise add the basic combination straight
        // back when none remain.
        if (loadCombination.Id == _basicComb.Id) _basicCombHasBeenManuallyRemoved = true;

        var newLoadCombinations = _modelService.BeamModel.LoadCombinations.RemoveByGuid(loadCombination).ToList();
        // Envelopes must be filtered against the new list in the same refresh as the combinations,
        // so they never point at a removed combination.
        var newEnvCombinations = RefreshEnvelopeCombinations(newLoadCombinations);
        _modelService.RefreshModel(loadCombinations: newLoadCombinations, envelopeCombinations: newEnvCombinations);
    }

    /// <summary>
    /// Removes an envelope combination from the model.
    /// </summary>
    /// <param name="envelopeCombination">The envelope combination to remove from the model.</param>
    public void RemoveEnvelopeCombination(EnvelopeCombination envelopeCombination)
    {
        Guard.IsNotNull(envelopeCombination);
        // Removing an envelope leaves the load combinations untouched.
        var newEnvelopeCombinations = _modelService.BeamModel.EnvelopeCombinations.RemoveByGuid(envelopeCombination).ToList();
        _modelService.RefreshModel(envelopeCombinations: newEnvelopeCombinations);
    }

    /// <summary>
    /// Refreshes a load case in the model by replacing the existing load case with the new one.
    /// </summary>
    /// <param name="newLoadCase">The new load case to replace the existing one.</param>
    public void RefreshLoadCase(LoadCase newLoadCase)
    {
        var newLoadCases = LoadCases.ReplaceByGuid(newLoadCase).ToList();
        _autoLoadCombineService.RefreshLoadCombinations(newLoadCases);
    }

    /// <summary>
    /// Refreshes multiple load cases at once by replacing each existing load case with the corresponding new one.
    /// </summary>
    /// <param name="newLoadCases">The new load cases to replace the existing ones.</param>
    public void RefreshLoadCases(params LoadCase[] newLoadCases)
    {
        // The replacements are chained lazily and applied in order. If two entries share an Id,
        // the later one wins.
        IEnumerable<LoadCase> newLoadCasesEnum = this.LoadCases;

        foreach (var lc in newLoadCases)
        {
            newLoadCasesEnum = newLoadCasesEnum.ReplaceByGuid(lc);
        }
        _autoLoadCombineService.RefreshLoadCombinations(newLoadCasesEnum.ToList());
    }

    /// <summary>
    /// Adds a load-factor pair to a given load combination.
    /// </summary>
    /// <param name="loadCombination">The combination that receives the load-factor pair.</param>
    /// <param name="loadCase">The load-factor pair to add (load case + factor).</param>
    public void AddLoadFactorPair(LoadComb loadCombination, LoadFactorPair loadCase)
    {
        var newLoadCombination = loadCombination.Add(loadCase, LoadCases.ToList());
        RefreshLoadCombination(newLoadCombination);
    }
    /// <summary>
    /// Excludes a load-factor pair from a given load combination.
    /// </summary>
    /// <param name="loadCombination">The combination to modify.</param>
    /// <param name="loadFactorPair">The load-factor pair to exclude.</param>
    public void ExcludeFactorPair(LoadComb loadCombination, LoadFactorPair loadFactorPair)
    {
        var newLoadCombination = loadCombination.Exclude(loadFactorPair);
        RefreshLoadCombination(newLoadCombination);
    }
    /// <summary>
    /// Replaces an existing load-factor pair in a combination with an updated one.
    /// </summary>
    /// <param name="loadCombination">The combination to modify.</param>
    /// <param name="newLoadFactorPair">The updated load-factor pair (same load case with a new factor).</param>
    public void RefreshLoadFactorPair(LoadComb loadCombination, LoadFactorPair newLoadFactorPair)
    {
        var newLoadCombination = loadCombination.Refresh(newLoadFactorPair);
        AutoLoadCombineService.RemoveAutoGeneratedCombination(loadCombination);
        RefreshLoadCombination(newLoadCombination);
    }

    /// <summary>
    /// Replaces a load combination in the model  with its updated version.
    /// Envelopecombinations that include the modified load combination are also updated accordingly.
    /// </summary>
    /// <param name="newLoadCombination">The updated load combination to replace the existing one.</param>
    private void RefreshLoadCombination(LoadComb newLoadCombination)
    {
        var newLoadCombinations = _modelService.BeamModel.LoadCombinations.ReplaceByGuid(newLoadCombination).ToList();
        var newEnvCombinations = RefreshEnvelopeCombinations(newLoadCombinations);
        _modelService.RefreshModel(loadCombinations: newLoadCombinations, envelopeCombinations: newEnvCombinations);
    }
    /// <summary>
    /// Removes a specific load combination from an envelope combination.
    /// </summary>
    /// <param name="envelopeCombination">The envelope combination to update.</param>
    /// <param name="loadCombination">The load combination to remove from the envelope.</param>
    public void RemoveLoadCombinationFromEnvelopeCombination(EnvelopeCombination envelopeCombination, LoadComb loadCombination)
    {
        // Only this envelope is changed. The load combination itself stays in the model.
        var updatedEnvelopeCombination = envelopeCombination.Remove(loadCombination);
        var newEnvelopeCombinations = _modelService.BeamModel.EnvelopeCombinations.ReplaceByGuid(updatedEnvelopeCombination).ToList();
        _modelService.RefreshModel(envelopeCombinations: newEnvelopeCombinations);
    }

    /// <summary>
    /// Replaces envelope combinations that reference any load combination ID in the provided replacement list.
    /// For each envelope combination, filters to keep only load combination IDs that exist in the new list.
    /// </summary>
    /// <param name="newLoadCombinations">The list of replacement load combinations.</param>
    /// <returns>A list of updated envelope combinations with filtered load combination IDs.</returns>
    private List<EnvelopeCombination> RefreshEnvelopeCombinations(IReadOnlyCollection<LoadComb> newLoadCombinations)
    {
        // Throws if newLoadCombinations holds two combinations with the same Id.
        var newLoadCombDict = newLoadCombinations.ToDictionary(x => x.Id, x => x);

        return _modelService.BeamModel.EnvelopeCombinations
            .Select(ec => ec.UpdateWith(
                loadCombinations: ec.LoadCombinations.Where(id => newLoadCombDict.ContainsKey(id)).Select(id => newLoadCombDict[id].Id).ToList()
            )).ToList();
    }   

    #endregion LoadCombination
    #endregion Methods

    public static LoadCase UpdateSelfWeightLoadCase(IEnumerable<Span> newSpans, IConcreteSection baseSection)
    {
        var newLoads = newSpans.Select(
            span =>
            {
                // A span with a height override gets a section of that height, so its self-weight
                // differs from the base section's. Spans without an override share the base
                // section.
                var sectionForSpan = span.HeightOverride is { } heightOverride
                    ? baseSection.WithHeight(heightOverride)
                    : baseSection;
                return new UniformLoad(
                    sectionForSpan.SelfWeight,
                    span.X0,
                    span.X1,
                    LoadCoordinates.LocalRelative,
                    false);
            }).ToList();

        // Replaces only the self-weight loads: any other loads already in the case are kept, and
        // one uniform load per span is put in their place. The static field is reassigned, so
        // later equality checks against SelfWeightLoadCase compare with this new instance.
        SelfWeightLoadCase = SelfWeightLoadCase.UpdateWith(loads: SelfWeightLoadCase.Loads.Except(SelfWeightLoadCase.SelfWeightLoads).ToList(), 
            selfWeightLoads: newLoads);

        return SelfWeightLoadCase;
    }
}
