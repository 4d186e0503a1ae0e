/*
 * Keeps three live lists derived from application state: envelope rows, equation rows and load
 * combinations with results. The constructor projects the current state once to seed the subjects,
 * then re-projects whenever the combination inputs change and pushes each result into them. A memo
 * shared by the seed and every later projection carries expansion work and equation rows across
 * updates.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Services;

public sealed class CombinationProvider : ICombinationProvider
{
    readonly BehaviorSubject<ImmutableList<EquationRow>> _equationRows;
    readonly BehaviorSubject<ImmutableList<EnvelopeCombinationRow>> _envelopes;
    readonly BehaviorSubject<ImmutableList<LoadCombinationState>> _combos;

    public IObservable<ImmutableList<EquationRow>> EquationRows => _equationRows.AsObservable();
    public ImmutableList<EquationRow> CurrentEquationRows => _equationRows.Value;
    public IObservable<ImmutableList<EnvelopeCombinationRow>> Envelopes => _envelopes.AsObservable();
    public ImmutableList<EnvelopeCombinationRow> CurrentEnvelopes => _envelopes.Value;
    public IObservable<ImmutableList<LoadCombinationState>> Combos => _combos.AsObservable();
    public ImmutableList<LoadCombinationState> CurrentCombos => _combos.Value;

    readonly CompositeDisposable _disposables = new();

    public CombinationProvider(StateStore stateStore)
    {
        // Project mutates this instance, so the seed and the subscription must share it for cached
        // rows to be reused.
        var generation = new GeneratedMemo();

        var initial = Project(CombinationSetInputs.From(stateStore.CurrentState), generation);
        _equationRows = new BehaviorSubject<ImmutableList<EquationRow>>(initial.EquationRows);
        _envelopes    = new BehaviorSubject<ImmutableList<EnvelopeCombinationRow>>(initial.Envelopes);
        _combos       = new BehaviorSubject<ImmutableList<LoadCombinationState>>(initial.Combos);

        stateStore.State
            .Select(CombinationSetInputs.From)
            .DistinctUntilChanged()
            .Skip(1) // handled by the initial seed above
            .Select(inputs => Project(inputs, generation))
            .Subscribe(result =>
            {
                // Subjects update one at a time, so a subscriber reacting to Envelopes still reads
                // the previous CurrentEquationRows and CurrentCombos.
                _envelopes.OnNext(result.Envelopes);
                _equationRows.OnNext(result.EquationRows);
                _combos.OnNext(result.Combos);
            })
            .DisposeWith(_disposables);
    }

    static (ImmutableList<EnvelopeCombinationRow> Envelopes,
            ImmutableList<EquationRow> EquationRows,
            ImmutableList<LoadCombinationState> Combos) Project(
        CombinationSetInputs inputs, GeneratedMemo memo)
    {
        var envelopes = memo.Expansion.RowsFor(inputs.Generated);

        // Equation rows are rebuilt only when Generated differs from the last key; the key starts
        // null, so a null Generated keeps the empty list.
        if (!Equals(memo.Key, inputs.Generated))
        {
            memo.EquationRows = CombinationProjection.ComputeEquationRows(inputs.Generated, envelopes);
            memo.Key = inputs.Generated;
        }

        var combos = inputs.GetAllLoadCombinationsWithResults(memo.Expansion.CasesFor(inputs.Generated));
        return (envelopes, memo.EquationRows, combos);
    }

    /// <summary>
    /// Only the state subscription ends; the subjects stay uncompleted and keep their last values.
    /// </summary>
    public void Dispose() => _disposables.Dispose();

    sealed class GeneratedMemo
    {
        public CombinationProjectionInputs? Key;
        public readonly CombinationProjection.ExpansionMemo Expansion = new();
        public ImmutableList<EquationRow> EquationRows = ImmutableList<EquationRow>.Empty;
    }
}
