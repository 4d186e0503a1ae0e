using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Base;
using ZalroNo.Section.DomainObjects.LoadCases;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

public partial class BasicLoadsViewModel : RoutableViewModelBase, IDisposable
{
    private readonly StateStore _stateStore;
    private readonly ICoordinateConventionSource _conventions;
    /// <summary>True when the project's geometry carries a structural topping — gates the
    /// topping-dependent editors.</summary>
    [Reactive] private bool _isTopped;
    /// <summary>Loads that coincide in magnitude collapse into one group, so the banner reports
    /// the group count rather than raw loads — which would overcount.</summary>
    private ImmutableList<DuplicateGroup> _duplicateGroups = ImmutableList<DuplicateGroup>.Empty;
    /// <summary>
    /// Seeded from the "eu" catalogue so the picker has options before the first state arrives. The
    /// national-annex subscription below overwrites it once a code is delivered.
    /// </summary>
    [Reactive] private IReadOnlyList<SnowClassOption> _availableSnowClasses = BuildSnowClassOptions(SnowClassPicker.PickableFor("eu"));
    /// <summary>True once any variable load action exists.</summary>
    [Reactive] private bool _hasAnyVariableLoads;
    /// <summary>The shared grid-driving selection.</summary>
    [Reactive] private BasicLoadRowViewModel? _selectedBasicLoad;
    /// <summary>Banner text for permanent loads whose magnitudes coincide. Recomputed on state
    /// change.</summary>
    [Reactive] private string _duplicateLoadsMessage = "";
    [ObservableAsProperty] private bool _showDuplicateLoadsBanner;
    /// <summary>View-local record of overridden ψ factors and their origin actions.</summary>
    private readonly PsiOverrides _psiOverrides = new();
    /// <summary>Override count, mirrored from <see cref="PsiOverrides.Count"/> so a change
    /// notifies.</summary>
    [Reactive] private int _psiOverrideCount;

    /// <summary>
    /// Owns every subscription, the row and selection binders and the duplicate banner. Disposing
    /// it tears all of them down.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = [];
    private readonly EditableProjectedRowsBinder<BasicLoadState, BasicLoadRowViewModel> _binder;
    private readonly UiSelectionBinder<BasicLoadRowViewModel> _selectionBinder;
    private readonly DuplicateSuggestionBanner _duplicateBanner;

    /// <summary>The project's National Annex code — the NA that defaults resolve against.</summary>
    private string CurrentNaCode => _stateStore.CurrentState.DesignCode.NationalAnnexCode;

    /// <summary>The selected Eurocode-2 national annex, for the per-load action-factor editors.</summary>
    internal IEurocode2NationalAnnex CurrentNationalAnnex =>
        _stateStore.CurrentState.DesignCode.CreateDesignCode().NationalAnnex;

    /// <inheritdoc cref="EnvelopeCombinationsViewModel.NationalAnnexCodeChanges"/>
    internal IObservable<string> NationalAnnexCodeChanges =>
        _stateStore.State.Select(s => s.DesignCode.NationalAnnexCode).DistinctUntilChanged();

    public ReadOnlyObservableCollection<BasicLoadRowViewModel> BasicLoads { get; }

    /// <summary>Variable load actions only (payload-driven) — the set the combination editor's
    /// variables sub-grid presents.</summary>
    public ReadOnlyObservableCollection<BasicLoadRowViewModel> VariableLoads { get; }

    /// <summary>The editable envelope-combination section.</summary>
    public EnvelopeCombinationsViewModel Envelope { get; }

    /// <summary>Scheduler is injectable for tests; defaults to the main-thread scheduler in production.</summary>
    public BasicLoadsViewModel(
        IScreen hostScreen,
        StateStore stateStore,
        ICoordinateConventionSource coordinateConvention,
        IDesignCodeEditService designCodeEditor,
        ICombinationProvider combinations,
        IScheduler? scheduler = null)
        : base(hostScreen, "basicloads")
    {
        _stateStore = stateStore;
        _conventions = coordinateConvention;
        // A null scheduler falls back to the main-thread scheduler. Every subscription and binder
        // below delivers its results on this one scheduler.
        var uiScheduler = scheduler ?? RxSchedulers.MainThreadScheduler;

        // Built before the binder subscribes.
        Envelope = new EnvelopeCombinationsViewModel(stateStore, designCodeEditor, combinations, uiScheduler);

        // Country-aware snow options: the pickable catalog follows the National Annex.
        _stateStore.State
            .Select(s => s.DesignCode.NationalAnnexCode)
            .DistinctUntilChanged()
            .ObserveOn(uiScheduler)
            .Subscribe(na => AvailableSnowClasses = BuildSnowClassOptions(SnowClassPicker.PickableFor(na)))
            .DisposeWith(_subscriptions);

        // IsTopped is set only when the geometry switches between topped and untopped; geometry
        // edits that keep the topping are filtered out by DistinctUntilChanged.
        _stateStore.State
            .Select(s => StructuralToppingOf.Geometry(s.Geometry) is not null)
            .DistinctUntilChanged()
            .ObserveOn(uiScheduler)
            .Subscribe(topped => IsTopped = topped)
            .DisposeWith(_subscriptions);

        // Identity-stable projection: rows are updated in place rather than rebuilt, so row-level
        // view state survives a name/type/value change.
        _binder = ProjectedRowsBinder.Editable<BasicLoadState, BasicLoadRowViewModel>(
            row => row.Id,
            _stateStore.State
                .Select(s => s.BasicLoads.Items)
                .DistinctUntilChanged(),
            row => row.Id,
            initial => new BasicLoadRowViewModel(initial, this),
            (vm, updated) => vm.UpdateFrom(updated),
            () => _stateStore.CurrentState.BasicLoads.Items,
            (edit, index, updated) => _stateStore.Dispatch(edit, s => s with
            {
                BasicLoads = s.BasicLoads with
                {
                    Items = s.BasicLoads.Items.SetItem(index, updated),
                },
            }),
            1,
            null,
            uiScheduler);
        // BasicLoads must be assigned before the variable-load filter and the selection binder
        // below, because both read it.
        BasicLoads = _binder.Items;
        _subscriptions.Add(_binder);

        // Filtered + auto-refreshed: variable-ness is payload-driven, so re-filtered on
        // IsVariableLoad refresh, not on collection change alone.
        BasicLoads.ToObservableChangeSet()
            .AutoRefresh(bl => bl.IsVariableLoad)
            .Filter(bl => bl.IsVariableLoad)
            .ObserveOn(uiScheduler)
            .Bind(out var variableLoads, 1)
            .QueryWhenChanged(items => items.Count > 0)
            .Subscribe(has => HasAnyVariableLoads = has)
            .DisposeWith(_subscriptions);
        VariableLoads = variableLoads;

        // Maps between the selected row and the SelectedBasicLoadId held in UI state, resolving
        // ids against BasicLoads.
        _selectionBinder = UiSelectionBinder<BasicLoadRowViewModel>.Clearing(
            _stateStore,
            this.WhenAnyValue(x => x.SelectedBasicLoad),
            () => SelectedBasicLoad,
            row => SelectedBasicLoad = row,
            BasicLoads,
            row => row.Id,
            ui => ui.SelectedBasicLoadId,
            (ui, id) => ui with { SelectedBasicLoadId = id },
            uiScheduler);
        _subscriptions.Add(_selectionBinder);

        _duplicateBanner = new DuplicateSuggestionBanner(
            _stateStore,
            ui => ui.DismissedDuplicateBasicLoads,
            (ui, set) => ui with { DismissedDuplicateBasicLoads = set });
        _subscriptions.Add(_duplicateBanner);

        // Visibility follows the banner's IsShown stream, independently of DuplicateLoadsMessage,
        // which is not cleared on dismiss.
        _showDuplicateLoadsBannerHelper = _duplicateBanner.IsShown.ToProperty(this, x => x.ShowDuplicateLoadsBanner);

        _subscriptions.SubscribeCommandErrors(AddBasicLoadCommand, RemoveBasicLoadCommand, DeleteSelectedBasicLoadsCommand, DuplicateBasicLoadCommand, DismissDuplicateLoadsBannerCommand, ConsolidateDuplicateLoadsCommand);

        // Duplicate detection over the permanent loads.
        _stateStore.State
            .Select(s => s.BasicLoads)
            .DistinctUntilChanged()
            .Select(PermanentDuplicateGroups)
            .ObserveOn(uiScheduler)
            .Subscribe(newGroups =>
            {
                // Stored before the banner is told, so a consolidate command run from here on
                // merges the groups the banner is reporting.
                _duplicateGroups = newGroups;
                // Each group is reported as its keeper id followed by its duplicate ids. With no
                // groups, an empty sequence is reported.
                _duplicateBanner.Report(DuplicateSetKey.Of(newGroups.Select(g => g.Duplicates.Select(d => d.Id).Prepend(g.Keeper.Id))));
                // No groups clears the text rather than keeping the last message.
                DuplicateLoadsMessage = newGroups.Count > 0
                    ? FormatDuplicateMessage(newGroups)
                    : "";
            })
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Built once per type, in the order Enum.GetValues returns. Each option pairs the value with
    /// its display text.
    /// </summary>
    public static IReadOnlyList<LoadingConditionOption> AvailableLoadingConditions { get; } =
        Enum.GetValues<LoadingCondition>()
            .Select(c => new LoadingConditionOption(c, LoadingConditionCopy.Of(c)))
            .ToList();

    public static IReadOnlyList<LoadActionKindOption> AvailableLoadActionKinds { get; } =
        Enum.GetValues<LoadActionKind>()
            .Select(k => new LoadActionKindOption(k, LoadActionDisplay.KindDisplayName(k)))
            .ToList();

    public static IReadOnlyList<ImposedCategoryOption> AvailableImposedCategories { get; } =
        Enum.GetValues<ImposedCategory>()
            .Select(c => new ImposedCategoryOption(
                c,
                LoadActionDisplay.ImposedCategoryShortName(c),
                LoadActionDisplay.ImposedCategoryDescription(c)))
            .ToList();

    public void Dispose()
    {
        // Envelope is created outside _subscriptions, so it has to be disposed here separately.
        Envelope.Dispose();
        _subscriptions.Dispose();
    }
}
