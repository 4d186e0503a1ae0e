using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Base;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DomainObjects.LoadCases;
using DynamicData;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
/// Manages the load combinations list and its sync with the application state.
/// User edits are dispatched to the StateStore; committed rows come back through the EditableProjectedRowsBinder.
/// </summary>
public partial class LoadCombinationsViewModel : RoutableViewModelBase, IDisposable
{
    private readonly StateStore _stateStore;
    private readonly ICoordinateConventionSource _conventions;
    private readonly System.Reactive.Disposables.CompositeDisposable _subscriptions = new();

    // Emits the row of a newly added design force once it is delivered, so it can be opened for entry.
    private readonly Subject<LoadCombinationRowViewModel> _addedForEntry = new();
    public IObservable<LoadCombinationRowViewModel> AddedForEntry => _addedForEntry;

    /// <summary>Keeps the row view models in step with the committed combination rows.</summary>
    private readonly EditableProjectedRowsBinder<LoadCombinationState, LoadCombinationRowViewModel> _binder;

    /// <summary>Current basic loads by id, shared with the row view models.</summary>
    private readonly BehaviorSubject<IReadOnlyDictionary<Guid, BasicLoadState>> _basicLoadsDict;

    /// <summary>Limit-state options for the current equation set, with equation citations — consumed by the row editors.</summary>
    [Reactive] private IReadOnlyList<LimitStateOption> _availableLimitStates;

    [Reactive] private LoadCombinationRowViewModel _selectedLoadCombination;

    [Reactive] private ImmutableList<BasicLoadState> _basicLoadsForColumns;

    [Reactive] private string _loadCombinationCountLabel;

    [Reactive] private bool _hasLoadCombinations;

    [Reactive] private bool _hasBasicLoads;

    [Reactive] private bool _hasNoCombinations;

    /// <summary>
    /// Limit-state options for the given equation set, each described with the citations of its combination equations.
    /// </summary>
    public static IReadOnlyList<LimitStateOption> BuildLimitStateOptions(CombinationEquationSet set)
    {
        return
        [
            new(LimitState.ULS, Describe(LimitState.ULS, "Ultimate Limit State", set), "Structural safety"),
            new(LimitState.EQU, Describe(LimitState.EQU, "Equilibrium", set), "Ex: overturning, sliding, uplift"),
            new(LimitState.SLS_Characteristic, Describe(LimitState.SLS_Characteristic, "Characteristic", set), "Irreversible, damage that limits use"),
            new(LimitState.SLS_Frequent, Describe(LimitState.SLS_Frequent, "Frequent", set), "Reversible, comfort and appearance"),
            new(LimitState.SLS_QuasiPermanent, Describe(LimitState.SLS_QuasiPermanent, "Quasi-permanent", set), "Ex: creep, long-term deflections"),
            new(LimitState.ACC, Describe(LimitState.ACC, "Accidental", set), "Ex: fire, impact, explosion"),
        ];
    }

    /// <summary>A limit-state name followed by its equation citations.</summary>
    private static string Describe(LimitState limitState, string name, CombinationEquationSet set) =>
        $"{name}, {EquationCitations(limitState, set)}";

    /// <summary>Source citations for this limit state's equations, prefixed with the set name whenever the publishing set changes.</summary>
    private static string EquationCitations(LimitState limitState, CombinationEquationSet set)
    {
        // Ultimate takes the default equation keys of the set, while every other limit state takes
        // the keys the set offers minus Ec623_Eq627, so that key is never listed outside Ultimate.
        IReadOnlySet<CombinationEquationKey> keys = limitState == LimitState.ULS
            ? CombinationIntentState.DefaultEquationKeysFor(set)
            : CombinationEquations.OfferedBy(set).Remove(CombinationEquationKey.UlsPermanentOnly);
        // Order follows CombinationEquations.All, not the key set, so citations always come out in
        // a fixed order whatever set is chosen.
        var resolved = CombinationEquations.All
            .Where(key => keys.Contains(key) && key.LimitState() == limitState)
            .Select(key => CombinationEquations.Resolve(key, set));
        var parts = new List<string>();
        CombinationEquationSet? last = null;
        foreach (var equation in resolved)
        {
            // The set name is written only when the publisher differs from the previous equation,
            // and always for the first one since last starts null. For example, publishers A, A, B
            // give "A c1, c2, B c3".
            parts.Add(equation.PublishedBy == last ? equation.QualifiedCitation : $"{CombinationEquations.SetName(equation.PublishedBy)} {equation.QualifiedCitation}");
            last = equation.PublishedBy;
        }
        return string.Join(", ", parts);
    }

    public LoadCombinationsViewModel(
        IScreen hostScreen,
        StateStore stateStore,
        ICoordinateConventionSource conventions,
        IScheduler? scheduler = null)
        : base(hostScreen, "loadcombinations")
    {
        _stateStore = stateStore;
        _conventions = conventions;
        var mainScheduler = scheduler ?? RxSchedulers.MainThreadScheduler;

        // The rows read the basic loads by id; the dictionary follows the state.
        _basicLoadsDict = new BehaviorSubject<IReadOnlyDictionary<Guid, BasicLoadState>>(
            stateStore.CurrentState.BasicLoads.Items.ToDictionary(bl => bl.Id));
        stateStore.State
            .Select(s => s.BasicLoads.Items)
            .DistinctUntilChanged()
            .Select(items => (IReadOnlyDictionary<Guid, BasicLoadState>)items.ToDictionary(bl => bl.Id))
            .Subscribe(_basicLoadsDict.OnNext)
            .DisposeWith(_subscriptions);

        _binder = ProjectedRowsBinder.Editable<LoadCombinationState, LoadCombinationRowViewModel>(
            row => row.Id,
            stateStore.State.Select(s => (IReadOnlyList<LoadCombinationState>)s.LoadCombinations.Items).DistinctUntilChanged(),
            lc => lc.Id,
            MakeRow,
            (row, updated) => row.UpdateFrom(updated),
            EditableProjection,
            DispatchUpdate,
            1,
            null,
            mainScheduler);
        LoadCombinations = _binder.Items;
        _subscriptions.Add(_binder);

        // The limit-state options cite the equations of the set the national annex follows.
        stateStore.State
            .Select(s => CombinationEquationSets.For(s.DesignCode))
            .DistinctUntilChanged()
            .ObserveOn(mainScheduler)
            .Subscribe(OnEquationSetDelivered)
            .DisposeWith(_subscriptions);

        // The columns start from the state in force; the bindings below follow it from there.
        BasicLoadsForColumns = stateStore.CurrentState.BasicLoads.Items;
        SetupStateToViewModelBindings(mainScheduler);
    }

    /// <summary>Expose the ViewModel collection for XAML binding.</summary>
    public ReadOnlyObservableCollection<LoadCombinationRowViewModel> LoadCombinations { get; }

    /// <summary>
    /// Keeps the basic-load columns, the count label and the hint flags in step with the state and the row list.
    /// </summary>
    private void SetupStateToViewModelBindings(IScheduler mainScheduler)
    {
        _stateStore.State
            .Select(s => s.BasicLoads)
            .DistinctUntilChanged()
            .ObserveOn(mainScheduler)
            .Subscribe(basicLoadsState =>
            {
                // DistinctUntilChanged means the columns are reset only when the state replaces
                // the basic-load collection.
                BasicLoadsForColumns = basicLoadsState.Items;
            })
            .DisposeWith(_subscriptions);

        // Update the count label and flag whenever the row list changes.
        Observable.FromEventPattern<
            System.Collections.Specialized.NotifyCollectionChangedEventHandler,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs
        >(
            h => ((System.Collections.Specialized.INotifyCollectionChanged)LoadCombinations).CollectionChanged += h,
            h => ((System.Collections.Specialized.INotifyCollectionChanged)LoadCombinations).CollectionChanged -= h)
            .ObserveOn(mainScheduler)
            .Subscribe(_ =>
            {
                // This runs after every add, remove or reset that the binder applies to the row
                // list.
                LoadCombinationCountLabel = $"({LoadCombinations.Count} combinations)";
                HasLoadCombinations = LoadCombinations.Count > 0;
            })
            .DisposeWith(_subscriptions);

        // Initialize on first render.
        LoadCombinationCountLabel = $"({LoadCombinations.Count} combinations)";
        // This sets the label and flag once so they are right before the first collection change
        // fires.
        HasLoadCombinations = LoadCombinations.Count > 0;

        // Combined hint state: No basic loads? No combinations?
        this.WhenAnyValue(x => x.BasicLoadsForColumns)
            .Select(loads => loads.Count > 0)
            .Subscribe(has => HasBasicLoads = has)
            .DisposeWith(_subscriptions);

        // DistinctUntilChanged stops the hint from flickering when the flag is set again to the
        // same value.
        this.WhenAnyValue(x => x.HasLoadCombinations)
            .Select(hasLoad => !hasLoad)
            .DistinctUntilChanged()
            .Subscribe(noCombos => HasNoCombinations = noCombos)
            .DisposeWith(_subscriptions);
    }

    /// <summary>Push a single validated edit into the state feature (user intent; identity-based).</summary>
    internal void UpdateRow(EditDescriptor edit, Guid rowId, Func<LoadCombinationState, LoadCombinationState> transform)
    {
        _binder.UpdateRow(edit, rowId, transform);
    }

    /// <summary>
    /// The committed combination for an editable row, looked up by id.
    /// Used by the per-cell edits to build their edit descriptors from the committed row.
    /// </summary>
    private LoadCombinationState? Combination(Guid rowId) =>
        _stateStore.CurrentState.LoadCombinations.Items.FirstOrDefault(lc => lc.Id == rowId);

    /// <summary>Resolves a basic-load id to its display name; null when unresolvable (the edit is then skipped).</summary>
    private string? BasicLoadName(Guid basicLoadId) =>
        _stateStore.CurrentState.BasicLoads.Items.FirstOrDefault(bl => bl.Id == basicLoadId)?.Name;

    /// <summary>Cell edits: each builds its edit descriptor from the committed row and pushes the new value into the state.</summary>
    internal void EditName(Guid rowId, string newName)
    {
        var current = Combination(rowId);
        if (current == null) return;
        // Returning s when the name is equal keeps the instance, so a no-op rename leaves the row
        // as it is.
        UpdateRow(EditDescriptors.RenameCombination(current.Name, newName), rowId, s => s.Name == newName ? s : s with { Name = newName });
    }

    internal void EditLimitState(Guid rowId, LimitState newLimitState)
    {
        var current = Combination(rowId);
        if (current == null) return;
        UpdateRow(EditDescriptors.SetLimitState(current.Name, newLimitState.DisplayName()), rowId,
            s => s.LimitState == newLimitState ? s : s with { LimitState = newLimitState });
    }

    internal void EditFactor(Guid rowId, Guid basicLoadId, double factor)
    {
        var current = Combination(rowId);
        if (current == null) return;
        var basicLoadName = BasicLoadName(basicLoadId);
        // An edit against a basic load that no longer resolves is dropped, not dispatched.
        if (basicLoadName == null) return;
        // A null old factor means the row had no entry for this basic load.
        var oldFactor = current.Factors.TryGetValue(basicLoadId, out var of) ? of : (double?)null;
        UpdateRow(EditDescriptors.EditCombinationFactor(basicLoadName, current.Name, oldFactor, factor), rowId,
            s =>
            {
                // Generated rows are returned unchanged, so their factors cannot be edited even if
                // a cell edit gets through.
                if (s.IsGenerated) return s; // Read-only guard: enforced at the state edit site, not just the columns.
                // Factors with magnitude below 0.0001 are dropped rather than stored, so a zero
                // factor and a missing entry mean the same thing.
                var updatedFactors = Math.Abs(factor) < 0.0001
                    ? s.Factors.Remove(basicLoadId)
                    : s.Factors.SetItem(basicLoadId, factor);
                // Remove and SetItem return the same instance when nothing changes, so the
                // reference check spots a no-op and the row is returned untouched.
                return updatedFactors == s.Factors ? s : s with { Factors = updatedFactors };
            });
    }

    internal void EditDirectForce(
        Guid rowId,
        Forces forces,
        Func<Forces, double> component,
        Func<CoordinateConvention, string, double, double, EditDescriptor> cellEdit)
    {
        var current = Combination(rowId);
        if (current == null) return;
        // The descriptor compares the committed cached value with the new one, under the current
        // coordinate convention.
        var edit = cellEdit(_conventions.Current, current.Name, component(current.CachedForces), component(forces));

        // Only direct-force rows take forces. All six components are written together, and an
        // unchanged row keeps its instance.
        UpdateRow(edit, rowId, s =>
            !s.IsDirectForce || s.CachedForces == forces ? s : s with
            {
                N_kN = forces.N_kN,
                Mx_kNm = forces.Mx_kNm,
                My_kNm = forces.My_kNm,
                Vx_kN = forces.Vx_kN,
                Vy_kN = forces.Vy_kN,
                T_kNm = forces.T_kNm,
            });
    }


    /// <summary>
    /// Generates a unique duplicate name by finding the highest version number among existing duplicates.
    ///
    /// Rules:
    /// - "Combination 1" → "Combination 2" (if Combination 2 doesn't exist)
    /// - "Combination 1" → "Combination 3" (if Combination 2 already exists)
    /// - "Combination 2 (1)" → "Combination 2 (2)" (if originalName already ends with " (N)")
    /// - "Original Name" → "Original Name (2)" (if Original Name is base without version number)
    /// </summary>
    private string GenerateDuplicateName(string originalName)
    {
        // Names come from the displayed rows and are compared case-sensitively.
        var existingNames = LoadCombinations.Select(lc => lc.Name).ToHashSet();

        // Strategy 1: If original name ends with " N", increment that number
        // "Combination 1" → "Combination 2", "Combination 1 3" → "Combination 1 4"
        var finalNumberMatch = Regex.Match(originalName, @"^(.+?)\s+(\d+)$");
        if (finalNumberMatch.Success)
        {
            var baseName = finalNumberMatch.Groups[1].Value;
            var currentNumber = int.Parse(finalNumberMatch.Groups[2].Value);
            var nextNumber = currentNumber + 1;

            // The loop always ends because the name set is finite. It returns the first free
            // number above the current one.
            while (true)
            {
                var proposedName = $"{baseName} {nextNumber}";
                if (!existingNames.Contains(proposedName))
                    return proposedName;
                nextNumber++;
            }
        }

        // Strategy 2: If original name ends with " (N)", increment within parentheses
        // "Combination 1 (2)" → "Combination 1 (3)"
        var parenthesisMatch = Regex.Match(originalName, @"^(.+?)\s+\((\d+)\)$");
        if (parenthesisMatch.Success)
        {
            var baseName = parenthesisMatch.Groups[1].Value;
            var currentNumber = int.Parse(parenthesisMatch.Groups[2].Value);
            var nextNumber = currentNumber + 1;

            while (true)
            {
                var proposedName = $"{baseName} ({nextNumber})";
                if (!existingNames.Contains(proposedName))
                    return proposedName;
                nextNumber++;
            }
        }

        // Strategy 3: No version number found, start with " (2)" and increment
        var versionNumber = 2;

        while (true)
        {
            var proposedName = $"{originalName} ({versionNumber})";
            if (!existingNames.Contains(proposedName))
                return proposedName;
            versionNumber++;
        }
    }

    // ===== Reactive Commands =====

    [ReactiveCommand]
    private void AddDesignForce()
    {
        // The state is built up front so its id is known before dispatch.
        var newState = _stateStore.CurrentState.LoadCombinations.NewDesignForce();
        // The callback is registered before dispatching, so the row can't be delivered before
        // anyone is waiting for it.
        _binder.OnDelivery(newState.Id, row =>
        {
            SelectedLoadCombination = row;
            _addedForEntry.OnNext(row);
        });
        _stateStore.DispatchImmediate(EditDescriptors.AddDesignForce(),
            s => s with { LoadCombinations = s.LoadCombinations.AddLoadCombination(newState) });
    }

    [ReactiveCommand]
    private void RemoveLoadCombination(LoadCombinationRowViewModel combination)
    {
        // Removal goes through the state only. The row disappears when the binder delivers the new
        // rows.
        if (combination == null) return;
        // State-authoritative; the row VM is removed when the binder delivers the new rows.
        _stateStore.DispatchImmediate(EditDescriptors.RemoveCombination(combination.Name),
            s => s with { LoadCombinations = s.LoadCombinations.RemoveLoadCombination(combination.Id) });
    }

    [ReactiveCommand]
    private void DeleteSelectedLoadCombinations(IReadOnlyList<object>? items)
    {
        // Entries that are not rows are ignored, and a null or empty selection dispatches nothing.
        var combinations = items?.OfType<LoadCombinationRowViewModel>().ToList() ?? new List<LoadCombinationRowViewModel>();
        if (combinations.Count == 0) return;

        // One batched state operation for all selected rows.
        var toRemoveIds = combinations.Select(lc => lc.Id).ToHashSet();
        // A single dispatch removes every selected row, so the whole delete counts as one edit.
        _stateStore.DispatchImmediate(EditDescriptors.RemoveSelectedCombinations(), s => s with
        {
            LoadCombinations = s.LoadCombinations with { Items = s.LoadCombinations.Items.RemoveAll(lc => toRemoveIds.Contains(lc.Id)) },
        });
    }

    [ReactiveCommand]
    private void DuplicateLoadCombination(LoadCombinationRowViewModel combination)
    {
        if (combination == null) return;

        // Factors is an immutable map (edits go through SetItem and Remove), so the copy can share
        // it with the original.
        var duplicateState = new LoadCombinationState
        {
            Id = Guid.NewGuid(),
            Name = GenerateDuplicateName(combination.Name),
            LimitState = combination.LimitState,
            Factors = combination.Factors,
            N_kN = combination.N_kN,
            Mx_kNm = combination.Mx_kNm,
            My_kNm = combination.My_kNm,
            Vx_kN = combination.Vx_kN,
            Vy_kN = combination.Vy_kN,
            T_kNm = combination.T_kNm,
        };

        // Register the selection for the delivered row, read the insert index from committed state, then dispatch the insert.
        _binder.OnDelivery(duplicateState.Id, row => SelectedLoadCombination = row);
        var items = _stateStore.CurrentState.LoadCombinations.Items;
        var insertIndex = items.FindIndex(lc => lc.Id == combination.Id);
        // The index comes from the committed list, not the displayed rows. If the original is
        // gone, the copy is appended at the end.
        insertIndex = insertIndex >= 0 ? insertIndex + 1 : items.Count; // Insert after original; fall back to append when the original vanished
        _stateStore.DispatchImmediate(EditDescriptors.DuplicateCombination(combination.Name), s => s with
        {
            LoadCombinations = s.LoadCombinations with { Items = s.LoadCombinations.Items.Insert(insertIndex, duplicateState) },
        });
    }

    public void Dispose()
    {
        // All three are owned here and have no other owner that disposes them.
        _basicLoadsDict.Dispose();
        _subscriptions.Dispose();
        _addedForEntry.Dispose();
    }

    // ===== Row wiring used by the binder =====
    /// <summary>Refreshes the limit-state options when a new equation set is delivered.</summary>
    private void OnEquationSetDelivered(CombinationEquationSet set) =>
        AvailableLimitStates = BuildLimitStateOptions(set);

    /// <summary>Row factory for the binder.</summary>
    private LoadCombinationRowViewModel MakeRow(LoadCombinationState initial) => new(initial, _basicLoadsDict!, this);

    /// <summary>The committed keyed list (state is editable truth).</summary>
    private IReadOnlyList<LoadCombinationState> EditableProjection() => _stateStore.CurrentState.LoadCombinations.Items;

    /// <summary>Builds the VM→state dispatch for the per-row UI edit (behind the row's combination-values callback).</summary>
    private void DispatchUpdate(EditDescriptor edit, int index, LoadCombinationState updated) =>
        _stateStore.Dispatch(edit, s => s with { LoadCombinations = s.LoadCombinations with { Items = s.LoadCombinations.Items.SetItem(index, updated) } });
}
