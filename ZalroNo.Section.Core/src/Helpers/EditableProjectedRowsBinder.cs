using System.Collections.ObjectModel;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Helpers;

/// <summary>
/// Feedback seam around a <see cref="ProjectedRowsBinder{TState,TRow}"/> for
/// <b>edit-originated</b> row mutations: the edit lands in state and the new state is fed
/// to the binder's updateAction without waiting for the read-model refresh.
/// </summary>
/// <typeparam name="TState">The source-state type.</typeparam>
/// <typeparam name="TRow">The reconciled row view-model type.</typeparam>
public sealed class EditableProjectedRowsBinder<TState, TRow> : IDisposable
    where TRow : class
{
    private readonly ProjectedRowsBinder<TState, TRow> _inner;
    private readonly Func<TState, Guid> _keySelector;
    private readonly Func<IReadOnlyList<TState>> _getCurrentItems;
    private readonly Action<EditDescriptor, int, TState> _dispatchReplace;

    internal EditableProjectedRowsBinder(
        ProjectedRowsBinder<TState, TRow> inner,
        Func<TState, Guid> keySelector,
        Func<IReadOnlyList<TState>> getCurrentItems,
        Action<EditDescriptor, int, TState> dispatchReplace)
    {
        _inner = inner;
        _keySelector = keySelector;
        _getCurrentItems = getCurrentItems;
        _dispatchReplace = dispatchReplace;
    }

    /// <summary>Bound, observable collection of reconciled rows; shared across source states.</summary>
    public ReadOnlyObservableCollection<TRow> Items => _inner.Items;

    /// <summary>See <see cref="ProjectedRowsBinder{TState,TRow}.OnDelivery"/>.</summary>
    public void OnDelivery(Guid id, Action<TRow> once) => _inner.OnDelivery(id, once);

    /// <summary>
    /// Single-row edit path: looks up the latest state for <paramref name="rowId"/> in the
    /// current source snapshot, applies <paramref name="transform"/>, and — only when the
    /// result differs by reference — dispatches the single-element replacement and feeds
    /// the new state into the row. Returns false for an absent key or a no-op transform.
    /// </summary>
    public bool UpdateRow(EditDescriptor edit, Guid rowId, Func<TState, TState> transform)
    {
        // The index found here is a position in this snapshot, and dispatchReplace receives that
        // position. The first matching key wins.
        var view = _getCurrentItems();
        var index = -1;

        for (var i = 0; i < view.Count; i++)
        {
            if (_keySelector(view[i]) == rowId)
            {
                index = i;
                break;
            }
        }

        if (index < 0)
        {
            return false;
        }

        var oldItem = view[index];
        var newItem = transform(oldItem);

        // Returning the same instance means no change, so nothing is dispatched. A new instance
        // with equal contents still dispatches.
        if (ReferenceEquals(oldItem, newItem))
        {
            return false;
        }

        // The index is only valid against the snapshot read above. The snapshot is read again
        // afterwards because the commit may replace or reorder items.
        _dispatchReplace(edit, index, newItem);

        // Fresh snapshot post-commit: look the row up by key, not by the pre-commit index.
        foreach (var item in _getCurrentItems())
        {
            if (_keySelector(item) == rowId)
            {
                // The row gets the state as committed, which need not be the instance that
                // transform returned.
                _inner.Feed(rowId, item);
                break;
            }
        }

        // This is true even when the key is gone after the commit and no row was fed.
        return true;
    }

    /// <summary>
    /// Runs <paramref name="dispatch"/>, then feeds the row when it reports success.
    /// See <see cref="ProjectedRowsBinder{TState,TRow}.ExecuteEdit"/>.
    /// </summary>
    /// <returns>True when the edit landed.</returns>
    public bool ExecuteEdit(Func<bool> dispatch, Guid feedId, TState feedState) =>
        _inner.ExecuteEdit(dispatch, feedId, feedState);

    /// <summary>Disposes the wrapped binder.</summary>
    public void Dispose() => _inner.Dispose();
}
