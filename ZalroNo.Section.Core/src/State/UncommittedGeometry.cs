namespace ZalroNo.Section.Core.State;

using ZalroNo.Section.Core.Helpers;

using System.Reactive.Linq;
using System.Reactive.Subjects;

/// <summary>
/// A geometry stream that is not backed by the store: holds the last value pushed and replays it on every 
/// subscription.
/// </summary>
/// <remarks>
/// <see cref="BehaviorSubject{T}"/> is the honest shape for this behaviour: a new subscriber immediately receives the
/// subject's own <see cref="BehaviorSubject{T}.Value"/>.
/// </remarks>
public sealed class UncommittedGeometry : IStatedGeometry
{
    /// <summary>Backs <see cref="Geometry"/>; created seeded in the constructor.</summary>
    private readonly BehaviorSubject<GeometryState> _current;

    /// <summary>
    /// Initialise <see cref="UncommittedGeometry"/> seeded with <paramref name="seed"/>.
    /// </summary>
    /// <param name="seed">The one geometry the stream opens with.</param>
    public UncommittedGeometry(GeometryState seed)
    {
        ArgumentNullException.ThrowIfNull(seed);
        // Seeding means Current always has a value and a new subscriber receives one at once.
        _current = new(seed);
    }

    /// <inheritdoc/>
    public IObservable<GeometryState> Geometry => _current.AsObservable();

    /// <summary>
    /// Gets the geometry the stream holds now — the <see cref="BehaviorSubject{T}.Value"/> every replay replays.
    /// </summary>
    public GeometryState Current => _current.Value;

    /// <summary>
    /// Gets a value indicating whether <see cref="Restate"/> pushed a value since the last
    /// <see cref="Reseed"/>.
    /// </summary>
    public bool WasTypedInto { get; private set; }

    /// <summary>
    /// Re-seeds the stream to <paramref name="seed"/> and clears <see cref="WasTypedInto"/>.
    /// </summary>
    /// <param name="seed">The geometry to seed the stream to.</param>
    public void Reseed(GeometryState seed)
    {
        ArgumentNullException.ThrowIfNull(seed);
        // The flag is cleared after OnNext, so a subscriber reacting synchronously still reads the
        // previous WasTypedInto.
        _current.OnNext(seed);
        WasTypedInto = false;
    }

    /// <summary>
    /// Pushes <paramref name="restated"/> applied to the current geometry and sets <see cref="WasTypedInto"/>;
    /// <paramref name="edit"/> and <paramref name="mode"/> are ignored, there being no store step.
    /// </summary>
    public void Restate(EditDescriptor edit, DispatchMode mode, Func<GeometryState, GeometryState> restated)
    {
        ArgumentNullException.ThrowIfNull(restated);
        // If restated throws, nothing is pushed and the flag stays as it was. An equal value is
        // pushed again; nothing here filters repeats.
        _current.OnNext(restated(_current.Value));
        // Set after the push, so synchronous subscribers see the old flag during OnNext.
        WasTypedInto = true;
    }
}
