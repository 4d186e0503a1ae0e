using System.Diagnostics.CodeAnalysis;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using ZalroNo.Section.Core.State;
using ReactiveUI;

namespace ZalroNo.Section.Core.Helpers;

/// <summary>
/// Entry point for the shared per-slice scalar binder. <c>For</c> builds one
/// <see cref="ScalarSliceBinder{TSlice}"/> per store-backed aggregate slice.
/// </summary>
public static class ScalarSliceBinder
{
    /// <summary>
    /// Builds a binder over one store-backed aggregate slice.
    /// </summary>
    /// <typeparam name="TSlice">The slice state type.</typeparam>
    /// <param name="stateStore">Edit surface (dispatch).</param>
    /// <param name="readSlice">Pulls the slice out of application state.</param>
    /// <param name="writeSlice">Writes a (possibly transformed) slice value back into application state.</param>
    /// <param name="host">The VM instance whose painted properties raise notifications.</param>
    /// <param name="scheduler">Optional scheduler; null leaves the default.</param>
    public static ScalarSliceBinder<TSlice> For<TSlice>(
        IEditableState stateStore,
        Func<ApplicationState, TSlice> readSlice,
        Func<ApplicationState, TSlice, ApplicationState> writeSlice,
        IReactiveObject host,
        IScheduler? scheduler = null) =>
        new(stateStore, readSlice, writeSlice, host, scheduler);
}

/// <summary>
/// The binder for one store-backed aggregate slice. Field declarations read the
/// slice, edit it, and dispatch with a semantic <see cref="EditDescriptor"/>.
/// Slice changes raise the painted VM notifications; an edit whose settled value
/// reads back unchanged repaints its property.
/// </summary>
/// <typeparam name="TSlice">The slice state type.</typeparam>
public sealed partial class ScalarSliceBinder<TSlice> : IDisposable
{
    private readonly IEditableState _store;
    private readonly Func<ApplicationState, TSlice> _readSlice;
    private readonly Func<ApplicationState, TSlice, ApplicationState> _writeSlice;
    private readonly IReactiveObject _host;
    /// <summary>
    /// Current, the field getters and the before/after check in Dispatch all read this subject's
    /// latest value.
    /// </summary>
    private readonly BehaviorSubject<TSlice> _current;

    // UI-side view of the slice that drives the painted raises.
    private readonly IObservable<TSlice> _sliceUi;
    private readonly CompositeDisposable _subscriptions = new();
    /// <summary>
    /// Every name that WireRaise wired, in declaration order. Dispatch re-raises all of them when a
    /// whole-slice edit reads back unchanged. A name declared twice is raised twice.
    /// </summary>
    private readonly List<string> _painted = [];
    /// <summary>
    /// Checked by edits and Dispatch, so calls after Dispose do nothing.
    /// </summary>
    private bool _disposed;

    internal ScalarSliceBinder(
        IEditableState store,
        Func<ApplicationState, TSlice> readSlice,
        Func<ApplicationState, TSlice, ApplicationState> writeSlice,
        IReactiveObject host,
        IScheduler? scheduler)
    {
        _store = store;
        _readSlice = readSlice;
        _writeSlice = writeSlice;
        _host = host;
        _current = new BehaviorSubject<TSlice>(readSlice(store.CurrentState));

        // Current follows the store synchronously, so a dispatch's read-back sees the settled slice.
        store.State
            .Select(readSlice)
            .Subscribe(slice => _current.OnNext(slice))
            .DisposeWith(_subscriptions);

        // The painted raises run on the UI scheduler.
        _sliceUi = _current.ObserveOn(scheduler ?? RxSchedulers.MainThreadScheduler);
    }

    /// <summary>The aggregate slice as an observable.</summary>
    public IObservable<TSlice> Slice => _current.AsObservable();

    /// <summary>The current slice value.</summary>
    public TSlice Current => _current.Value;

    // ─── Field declarations ─────────────────────────────────────────────

    /// <summary>
    /// Declares a scalar Double field bound to one slice member, dispatched at
    /// <paramref name="mode"/>. <paramref name="tolerance"/> is the no-op
    /// comparison tolerance.
    /// </summary>
    public ScalarField<double> Double(
        string propertyName,
        EditDescriptor edit,
        DispatchMode mode,
        Func<TSlice, double> get,
        Func<TSlice, double, TSlice> set,
        double tolerance = 1e-9) =>
        Double(propertyName, (_, _) => edit, mode, get, set, tolerance);

    /// <summary>
    /// Variant of <see cref="Double(string,EditDescriptor,DispatchMode,Func{TSlice, double},Func{TSlice, double, TSlice},double)"/>
    /// whose descriptor builds from the displayed old/new value pair.
    /// </summary>
    public ScalarField<double> Double(
        string propertyName,
        Func<double, double, EditDescriptor> edit,
        DispatchMode mode,
        Func<TSlice, double> get,
        Func<TSlice, double, TSlice> set,
        double tolerance = 1e-9) =>
        Field(propertyName, edit, mode, get, set, (a, b) => Math.Abs(a - b) <= tolerance);

    /// <summary>
    /// Declares a field of any value type. Same commit pipeline as
    /// <see cref="Double(string,EditDescriptor,DispatchMode,Func{TSlice, double},Func{TSlice, double, TSlice},double)"/>,
    /// with suppress-when-equal under <paramref name="comparer"/> (defaulting to
    /// <see cref="EqualityComparer{T}.Default"/>).
    /// </summary>
    public ScalarField<T> Value<T>(
        string propertyName,
        EditDescriptor edit,
        DispatchMode mode,
        Func<TSlice, T> get,
        Func<TSlice, T, TSlice> set,
        IEqualityComparer<T>? comparer = null) =>
        Value(propertyName, (_, _) => edit, mode, get, set, comparer);

    /// <summary>
    /// Variant of <see cref="Value{T}(string,EditDescriptor,DispatchMode,Func{TSlice, T},Func{TSlice, T, TSlice},IEqualityComparer{T})"/>
    /// whose descriptor builds from the displayed old/new value pair.
    /// </summary>
    public ScalarField<T> Value<T>(
        string propertyName,
        Func<T, T, EditDescriptor> edit,
        DispatchMode mode,
        Func<TSlice, T> get,
        Func<TSlice, T, TSlice> set,
        IEqualityComparer<T>? comparer = null)
    {
        var equalityComparer = comparer ?? EqualityComparer<T>.Default;
        return Field(propertyName, edit, mode, get, set, equalityComparer.Equals);
    }

    // ─── Whole-slice edits ──────────────────────────────────────────────

    /// <summary>
    /// Whole-slice edit dispatch: <paramref name="transform"/> applies to the current
    /// application state through the seam selected by <paramref name="mode"/>.
    /// </summary>
    public void Dispatch(
        EditDescriptor edit,
        DispatchMode mode,
        Func<ApplicationState, ApplicationState> transform) =>
        Dispatch(() => DispatchTo(_store, edit, mode, transform));

    /// <summary>
    /// Whole-slice edit dispatch through an injected dispatch seam. When the slice
    /// reads back unchanged after <paramref name="apply"/>, every painted property
    /// is raised again.
    /// </summary>
    public void Dispatch(Action apply)
    {
        if (_disposed)
        {
            return;
        }

        var before = Current;
        apply();

        // Uses the slice's default equality. A slice type without value equality counts any new
        // instance as changed and skips this repaint.
        if (EqualityComparer<TSlice>.Default.Equals(before, Current))
        {
            // An unchanged slice makes the WireRaise streams emit nothing, so the views are
            // repainted from state here.
            foreach (var propertyName in _painted)
            {
                _host.RaisePropertyChanged(propertyName);
            }
        }
    }

    /// <summary>
    /// Read-only derived member: getter-only readback of state the binder does
    /// not dispatch; changes raise <paramref name="propertyName"/>.
    /// </summary>
    public ReadOnlyScalarField<T> ReadOnly<T>(
        string propertyName,
        Func<TSlice, T> get,
        IEqualityComparer<T>? comparer = null)
    {
        var equalityComparer = comparer ?? EqualityComparer<T>.Default;
        // No dispatch path is built here, and the name joins _painted, so whole-slice no-op
        // dispatches also re-raise it.
        WireRaise(propertyName, get, equalityComparer.Equals);
        return new ReadOnlyScalarField<T>(() => get(Current));
    }

    // ─── Internals ──────────────────────────────────────────────────────

    private ScalarField<T> Field<T>(
        string propertyName,
        Func<T, T, EditDescriptor> edit,
        DispatchMode mode,
        Func<TSlice, T> get,
        Func<TSlice, T, TSlice> set,
        Func<T, T, bool> equals)
    {
        // The raise is wired at declaration, so the name joins _painted before any edit can run.
        WireRaise(propertyName, get, equals);

        return new ScalarField<T>(
            getValue: () => get(Current),
            edit: value =>
            {
                if (_disposed)
                {
                    return;
                }

                // Suppress-when-equal against the settled value.
                var settled = get(Current);

                // Uses the field's equality. For a Double with the default 1e-9 tolerance, editing
                // 2.5 to 2.5000000001 dispatches nothing.
                if (equals(settled, value))
                {
                    return;
                }

                // The transform resolves the current slice inside the dispatch.
                var descriptor = edit(settled, value);
                // The descriptor is built before dispatch from the value shown and the value
                // entered. set swaps only the one member, and readSlice and writeSlice carry the
                // rest of the state through.
                DispatchTo(_store, descriptor, mode, s => _writeSlice(s, set(_readSlice(s), value)));

                // The value read back unchanged: repaint through the raise.
                if (equals(get(Current), settled))
                {
                    // WireRaise's DistinctUntilChanged emits nothing for an unchanged value, so
                    // without this the control would keep showing the value just entered.
                    _host.RaisePropertyChanged(propertyName);
                }
            });
    }

    private static void DispatchTo(
        IEditableState store,
        EditDescriptor edit,
        DispatchMode mode,
        Func<ApplicationState, ApplicationState> transform)
    {
        switch (mode)
        {
            case DispatchMode.Throttled:
                store.Dispatch(edit, transform);
                break;
            case DispatchMode.Immediate:
                store.DispatchImmediate(edit, transform);
                break;
            default:
                // An unknown mode throws instead of silently dropping the edit.
                throw new SwitchExpressionException(mode);
        }
    }

    /// <summary>
    /// Wires the raise for a painted member: each distinct change of the member's
    /// value after the initial one raises <paramref name="propertyName"/> on the host.
    /// </summary>
    private void WireRaise<T>(
        string propertyName,
        Func<TSlice, T> get,
        Func<T, T, bool> equals)
    {
        _painted.Add(propertyName);

        // Each painted member gets its own subscription, and all of them are disposed with
        // _subscriptions.
        _sliceUi
            .Select(get)
            .DistinctUntilChanged(new EqualsComparer<T>(equals))
            .Skip(1) // subscribe replay; the VM seeds its initial paints
            .Subscribe(_ => _host.RaisePropertyChanged(propertyName))
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Unwires the feedback subscriptions; later edits are ignored.
    /// </summary>
    public void Dispose()
    {
        // The flag is set first, so edits arriving during teardown are ignored.
        _disposed = true;
        _subscriptions.Dispose();
    }

    private sealed class EqualsComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equals;

        public EqualsComparer(Func<T, T, bool> equals)
        {
            _equals = equals;
        }

        /// <summary>
        /// Nulls pass straight through to the delegate.
        /// </summary>
        public bool Equals(T? x, T? y) => _equals(x!, y!);

        /// <summary>
        /// DistinctUntilChanged only calls Equals. A constant hash also stays consistent with a
        /// tolerance-based equality, which no value-derived hash could.
        /// </summary>
        public int GetHashCode([DisallowNull] T obj) => 0;
    }
}

/// <summary>
/// A bound scalar member: current value plus a commit entry point.
/// </summary>
public sealed class ScalarField<T>
{
    private readonly Func<T> _getValue;
    private readonly Action<T> _edit;

    internal ScalarField(Func<T> getValue, Action<T> edit)
    {
        _getValue = getValue;
        _edit = edit;
    }

    /// <summary>Current projected value.</summary>
    public T Value => _getValue();

    /// <summary>Commits an edit; no-op edits dispatch nothing.</summary>
    public void Edit(T value) => _edit(value);
}

/// <summary>A read-only derived member: getter-only readback.</summary>
public sealed class ReadOnlyScalarField<T>
{
    private readonly Func<T> _getValue;

    internal ReadOnlyScalarField(Func<T> getValue)
    {
        _getValue = getValue;
    }

    /// <summary>Current projected value.</summary>
    public T Value => _getValue();
}
