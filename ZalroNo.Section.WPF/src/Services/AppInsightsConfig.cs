using System.Linq;
using System.Reflection;

namespace ZalroNo.Section.WPF.Services
{
    /// <summary>
    /// Canonical accessor for the Application Insights connection string.
    /// The build bakes it into the app as an AssemblyMetadata attribute,
    /// so no connection string lives in source control.
    /// </summary>
    internal static class AppInsightsConfig
    {
        public static string? GetConnectionString()
        {
            var assembly = Assembly.GetEntryAssembly();
            // GetEntryAssembly is null when no managed entry point started the process, as under
            // some hosts and test runners.
            if (assembly == null) return null;

            // The first attribute with this key wins. With none, the result is null.
            var connectionStringAttr = assembly
                .GetCustomAttributes<AssemblyMetadataAttribute>()
                .FirstOrDefault(a => a.Key == "AppInsightsConnectionString");

            return connectionStringAttr?.Value;
        }
    }
}
