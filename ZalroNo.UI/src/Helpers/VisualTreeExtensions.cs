using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ZalroNo.UI.Helpers;

/// <summary>
/// Provides convenient extension methods for working with the WPF visual and logical trees,
/// offering helpers to find descendants, ancestors, and test hierarchical relationships
/// between <see cref="DependencyObject"/> instances.
/// </summary>
public static class VisualTreeExtensions
{
    /// <summary>
    /// Retrieves the parent of an element using the appropriate method for its type.
    /// Uses <see cref="System.Windows.Media.VisualTreeHelper.GetParent"/> for visual elements
    /// (or <see cref="System.Windows.Media.Media3D.Visual3D"/>) and falls back to
    /// <see cref="System.Windows.LogicalTreeHelper.GetParent"/> for non-visual logical-tree items.
    /// </summary>
    /// <param name="element">The element whose parent should be retrieved.</param>
    /// <returns>The parent of <paramref name="element"/>, or <c>null</c> if it has no parent.</returns>
    private static DependencyObject GetSafeParent(DependencyObject element) =>
        element is Visual or System.Windows.Media.Media3D.Visual3D
            ? VisualTreeHelper.GetParent(element)
            : LogicalTreeHelper.GetParent(element);

    /// <summary>
    /// Recursively searches the visual-tree descendants of the specified parent element
    /// for the first instance of type <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">The type of descendant element to find. Must inherit from <see cref="DependencyObject"/>.</typeparam>
    /// <param name="parent">The element whose descendants should be searched.</param>
    /// <returns>
    /// The first descendant of type <typeparamref name="T"/>, or <c>null</c> if no matching
    /// element is found in the visual tree.
    /// </returns>
    public static T? FindDescendant<T>(this DependencyObject parent) where T : DependencyObject
    {
        // Only children are tested, never the parent itself. The order is depth-first pre-order,
        // so a deep match under an earlier child wins over a direct child that comes later.
        int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < childrenCount; i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(parent, i);
            // A matching child is returned before its own subtree is searched, so it shadows any
            // matching elements nested inside it.
            if (child is T typedChild)
                return typedChild;

            // The recursion finishes before the next sibling is looked at. Stack depth grows with
            // tree depth.
            T? result = child.FindDescendant<T>();
            if (result != null)
                return result;
        }

        return null;
    }

    /// <summary>
    /// Recursively searches the visual-tree descendants of the specified parent element
    /// for the first <see cref="FrameworkElement"/> of type <typeparamref name="T"/> whose
    /// <see cref="FrameworkElement.Name"/> property matches the requested name.
    /// </summary>
    /// <typeparam name="T">The type of descendant element to find. Must inherit from <see cref="FrameworkElement"/>.</typeparam>
    /// <param name="parent">The element whose descendants should be searched.</param>
    /// <param name="name">The value of the <see cref="FrameworkElement.Name"/> property to match.</param>
    /// <returns>
    /// The first descendant of type <typeparamref name="T"/> with a matching name,
    /// or <c>null</c> if no matching element is found in the visual tree.
    /// </returns>
    public static T? FindDescendant<T>(this DependencyObject parent, string name) where T : FrameworkElement
    {
        int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < childrenCount; i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(parent, i);
            // Names are compared with ordinal, case-sensitive equality. A child of type T whose
            // name does not match is still searched below.
            if (child is T typedChild && typedChild.Name == name)
                return typedChild;

            // Same pre-order as the unnamed overload: the first match in an earlier sibling's
            // subtree wins.
            T? result = child.FindDescendant<T>(name);
            if (result != null)
                return result;
        }

        return null;
    }

    /// <summary>
    /// Recursively enumerates all visual-tree descendants of the specified parent element
    /// that match type <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">The type of descendant element to yield. Must inherit from <see cref="DependencyObject"/>.</typeparam>
    /// <param name="parent">The element whose descendants should be enumerated.</param>
    /// <returns>
    /// A sequence of all descendants of type <typeparamref name="T"/> found in the visual tree,
    /// in a depth-first order. The sequence is empty if none of the children are
    /// of the requested type.
    /// </returns>
    public static IEnumerable<T> FindDescendants<T>(this DependencyObject parent) where T : DependencyObject
    {
        int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < childrenCount; i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(parent, i);
            // The parent is yielded before its subtree, giving pre-order. Evaluation is lazy, so
            // the tree is read only as the caller enumerates, and each level of depth adds one
            // nested iterator.
            if (child is T typedChild)
                yield return typedChild;

            foreach (T descendant in child.FindDescendants<T>())
                yield return descendant;
        }
    }

    /// <summary>
    /// Walks up the visual tree from the element until an ancestor of type
    /// <typeparamref name="T"/> is found, using <see cref="VisualTreeHelper.GetParent"/> for
    /// visual elements and <see cref="LogicalTreeHelper.GetParent"/> for non-visual logical
    /// tree items (e.g. <see cref="System.Windows.Documents.Run"/>).
    /// </summary>
    /// <typeparam name="T">The type of ancestor element to find. Must inherit from <see cref="DependencyObject"/>.</typeparam>
    /// <param name="element">The element from which the search begins.</param>
    /// <returns>
    /// The first ancestor of type <typeparamref name="T"/>, or <c>null</c> if no matching
    /// ancestor is found or the visual tree root is reached first.
    /// </returns>
    public static T? FindAncestor<T>(this DependencyObject element) where T : DependencyObject
    {
        // The walk starts at the parent, so the element itself never matches, even when it is of
        // type T.
        DependencyObject? ancestor = GetSafeParent(element);
        while (ancestor != null)
        {
            if (ancestor is T typedAncestor)
                return typedAncestor;

            // The parent lookup is chosen again at every step, so the walk can move from a
            // logical-only item such as a Run into the visual tree above it.
            ancestor = GetSafeParent(ancestor);
        }

        return null;
    }

    /// <summary>
    /// Determines whether the element has the specified element as its ancestor within the
    /// visual tree, walking upward using <see cref="VisualTreeHelper.GetParent"/> for visual
    /// elements and <see cref="LogicalTreeHelper.GetParent"/> for non-visual logical tree
    /// items (e.g. <see cref="System.Windows.Documents.Run"/>).
    /// </summary>
    /// <param name="element">The element to test.</param>
    /// <param name="ancestor">The element that may be an ancestor of <paramref name="element"/>.</param>
    /// <returns>
    /// <c>true</c> if <paramref name="ancestor"/> is found in the visual-tree hierarchy of
    /// <paramref name="element"/>; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsDescendantOf(this DependencyObject element, DependencyObject ancestor)
    {
        // The element itself is skipped, so x.IsDescendantOf(x) is false.
        DependencyObject? current = GetSafeParent(element);
        while (current != null)
        {
            // This is reference identity, not value equality.
            if (current == ancestor)
                return true;

            current = GetSafeParent(current);
        }

        return false;
    }

    /// <summary>
    /// Walks up the visual tree from the element (starting with the element itself) until
    /// an ancestor of type <typeparamref name="T"/> is found, using
    /// <see cref="VisualTreeHelper.GetParent"/> for visual elements and
    /// <see cref="LogicalTreeHelper.GetParent"/> for non-visual logical tree items
    /// (e.g. <see cref="System.Windows.Documents.Run"/> and <see cref="System.Windows.Documents.Inline"/>).
    /// Use this instead of <see cref="FindAncestor{T}"/> when the element itself should
    /// also be considered a candidate.
    /// </summary>
    /// <typeparam name="T">The type of ancestor element to find. Must inherit from <see cref="DependencyObject"/>.</typeparam>
    /// <param name="element">The starting element. The search includes this element itself as the first candidate.</param>
    /// <returns>
    /// The first element of type <typeparamref name="T"/> found, or <c>null</c> if no matching
    /// element exists in either the visual or the logical ancestor chain.
    /// </returns>
    public static T? FindAncestorWithLogicalFallback<T>(this DependencyObject element) where T : DependencyObject
    {
        // The element itself is the first candidate; this is the only difference from
        // FindAncestor.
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
    /// Determines whether the element has the specified element as its ancestor, walking the
    /// complete ancestry chain using <see cref="VisualTreeHelper.GetParent"/> for visual
    /// elements and <see cref="LogicalTreeHelper.GetParent"/> for non-visual logical tree
    /// items (e.g. <see cref="System.Windows.Documents.Run"/> and
    /// <see cref="System.Windows.Documents.Inline"/>).
    /// Use this instead of <see cref="IsDescendantOf"/> when the element itself should
    /// also count as a match.
    /// </summary>
    /// <param name="element">The element to test. The search includes this element itself.</param>
    /// <param name="ancestor">The element that must appear somewhere in the ancestry chain of <paramref name="element"/>.</param>
    /// <returns>
    /// <c>true</c> if <paramref name="ancestor"/> is found in either the visual- or
    /// logical-tree ancestry of <paramref name="element"/>; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsDescendantOfWithLogicalFallback(this DependencyObject element, DependencyObject ancestor)
    {
        // The element itself is tested first, so x.IsDescendantOfWithLogicalFallback(x) is true.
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
