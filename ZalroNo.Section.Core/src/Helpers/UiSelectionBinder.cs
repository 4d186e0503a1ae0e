using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using ZalroNo.Section.Core.State;

using ReactiveUI;

namespace ZalroNo.Section.Core.Helpers;

/// <summary>
/// Two-way links one view model's selected row to one id of the shared <see cref="UiState"/>.
///
/// <para><b>UI → store.</b> When the row changes, the id is written to the store when it
/// differs from the stored one:</para>
/// <list type="bullet">
/// <item><description><see cref="Clearing"/>: a selection without a row writes null and so
/// clears the stored id.</description></item>
/// <item><description><see cref="TolerantDisplay"/>: a selection without a row leaves the
/// stored id as it is; it never writes null.</description></item>
/// </list>
///
/// <para><b>Store → UI.</b> When the stored id changes, and when the rows change, the selected
/// row is resolved again from the rows. This runs on <paramref name="scheduler"/>, which
/// defaults to <see cref="RxSchedulers.MainThreadScheduler"/>.</para>
/// </summary>
public sealed class UiSelectionBinder<TRow> : IDisposable where TRow : class
{
    /// <summary>
    /// This decides only whether a selection without a row writes null to the store.
    /// </summary>
    private enum NullWriteBack { Clears, NeverWrites }

    public static UiSelectionBinder<TRow> Clearing(
        StateStore store,
        IObservable<TRow> selectedRowChanged,
        Func<TRow?> getSelectedRow,
        Action<TRow?> setSelectedRow,
        ReadOnlyObservableCollection<TRow> rows,
        Func<TRow, Guid> idSelector,
        Func<UiState, Guid?> readId,
        Func<UiState, Guid?, UiState> writeId,
        IScheduler? scheduler = null)
        => new(store, selectedRowChanged, getSelectedRow, setSelectedRow, rows,
               idSelector, readId, writeId, NullWriteBack.Clears, scheduler);

    public static UiSelectionBinder<TRow> TolerantDisplay(
        StateStore store,
        IObservable<TRow> selectedRowChanged,
        Func<TRow?> getSelectedRow,
        Action<TRow?> setSelectedRow,
        ReadOnlyObservableCollection<TRow> rows,
        Func<TRow, Guid> idSelector,
        Func<UiState, Guid?> readId,
        Func<UiState, Guid?, UiState> writeId,
        IScheduler? scheduler = null)
        => new(store, selectedRowChanged, getSelectedRow, setSelectedRow, rows,
               idSelector, readId, writeId, NullWriteBack.NeverWrites, scheduler);

    private readonly StateStore _store;
    private readonly ReadOnlyObservableCollection<TRow> _rows;
    private readonly Func<TRow, Guid> _idSelector;
    private readonly Func<TRow?> _getSelectedRow;
    private readonly Action<TRow?> _setSelectedRow;
    private readonly Func<UiState, Guid?> _readId;
    private readonly Func<UiState, Guid?, UiState> _writeId;
    private readonly CompositeDisposable _subscriptions = new();

    private UiSelectionBinder(
        StateStore store,
        IObservable<TRow> selectedRowChanged,
        Func<TRow?> getSelectedRow,
        Action<TRow?> setSelectedRow,
        ReadOnlyObservableCollection<TRow> rows,
        Func<TRow, Guid> idSelector,
        Func<UiState, Guid?> readId,
        Func<UiState, Guid?, UiState> writeId,
        NullWriteBack nullWriteBack,
        IScheduler? scheduler)
    {
        _store = store;
        _rows = rows;
        _idSelector = idSelector;
        _getSelectedRow = getSelectedRow;
        _setSelectedRow = setSelectedRow;
        _readId = readId;
        _writeId = writeId;
        // The scheduler applies only to the store-to-UI direction. UI changes write to the store
        // on whichever thread selectedRowChanged emits.
        scheduler ??= RxSchedulers.MainThreadScheduler;

        // A value delivered while subscribing is not a user change and is not written back.
        var priming = true;
        selectedRowChanged
            .Subscribe(_ =>
            {
                // Only a value emitted synchronously inside Subscribe sees priming as true. Every
                // later value is treated as a user change.
                if (priming) return;

                // The emitted value is ignored. The row is read back so that a selection without a
                // row is seen as null.
                var row = _getSelectedRow();
                Guid? rowId = row is null ? null : idSelector(row);
                if (nullWriteBack == NullWriteBack.NeverWrites && rowId is null) return;

                // Comparing first stops a selection set by Resolve from writing the same id
                // straight back.
                if (!Equals(readId(_store.CurrentUiState), rowId))
                {
                    _store.UpdateUi(ui => writeId(ui, rowId));
                }
            })
            .DisposeWith(_subscriptions);

        priming = false;

        // Re-resolve the row when the stored id changes and when the rows change.
        _store.UiState
            .Select(_readId)
            .DistinctUntilChanged()
            .ObserveOn(scheduler)
            .Subscribe(_ => Resolve())
            .DisposeWith(_subscriptions);

        // ReadOnlyObservableCollection exposes CollectionChanged publicly only through
        // INotifyCollectionChanged, hence the cast.
        Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                h => ((INotifyCollectionChanged)_rows).CollectionChanged += h,
                h => ((INotifyCollectionChanged)_rows).CollectionChanged -= h)
            .ObserveOn(scheduler)
            .Subscribe(_ => Resolve())
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Writes <paramref name="id"/> to the store as the selected id.
    /// </summary>
    public void SelectOnDelivery(Guid id)
        => _store.UpdateUi(ui => _writeId(ui, id));

    private void Resolve()
    {
        // When the stored id has no matching row, the selection becomes null. In TolerantDisplay
        // that null is not written back, so the id stays stored until a collection change finds
        // its row.
        var id = _readId(_store.CurrentUiState);
        var row = id is null ? null : _rows.FirstOrDefault(r => _idSelector(r) == id.Value);
        // Setting the row only when it differs avoids repeated change notifications for the same
        // row.
        if (!ReferenceEquals(row, _getSelectedRow())) _setSelectedRow(row);
    }

    public void Dispose() => _subscriptions.Dispose();
}
