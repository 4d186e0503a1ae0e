/*
 * Wraps an array so two instances are equal when they hold equal elements in the same order, with
 * a hash taken over the same elements in order.
 */
using System.Collections;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// A read-only list of values that equals another of the same values in the same order.
/// </summary>
public readonly struct EquatableArray<T>(T[] items) : IReadOnlyList<T>, IEquatable<EquatableArray<T>>
{
    /// <summary>
    /// A default instance skips this initializer and leaves the field null, so the other members
    /// also fall back to an empty array.
    /// </summary>
    private readonly T[] _items = items ?? [];

    public int Count => _items?.Length ?? 0;

    public T this[int index] => _items[index];

    /// <summary>
    /// A default instance therefore equals one built from an empty array.
    /// </summary>
    public bool Equals(EquatableArray<T> other) =>
        (_items ?? []).AsSpan().SequenceEqual(other._items ?? [], EqualityComparer<T>.Default);

    public override bool Equals(object? obj) => obj is EquatableArray<T> other && Equals(other);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        foreach (var item in _items ?? [])
        {
            hash.Add(item);
        }

        return hash.ToHashCode();
    }

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(_items ?? [])).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
