using System.Collections.Immutable;
using System.Reactive.Linq;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Helpers;

/// <summary>Selected-rebar-id state: ephemeral UI state — no dispatch.</summary>
public static class ReinforcementSelectionUi
{
    /// <summary>Shared value-equality comparer for selection sets.</summary>
    public static readonly IEqualityComparer<ImmutableHashSet<Guid>> SetComparer = new SetEqualsComparer();

    /// <summary>
    /// Compares by membership, so two distinct sets holding the same ids count as equal for
    /// DistinctUntilChanged.
    /// </summary>
    private sealed class SetEqualsComparer : IEqualityComparer<ImmutableHashSet<Guid>>
    {
        public bool Equals(ImmutableHashSet<Guid>? x, ImmutableHashSet<Guid>? y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return x.SetEquals(y);
        }

        /// <summary>
        /// Seeding with Count keeps sets of different sizes apart. For example, {a} hashes to 1 ^
        /// hash(a).
        /// </summary>
        public int GetHashCode(ImmutableHashSet<Guid> obj)
        {
            // Order-insensitive: equal sets yield equal XOR accumulations.
            int hash = obj.Count;

            foreach (var id in obj)
            {
                hash ^= id.GetHashCode();
            }

            return hash;
        }
    }

    /// <summary>The current selection.</summary>
    public static ImmutableHashSet<Guid> Get(StateStore store) => store.CurrentUiState.SelectedReinforcementBarIds;

    /// <summary>Replaces the selection; no-op (no push) when the set is unchanged.</summary>
    public static void Set(StateStore store, ImmutableHashSet<Guid> ids)
    {
        // SetEquals ignores instance and order, so re-setting the same ids pushes nothing and
        // keeps the stored instance.
        if (ids.SetEquals(store.CurrentUiState.SelectedReinforcementBarIds))
        {
            return;
        }

        store.UpdateUi(ui => ui with { SelectedReinforcementBarIds = ids });
    }

    /// <summary>The selection's value-equality-dedup'd stream.</summary>
    public static IObservable<ImmutableHashSet<Guid>> Stream(StateStore store) =>
        store.UiState.Select(ui => ui.SelectedReinforcementBarIds).DistinctUntilChanged(SetComparer);
}
