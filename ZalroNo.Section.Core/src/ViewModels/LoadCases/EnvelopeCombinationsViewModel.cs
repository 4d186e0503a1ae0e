using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Combinations;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
/// Envelope/combination rows + expandable equation rows for the Envelope &amp;
/// combinations manager. Subscription is over
/// <see cref="ICombinationProvider.Envelopes"/> /
/// <see cref="ICombinationProvider.EquationRows"/> — no direct fan‑out‑point
/// read in this ViewModel.
/// </summary>
public partial class EnvelopeCombinationsViewModel : ReactiveObject, IDisposable
{
    [Reactive] private EnvelopeCombinationRowViewModel _selectedEnvelopeCombination;

    /// <summary>Basic-load <b>metadata</b> for the per-load-case result columns (slice-shared).</summary>
    [Reactive] private ImmutableList<BasicLoadState> _basicLoadsForColumns = ImmutableList<BasicLoadState>.Empty;

    [Reactive] private bool _hasEnvelopeCombinations;
    [Reactive] private bool _hasBasicLoads;
    [Reactive] private bool _hasSelectedEquations;
    /// <summary>
    /// True only when basic loads exist and no equation is selected. With no basic loads, no hint
    /// is shown.
    /// </summary>
    [Reactive] private bool _showNoEquationsSelected;

    private readonly StateStore _stateStore;
    private readonly ProjectedRowsBinder<EnvelopeCombinationRow, EnvelopeCombinationRowViewModel> _binder;
    private readonly ProjectedRowsBinder<EquationRow, EquationRowViewModel> _equationBinder;
    private readonly UiSelectionBinder<EnvelopeCombinationRowViewModel> _selectionBinder;
    private readonly ICombinationProvider _combinations;

    // National-annex / safety-class state; safetyClassReferenceImageUri is updated on annex change.
    private readonly IDesignCodeEditService _designCodeEditor;
    private readonly ScalarSliceBinder<DesignCodeState> _designCodeBinder;
    private readonly ReadOnlyScalarField<string> _selectedSafetyClassCode;
    private readonly ReadOnlyScalarField<double> _currentSafetyClassFactor;
    /// <summary>
    /// True only for the Swedish national annex, and only while at least one envelope combination
    /// exists.
    /// </summary>
    [Reactive] private bool _showSafetyClass;
    [Reactive] private string _safetyClassReferenceImageUri;

    public ReadOnlyObservableCollection<EnvelopeCombinationRowViewModel> EnvelopeCombinations { get; }

    public ReadOnlyObservableCollection<EquationRowViewModel> EquationRows { get; }

    /// <summary>Toggles an equation's membership in the slice-owned selected-key set. The
    /// combination provider re-publishes <see cref="ICombinationProvider.EquationRows"/> with
    /// refreshed <c>Selected</c> flags.</summary>
    /// <param name="equationKey">Addresses the toggled equation's row.</param>
    /// <param name="selected">New Selected state for the toggled row.</param>
    /// <remarks>
    /// On Selected=true the matching equation rows that have children are expanded;
    /// on Selected=false they are collapsed.
    /// </remarks>
    internal void SetEquationSelected(CombinationEquationKey equationKey, bool selected)
    {
        // Switch the equation's CombinationIntent membership directly at the slice layer.
        var prefix = CombinationEquations.CombinationNamePrefix(equationKey,
            CombinationEquationSets.For(_stateStore.CurrentState.DesignCode));
        // The selected-key set is edited first. The provider's rows are read only after that.
        _stateStore.DispatchImmediate(
            EditDescriptors.SwitchEquation(prefix, selected),
            s => s with
            {
                CombinationIntent = s.CombinationIntent with
                {
                    SelectedEquationKeys = selected
                        ? s.CombinationIntent.SelectedEquationKeys.Add(equationKey)
                        : s.CombinationIntent.SelectedEquationKeys.Remove(equationKey)
                }
            });

        // Keep the rendered Selected flag aligned with the provider's current rows.
        var providerRow = _combinations.CurrentEquationRows.FirstOrDefault(r => r.EquationKey == equationKey);
        // With no provider row for this key, the state change still stands, but no view row is
        // refreshed or expanded.
        if (providerRow is null)
        {
            return;
        }

        // Rows are keyed by Id, not by EquationKey, so several rows can share one key. Every
        // matching row is updated, not only the first.
        foreach (var vm in EquationRows)
        {
            if (vm.EquationKey == equationKey)
            {
                vm.UpdateFrom(providerRow);
                // Selecting expands only rows that have children. Deselecting always collapses.
                vm.IsExpanded = selected && vm.HasChildren;
            }
        }
    }

    /// <summary>Factor of the selected safety class.</summary>
    public double CurrentSafetyClassFactor => _currentSafetyClassFactor.Value;

    /// <summary>The selected <c>γSd</c> dropdown symbol code (two-way bound to the ComboBox).</summary>
    public string SelectedSafetyClassCode
    {
        get => _selectedSafetyClassCode.Value;
        set
        {
            // A null or empty code is ignored, and so is a repeat of the current code, so
            // re-selecting the same entry dispatches no edit.
            if (string.IsNullOrEmpty(value) || value == _selectedSafetyClassCode.Value)
            {
                return;
            }

            // The setter never writes the field. The new code comes back through
            // _selectedSafetyClassCode after the dispatched edit changes the design-code slice.
            _designCodeBinder.Dispatch(() =>
                _designCodeEditor.Apply(
                    EditDescriptors.EditSecurityClass(),
                    (DesignCodeState dc) => dc with { SafetyClassCode = value }));
        }
    }

    private readonly CompositeDisposable _subscriptions = new();

    public EnvelopeCombinationsViewModel(
        StateStore stateStore,
        IDesignCodeEditService designCodeEditor,
        ICombinationProvider combinations,
        IScheduler? scheduler = null)
    {
        _stateStore = stateStore;
        _combinations = combinations;
        // Passing a scheduler replaces the main-thread scheduler for every subscription here.
        var uiScheduler = scheduler ?? RxSchedulers.MainThreadScheduler;

        // Design-code slice (annex / safety class) via the shared binder.
        _designCodeEditor = designCodeEditor;
        _designCodeBinder = ScalarSliceBinder.For(
            stateStore, s => s.DesignCode, (s, dc) => s.WithDesignCode(dc), this, uiScheduler);
        // Binders are added to _subscriptions so that Dispose also tears them down.
        _subscriptions.Add(_designCodeBinder);
        // Each name passed here is the name of the public property that reads the field.
        _selectedSafetyClassCode = _designCodeBinder.ReadOnly("SelectedSafetyClassCode", dc => dc.SafetyClassCode);
        _currentSafetyClassFactor = _designCodeBinder.ReadOnly("CurrentSafetyClassFactor", dc => dc.SafetyClassFactor);

        // Rows are matched by Id. A new Id creates a view model, and a known Id updates the
        // existing one.
        _binder = ProjectedRowsBinder.ReadOnly(
            source: combinations.Envelopes.Select(rows => (IReadOnlyList<EnvelopeCombinationRow>)rows),
            keySelector: row => row.Id,
            transformFactory: initial => new EnvelopeCombinationRowViewModel(initial),
            updateAction: (vm, updated) => vm.UpdateFrom(updated),
            scheduler: uiScheduler
        );
        EnvelopeCombinations = _binder.Items;
        _subscriptions.Add(_binder);

        _equationBinder = ProjectedRowsBinder.ReadOnly(
            source: combinations.EquationRows.Select(rows => (IReadOnlyList<EquationRow>)rows),
            keySelector: row => row.Id,
            transformFactory: initial => new EquationRowViewModel(initial, SetEquationSelected),
            updateAction: (vm, updated) => vm.UpdateFrom(updated),
            scheduler: uiScheduler
        );
        EquationRows = _equationBinder.Items;
        _subscriptions.Add(_equationBinder);

        // Only an Envelope grouping maps to a selected row, so any other grouping reads as no
        // selection. Clearing the selection writes LoadGroupingSelection.None.
        _selectionBinder = UiSelectionBinder<EnvelopeCombinationRowViewModel>.Clearing(
            stateStore,
            this.WhenAnyValue(x => x.SelectedEnvelopeCombination),
            () => SelectedEnvelopeCombination,
            row => SelectedEnvelopeCombination = row,
            EnvelopeCombinations,
            row => row.Id,
            ui => (ui.SelectedLoadGrouping as LoadGroupingSelection.Envelope)?.EnvelopeId,
            (ui, id) => ui with
            {
                SelectedLoadGrouping = id is { } gid
                    ? new LoadGroupingSelection.Envelope(gid)
                    : LoadGroupingSelection.None.Instance
            },
            uiScheduler);
        _subscriptions.Add(_selectionBinder);

        _stateStore.State.Select(s => s.BasicLoads)
            .DistinctUntilChanged().ObserveOn(uiScheduler)
            .Subscribe(basicLoadsState => BasicLoadsForColumns = basicLoadsState.Items)
            .DisposeWith(_subscriptions);

        // StartWith sends one empty event so HasEnvelopeCombinations is set from the initial count
        // at subscription. Without it the flag would stay false until the collection first
        // changes.
        Observable.FromEventPattern<NotifyCollectionChangedEventHandler,
                NotifyCollectionChangedEventArgs>(
                h => ((INotifyCollectionChanged)EnvelopeCombinations).CollectionChanged += h,
                h => ((INotifyCollectionChanged)EnvelopeCombinations).CollectionChanged -= h)
            .StartWith(default(System.Reactive.EventPattern<NotifyCollectionChangedEventArgs>)!)
            .ObserveOn(uiScheduler)
            .Subscribe(_ => HasEnvelopeCombinations = EnvelopeCombinations.Count > 0)
            .DisposeWith(_subscriptions);

        // There is no ObserveOn here because BasicLoadsForColumns is only set from a subscription
        // already observed on uiScheduler.
        this.WhenAnyValue(x => x.BasicLoadsForColumns)
            .Select(loads => loads.Count > 0)
            .Subscribe(has => HasBasicLoads = has)
            .DisposeWith(_subscriptions);

        // HasSelectedEquations: driven by the application state's CombinationIntent — the gate
        // is on its selected equation keys being non-empty.
        _stateStore.State.Select(s => !s.CombinationIntent.SelectedEquationKeys.IsEmpty)
            .DistinctUntilChanged().ObserveOn(uiScheduler)
            .Subscribe(has => HasSelectedEquations = has)
            .DisposeWith(_subscriptions);

        // Strip shown when there are basic loads to combine (data exists)
        // but the operator hasn't ticked any combinations (intent toggles).
        this.WhenAnyValue(x => x.HasBasicLoads, x => x.HasSelectedEquations,
                (hasLoads, hasEquations) => hasLoads && !hasEquations)
            .DistinctUntilChanged()
            .Subscribe(show => ShowNoEquationsSelected = show)
            .DisposeWith(_subscriptions);

        // The safety-class row shows only for the Swedish national annex when combinations exist.
        _designCodeBinder.Slice
            .Select(dc => dc.IsSwedishNationalAnnex)
            .CombineLatest(this.WhenAnyValue(x => x.HasEnvelopeCombinations), (isSe, hasCombos) => isSe && hasCombos)
            .DistinctUntilChanged().ObserveOn(uiScheduler)
            .Subscribe(show => ShowSafetyClass = show)
            .DisposeWith(_subscriptions);

        // Every slice change builds a design code to look up the image. DistinctUntilChanged drops
        // lookups that give the same URI.
        _designCodeBinder.Slice
            .Select(dc => NationalAnnexImageCatalog.Get(dc.CreateDesignCode().NationalAnnex).SafetyClassFactorTable)
            .DistinctUntilChanged().ObserveOn(uiScheduler)
            .Subscribe(uri => SafetyClassReferenceImageUri = uri)
            .DisposeWith(_subscriptions);
    }

    public void Dispose()
    {
        // After this, no state or collection change reaches the view model.
        _subscriptions.Dispose();
    }
}
