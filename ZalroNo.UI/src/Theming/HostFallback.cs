/*
 * Copies resources an element cannot resolve from a dictionary at a given URI, loading that
 * dictionary lazily and at most once per call.
 */
using System;
using System.Windows;

namespace ZalroNo.UI.Theming;

public static class HostFallback
{
    public static void SupplyMissing(FrameworkElement element, Uri source, params string[] keys)
    {
        ResourceDictionary? supplier = null;
        foreach (string key in keys)            
            if (element.TryFindResource(key) is null)
            {
                supplier ??= new ResourceDictionary { Source = source };
                // A key that the source dictionary also lacks throws rather than storing null.
                element.Resources[key] = supplier[key] ?? throw new InvalidOperationException($"{source} does not define '{key}'.");
            }
    }
}
