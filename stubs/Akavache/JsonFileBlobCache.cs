// Stand-in for the Akavache package, which is not served here.
using System.Reactive;
using System.Reactive.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Akavache;

/// <summary>
/// Objects kept as JSON in one file; every insert is written through to the file.
/// </summary>
internal sealed class JsonFileBlobCache : IBlobCache
{
    private readonly object _gate = new();
    private readonly string _path;
    private JObject? _entries;

    public JsonFileBlobCache(string path)
    {
        _path = path;
    }

    public IObservable<T> GetOrCreateObject<T>(string key, Func<T> fetchFunc) => Run(() =>
    {
        lock (_gate)
        {
            var entries = Load();
            if (entries.TryGetValue(key, out var stored))
            {
                return stored.ToObject<T>()!;
            }

            var created = fetchFunc();
            entries[key] = created is null ? JValue.CreateNull() : JToken.FromObject(created);
            Save(entries);
            return created;
        }
    });

    public IObservable<Unit> InsertObject<T>(string key, T value) => Run(() =>
    {
        lock (_gate)
        {
            var entries = Load();
            entries[key] = value is null ? JValue.CreateNull() : JToken.FromObject(value);
            Save(entries);
            return Unit.Default;
        }
    });

    public void Flush()
    {
        lock (_gate)
        {
            if (_entries is not null)
            {
                Save(_entries);
            }
        }
    }

    // The work is done at the call, as the store's operations are; the result is replayed to
    // whoever subscribes.
    private static IObservable<T> Run<T>(Func<T> work)
    {
        try
        {
            return Observable.Return(work());
        }
        catch (Exception e)
        {
            return Observable.Throw<T>(e);
        }
    }

    private JObject Load() =>
        _entries ??= File.Exists(_path) ? JObject.Parse(File.ReadAllText(_path)) : new JObject();

    private void Save(JObject entries)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, entries.ToString(Formatting.Indented));
    }
}
