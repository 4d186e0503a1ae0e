using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ZalroNo.Update;

/// <summary>
/// Keeps the notes of whichever update is waiting on restart fetched and on disk, and names the
/// version the moment its copy is there to read.
/// </summary>
public sealed class StagedUpdateNotesCache : IDisposable
{
    private readonly IConnectableObservable<string> _cached;
    private readonly IDisposable _connection;

    /// <summary>
    /// Only a version whose status is ReadyToInstall is fetched. DistinctUntilChanged stops status
    /// flips on the same version from fetching its notes again.
    /// </summary>
    public StagedUpdateNotesCache(IUpdateService updates, ReleaseNotesService notes)
    {
        // Replayed, so a later subscriber is answered with the versions already cached instead
        // of a second fetch.
        _cached = updates.Status
            .CombineLatest(updates.AvailableUpdate, static (status, update) => status == UpdateStatus.ReadyToInstall ? update?.Version : null)
            .Where(static version => version is not null).Select(static version => version!)
            .DistinctUntilChanged()
            .SelectMany(version => Observable.FromAsync(() => notes.CacheAsync(version)).Select(_ => version))
            .Replay();

        // Connecting here starts fetching before anyone subscribes. Dispose stops it.
        _connection = _cached.Connect();
    }

    /// <summary>
    /// The versions whose notes are now on disk.
    /// </summary>
    public IObservable<string> Cached => _cached;

    public void Dispose() => _connection.Dispose();
}
