/*
 * Returns the version from an assembly's name, using the entry assembly when none is passed in.
 */
using System;
using System.Reflection;

namespace BeamEC2.Utilities.Helpers
{
    public static class VersionHelper
    {
        public static Version GetCurrentVersion(Assembly assembly = null)
        {
            if (assembly is null) assembly = Assembly.GetEntryAssembly();
            return assembly.GetName().Version;
        }
    }
}
