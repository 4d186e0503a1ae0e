/*
 * Builds the Design forces tab by merging several row collections into one table and managing its
 * columns, filters and duplicate banner. The load combinations from DesignForces and the equation
 * and envelope combination rows from Envelope are cast to IDesignForceRow and unioned into `rows`.
 * Those are then unioned with `_subCombinationRows` into `tree`. The tree feeds three consumers:
 * the zero-only column projection, the column extrema projection, and a filtered, sorted list
 * bound to MergedDesignForces on the main thread. The state store separately drives the
 * member-type flags and the duplicate groups, and ConsolidateDuplicateDesignForces writes back to
 * it. Everything the constructor creates is held in `_subscriptions`, which Dispose releases
 * before disposing the two child view models.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Base;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DesignCodes.Common;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
///   The Design forces tab: the load combinations, the envelope's equation
///   rows, the envelope combinations and the sub-rows of the expanded
///   envelope combinations merged into one sorted table, next to the
///   characteristic loads. Columns that are zero in every row can be
///   collapsed, switched-off equations can be hidden, column extrema can be
///   highlighted, and repeated combinations are offered for removal.
///   Members that carry only one-way actions drop My and Vx; members without
///   torsion drop T.
/// </summary>
public partial class ForcesViewModel : RoutableViewModelBase, IDisposable
{
    /// <summary>
    /// Owns every subscription and intermediate list built in the constructor, plus the banner and
    /// the sub-row source; disposed first in Dispose.
    /// </summary>
    private readonly CompositeDisposable _subscriptions;
    /// <summary>
    /// Kept because ConsolidateDuplicateDesignForces dispatches to the store after construction.
    /// </summary>
    private readonly StateStore _stateStore;
    private readonly DuplicateSuggestionBanner _duplicateBanner;
    /// <summary>
    /// Latest groups from DuplicateGroupsProjection; starts empty, so consolidating before the
    /// first emission does nothing.
    /// </summary>
    private ImmutableList<DesignForceDuplicateGroup> _duplicateDesignForceGroups =
        ImmutableList<DesignForceDuplicateGroup>.Empty;
    /// <summary>
    /// Writable source for the sub-rows of expanded envelope combinations; only
    /// SyncSubCombinationRows edits it, and it is unioned into the tree.
    /// </summary>
    private readonly SourceList<IDesignForceRow> _subCombinationRows = new();

    /// <summary>
    /// Pushed by the constructor into the child tables' own selections.
    /// </summary>
    [Reactive]
    private IDesignForceRow _selectedDesignForce;

    /// <summary>
    /// Persisted together with HideSwitchedOffEquations through the settings binder in the
    /// constructor.
    /// </summary>
    [Reactive]
    private bool _highlightMaxMin = true;

    [Reactive]
    private bool _hideSwitchedOffEquations;

    /// <summary>
    /// One-off override of the Hide toggle; any later change of HideSwitchedOffEquations sets it
    /// back to false.
    /// </summary>
    [Reactive]
    private bool _revealSwitchedOffEquations;

    /// <summary>
    /// A set flag marks a column that is zero in every tree row, after the member-type scope has
    /// cleared My, Vx or T.
    /// </summary>
    [Reactive]
    private ZeroOnlyForceColumns _zeroOnlyColumns = ZeroOnlyForceColumns.None;

    /// <summary>
    /// Cleared when no column is zero-only; set when such columns first appear after initialisation
    /// or when a load combination is selected.
    /// </summary>
    [Reactive]
    private bool _showZeroOnlyColumns;

    /// <summary>
    /// Seeded from the convention source and then updated from its ConventionChanged events; it
    /// drives the column display names.
    /// </summary>
    [Reactive]
    private CoordinateConvention _coordinateConvention;

    /// <summary>
    /// Same meaning as ZeroOnlyColumns, but computed over the characteristic loads.
    /// </summary>
    [Reactive]
    private ZeroOnlyForceColumns _loadZeroOnlyColumns = ZeroOnlyForceColumns.None;

    [Reactive]
    private bool _showLoadZeroOnlyColumns;

    /// <summary>
    /// Number of equation rows with IsSwitchedOff, kept on the main thread.
    /// </summary>
    [Reactive]
    private int _switchedOffEquationCount;

    /// <summary>
    /// Derived from the member type in the store state; when true, My and Vx are never reported as
    /// zero-only.
    /// </summary>
    [ObservableAsProperty]
    private bool _carriesOnlyOneWayActions;

    /// <summary>
    /// True when the member type carries no torque; T is then never reported as zero-only.
    /// </summary>
    [ObservableAsProperty]
    private bool _omitsTorque;

    /// <summary>
    /// Empty whenever there are no duplicate groups.
    /// </summary>
    [Reactive]
    private string _duplicateDesignForcesMessage = "";

    /// <summary>
    /// Mirrors the banner's IsShown stream.
    /// </summary>
    [ObservableAsProperty]
    private bool _showDuplicateDesignForcesBanner;

    /// <summary>
    ///   Load combination rows first, then the remaining rows by equation,
    ///   combination and sub-combination order.
    /// </summary>
    private static readonly IComparer<IDesignForceRow> TreeOrder =
        SortExpressionComparer<IDesignForceRow>
            .Ascending(r => r.Kind != DesignForceRowKind.ManualGroup ? 1 : 0)
            .ThenByAscending(r => r.EquationOrder)
            .ThenByAscending(r => r.CombinationOrder)
            .ThenByAscending(r => r.SubCombinationOrder);

    /// <summary>
    /// Child view model holding the entered load combinations; deletions and duplications from the
    /// merged table are delegated to its commands.
    /// </summary>
    public LoadCombinationsViewModel DesignForces { get; }

    public BasicLoadsViewModel CharacteristicLoads { get; }

    /// <summary>
    /// The envelope is reached through CharacteristicLoads, so its rows only exist after that child
    /// is built.
    /// </summary>
    public EnvelopeCombinationsViewModel Envelope => CharacteristicLoads.Envelope;

    public ReadOnlyObservableCollection<IDesignForceRow> MergedDesignForces { get; }

    /// <summary>
    /// Plain computed property; its change notification is raised manually by the WhenAnyValue
    /// subscription in the constructor.
    /// </summary>
    public bool HasZeroOnlyColumns => ZeroOnlyColumns.Any;

    /// <summary>
    /// Depends on both the columns and the coordinate convention, which is why both are watched for
    /// notifications.
    /// </summary>
    public string ZeroOnlyColumnsStateLabel =>
        ZeroOnlyColumnsCopy.InEveryCombination(ZeroOnlyColumns.DisplayNames(CoordinateConvention));

    public string ZeroOnlyColumnsToggleLabel => ZeroOnlyColumnsCopy.ToggleLabel(ShowZeroOnlyColumns);

    [ReactiveCommand]
    private void ToggleZeroOnlyColumns() => ShowZeroOnlyColumns = !ShowZeroOnlyColumns;

    /// <summary>
    /// Counterpart of HasZeroOnlyColumns for the characteristic loads table, notified the same way.
    /// </summary>
    public bool HasLoadZeroOnlyColumns => LoadZeroOnlyColumns.Any;

    public string LoadZeroOnlyColumnsStateLabel =>
        ZeroOnlyColumnsCopy.InEveryLoad(LoadZeroOnlyColumns.DisplayNames(CoordinateConvention));

    public string LoadZeroOnlyColumnsToggleLabel => ZeroOnlyColumnsCopy.ToggleLabel(ShowLoadZeroOnlyColumns);

    [ReactiveCommand]
    private void ToggleLoadZeroOnlyColumns() => ShowLoadZeroOnlyColumns = !ShowLoadZeroOnlyColumns;

    /// <summary>
    /// True only when hiding is on and at least one equation is switched off; the reveal state does
    /// not affect it.
    /// </summary>
    public bool ShowSwitchedOffEquationsAffordance =>
        HideSwitchedOffEquations && SwitchedOffEquationCount > 0;

    public string SwitchedOffEquationsLabel =>
        SwitchedOffEquationsLabelFor(SwitchedOffEquationCount, RevealSwitchedOffEquations);

    /// <summary>
    /// With count 1 and revealed false this gives "Show 1 switched-off equation"; with count 3 and
    /// revealed true it gives "Hide 3 switched-off equations".
    /// </summary>
    public static string SwitchedOffEquationsLabelFor(int count, bool revealed) =>
        $"{(revealed ? "Hide" : "Show")} {count} switched-off equation{(count == 1 ? "" : "s")}";

    [ReactiveCommand]
    private void ToggleRevealSwitchedOffEquations() =>
        RevealSwitchedOffEquations = !RevealSwitchedOffEquations;

    /// <summary>
    /// Receives the grid selection as untyped items, so the selection may mix row kinds.
    /// </summary>
    [ReactiveCommand]
    private void DeleteSelectedRows(IReadOnlyList<object> items)
    {
        // Keeps only entered load combinations; equation, envelope and sub-rows are dropped.
        IReadOnlyList<LoadCombinationRowViewModel> deletable = DeletableRows(items);
        // A selection holding only generated rows triggers no child command at all.
        if (deletable.Count == 0) return;
        // The child command runs only when its Execute observable is subscribed, hence the bare
        // Subscribe.
        DesignForces.DeleteSelectedLoadCombinationsCommand
            .Execute(new List<object>(deletable))
            .Subscribe();
    }

    /// <summary>Only load combination rows can be deleted from the merged table.</summary>
    public static IReadOnlyList<LoadCombinationRowViewModel> DeletableRows(IEnumerable<object>? items) =>
        items is null ? [] : [.. items.OfType<LoadCombinationRowViewModel>()];

    /// <summary>
    /// Rows of any other kind are ignored without error.
    /// </summary>
    [ReactiveCommand]
    private void DuplicateRow(object row)
    {
        if (row is LoadCombinationRowViewModel combination)
        {
            // Subscribing is what actually executes the child command.
            DesignForces.DuplicateLoadCombinationCommand.Execute(combination).Subscribe();
        }
    }

    [ReactiveCommand]
    private void ToggleRowDetails(object row)
    {
        // Leaf rows are ignored. Flipping IsExpanded on an envelope combination reaches
        // SyncSubCombinationRows, and on an equation row it changes the expanded-key set used by
        // the table filter.
        if (row is IDesignForceRow { HasChildren: true } designRow)
        {
            designRow.IsExpanded = !designRow.IsExpanded;
        }
    }

    /// <summary>
    /// Children are created before any pipeline because Envelope and the row collections come from
    /// them. Most projections deliver on the main thread before touching bound properties.
    /// </summary>
    public ForcesViewModel(
        IScreen hostScreen,
        StateStore stateStore,
        IScheduler forceValueClock,
        ICoordinateConventionSource coordinateConvention,
        IAppSettingsService appSettings,
        IDesignCodeEditService designCodeEditor,
        ICombinationProvider combinations)
        : base(hostScreen, "forces")
    {
        _subscriptions = new CompositeDisposable();
        // Read once so the labels have a convention before the first ConventionChanged event.
        CoordinateConvention = coordinateConvention.Current;
        _stateStore = stateStore;

        // Both children are disposed explicitly in Dispose rather than through _subscriptions.
        DesignForces = new LoadCombinationsViewModel(hostScreen, stateStore, coordinateConvention);
        CharacteristicLoads = new BasicLoadsViewModel(
            hostScreen, stateStore, coordinateConvention, designCodeEditor, combinations);

        // DistinctUntilChanged ensures only a change in the outcome, not every state change,
        // reaches the property and the column scope below.
        _carriesOnlyOneWayActionsHelper = stateStore.State
            .Select(s => DesignActions.CarriesOnlyOneWayActions(s.MemberType))
            .DistinctUntilChanged()
            .ToProperty(this, x => x.CarriesOnlyOneWayActions);
        _omitsTorqueHelper = stateStore.State
            .Select(s => !DesignActions.CarriesTorque(s.MemberType))
            .DistinctUntilChanged()
            .ToProperty(this, x => x.OmitsTorque);

        // The duplicate suggestion banner: dismissing it stores the reported
        // set, so the same duplicates are not suggested again.
        _duplicateBanner = new DuplicateSuggestionBanner(
            stateStore, ui => ui.DismissedDuplicateDesignForces,
            (ui, id) => ui with { DismissedDuplicateDesignForces = id });
        // The banner is released together with the pipelines.
        _subscriptions.Add(_duplicateBanner);
        _showDuplicateDesignForcesBannerHelper = _duplicateBanner.IsShown
            .ToProperty(this, x => x.ShowDuplicateDesignForcesBanner);

        // Restore and persist the max/min highlight toggle and the
        // hide-switched-off state.
        _subscriptions.Add(ViewSettingsBinder.Bind(
            () => appSettings.DesignForcesView,
            s =>
            {
                HighlightMaxMin = s.HighlightMaxMin;
                HideSwitchedOffEquations = s.HideSwitchedOffEquations;
            },
            () => new DesignForcesViewSettings
            {
                HighlightMaxMin = HighlightMaxMin,
                HideSwitchedOffEquations = HideSwitchedOffEquations
            },
            appSettings.SetDesignForcesView,
            this.WhenAnyValue(x => x.HighlightMaxMin, x => x.HideSwitchedOffEquations)
                .Select(_ => Unit.Default)));

        // Changing the Hide toggle ends a one-off reveal.
        this.WhenAnyValue(x => x.HideSwitchedOffEquations)
            .Skip(1)
            .Subscribe(_ => RevealSwitchedOffEquations = false)
            .DisposeWith(_subscriptions);

        // The casts give the three collections one element type so they can be unioned.
        IObservable<IChangeSet<IDesignForceRow>> designRows =
            DesignForces.LoadCombinations.ToObservableChangeSet().Cast(r => (IDesignForceRow)r);
        IObservable<IChangeSet<IDesignForceRow>> envelopeRows =
            Envelope.EquationRows.ToObservableChangeSet().Cast(r => (IDesignForceRow)r);
        IObservable<IChangeSet<IDesignForceRow>> combinationRows =
            Envelope.EnvelopeCombinations.ToObservableChangeSet().Cast(r => (IDesignForceRow)r);

        // Or is a set union of the sources, so the result tracks additions and removals in any of
        // the three collections.
        IObservableList<IDesignForceRow> rows = designRows
            .Or(envelopeRows)
            .Or(combinationRows)
            .AsObservableList();
        // Registered so its internal subscriptions end on dispose.
        _subscriptions.Add(rows);

        // The tree's members are the design combinations, the equation and
        // envelope combination rows, and the sub-rows of the expanded
        // envelope combinations.
        IObservableList<IDesignForceRow> tree = rows
            .Connect()
            .Or(_subCombinationRows.Connect())
            .AsObservableList();
        _subscriptions.Add(tree);
        // The sub-row source is disposed along with the tree that reads it.
        _subscriptions.Add(_subCombinationRows);

        // Columns that are zero in every row of the Design forces table.
        // One-way-only members force My/Vx out, members without torsion T.
        bool zeroColumnsInitialized = false;
        ZeroOnlyForceColumnsProjection.Create(tree.Connect(), forceValueClock)
            .CombineLatest(
                this.WhenAnyValue(
                    x => x.CarriesOnlyOneWayActions,
                    x => x.OmitsTorque,
                    (oneWayOnly, omitsTorque) => (oneWayOnly, omitsTorque)),
                (columns, scope) => columns with
                {
                    My = columns.My && !scope.oneWayOnly,
                    Vx = columns.Vx && !scope.oneWayOnly,
                    T = columns.T && !scope.omitsTorque
                })
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(
            columns =>
            {
                // True only for an update after the first one in which the set goes from empty to
                // non-empty. For example, a first emission with My zero-only leaves the current
                // toggle alone, while a later edit that makes Vx zero everywhere from a previously
                // empty set turns ShowZeroOnlyColumns on.
                bool becameCollapsible = zeroColumnsInitialized &&
                    !ZeroOnlyColumns.Any && columns.Any;
                ZeroOnlyColumns = columns;
                // With nothing to collapse the toggle is reset, so the next appearance starts
                // again from the rule above.
                if (!columns.Any)
                {
                    ShowZeroOnlyColumns = false;
                }
                else if (becameCollapsible || SelectedDesignForce is LoadCombinationRowViewModel)
                {
                    ShowZeroOnlyColumns = true;
                }
                // Set after the first emission so the initial column set never counts as newly
                // collapsible.
                zeroColumnsInitialized = true;
            })
            .DisposeWith(_subscriptions);

        // The same for the Characteristic Loads table.
        bool loadZeroColumnsInitialized = false;
        ZeroOnlyForceColumnsProjection.CreateForCharacteristicLoads(
                CharacteristicLoads.BasicLoads.ToObservableChangeSet(), forceValueClock)
            .CombineLatest(
                this.WhenAnyValue(
                    x => x.CarriesOnlyOneWayActions,
                    x => x.OmitsTorque,
                    (oneWayOnly, omitsTorque) => (oneWayOnly, omitsTorque)),
                (columns, scope) => columns with
                {
                    My = columns.My && !scope.oneWayOnly,
                    Vx = columns.Vx && !scope.oneWayOnly,
                    T = columns.T && !scope.omitsTorque
                })
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(
            columns =>
            {
                // Same rule as the design table, except that selection is handled by the separate
                // SelectedBasicLoad subscription.
                bool becameCollapsible = loadZeroColumnsInitialized &&
                    !LoadZeroOnlyColumns.Any && columns.Any;
                LoadZeroOnlyColumns = columns;
                if (!columns.Any)
                {
                    ShowLoadZeroOnlyColumns = false;
                }
                else if (becameCollapsible)
                {
                    ShowLoadZeroOnlyColumns = true;
                }
                // Marks the first characteristic-load emission as seen.
                loadZeroColumnsInitialized = true;
            })
            .DisposeWith(_subscriptions);

        // Selecting a load while zero-only columns exist expands them.
        this.WhenAnyValue(x => x.CharacteristicLoads.SelectedBasicLoad)
            .Subscribe(selected =>
            {
                // Only a non-null selection expands; deselecting leaves the toggle as it is.
                if (selected is not null && LoadZeroOnlyColumns.Any)
                {
                    ShowLoadZeroOnlyColumns = true;
                }
            })
            .DisposeWith(_subscriptions);

        // The column names follow the user's coordinate convention.
        coordinateConvention.ConventionChanged
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(convention => CoordinateConvention = convention)
            .DisposeWith(_subscriptions);

        // The dependent label properties have no backing fields, so their notifications are raised
        // here. WhenAnyValue also emits once on subscription, which raises them at start.
        this.WhenAnyValue(x => x.ZeroOnlyColumns, x => x.ShowZeroOnlyColumns, x => x.CoordinateConvention)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(HasZeroOnlyColumns));
                this.RaisePropertyChanged(nameof(ZeroOnlyColumnsStateLabel));
                this.RaisePropertyChanged(nameof(ZeroOnlyColumnsToggleLabel));
            })
            .DisposeWith(_subscriptions);

        // Same notification pattern for the characteristic loads labels.
        this.WhenAnyValue(x => x.LoadZeroOnlyColumns, x => x.ShowLoadZeroOnlyColumns, x => x.CoordinateConvention)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(HasLoadZeroOnlyColumns));
                this.RaisePropertyChanged(nameof(LoadZeroOnlyColumnsStateLabel));
                this.RaisePropertyChanged(nameof(LoadZeroOnlyColumnsToggleLabel));
            })
            .DisposeWith(_subscriptions);

        // The sub-rows of the expanded envelope combinations are mirrored
        // into the tree whenever an expansion or a sub-row set changes.
        Envelope.EnvelopeCombinations.ToObservableChangeSet()
            .AutoRefresh(r => r.IsExpanded)
            .AutoRefresh(r => r.SubRows)
            .ToCollection()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(SyncSubCombinationRows)
            .DisposeWith(_subscriptions);

        // The keys of the currently expanded equation rows.
        IObservable<ImmutableHashSet<CombinationEquationKey>> expanded = Envelope.EquationRows.ToObservableChangeSet()
            .AutoRefresh(r => r.IsExpanded)
            .ToCollection()
            .Select(rows => rows.Where(r => r.IsExpanded).Select(r => r.EquationKey).ToImmutableHashSet())
            .StartWith(ImmutableHashSet<CombinationEquationKey>.Empty);

        // The snapshot re-emits on list changes and on IsSelected changes. Both the hiding trigger
        // and the switched-off count re-evaluate on each emission.
        IObservable<IReadOnlyCollection<EquationRowViewModel>> equationStates = Envelope.EquationRows
            .ToObservableChangeSet()
            .AutoRefresh(r => r.IsSelected)
            .ToCollection();

        // Switched-off rows are hidden while the Hide toggle is on and they
        // are not revealed for once.
        IObservable<bool> hiding = this.WhenAnyValue(
                x => x.HideSwitchedOffEquations,
                x => x.RevealSwitchedOffEquations,
                (hide, reveal) => hide && !reveal)
            .CombineLatest(
                equationStates
                    .Select(_ => Unit.Default)
                    .StartWith(Unit.Default),
                (hiding, _) => hiding);

        // The merge's Absorbed stream joins the expanded keys and the hiding flag in the table
        // filter; rows it reports as absorbed are filtered out. It is disposed with the rest.
        var merge = new EquationRowMerge(
            Envelope.EquationRows,
            Envelope.EnvelopeCombinations);
        _subscriptions.Add(merge);

        // The merged table: sub-rows show only under an expanded equation,
        // switched-off rows drop out while hiding, and rows absorbed by the
        // merge are left out.
        IObservableList<IDesignForceRow> designForceRows = tree.Connect()
            .AutoRefreshOnObservable(row => row.WhenAnyPropertyChanged(nameof(IDesignForceRow.Kind)))
            .Filter(
                expanded.CombineLatest(
                    hiding,
                    merge.Absorbed,
                    (expanded, hiding, absorbed) => (Func<IDesignForceRow, bool>)((IDesignForceRow row) =>
                        ((row.ParentEquationKey is { } key && !expanded.Contains(key))
                            || (hiding && row.IsSwitchedOff))
                        ? false
                        : !EquationRowMerge.IsAbsorbed(row, absorbed))),
                ListFilterPolicy.CalculateDiff)
            .Sort(TreeOrder)
            .AsObservableList();
        // Each combined emission builds a new predicate, and CalculateDiff applies only the
        // difference. A sub-row whose ParentEquationKey is not expanded is dropped, and a
        // switched-off row is dropped while hiding. Any other row stays unless IsAbsorbed reports
        // it. Rows are re-filtered when their Kind changes.
        _subscriptions.Add(designForceRows);

        // The number of switched-off equations, for the reveal affordance.
        equationStates
            .Select(rows => rows.Count(r => r.IsSwitchedOff))
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(count => SwitchedOffEquationCount = count)
            .DisposeWith(_subscriptions);

        // Each WhenAnyValue emits its current value on subscription, so both notifications are
        // raised at start and again on any later change of the three inputs.
        Observable.Merge(
                this.WhenAnyValue(x => x.HideSwitchedOffEquations).Select(_ => Unit.Default),
                this.WhenAnyValue(x => x.RevealSwitchedOffEquations).Select(_ => Unit.Default),
                this.WhenAnyValue(x => x.SwitchedOffEquationCount).Select(_ => Unit.Default))
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(ShowSwitchedOffEquationsAffordance));
                this.RaisePropertyChanged(nameof(SwitchedOffEquationsLabel));
            })
            .DisposeWith(_subscriptions);

        // Binding on the main thread keeps the UI-facing collection off background threads.
        designForceRows.Connect()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out ReadOnlyObservableCollection<IDesignForceRow> designForces, 1)
            .Subscribe()
            .DisposeWith(_subscriptions);

        // Assigned after Bind has produced the collection, so the property never holds null after
        // construction.
        MergedDesignForces = designForces;

        // The first generated row's separator to the entered rows.
        designForceRows.Connect()
            .ToCollection()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(ApplyFirstGeneratedFlag)
            .DisposeWith(_subscriptions);

        // The selected row drives the selection of the underlying tables;
        // selecting a load combination expands the zero-only columns.
        this.WhenAnyValue(x => x.SelectedDesignForce)
            .Subscribe(selected =>
            {
                // The timing scope closes when the handler returns.
                using var scope = PerformanceLogger.Time(
                    "ForcesVM.SelectedDesignForceChanged", "type=" + (selected?.GetType().Name ?? "null"));
                // The `as` casts yield null for other row kinds. Selecting an equation row
                // therefore clears both child selections.
                DesignForces.SelectedLoadCombination = selected as LoadCombinationRowViewModel;
                Envelope.SelectedEnvelopeCombination = selected as EnvelopeCombinationRowViewModel;
                // Selecting a load combination reveals collapsed zero-only columns, so its values
                // are visible.
                if (selected is LoadCombinationRowViewModel && ZeroOnlyColumns.Any)
                {
                    ShowZeroOnlyColumns = true;
                }
            })
            .DisposeWith(_subscriptions);

        // Column extrema over the whole tree, applied as per-row keys.
        ColumnExtremaProjection.Create(
                tree.Connect(), this.WhenAnyValue(x => x.HighlightMaxMin), forceValueClock)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(ApplyColumnMaxKeys)
            .DisposeWith(_subscriptions);

        // Groups of repeated design combinations feed the banner and its message.
        DuplicateGroupsProjection.Create(
                stateStore.State.Select(s => s.LoadCombinations))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(newGroups =>
            {
                // Stored before reporting so the consolidate command acts on the same groups the
                // banner describes.
                _duplicateDesignForceGroups = newGroups;
                // Each group contributes its keeper id followed by its duplicate ids. For example,
                // keeper A with duplicates B and C gives [A, B, C].
                _duplicateBanner.Report(DuplicateSetKey.Of(
                    newGroups.Select(g => g.Duplicates.Select(d => d.Id).Prepend(g.Keeper.Id))));
                // An empty message goes with no groups.
                DuplicateDesignForcesMessage = newGroups.Count > 0
                    ? FormatDuplicateMessage(newGroups)
                    : "";
            })
            .DisposeWith(_subscriptions);

        // Surface failed command executions instead of letting them end the command.
        _subscriptions.SubscribeCommandErrors(
            DeleteSelectedRowsCommand, DuplicateRowCommand, ToggleRowDetailsCommand,
            ToggleRevealSwitchedOffEquationsCommand, ToggleZeroOnlyColumnsCommand,
            DismissDuplicateDesignForcesBannerCommand,
            ConsolidateDuplicateDesignForcesCommand);
    }

    // --- duplicate combinations banner ---------------------------------------

    /// <summary>
    ///   Banner action — dismisses the suggestion for the reported set through
    ///   the shared <see cref="DuplicateSuggestionBanner"/>.
    /// </summary>
    [ReactiveCommand]
    private void DismissDuplicateDesignForcesBanner() => _duplicateBanner.Dismiss();

    /// <summary>Banner primary action — one undoable dispatch that keeps each
    /// group's keeper and deletes the rest.</summary>
    [ReactiveCommand]
    private void ConsolidateDuplicateDesignForces()
    {
        // Nothing is dispatched when there are no groups.
        if (_duplicateDesignForceGroups.Count == 0) return;
        // Only duplicates are collected, so keepers survive. For example, groups {A: B, C} and {D:
        // E} remove the set {B, C, E}.
        var idsToRemove = _duplicateDesignForceGroups
            .SelectMany(g => g.Duplicates.Select(d => d.Id)).ToImmutableHashSet();
        // One dispatch replaces only LoadCombinations.Items. RemoveAll on the immutable list
        // returns a new list without the matched ids.
        _stateStore.DispatchImmediate(EditDescriptors.ConsolidateDuplicateDesignForces(),
            s => s with
            {
                LoadCombinations = s.LoadCombinations with
                {
                    Items = s.LoadCombinations.Items.RemoveAll(c => idsToRemove.Contains(c.Id))
                }
            });
    }

    /// <summary>
    /// One group with keeper LC1 and duplicates LC4 and LC7 passes (["LC4", "LC7"], "LC1"). Two
    /// groups with two and one duplicates pass (2, 5), counting each keeper once.
    /// </summary>
    private static string FormatDuplicateMessage(ImmutableList<DesignForceDuplicateGroup> groups) =>
        groups.Count == 1
            ? DuplicateBannerCopy.DesignForces(
                groups[0].Duplicates.Select(d => d.Name).ToList(), groups[0].Keeper.Name)
            : DuplicateBannerCopy.DesignForceGroups(
                groups.Count, groups.Sum(g => 1 + g.Duplicates.Count));

    // --- sub-rows ------------------------------------------------------------

    /// <summary>
    ///   Mirrors the sub-rows of the expanded envelope combinations into the
    ///   tree source — the same objects the envelope carries.
    /// </summary>
    private void SyncSubCombinationRows(
        IReadOnlyCollection<EnvelopeCombinationRowViewModel> envelopes)
    {
        // Collapsed envelopes contribute nothing; order follows envelope order, then each
        // envelope's SubRows order.
        var revealed = new List<IDesignForceRow>();
        foreach (EnvelopeCombinationRowViewModel envelope in envelopes)
        {
            if (envelope.IsExpanded) revealed.AddRange(envelope.SubRows);
        }

        using var syncScope = PerformanceLogger.Time(
            "ForcesVM.SyncSubCombinationRows", $"count={revealed.Count}");
        // Edit batches the clear and refill into one change set for the tree.
        _subCombinationRows.Edit(list =>
        {
            // Skip the push when the revealed rows are unchanged.
            if (list.Count == revealed.Count && list.SequenceEqual(revealed)) return;
            // Replaced wholesale, so an expansion anywhere rebuilds the full sub-row list.
            list.Clear();
            list.AddRange(revealed);
        });
    }

    // --- row flags -----------------------------------------------------------

    /// <summary>
    ///   Marks the first generated row that follows the entered load
    ///   combination rows; all other generated rows are unmarked.
    /// </summary>
    private static void ApplyFirstGeneratedFlag(
        IReadOnlyCollection<IDesignForceRow> rows)
    {
        using var scope = PerformanceLogger.Time(
            "ForcesVM.ApplyFirstGeneratedFlag", $"count={rows.Count}");
        // Rows arrive in the sorted table's order, where entered rows precede generated rows.
        bool seenEntered = false;
        bool seenGenerated = false;
        foreach (IDesignForceRow row in rows)
        {
            // Entered rows are never written; they only mark that generated rows may follow.
            if (row.Kind == DesignForceRowKind.ManualGroup)
            {
                seenEntered = true;
                continue;
            }

            // For [M1, M2, E1, E2] only E1 gets true. With no entered rows every generated row
            // gets false.
            bool desired = seenEntered && !seenGenerated;
            // Written only on a change, to avoid redundant property writes.
            if (row.SeparatesGeneratedFromEntered != desired)
            {
                row.SeparatesGeneratedFromEntered = desired;
            }

            seenGenerated = true;
        }
    }

    /// <summary>
    ///   Applies the column extrema keys to each row; with highlighting off
    ///   every row gets an empty key set. Only rows whose keys change are
    ///   touched.
    /// </summary>
    private void ApplyColumnMaxKeys(ColumnExtremaSnapshot snapshot)
    {
        using var scope = PerformanceLogger.Time(
            "ForcesVM.ApplyColumnMaxKeys",
            $"count={snapshot.Rows.Count} highlight={snapshot.HighlightEnabled}");
        // The snapshot's rows span the whole tree, including rows the filter currently hides.
        foreach (IDesignForceRow row in snapshot.Rows)
        {
            // Switching highlighting off clears every row's keys instead of leaving stale ones.
            ImmutableHashSet<string> desired = snapshot.HighlightEnabled
                ? ColumnExtremaProjection.KeysForRow(row, snapshot.Extrema)
                : ImmutableHashSet<string>.Empty;
            // SetEquals compares contents, so an equal but new set does not cause a write.
            if (!row.ColumnMaxKeys.SetEquals(desired)) row.ColumnMaxKeys = desired;
        }
    }

    public void Dispose()
    {
        // Pipelines are stopped first so none react while the child view models are being
        // disposed.
        _subscriptions.Dispose();
        DesignForces.Dispose();
        CharacteristicLoads.Dispose();
    }
}
