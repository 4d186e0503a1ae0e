using System.Collections;
using System.Windows;

namespace ZalroNo.Agent;

/// <summary>The elements a catalog is read from: one window, one dialog control, or none.</summary>
public sealed class ElementScope<T>(params T[] roots) : IEnumerable<T> where T : DependencyObject
{
    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)roots).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
