using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ZalroNo.Section.Core.State;
using DynamicData;

namespace ZalroNo.Section.Core.Helpers;

/// <summary>Caller-owned bridge between one committed-state stream and the row
/// collections a panel binds over it.</summary>
public static class ProjectedRowsBinder
{
    public static ProjectedRowsBinder<TState, TRow> ReadOnly<TState, TRow>(
        IObservable<IReadOnlyList<TState>> source,
        Func<TState, Guid> keySelector,
        Func<TState, TRow> transformFactory,
        Action<TRow, TState> updateAction,
        int resetThreshold = 1,
        Action<ReadOnlyObservableCollection<TRow>>? onChangeset = null,
        IScheduler? scheduler = null)
        where TRow : class =>
        new(source, keySelector, transformFactory, updateAction, resetThreshold, onChangeset,
            scheduler, true);

    /// <summary>ReadOnly's build, with the view order restated by comparing where a
    /// row's item stands in the source — a batch's Clear-then-Add would otherwise bind
    /// the view in the order its buffer happens to hold.</summary>
    public static ProjectedRowsBinder<TState, TRow> ReadOnlyInSourceOrder<TState, TRow>(
        Func<TRow, Guid> rowKeySelector,
        IObservable<IReadOnlyList<TState>> source,
        Func<TState, Guid> keySelector,
        Func<TState, TRow> transformFactory,
        Action<TRow, TState> updateAction,
        int resetThreshold = 1,
        Action<ReadOnlyObservableCollection<TRow>>? onChangeset = null,
        IScheduler? scheduler = null)
        where TRow : class
    {
        // The comparer reads the map at comparison time, so the order holds only for sorts run
        // after the Do step for that snapshot: both run on the scheduler, one snapshot at a time.
        var ordered = InSourceOrder(source, keySelector, rowKeySelector, scheduler);
        return new ProjectedRowsBinder<TState, TRow>(
            ordered.Source,
            keySelector,
            transformFactory,
            updateAction,
            resetThreshold,
            onChangeset,
            Scheduler.Immediate,
            true,
            ordered.Order);
    }

    /// <summary>Binds a view of rows in source order. Views cross as their own
    /// snapshots, so transformFactory is the identity.</summary>
    public static ProjectedRowsBinder<TRow, TRow> FilteredView<TRow>(
        IObservable<IReadOnlyList<TRow>> source,
        Func<TRow, Guid> keySelector,
        int resetThreshold = 1,
        Action<ReadOnlyObservableCollection<TRow>>? onChangeset = null,
        IScheduler? scheduler = null)
        where TRow : class
    {
        var ordered = InSourceOrder(source, keySelector, keySelector, scheduler);
        // Rows are their own snapshots, so the transform returns the item unchanged and updates do
        // nothing.
        return new ProjectedRowsBinder<TRow, TRow>(
            ordered.Source,
            keySelector,
            static row => row,
            static (_, _) => { },
            resetThreshold,
            onChangeset,
            Scheduler.Immediate,
            false,
            ordered.Order);
    }

    private static (
        IObservable<IReadOnlyList<TState>> Source,
        IComparer<TRow> Order)
        InSourceOrder<TState, TRow>(
            IObservable<IReadOnlyList<TState>> source,
            Func<TState, Guid> keySelector,
            Func<TRow, Guid> rowKeySelector,
            IScheduler? scheduler)
    {
        var order = new Dictionary<Guid, int>();
        return (
            // The hop to the scheduler comes before the map, and the binder runs on from there
            // without another, so the map is rebuilt on the thread that sorts, just before the sort
            // of its own snapshot.
            source.ObserveOn(scheduler ?? ReactiveUI.RxSchedulers.MainThreadScheduler).Do(items =>
            {
                // The map is rebuilt from each snapshot before downstream sees it, so the comparer
                // always ranks rows by the list being bound. All subscriptions to the returned
                // source share this one map.
                order.Clear();
                for (var index = 0; index < items.Count; index++)
                {
                    order[keySelector(items[index])] = index;
                }
            }),
            Comparer<TRow>.Create((x, y) => IndexOf(x).CompareTo(IndexOf(y))));

        int IndexOf(TRow row) =>
            order.TryGetValue(rowKeySelector(row), out var index) ? index : int.MaxValue;
    }

    public static EditableProjectedRowsBinder<TState, TRow> Editable<TState, TRow>(
        Func<TRow, Guid> rowKeySelector,
        IObservable<IReadOnlyList<TState>> source,
        Func<TState, Guid> keySelector,
        Func<TState, TRow> transformFactory,
        Action<TRow, TState> updateAction,
        Func<IReadOnlyList<TState>> getCurrentItems,
        Action<EditDescriptor, int, TState> dispatchReplace,
        int resetThreshold = 1,
        Action<ReadOnlyObservableCollection<TRow>>? onChangeset = null,
        IScheduler? scheduler = null)
        where TRow : class
    {
        // The editable binder gets the same source-order comparer, so edits dispatched by index
        // match the order the view shows.
        var ordered = InSourceOrder(source, keySelector, rowKeySelector, scheduler);
        return new EditableProjectedRowsBinder<TState, TRow>(
            new ProjectedRowsBinder<TState, TRow>(
                ordered.Source,
                keySelector,
                transformFactory,
                updateAction,
                resetThreshold,
                onChangeset,
                Scheduler.Immediate,
                true,
                sortComparer: ordered.Order),
            keySelector,
            getCurrentItems,
            dispatchReplace);
    }
}
