/*
 * Edits the longitudinal reinforcement of the beam: it wraps each option held by the
 * ReinforcementService in an option view model, mirrors the upper and lower edge groups of the
 * beam model's active option into caches that drive two collections of group view models, and
 * sends each command to the ReinforcementService or ModelService. Derived values such as cover
 * warnings, B-dimension visibility, slab-strip state, maximum section height and CO2 difference
 * visibility are reactive pipelines exposed through ToPropertyEx. Option selection runs both ways:
 * the setter pushes the choice into ModelService.RefreshModel, and model changes flow back into
 * the backing field without going through the setter. The selected design section is chosen again
 * by X coordinate whenever the list of design sections changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Model;
using BeamEC2.Model.CO2;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Extensions;
using DynamicData;
using ReactiveUI.Fody.Helpers;
using Serilog;
using UnitsNet;
using ReactiveUI;
using System.Reactive.Concurrency;
using BeamEC2.Model.Design;
using BeamEC2.Utilities;
using BeamEC2.Model.CodeCheck;
using BeamEC2.Core.Domain.LoadCombination;
using Splat;
using BeamEC2.WPF.Services;

namespace BeamEC2.WPF.ViewModels.Reinforcement;

public class LongitudinalReinforcementViewModel : ViewModelBase
{
    /// <summary>
    /// Each null argument is resolved from Splat's current locator, so callers can pass their own
    /// instances and skip the lookup.
    /// </summary>
    public LongitudinalReinforcementViewModel(ReinforcementService? reinforcementOptionService = null, SettingsService? settingsService = null,
                                              ModelService? modelService = null, ConcreteDesignService? concreteDesignService = null,
                                              CrossSectionsViewModel? crossSectionsViewModel = null, CO2Service? co2Service = null,
                                              DesignCheckInspectionService? designCheckInspectionService = null) :
        base("Longitudinal Reinforcement")
    {
        ModelService = modelService ?? Splat.Locator.Current.GetService<ModelService>()!;
        ReinforcementOptionService = reinforcementOptionService ?? Splat.Locator.Current.GetService<ReinforcementService>()!;
        ConcreteDesignService = concreteDesignService ?? Splat.Locator.Current.GetService<ConcreteDesignService>()!;
        SettingsService = settingsService ?? Splat.Locator.Current.GetService<SettingsService>()!;
        CrossSectionsViewModel = crossSectionsViewModel ?? Splat.Locator.Current.GetService<CrossSectionsViewModel>()!;
        _co2Service = co2Service ?? Splat.Locator.Current.GetService<CO2Service>()!;
        DesignCheckInspectionService = designCheckInspectionService ?? Splat.Locator.Current.GetService<DesignCheckInspectionService>()!;

        // Shared cache of option view models, built on the main thread from the service's option
        // list. The bound collection, the selection sync and IsCO2DiffVisible all connect to it.
        var longOptions = ReinforcementOptionService.LongitudinalOptions
            .Connect()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Transform(option => new LongitudinalReinforcementOptionViewModel(option, ReinforcementOptionService, ModelService, _co2Service))
            .AsObservableCache();

        // DisposeMany disposes each option view model when it leaves the cache.
        longOptions.Connect()
                   .Bind(out _longitudinalOptions)
                   .DisposeMany()
                   .LogDebug("Refreshed LongitudinalOptionViewModels.")
                   .Subscribe(_ => { }, ex => Log.Error(ex.Message));

        // Create filters (keys) which observe any changes to LongitudinalReinforcementOption and its collections.
        var upperEdgeGroups = new SourceCache<LongitudinalReinforcementGroup, Guid>(x => x.Id);
        var lowerEdgeGroups = new SourceCache<LongitudinalReinforcementGroup, Guid>(x => x.Id);
        // The id caches hold only keys. A group view model is created once per id and watches its
        // group through WatchValue, so a group object replaced under the same Id updates the
        // existing view model instead of creating a new one.
        var upperEdgeIds = new SourceCache<Guid, Guid>(x => x);
        var lowerEdgeIds = new SourceCache<Guid, Guid>(x => x);

        ModelService.WhenAnyValue(x => x.BeamModel.LongitudinalReinforcementOption)
                    .Do(longOpt =>
                    {
                        // With no active option, clearing all four caches empties both group
                        // collections, and DisposeMany disposes their view models.
                        if (longOpt == null)
                        {
                            upperEdgeGroups.Clear();
                            lowerEdgeGroups.Clear();
                            upperEdgeIds.Clear();
                            lowerEdgeIds.Clear();
                            return;
                        }

                        // The group cache is cleared and refilled inside one Edit on every model
                        // change, so it always holds the current group instances that the
                        // WatchValue subscriptions read.
                        upperEdgeGroups.Edit(innerList =>
                        {
                            innerList.Clear();
                            innerList.AddOrUpdate(longOpt.UpperEdgeReinforcementGroups);
                        });

                        var newUpperIds = longOpt.UpperEdgeReinforcementGroups.Select(x => x.Id).ToHashSet();

                        // The ids are diffed rather than rebuilt so that kept groups keep their
                        // view models. For old {A,B} and new {B,C}, C is added, A is removed and B
                        // is untouched.
                        foreach (var newId in newUpperIds.Where(newId => !upperEdgeIds.Items.Contains(newId))) { upperEdgeIds.AddOrUpdate(newId); }
                        foreach (var oldId in upperEdgeIds.Items.Where(oldId => !newUpperIds.Contains(oldId))) { upperEdgeIds.RemoveKey(oldId); }

                        lowerEdgeGroups.Edit(innerList =>
                        {
                            innerList.Clear();
                            innerList.AddOrUpdate(longOpt.LowerEdgeReinforcementGroups);
                        });

                        var newLowerIds = longOpt.LowerEdgeReinforcementGroups.Select(x => x.Id).ToHashSet();
                        foreach (var newId in newLowerIds.Where(newId => !lowerEdgeIds.Items.Contains(newId))) { lowerEdgeIds.AddOrUpdate(newId); }
                        foreach (var oldId in lowerEdgeIds.Items.Where(oldId => !newLowerIds.Contains(oldId))) { lowerEdgeIds.RemoveKey(oldId); }
                    })
                    .Subscribe(_ => { }, ex => Log.Error(ex.Message));

        // The lower edge uses the same pattern: one group view model per id, fed by the matching
        // group cache and bound on the main thread.
        upperEdgeIds.Connect()
                    .ObserveOn(RxSchedulers.MainThreadScheduler)
                    .Transform(id => new LongitudinalReinforcementGroupViewModel(upperEdgeGroups.WatchValue(id), ModelService, ReinforcementOptionService))
                    .Bind(out _upperEdgeReinforcementGroups)
                    .DisposeMany()
                    .Subscribe(_ => { }, ex => Log.Error(ex.Message));

        lowerEdgeIds.Connect()
                    .ObserveOn(RxSchedulers.MainThreadScheduler)
                    .Transform(id => new LongitudinalReinforcementGroupViewModel(lowerEdgeGroups.WatchValue(id), ModelService, ReinforcementOptionService))
                    .Bind(out _lowerEdgeReinforcementGroups)
                    .DisposeMany()
                    .Subscribe(_ => { }, ex => Log.Error(ex.Message));

        // The lower edge group is added to the option returned by the upper edge step. The new
        // option therefore holds one group on each edge before the single
        // UpdateReinforcementOption call.
        AddLongitudinalOptionCommand = CreateObservableCommand(() =>
        {
            var upperOption = ReinforcementOptionService.AddUpperEdgeReinforcement(null);
            var lowerOption = ReinforcementOptionService.AddLowerEdgeReinforcement(upperOption);
            ReinforcementOptionService.UpdateReinforcementOption(lowerOption);
        }, nameof(AddLongitudinalOptionCommand));

        RemoveLongitudinalOptionCommand = CreateObservableCommand<LongitudinalReinforcementOption>(option =>
            {
                ReinforcementOptionService.LongitudinalOptions.Remove(option);

                // Removing the option the model is currently using switches the model to the first
                // remaining option, or to null when none are left.
                if (ModelService.BeamModel.LongitudinalReinforcementOption?.Id == option.Id)
                {
                    ModelService.RefreshModel(longitudinalReinforcementOption: ReinforcementOptionService.LongitudinalOptions.Items.FirstOrDefault());
                }
            }, nameof(RemoveLongitudinalOptionCommand));

        // Add new group to selected longitudeOption
        AddUpperEdgeGroupCommand = CreateObservableCommand(() =>
        {
            // Adds a group to the model's active option and then commits the option returned by
            // the service.
            var newLongOption = ReinforcementOptionService.AddUpperEdgeReinforcement(ModelService.BeamModel.LongitudinalReinforcementOption);
            ReinforcementOptionService.UpdateReinforcementOption(newLongOption);
        }, nameof(AddUpperEdgeGroupCommand));

        AddLowerEdgeGroupCommand = CreateObservableCommand(() =>
        {
            var newLongOption = ReinforcementOptionService.AddLowerEdgeReinforcement(ModelService.BeamModel.LongitudinalReinforcementOption);
            ReinforcementOptionService.UpdateReinforcementOption(newLongOption);
        }, nameof(AddLowerEdgeGroupCommand));

        RemoveUpperEdgeGroupCommand = CreateObservableCommand<LongitudinalReinforcementGroup>(rg => ReinforcementOptionService.RemoveUpperEdgeReinforcement(rg), nameof(RemoveUpperEdgeGroupCommand));

        RemoveLowerEdgeGroupCommand = CreateObservableCommand<LongitudinalReinforcementGroup>(rg => ReinforcementOptionService.RemoveLowerEdgeReinforcement(rg), nameof(RemoveLowerEdgeGroupCommand));

        MoveBarsToClearCoverCommand = ReactiveCommand.Create(() => ReinforcementOptionService.MoveBarsToClearCover());
        DismissCoverFixCommand = ReactiveCommand.Create(() => ReinforcementOptionService.DismissCoverFix());

        // True only in FreeCover mode. The warning and moved texts are formatted with this flag.
        var isFreeCover = SettingsService.WhenAnyValue(x => x.ReinforcementZInputMode)
                                         .Select(mode => mode == ReinforcementZInputMode.FreeCover);

        // The beam, the input mode or the dismissed flag can each trigger a recompute. Beams
        // without an option are filtered out, so the previous warnings stay until one arrives. A
        // dismissed fix yields a null pair.
        var coverWarnings = ModelService.WhenAnyValue(x => x.BeamModel)
                                        .Where(beam => beam?.LongitudinalReinforcementOption != null)
                                        .CombineLatest(isFreeCover, ReinforcementOptionService.WhenAnyValue(x => x.IsCoverFixDismissed),
                                                       (beam, isFreeCover, dismissed) => dismissed
                                                           ? (Upper: null, Lower: null)
                                                           : (Upper: CoverFixText.Warnings(beam, beam.LongitudinalReinforcementOption.UpperEdgeReinforcementGroups, isFreeCover),
                                                              Lower: CoverFixText.Warnings(beam, beam.LongitudinalReinforcementOption.LowerEdgeReinforcementGroups, isFreeCover)))
                                        .Catch<(string Upper, string Lower), Exception>(ex =>
                                        {
                                            // On an exception the error is logged and the stream
                                            // is replaced by a single pair of nulls.
                                            Log.Error(ex, "Cover warnings for the longitudinal reinforcement could not be computed.");
                                            return Observable.Return((Upper: (string)null, Lower: (string)null));
                                        });

        // Each ToPropertyEx subscribes on its own, so the warning pipeline runs once per edge for
        // each change.
        coverWarnings.Select(x => x.Upper).ToPropertyEx(this, x => x.UpperEdgeCoverWarning);
        coverWarnings.Select(x => x.Lower).ToPropertyEx(this, x => x.LowerEdgeCoverWarning);

        // Recomputes only when LastCoverMove or the input mode changes. BeamModel is read at that
        // moment and is not observed. A null move clears both texts.
        var coverMove = ReinforcementOptionService.WhenAnyValue(x => x.LastCoverMove)
                                                  .CombineLatest(isFreeCover,
                                                                 (move, isFreeCover) => move == null
                                                                     ? (Upper: null, Lower: null)
                                                                     : (Upper: CoverFixText.Moved(ModelService.BeamModel, move.UpperEdge, isFreeCover),
                                                                        Lower: CoverFixText.Moved(ModelService.BeamModel, move.LowerEdge, isFreeCover)));

        coverMove.Select(x => x.Upper).ToPropertyEx(this, x => x.UpperEdgeCoverMoved);
        coverMove.Select(x => x.Lower).ToPropertyEx(this, x => x.LowerEdgeCoverMoved);


        ShowSectionOnBeamCommand = ReactiveCommand.Create(() =>
        {
            // Runs only when a design section with an X key is selected.
            if (SelectedDesignSection?.XKey is { } currentCoordinate)
            {
                // Disposing the previous timer first means a repeated press restarts the progress
                // from zero.
                _progressSubscription?.Dispose();
                ShowOnBeamProgress = 0;
                IsShowingOnBeam = true;
                DesignCheckInspectionService.SetInspectedCoordinate(currentCoordinate, TimeSpan.FromSeconds(10));

                // 100 ticks of 100 ms span the same 10 seconds passed to SetInspectedCoordinate.
                // Tick 0 gives progress 1 and tick 99 gives 100. Finally resets both flags whether
                // the timer completes or is disposed.
                _progressSubscription = Observable.Interval(TimeSpan.FromMilliseconds(100))
                                                  .Take(100)
                                                  .ObserveOn(RxSchedulers.MainThreadScheduler)
                                                  .Finally(() =>
                                                  {
                                                      IsShowingOnBeam = false;
                                                      ShowOnBeamProgress = 0;
                                                  })
                                                  .Subscribe(tick => ShowOnBeamProgress = (tick + 1) * 1);

                // The first time the inspected coordinate becomes null or moves to another
                // coordinate, the progress timer is stopped early.
                DesignCheckInspectionService.WhenAnyValue(x => x.InspectedCoordinate)
                                            .Where(c => !c.HasValue || !c.Value.Equals(currentCoordinate))
                                            .Take(1)
                                            .Subscribe(_ => _progressSubscription?.Dispose());
            }
        });

        // Keeps the selection in step with the model. It fires on a change of the active option
        // and on changes to the option view models (AutoRefresh re-emits when their
        // LongitudinalReinforcementOption changes). Writing the field directly and raising the
        // change by hand skips the setter, so no RefreshModel call loops back into the model.
        _ = ModelService.WhenAnyValue(x => x.BeamModel.LongitudinalReinforcementOption)
                        .CombineLatest(longOptions.Connect()
                                                  .AutoRefresh(x => x.LongitudinalReinforcementOption)
                                                  .ToCollection(), (longOpt, viewModels) =>
                        {
                            _selectedLongitudinalOption = longOpt == null ? null : viewModels.FirstOrDefault(x => x.LongitudinalReinforcementOption.Id == longOpt.Id);
                            this.RaisePropertyChanged(nameof(SelectedLongitudinalOption));
                            return Unit.Default;
                        })
                        .Subscribe(_ => { }, ex => Log.Error(ex.Message));

        // The B-dimension column is shown when any group on that edge has type B. The value is
        // re-evaluated on each refill of the group cache.
        upperEdgeGroups.Connect()
                       .ToCollection()
                       .Select(groups => groups.Any(x => x.ReinforcementType == ReinforcementType.B))
                       .ToPropertyEx(this, x => x.IsBDimensionVisibleUpperEdge);

        lowerEdgeGroups.Connect()
                       .ToCollection()
                       .Select(groups => groups.Any(x => x.ReinforcementType == ReinforcementType.B))
                       .ToPropertyEx(this, x => x.IsBDimensionVisibleLowerEdge);

        ModelService.WhenAnyValue(x => x.BeamModel.CrossSection)
                    .Select(cs => cs is SlabStripSection)
                    .ToPropertyEx(this, x => x.IsSlabStripSection);

        // The CO2 difference is only shown when there are two or more options to compare.
        longOptions.Connect()
                   .ToCollection()
                   .Select(x => x.Count > 1)
                   .ToPropertyEx(this, x => x.IsCO2DiffVisible);

        // Value in millimetres. It is the largest section height across the spans, taken from
        // GetSectionForSpan, for example 650 for spans of 500 and 650. With no spans, the beam's
        // own cross-section height is used.
        this.ModelService.WhenAnyValue(x => x.BeamModel)
            .Select(beam => beam.Spans.Count > 0
                ? beam.Spans.Max(s => beam.GetSectionForSpan(s).Height.Millimeters)
                : beam.CrossSection.Height.Millimeters)
            .ToPropertyEx(this, x => x.MaxSectionHeight);

        // X of the most recent non-null selection. It starts at zero, so the first pick begins at
        // the start of the beam.
        var designCoordinates = this.WhenAnyValue(x => x.SelectedDesignSection)
                                    .Where(x => x != null)
                                    .Select(x => x.XKey.X_Rounded)
                                    .StartWith(Length.Zero);

        // CombineLatest needs the null-selection stream to have emitted once, and the initial null
        // selection satisfies that. After that, each change of DesignSections and each time the
        // selection becomes null picks the first section with X at or beyond the remembered
        // coordinate, or null if none. Example: remembered 2.0 m with sections at 0, 1.5 and 2.5 m
        // selects 2.5 m.
        ModelService.WhenAnyValue(x => x.DesignSections)
                    .WithLatestFrom(designCoordinates)
                    .ObserveOn(RxSchedulers.MainThreadScheduler)
                    .CombineLatest(this.WhenAnyValue(x => x.SelectedDesignSection)
                                       .Where(x => x == null)
                                       .ObserveOn(RxSchedulers.MainThreadScheduler),
                    (tpl, _) =>
                    {
                        SelectedDesignSection = tpl.Item1.FirstOrDefault(x => x.XKey.X_Rounded >= tpl.Item2);
                        return Unit.Default;
                    })
                    .Subscribe();
    }

    [ObservableAsProperty]
    public bool IsBDimensionVisibleUpperEdge { get; } = false;

    [ObservableAsProperty]
    public bool IsBDimensionVisibleLowerEdge { get; } = false;

    [ObservableAsProperty]
    public bool IsSlabStripSection { get; }

    [ObservableAsProperty]
    public bool IsCO2DiffVisible { get; }

    [ObservableAsProperty]
    public double MaxSectionHeight { get; }

    /// <summary>
    /// Null when there is nothing to warn about, when the fix was dismissed, or after the warning
    /// pipeline has failed.
    /// </summary>
    [ObservableAsProperty]
    public string UpperEdgeCoverWarning { get; }

    [ObservableAsProperty]
    public string LowerEdgeCoverWarning { get; }

    /// <summary>
    /// Text describing the last bar move to clear cover on the upper edge. It is null when no move
    /// has been recorded.
    /// </summary>
    [ObservableAsProperty]
    public string UpperEdgeCoverMoved { get; }

    [ObservableAsProperty]
    public string LowerEdgeCoverMoved { get; }

    public ReactiveCommand<Unit, Unit> MoveBarsToClearCoverCommand { get; }
    public ReactiveCommand<Unit, Unit> DismissCoverFixCommand { get; }


    /// <summary>
    /// Backing field for SelectedLongitudinalOption. It is written both by the setter and by the
    /// sync pipeline in the constructor.
    /// </summary>
    private LongitudinalReinforcementOptionViewModel _selectedLongitudinalOption;
    /// <summary>
    /// The current show-on-beam progress timer. It is replaced on each run of
    /// ShowSectionOnBeamCommand and disposed early when the inspected coordinate changes.
    /// </summary>
    private IDisposable _progressSubscription;

    public LongitudinalReinforcementOptionViewModel SelectedLongitudinalOption
    {
        get => _selectedLongitudinalOption;
        set
        {
            // A null view model, or one without an option, is ignored, so the selection can't be
            // cleared from the view. A valid choice refreshes the model, and the sync pipeline
            // then confirms the same value.
            if (value?.LongitudinalReinforcementOption != null)
            {
                this.RaiseAndSetIfChanged(ref _selectedLongitudinalOption, value);
                ModelService.RefreshModel(longitudinalReinforcementOption: value.LongitudinalReinforcementOption);
            }
        }
    }

    public ReadOnlyObservableCollection<LongitudinalReinforcementOptionViewModel> LongitudinalOptions => _longitudinalOptions;
    public ReadOnlyObservableCollection<LongitudinalReinforcementGroupViewModel> UpperEdgeReinforcementGroups => _upperEdgeReinforcementGroups;
    public ReadOnlyObservableCollection<LongitudinalReinforcementGroupViewModel> LowerEdgeReinforcementGroups => _lowerEdgeReinforcementGroups;
    public ModelService ModelService { get; }
    public ReinforcementService ReinforcementOptionService { get; }
    public ConcreteDesignService ConcreteDesignService { get; }
    public SettingsService SettingsService { get; }
    public CrossSectionsViewModel CrossSectionsViewModel { get; }
    public DesignCheckInspectionService DesignCheckInspectionService { get; }

    public ReactiveCommand<Unit, Unit> AddLongitudinalOptionCommand { get; }
    public ReactiveCommand<Unit, Unit> AddUpperEdgeGroupCommand { get; }
    public ReactiveCommand<Unit, Unit> AddLowerEdgeGroupCommand { get; }
    public ReactiveCommand<LongitudinalReinforcementOption, Unit> RemoveLongitudinalOptionCommand { get; }
    public ReactiveCommand<LongitudinalReinforcementGroup, Unit> RemoveUpperEdgeGroupCommand { get; }
    public ReactiveCommand<LongitudinalReinforcementGroup, Unit> RemoveLowerEdgeGroupCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowSectionOnBeamCommand { get; }

    /// <summary>
    /// Set by the user or by the automatic pick by X coordinate in the constructor.
    /// ShowSectionOnBeamCommand reads its X key.
    /// </summary>
    [Reactive] public ConcreteDesignSection? SelectedDesignSection { get; set; }
    [Reactive] public bool IsShowingOnBeam { get; set; }
    /// <summary>
    /// Runs from 0 to 100 over the 10-second display and resets to 0 when the display ends or is
    /// interrupted.
    /// </summary>
    [Reactive] public double ShowOnBeamProgress { get; set; }

    private readonly ReadOnlyObservableCollection<LongitudinalReinforcementOptionViewModel> _longitudinalOptions;
    private readonly ReadOnlyObservableCollection<LongitudinalReinforcementGroupViewModel> _upperEdgeReinforcementGroups;
    private readonly ReadOnlyObservableCollection<LongitudinalReinforcementGroupViewModel> _lowerEdgeReinforcementGroups;
    private readonly CO2Service _co2Service;
}
