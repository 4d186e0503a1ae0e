/*
 * Walks up the visual tree from an element and returns the nearest ancestor of type T, or null
 * when the root is reached without a match. The search starts at the parent, so the element itself
 * is never returned.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

#nullable enable
namespace BeamEC2.WPF.Extensions;

public static class VisualTreeFinder
{
    public static T? FindParentControl<T>(DependencyObject? outerDepObj)
        where T : DependencyObject
    {
        var parent = VisualTreeHelper.GetParent(outerDepObj);
        if (parent is null)
        {
            return null;
        }

        if (parent is T parentAsT)
        {
            return parentAsT;
        }

        while ((parent = VisualTreeHelper.GetParent(parent)) != null)
        {
            if (parent is T currentParentAsT)
            {
                return currentParentAsT;
            }
        }
        return null;
    }
}
