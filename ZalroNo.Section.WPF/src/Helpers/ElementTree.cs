using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// The engine's one answer to "is this node in the visual or the logical
/// tree". WPF keeps the two apart - a visual's ancestors live on the visual
/// tree, but when an element has no visual parent yet (it was created and not
/// yet attached), <see cref="LogicalTreeHelper.GetParent"/> is what links it
/// upward. Walking only the visual tree stops dead at exactly that element.
/// </summary>
internal static class ElementTree
{
    /// <summary>Upward step from <paramref name="element"/>, or null at the top.</summary>
    public static DependencyObject? ParentOf(this DependencyObject element)
    {
        // VisualTreeHelper.GetParent throws for anything that is neither a Visual nor a Visual3D,
        // so other nodes go straight to the logical parent.
        var parent = element is Visual or Visual3D
            ? VisualTreeHelper.GetParent(element)
            : null;
        parent ??= LogicalTreeHelper.GetParent(element);
        return parent;
    }

    /// <summary><paramref name="start"/> and every ancestor, self first.</summary>
    public static IEnumerable<DependencyObject> SelfAndAncestors(this DependencyObject? start)
    {
        // Lazy. The walk ends after the first node whose ParentOf is null.
        for (var node = start; node is not null; node = ParentOf(node))
        {
            yield return node;
        }
    }

    /// <summary>The visual subtree of <paramref name="node"/>, itself excluded.</summary>
    public static IEnumerable<DependencyObject> Descendants(this DependencyObject node)
    {
        // Depth-first pre-order: each child is yielded, then its whole subtree, before its next
        // sibling. Only visual children are followed.
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
        {
            var child = VisualTreeHelper.GetChild(node, i);
            yield return child;
            foreach (var descendant in Descendants(child))
            {
                yield return descendant;
            }
        }
    }
}
