namespace ZalroNo.Section.Core.State;

using ZalroNo.Section.Core.Helpers;

using System.Reactive.Linq;

/// <summary>
/// Drives the project's Geometry stream off the Store: the Geometry stream is the distinct-until-changed stream of
/// the state stream's Geometry slot, and each edit flows through the store dispatch.
/// </summary>
public sealed class ProjectGeometry : IStatedGeometry
{
    /// <summary>Backs <see cref="Geometry"/>.</summary>
    private readonly StateStore _stateStore;

    /// <summary>
    /// Initialise <see cref="ProjectGeometry"/> against <paramref name="stateStore"/> — the one writer of an
    /// application state; <see cref="ProjectGeometry"/> reads and dispatches through it, never holding a copy.
    /// </summary>
    /// <param name="stateStore">The application state store.</param>
    public ProjectGeometry(StateStore stateStore) { _stateStore = stateStore ?? throw new ArgumentNullException(nameof(stateStore)); }

    /// <inheritdoc/>
    public IObservable<GeometryState> Geometry => _stateStore.State.Select(static state => state.Geometry).DistinctUntilChanged();

    /// <inheritdoc/>
    public GeometryState Current => _stateStore.CurrentState.Geometry;

    /// <summary>
    /// Dispatches <paramref name="restated"/> — the restatement around the current geometry — through the store
    /// under <paramref name="mode"/>.
    /// </summary>
    /// <param name="edit">The edit descriptor the step began with, carried into the store's dispatch.</param>
    /// <param name="mode"><see cref="DispatchMode.Throttled"/> to dispatch through the store's throttled path; <see cref="DispatchMode.Immediate"/> to dispatch at once.</param>
    /// <param name="restated">The restatement; its result is the geometry a step leaves.</param>
    public void Restate(EditDescriptor edit, DispatchMode mode, Func<GeometryState, GeometryState> restated)
    {
        ArgumentNullException.ThrowIfNull(edit);
        // restated receives the geometry of the state the store passes to the reducer, not the
        // Current read at call time.
        ArgumentNullException.ThrowIfNull(restated);
        // The switch has no default arm, so a DispatchMode other than the two named throws at
        // runtime. The store's return value is discarded.
        _ = mode switch
        {
            DispatchMode.Throttled => _stateStore.Dispatch(edit, state => state.WithGeometry(restated(state.Geometry))),
            DispatchMode.Immediate => _stateStore.DispatchImmediate(edit, state => state.WithGeometry(restated(state.Geometry))),
        };
    }
}
