// Stand-in for the Akavache package, which is not served here.
using System.Reactive;
using System.Reactive.Linq;
using System.Reflection;

namespace Akavache;

/// <summary>
/// The per-user store, kept as a JSON file under
/// %LocalAppData%/&lt;ApplicationName&gt;/BlobCache/useraccount.json.
/// </summary>
public static class CacheDatabase
{
    private static readonly object Gate = new();
    private static JsonFileBlobCache? _userAccount;

    /// <summary>Names the folder of the store; the entry assembly's name unless set first.</summary>
    public static string ApplicationName { get; set; } = Assembly.GetEntryAssembly()?.GetName().Name ?? "Akavache";

    public static IBlobCache UserAccount
    {
        get
        {
            lock (Gate)
            {
                return _userAccount ??= new JsonFileBlobCache(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    ApplicationName, "BlobCache", "useraccount.json"));
            }
        }
    }

    /// <summary>Writes the store out and releases it; signals once when done.</summary>
    public static IObservable<Unit> Shutdown()
    {
        JsonFileBlobCache? cache;
        lock (Gate)
        {
            cache = _userAccount;
            _userAccount = null;
        }

        return Observable.Start(() => cache?.Flush());
    }
}
