using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using ZalroNo.Section.DesignCodes.Combinations;
using DynamicData;
using DynamicData.Binding;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
/// Computes, from the version-pinned equation rows and the generated combination rows, which
/// combination rows a selected equation row has absorbed into itself.
///
/// A combination row is absorbed only by its consuming row when that row is <b>selected</b> and the
/// combination's parent equation (from <see cref="EnvelopeCombinationRowViewModel.ParentEquationKey"/>)
/// is exactly the row's frozen source equation — so per-version versions of one equation never merge
/// with each other. Where otherwise equal there's still at most one such row, so nothing can be
/// absorbed by more than one row.
///
/// The results-table pipeline subtracts this set from the equation slot so both merged halves never
/// emit the same point; the rows then nest (the combination carrying that row's version suffix) via
/// <see cref="IsAbsorbed"/>. The merge only ever runs while a load-case selection is active; pickers
/// and the free-force stage dispose it so their rows stay plain.
/// </summary>
internal sealed class EquationRowMerge : IDisposable
{
    private readonly IDisposable _writer;
    private readonly ReadOnlyObservableCollection<EquationRowViewModel> _equations;

    /// <summary>
    /// The source-equation keys whose combination row is currently absorbed into a selected equation
    /// row (immutable; starts empty). Emits whenever a row's absorbed combination changes.
    /// </summary>
    public IObservable<ImmutableHashSet<CombinationEquationKey>> Absorbed { get; }

    /// <summary>Subscribes to both collections and starts maintaining the absorbed set.</summary>
    public EquationRowMerge(ReadOnlyObservableCollection<EquationRowViewModel> equations,
                            ReadOnlyObservableCollection<EnvelopeCombinationRowViewModel> combinations)
    {
        // AutoRefresh re-emits on IsSelected changes, so Apply reruns on selection as well as on
        // collection changes. CombineLatest applies nothing until both collections have emitted
        // once.
        _equations = equations;
        _writer = equations.ToObservableChangeSet()
                           .AutoRefresh(r => r.IsSelected)
                           .ToCollection()
                           .CombineLatest(combinations.ToObservableChangeSet().ToCollection(),
                                          (rows, generated) => (rows, generated))
                           .Subscribe(both => Apply(both.rows, both.generated));

        // StartWith gives subscribers an empty set before the first change set arrives.
        Absorbed = equations.ToObservableChangeSet()
                            .AutoRefresh(r => r.AbsorbedCombination)
                            .ToCollection()
                            .Select(rows => rows.Where(r => r.AbsorbedCombination is not null)
                                                .Select(r => r.EquationKey)
                                                .ToImmutableHashSet())
                            .StartWith([]);
    }

    /// <summary>True when a row should be hidden from results tables because its source equation is absorbed into a parent.</summary>
    public static bool IsAbsorbed(IDesignForceRow row, ImmutableHashSet<CombinationEquationKey> absorbed)
        => row.Kind == DesignForceRowKind.Envelope && row.ParentEquationKey is { } key && absorbed.Contains(key);

    /// <summary>Clears stale absorption marks, then marks each selected equation row that has exactly one matching generated combination.</summary>
    private static void Apply(IReadOnlyCollection<EquationRowViewModel> equations, IReadOnlyCollection<EnvelopeCombinationRowViewModel> combinations)
    {
        foreach (var equation in equations)
        {
            var previous = equation.AbsorbedCombination;
            var match = SoleCombinationOf(equation, combinations);
            var wasMerged = previous is not null;
            // Only a combination that is no longer this row's match is unmarked. Clearing the same
            // instance would toggle IsMerged off and then on again.
            if (previous is not null && !ReferenceEquals(previous, match))
            {
                previous.IsMerged = false;
            }

            equation.AbsorbedCombination = match;
            if (match is not null)
            {
                match.IsMerged = true;
                // wasMerged is read before the reassignment, so a row expands only when it first
                // absorbs a combination. Later recomputes leave alone a row the user has
                // collapsed.
                if (!wasMerged)
                {
                    equation.IsExpanded = true;
                }
            }
        }
    }

    /// <summary>
    /// The single generated combination of the selected <paramref name="equation"/>, or null when it isn't selected,
    /// has zero or more than one consuming combinations, or its combination is not expanded. Combinations of sibling
    /// equations whose versioned key merely embeds the same numeric code are not matched because their parent equation differs.
    /// </summary>
    private static EnvelopeCombinationRowViewModel? SoleCombinationOf(EquationRowViewModel equation,
                                                                      IReadOnlyCollection<EnvelopeCombinationRowViewModel> combinations)
    {
        // Returning null for an unselected row is what releases its absorbed combination when the
        // selection moves away.
        if (!equation.IsSelected)
        {
            return null;
        }

        EnvelopeCombinationRowViewModel? match = null;
        foreach (var combination in combinations)
        {
            if (combination.ParentEquationKey == equation.EquationKey)
            {
                if (match is not null)
                {
                    // A second combination with the same parent makes the match ambiguous, so
                    // nothing is absorbed rather than picking one.
                    return null;
                }

                match = combination;
            }
        }

        // A sole match that is not expanded counts as no match, which also lets Apply clear an
        // earlier mark.
        return match?.Expansion is Projections.CombinationExpansion.NotExpanded ? null : match;
    }

    /// <summary>
    /// The writer is disposed and every absorbed combination is released, so the rows return to
    /// plain. Subscriptions to Absorbed belong to their subscribers.
    /// </summary>
    public void Dispose()
    {
        _writer.Dispose();
        foreach (var equation in _equations)
        {
            if (equation.AbsorbedCombination is { } absorbed)
            {
                absorbed.IsMerged = false;
                equation.AbsorbedCombination = null;
            }
        }
    }
}
