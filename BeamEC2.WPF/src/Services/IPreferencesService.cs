namespace BeamEC2.WPF.Services;

/// <summary>
/// Reads and writes the user's preferences by key.
/// </summary>
public interface IPreferencesService
{
    Task<T> GetPreference<T>(string key, T defaultValue);

    Task SetPreference<T>(string key, T value);
}
