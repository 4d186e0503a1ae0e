using System.Reflection;

namespace ZalroNo.Update;

/// <summary>
/// Provides version information from the running executable.
/// Versions come from MSBuild <c>Version*</c> properties; the publish date from the
/// <c>PublishDate</c> assembly metadata.
/// </summary>
public static class VersionHelper
{
    /// <summary>
    /// Returns the semantic version (e.g. "0.9.0"), stripped of any NuGet build-metadata
    /// suffix (e.g. "0.9.0+a1b2c3" → "0.9.0"). Falls back to the numeric portion of the
    /// assembly version, then to "0.0.0" if neither is available.
    /// </summary>
    public static string GetCurrentVersion()
    {
        // This reads the entry assembly, so the version is the host executable's, not this
        // library's.
        var asm = Assembly.GetEntryAssembly();
        var informational = asm?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        if (informational is not null)
        {
            var plus = informational.IndexOf('+');
            // Cutting only when plus > 0 stops a value that starts with '+' from becoming empty.
            if (plus > 0)
                informational = informational[..plus];
        }
        return informational ?? asm?.GetName().Version?.ToString(3) ?? "0.0.0";
    }

    /// <summary>Returns the publish date stamped into the assembly metadata, or null if not stamped.</summary>
    public static string? GetPublishDate() =>
        Assembly.GetEntryAssembly()?.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "PublishDate")?.Value;
}
