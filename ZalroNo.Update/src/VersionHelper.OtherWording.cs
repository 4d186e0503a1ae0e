using System.Reflection;

namespace ZalroNo.Update;

/// <summary>
/// Helper for reading version information from the entry assembly.
/// </summary>
public static class VersionHelper
{
    /// <summary>
    /// Gets the full version string from the entry assembly.
    /// </summary>
    /// <returns>Version string (e.g., "0.0.11").</returns>
    public static string GetCurrentVersion()
    {
        var entryAssembly = Assembly.GetEntryAssembly();

        var infoVersion = entryAssembly
            ?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion;

        if (infoVersion != null)
        {
            // Strips build metadata, e.g. "1.2.3+abc123" becomes "1.2.3"; a leading '+' (index 0)
            // is kept as is.
            var plusIndex = infoVersion.IndexOf('+');
            if (plusIndex > 0)
            {
                infoVersion = infoVersion[..plusIndex];
            }
        }

        // Falls back to the three-part assembly version, then "0.0.0" when there is no entry
        // assembly, as in some test hosts.
        return infoVersion ?? entryAssembly?.GetName().Version?.ToString(3) ?? "0.0.0";
    }

    /// <summary>
    /// Gets the publish date from build metadata.
    /// </summary>
    /// <returns>ISO 8601 date string, or null if not set.</returns>
    public static string? GetPublishDate()
    {
        var entryAssembly = Assembly.GetEntryAssembly();
        if (entryAssembly == null)
        {
            return null;
        }

        // Only the first attribute with key "PublishDate" is used; the value is returned without
        // parsing.
        var publishDateAttr = entryAssembly
            .GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => a.Key == "PublishDate");

        return publishDateAttr?.Value;
    }
}
