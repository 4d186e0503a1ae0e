using System.Collections.ObjectModel;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;

namespace ZalroNo.Section.Core.Helpers;

/// <summary>
/// Owns a keyed row collection: feeds each source state through
/// <c>EditDiff</c> → <c>ObserveOn</c> → <c>TransformWithInlineUpdate</c> → <c>Bind</c>
/// (or <c>SortAndBind</c>) so rows persist across refreshes, an edit-feedback path mutates
/// a row in place without rebuilding it, and a deferred one-shot callback enlists a row
/// that just landed. The actual mutation is the caller's <c>updateAction</c>.
/// </summary>
/// <typeparam name="TState">The source-state type.</typeparam>
/// <typeparam name="TRow">The reconciled row view-model type.</typeparam>
public sealed class ProjectedRowsBinder<TState, TRow> : IDisposable
    where TRow : class
{
    private readonly IDisposable _subscription;
    private readonly Action<TRow, TState> _updateAction;

    /// <summary>
    /// Mirrors the bound rows by key so that Feed and OnDelivery find a row without scanning Items.
    /// It only changes inside the subscription, so it lags the source until the ObserveOn hop
    /// delivers the batch.
    /// </summary>
    private readonly Dictionary<Guid, TRow> _rowsById = new();
    /// <summary>
    /// Single slot; null means no callback is waiting.
    /// </summary>
    private (Guid Id, Action<TRow> Deliver)? _pendingDelivery;

    /// <summary>
    /// Builds the binder and subscribes it for its whole life.
    /// </summary>
    /// <param name="source">The source snapshots of states.</param>
    /// <param name="keySelector">Identity key of a state.</param>
    /// <param name="transformFactory">Fresh-row factory invoked once per new key.</param>
    /// <param name="updateAction">Source-supplied in-place mutation.</param>
    /// <param name="resetThreshold">DynamicData reset threshold passed verbatim.</param>
    /// <param name="onChangeset">
    /// Optional callback fired once after every changeset batch with the bound
    /// <see cref="ReadOnlyObservableCollection{TRow}"/>.
    /// </param>
    /// <param name="scheduler">
    /// Passed to the chain's <c>ObserveOn</c> hop. Null defaults to
    /// <see cref="ReactiveUI.RxSchedulers.MainThreadScheduler"/>.
    /// </param>
    /// <param name="ownsRows">
    /// When true (the default), rows the binder creates are disposed via <c>DisposeMany</c>
    /// once their changeset removes them.
    /// </param>
    /// <param name="sortComparer">
    /// When non-null, the bound collection is delivered sorted per this comparer via
    /// <c>SortAndBind</c> with the same reset threshold; null keeps <c>Bind</c>.
    /// </param>
    internal ProjectedRowsBinder(
        IObservable<IReadOnlyList<TState>> source,
        Func<TState, Guid> keySelector,
        Func<TState, TRow> transformFactory,
        Action<TRow, TState> updateAction,
        int resetThreshold,
        Action<ReadOnlyObservableCollection<TRow>>? onChangeset,
        System.Reactive.Concurrency.IScheduler? scheduler,
        bool ownsRows = true,
        IComparer<TRow>? sortComparer = null)
    {
        _updateAction = updateAction;
        // Everything after ObserveOn runs on this scheduler, including transformFactory,
        // updateAction, DisposeMany and the collection writes.
        scheduler ??= ReactiveUI.RxSchedulers.MainThreadScheduler;

        // EditDiff turns whole snapshots into keyed changes, so a key that survives a refresh goes
        // through updateAction on its existing row instead of getting a new row from
        // transformFactory.
        IObservable<IChangeSet<TRow, Guid>> reconcile = source
            .EditDiff(keySelector)
            .ObserveOn(scheduler)
            .TransformWithInlineUpdate(transformFactory, updateAction);

        // DisposeMany disposes a row when its key is removed. Pass false when another owner
        // disposes the rows.
        IObservable<IChangeSet<TRow, Guid>> changeSet = ownsRows
            ? reconcile.DisposeMany()
            : reconcile;
        ReadOnlyObservableCollection<TRow> changeCollection;
        IObservable<IChangeSet<TRow, Guid>> bound = sortComparer is null
            ? changeSet.Bind(out changeCollection, resetThreshold)
            : changeSet.SortAndBind(out changeCollection, sortComparer, new SortAndBindOptions { ResetThreshold = resetThreshold });

        Items = changeCollection;
        _subscription = bound
            .Subscribe(changes =>
            {
                // The lookup is updated before the pending delivery and onChangeset run, so both
                // see this batch's rows. Other reasons, such as Refresh, leave it as it is.
                foreach (var change in changes)
                {
                    switch (change.Reason)
                    {
                        case ChangeReason.Add:
                        case ChangeReason.Update:
                            _rowsById[change.Key] = change.Current;
                            break;
                        case ChangeReason.Remove:
                            _rowsById.Remove(change.Key);
                            break;
                    }
                }

                // This runs before onChangeset, so an enlisted row is handled before the hook sees
                // the collection.
                ResolvePendingDelivery();
                onChangeset?.Invoke(Items);
            });
    }

    /// <summary>Bound, observable collection of reconciled rows; shared across source states.</summary>
    public ReadOnlyObservableCollection<TRow> Items { get; }

    /// <summary>
    /// Deferred one-shot enlistment callback. Already-reconciled rows fire
    /// <paramref name="once"/> during this call; otherwise the callback is registered and
    /// fires exactly once from <c>ResolvePendingDelivery</c> the moment the id's row lands —
    /// before the <c>onChangeset</c> hook of that batch. Single-slot: a second arm before
    /// delivery replaces the pending id.
    /// </summary>
    /// <param name="id">The row id awaiting enlistment.</param>
    /// <param name="once">Fires exactly once — immediately, or in the delivery handler.</param>
    public void OnDelivery(Guid id, Action<TRow> once)
    {
        // An existing row fires at once and leaves any armed slot alone.
        if (_rowsById.TryGetValue(id, out var row))
        {
            once(row);
            return;
        }

        // This overwrites an earlier pending id, and that earlier callback never fires.
        _pendingDelivery = (id, once);
    }

    /// <summary>
    /// Runs <paramref name="dispatch"/> and, when it reports success, feeds
    /// <paramref name="feedState"/> into the row keyed by <paramref name="feedId"/>.
    /// </summary>
    /// <returns>True when the edit landed.</returns>
    public bool ExecuteEdit(Func<bool> dispatch, Guid feedId, TState feedState)
    {
        // The row is fed only after the dispatch reports success. A false return leaves the row
        // untouched.
        if (!dispatch())
        {
            return false;
        }

        Feed(feedId, feedState);
        return true;
    }

    /// <summary>
    /// Fires the pending callback if its id's row is in <c>_rowsById</c>, then
    /// clears the slot; otherwise leaves the slot armed for a later batch.
    /// </summary>
    private void ResolvePendingDelivery()
    {
        if (_pendingDelivery is not var (id, deliver))
        {
            return;
        }

        if (!_rowsById.TryGetValue(id, out var row))
        {
            return;
        }

        // The slot is cleared before invoking, so a callback that arms OnDelivery again is not
        // wiped.
        _pendingDelivery = null;
        deliver(row);
    }

    /// <summary>
    /// Feeds a state into the row keyed by <paramref name="id"/> through
    /// <c>updateAction</c> — the edit-feedback path.
    /// </summary>
    internal void Feed(Guid id, TState state)
    {
        // An id with no landed row is ignored, so no row gets the state.
        if (_rowsById.TryGetValue(id, out var row))
        {
            _updateAction(row, state);
        }
    }

    /// <summary>Disposes the subscription and clears the row lookup and pending delivery.</summary>
    public void Dispose()
    {
        // After this Items stops changing, and Feed finds nothing because the lookup is empty.
        _subscription.Dispose();
        _rowsById.Clear();
        _pendingDelivery = null;
    }
}
