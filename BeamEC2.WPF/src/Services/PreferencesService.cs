/*
 * Reads and writes typed preferences in Akavache's user account cache, logging a warning and
 * falling back instead of throwing.
 */
using System.Reactive.Linq;
using Akavache;
using Splat;

namespace BeamEC2.WPF.Services;

public class PreferencesService : IPreferencesService, IEnableLogger
{
    public async Task<T> GetPreference<T>(string key, T defaultValue)
    {
        try
        {
            // GetOrCreateObject stores and returns defaultValue when the key is absent; Take(1)
            // lets the await finish on the first result.
            return await Akavache.CacheDatabase.UserAccount.GetOrCreateObject(key, () => defaultValue).Take(1);
        }
        catch (Exception ex)
        {
            this.Log().Warn(ex, $"Failed to load preference '{key}', returning default value");
            return defaultValue;
        }
    }

    public async Task SetPreference<T>(string key, T value)
    {
        try
        {
            await Akavache.CacheDatabase.UserAccount.InsertObject(key, value).Take(1);
        }
        catch (Exception ex)
        {
            this.Log().Warn(ex, $"Failed to save preference '{key}'");
        }
    }
}
