// Stand-in for the Akavache package, which is not served here.
using System.Reactive;

namespace Akavache;

/// <summary>
/// Key-value store of objects.
/// </summary>
public interface IBlobCache
{
    /// <summary>The stored object, or the created one, which is stored first.</summary>
    IObservable<T> GetOrCreateObject<T>(string key, Func<T> fetchFunc);

    IObservable<Unit> InsertObject<T>(string key, T value);
}
