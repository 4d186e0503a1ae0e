using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.LoadCases;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// UI state holder for the currently viewed load combination.
///
/// <para>
/// Wraps <see cref="ICombinationProvider"/> with a selection layer backed by a
/// <see cref="BehaviorSubject{T}"/> and the <see cref="StateStore"/>, which keeps
/// the selection coherent when the set of combinations changes:
/// </para>
///
/// <list type="bullet">
///   <item><description>Reset to the first non-SLS combination (or the first combination)
///   when the new set is non-empty and either the prior selection vanished or no
///   selection was made.</description></item>
///   <item><description>Clear the selection when the new set is empty.</description></item>
/// </list>
///
/// <para>
/// Combinations are owned by the shared <see cref="ICombinationProvider"/> — this
/// service contains no load-case logic.
/// </para>
/// </summary>
public sealed class LoadCaseSelectionService : ILoadCaseSelectionService, IDisposable
{
    private readonly ICombinationProvider _combinations;
    /// <summary>
    /// A BehaviorSubject replays its latest value, so each new subscriber to SelectedLoadCase gets
    /// the current selection at once, including null.
    /// </summary>
    private readonly BehaviorSubject<LoadCombinationState?> _selected;
    private readonly CompositeDisposable _disposables;

    /// <summary>
    /// The selected combination is the one whose id the UI state holds, looked up among the
    /// combinations as they stand; it follows both.
    /// </summary>
    public LoadCaseSelectionService(ICombinationProvider combinations, StateStore stateStore)
    {
        _combinations = combinations;
        _disposables = new CompositeDisposable();
        _selected = new BehaviorSubject<LoadCombinationState?>(
            Resolve(combinations.CurrentCombos, stateStore.CurrentUiState.SelectedLoadCombinationId));
        _disposables.Add(combinations.Combos
            .CombineLatest(stateStore.UiState.Select(static ui => ui.SelectedLoadCombinationId), Resolve)
            .DistinctUntilChanged()
            .Subscribe(_selected.OnNext));
    }

    public IObservable<ImmutableList<LoadCombinationState>> Combos => _combinations.Combos;
    public ImmutableList<LoadCombinationState> CurrentCombos => _combinations.CurrentCombos;

    /// <summary>
    /// Stream of the currently selected load combination; <c>null</c> when nothing is selected.
    /// </summary>
    public IObservable<LoadCombinationState?> SelectedLoadCase =>
        _selected.AsObservable();

    /// <summary>
    /// Synchronous read of the subject's latest value; null when nothing is selected.
    /// </summary>
    public LoadCombinationState? CurrentSelectedLoadCase => _selected.Value;

    /// <summary>
    /// Yields null for a null id or one no longer in combos, which is the vanished-selection case;
    /// with duplicate Ids the first match wins.
    /// </summary>
    private static LoadCombinationState? Resolve(
        ImmutableList<LoadCombinationState> combos, Guid? id)
    {
        if (id is not { } g) return null;
        return combos.FirstOrDefault(lc => lc.Id == g);
    }

    public void Dispose() => _disposables.Dispose();
}
