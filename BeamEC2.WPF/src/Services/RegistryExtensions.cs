using Microsoft.Win32;

namespace BeamEC2.WPF.Services;

/// <summary>
/// Writes and removes keys and values under a registry hive; a missing key or value is left as it is.
/// </summary>
public static class RegistryExtensions
{
    /// <summary>
    /// Creates the key when needed and sets the value; a null name sets the key's default value.
    /// </summary>
    public static void SetRegistryValue(RegistryHive hive, string keyPath, string name, object value)
    {
        using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default);
        using var key = baseKey.CreateSubKey(keyPath, writable: true);
        key.SetValue(name, value);
    }

    public static void RemoveRegistryKey(RegistryHive hive, string keyPath)
    {
        using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default);
        baseKey.DeleteSubKeyTree(keyPath, throwOnMissingSubKey: false);
    }

    public static void RemoveRegistryValue(RegistryHive hive, string keyPath, string name)
    {
        using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default);
        using var key = baseKey.OpenSubKey(keyPath, writable: true);
        key?.DeleteValue(name, throwOnMissingValue: false);
    }
}
