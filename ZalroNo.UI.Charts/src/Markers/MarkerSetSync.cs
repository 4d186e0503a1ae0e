using DynamicData;

namespace ZalroNo.UI.Charts.Markers;

/// <summary>
/// Mirrors a keyed collection snapshot source into a cached chart-marker set: on each source
/// change only the diff is applied (created markers added, changed ones updated, removed ones
/// dropped) via DynamicData <c>ObservableCacheEx.EditDiff</c>, so unchanged markers are left
/// untouched.
/// </summary>
/// <typeparam name="TKey">Marker key type (compared by equality).</typeparam>
/// <typeparam name="TItem">Source item type.</typeparam>
/// <typeparam name="TMarker">Marker type managed by the set.</typeparam>
public sealed class MarkerSetSync<TKey, TItem, TMarker> : IDisposable
{
	private readonly Dictionary<TKey, TMarker> _markers = [];
	/// <summary>
	/// Disposing stops further syncing, but markers already created stay and remove is not called
	/// for them.
	/// </summary>
	private readonly IDisposable _subscription;

	/// <summary>Initializes and subscribes to the source.</summary>
	public MarkerSetSync(IObservable<IEnumerable<TItem>> source, Func<TItem, TKey> keyOf, Func<TItem, TMarker> create, Action<TMarker, TItem> update, Action<TMarker> remove)
	{
		ArgumentNullException.ThrowIfNull(source);
		ArgumentNullException.ThrowIfNull(keyOf);
		ArgumentNullException.ThrowIfNull(create);
		ArgumentNullException.ThrowIfNull(update);
		ArgumentNullException.ThrowIfNull(remove);

		// Each snapshot is diffed by key against the previous one, so the first snapshot arrives
		// entirely as Add changes.
		_subscription = source.EditDiff(keyOf).Subscribe(changeSet =>
		{
			foreach (Change<TItem, TKey> change in changeSet)
			{
				// Change reasons other than Add, Update and Remove are ignored.
				switch (change.Reason)
				{
					case ChangeReason.Add:
						// The indexer overwrites any marker under the same key without calling
						// remove on it.
						_markers[change.Key] = create(change.Current);
						break;
					case ChangeReason.Update:
						// An update for a key with no marker is silently ignored.
						if (_markers.TryGetValue(change.Key, out TMarker? existing))
						{
							update(existing, change.Current);
						}
						break;
					case ChangeReason.Remove:
						// remove runs only after the marker has left the dictionary.
						if (_markers.Remove(change.Key, out TMarker? removed))
						{
							remove(removed);
						}
						break;
				}
			}
		});
	}

	/// <inheritdoc />
	public void Dispose() => _subscription.Dispose();
}
