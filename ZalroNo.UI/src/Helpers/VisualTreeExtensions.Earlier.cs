using System.Windows;
using System.Windows.Media.Media3D;

namespace ZalroNo.UI.Helpers;

/// <summary>
/// Extension methods for traversing the WPF visual tree to find descendant
/// or ancestor elements by type or name.
/// </summary>
public static class VisualTreeExtensions
{
    /// <summary>
    /// VisualTreeHelper.GetParent accepts only Visual or Visual3D, so other elements, such as Run
    /// inside text, go through the logical parent instead.
    /// </summary>
    private static DependencyObject? GetSafeParent(DependencyObject element) =>
        element is System.Windows.Media.Visual or System.Windows.Media.Media3D.Visual3D
            ? System.Windows.Media.VisualTreeHelper.GetParent(element)
            : LogicalTreeHelper.GetParent(element);

    /// <summary>
    /// Recursively searches descendants for the first element of type <typeparamref name="T"/>.
    /// </summary>
    public static T? FindDescendant<T>(this DependencyObject parent) where T : DependencyObject
    {
        // Depth-first search: the first match in child order wins, and a whole subtree is searched
        // before the next sibling.
        int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < count; i++)
        {
            DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
            if (child is T typed)
                return typed;

            T? descendant = child.FindDescendant<T>();
            if (descendant != null)
                return descendant;
        }
        return null;
    }

    /// <summary>
    /// Recursively searches descendants for the first <see cref="FrameworkElement"/>
    /// of type <typeparamref name="T"/> whose <see cref="FrameworkElement.Name"/> matches.
    /// </summary>
    public static T? FindDescendant<T>(this DependencyObject parent, string name) where T : FrameworkElement
    {
        int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < count; i++)
        {
            DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
            // A child of type T with a different name is still descended into, so a match nested
            // inside it can be found.
            if (child is T fe && fe.Name == name)
                return fe;

            T? descendant = child.FindDescendant<T>(name);
            if (descendant != null)
                return descendant;
        }
        return null;
    }

    /// <summary>
    /// Recursively enumerates all descendants of type <typeparamref name="T"/>.
    /// </summary>
    public static IEnumerable<T> FindDescendants<T>(this DependencyObject parent) where T : DependencyObject
    {
        // The search is lazy and recursive; it starts only when enumerated, and if the tree
        // changes during enumeration the results can be inconsistent.
        int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < count; i++)
        {
            DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
            if (child is T typed)
                yield return typed;

            foreach (T descendant in child.FindDescendants<T>())
                yield return descendant;
        }
    }

    /// <summary>
    /// Walks up the parent chain and returns the first ancestor of
    /// type <typeparamref name="T"/>, or <c>null</c> if none is found.
    /// </summary>
    public static T? FindAncestor<T>(this DependencyObject element) where T : DependencyObject
    {
        // The search starts at the parent, so the element itself is never returned even if it is a
        // T.
        DependencyObject? current = GetSafeParent(element);
        while (current != null)
        {
            if (current is T typed)
                return typed;
            current = GetSafeParent(current);
        }
        return null;
    }

    /// <summary>
    /// Determines whether <paramref name="element"/> is a descendant of
    /// <paramref name="ancestor"/> by walking up the parent chain.
    /// Returns <c>false</c> if they are the same element.
    /// </summary>
    public static bool IsDescendantOf(this DependencyObject element, DependencyObject ancestor)
    {
        DependencyObject? current = GetSafeParent(element);
        while (current != null)
        {
            if (current == ancestor)
                return true;
            current = GetSafeParent(current);
        }
        return false;
    }

    /// <summary>
    /// Starting with the element itself, walks up the tree (visual parent for
    /// visuals, logical parent otherwise) and returns the first element of
    /// type <typeparamref name="T"/>.
    /// </summary>
    public static T? FindAncestorWithLogicalFallback<T>(
        this DependencyObject element) where T : DependencyObject
    {
        // Unlike FindAncestor, the element itself is checked first.
        DependencyObject? current = element;
        while (current != null)
        {
            if (current is T typed)
                return typed;
            current = GetSafeParent(current);
        }
        return null;
    }

    /// <summary>
    /// Determines whether <paramref name="element"/> is <paramref name="ancestor"/>
    /// or a descendant of it, using the logical parent for elements that are
    /// not visuals.
    /// </summary>
    public static bool IsDescendantOfWithLogicalFallback(
        this DependencyObject element, DependencyObject ancestor)
    {
        // The element itself counts as a match, unlike IsDescendantOf.
        DependencyObject? current = element;
        while (current != null)
        {
            if (current == ancestor)
                return true;
            current = GetSafeParent(current);
        }
        return false;
    }
}
